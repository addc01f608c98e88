using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.ViewModels;

/// <summary>How model-library images are shown in pickers and dialogs.</summary>
public static class LibraryImagePresentation
{
    /// <summary>An image from encoded bytes (a thumbnail kept in memory).</summary>
    public static ImageSource DecodeBytes(byte[] bytes)
    {
        var bitmap = new BitmapImage();
        using var stream = new MemoryStream(bytes).AsRandomAccessStream();
        bitmap.SetSource(stream);
        return bitmap;
    }

    /// <summary>A badge naming the chosen image and what it is used as.</summary>
    public static UIElement CreateTypeBadge(LibraryImageType type, string name)
    {
        var label = type switch
        {
            LibraryImageType.Head => "身份图",
            _ => type.ToString()
        };
        var text = new StackPanel { Spacing = 6, VerticalAlignment = VerticalAlignment.Center, Padding = new Thickness(12) };
        text.Children.Add(new TextBlock { Text = label, FontWeight = FontWeights.SemiBold, HorizontalAlignment = HorizontalAlignment.Center });
        text.Children.Add(new TextBlock { Text = name, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, Opacity = 0.72 });
        return text;
    }
}
