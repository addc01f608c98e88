using System.Text.Json;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    // Set while a cover generation started from the cover dialog runs in the background.
    bool _coverGenerationRunning;

    static string GenderLabel(string? gender) => gender?.ToUpperInvariant() switch
    {
        "FEMALE" => "女",
        "MALE" => "男",
        _ => "未标性别"
    };

    // The garment group a match report was made for.
    static string ExportTargetGroupId(JsonElement report) => BatchText(report, "group_id");

    // The board list after a board changed: rebuilt from the lists, or only refiltered when the
    // cards themselves are unchanged.
    void WindowContent(bool rebuild = true)
    {
        if (rebuild) ShowList();
        else Filter();
    }

    // A cloud image opened full size under its label; nothing until it has been loaded.
    async Task ShowCloudStylePreviewAsync(string label, string? path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
        await ImageViewer.ShowAsync(XamlRoot, path, label);
    }

    // Image bytes as the stream BitmapImage.SetSourceAsync reads.
    static async Task<InMemoryRandomAccessStream> ImageStream(byte[] bytes)
    {
        var stream = new InMemoryRandomAccessStream();
        using (var writer = new DataWriter(stream.GetOutputStreamAt(0)))
        {
            writer.WriteBytes(bytes);
            await writer.StoreAsync();
            writer.DetachStream();
        }
        stream.Seek(0);
        return stream;
    }
}
