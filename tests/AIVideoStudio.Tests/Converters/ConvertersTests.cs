/*
 * Checks the page converters directly: visibility from a flag with an optional "Invert" parameter,
 * index matching against a string parameter, severity mapping by name with an informational
 * fallback, and the message shown when a path can't be displayed as a picture.
 */
using AIVideoStudio.App.Converters;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SkiaSharp;

namespace AIVideoStudio.Tests.Converters;

public sealed class ConvertersTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-conv-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void BoolToVisibilityShowsTrueAndInvertTurnsItRound()
    {
        var converter = new BoolToVisibilityConverter();

        // Null counts as false and gives Collapsed. The "Invert" parameter swaps the two results.
        Assert.Equal(Visibility.Visible, converter.Convert(true, typeof(Visibility), null!, ""));
        Assert.Equal(Visibility.Collapsed, converter.Convert(null!, typeof(Visibility), null!, ""));
        Assert.Equal(Visibility.Collapsed, converter.Convert(true, typeof(Visibility), "Invert", ""));
        Assert.Equal(Visibility.Visible, converter.Convert(false, typeof(Visibility), "Invert", ""));
    }

    [Fact]
    public void IndexEqualsChecksOnlyTheButtonOfTheBoundIndex()
    {
        var converter = new IndexEqualsConverter();

        // The parameter arrives as the string "1" and is compared with the bound integer.
        Assert.Equal(true, converter.Convert(1, typeof(bool?), "1", ""));
        Assert.Equal(false, converter.Convert(0, typeof(bool?), "1", ""));
    }

    [Fact]
    public void MessageSeverityKeepsTheSeverityNameAndFallsBackToInformational()
    {
        var converter = new MessageSeverityToInfoBarSeverityConverter();

        // A string and an enum of a different type both map by name: this class's own Warning
        // gives Warning, while Busy and null have no match and give Informational.
        Assert.Equal(InfoBarSeverity.Error, converter.Convert("Error", typeof(InfoBarSeverity), null!, ""));
        Assert.Equal(InfoBarSeverity.Warning, converter.Convert(Severity.Warning, typeof(InfoBarSeverity), null!, ""));
        Assert.Equal(InfoBarSeverity.Informational, converter.Convert(Severity.Busy, typeof(InfoBarSeverity), null!, ""));
        Assert.Equal(InfoBarSeverity.Informational, converter.Convert(null!, typeof(InfoBarSeverity), null!, ""));
    }

    [Fact]
    public void PathToImageErrorTellsWhyAPathCannotBeShown()
    {
        var converter = new PathToImageErrorConverter();
        var good = Path.Combine(_folder, "good.png");
        // A real 40×30 PNG, next to a .jpg file that holds only text.
        using (var bitmap = new SKBitmap(40, 30))
        using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
            File.WriteAllBytes(good, data.ToArray());
        var broken = Path.Combine(_folder, "broken.jpg");
        File.WriteAllText(broken, "not an image");

        // A readable picture and an empty path both give "", and the "preview" parameter doesn't
        // change that. A missing file and an unreadable one each get their own message.
        Assert.Equal("", converter.Convert(good, typeof(string), "preview", ""));
        Assert.Equal("", converter.Convert("", typeof(string), null!, ""));
        Assert.Equal("图片文件不存在或已被移动。", converter.Convert(Path.Combine(_folder, "gone.png"), typeof(string), null!, ""));
        Assert.Equal("无法识别的图片格式，请换一张 jpg/png。", converter.Convert(broken, typeof(string), null!, ""));
    }

    /// <summary>
    /// A local enum whose names alone decide the mapping above.
    /// </summary>
    private enum Severity { Busy, Warning }
}
