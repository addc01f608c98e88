using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The talking-replica self-check's captures (.38.xaml.cs, behind AIVIDEO_TALKING_REPLICA_PROBE): the
// dialog as drawn, and what it shows, written beside the self-check's own evidence.
public sealed partial class ComposerPage
{
    private static string TalkingProbeDirectory()
    {
        var directory = Path.Combine(AppPaths.RootDirectory, "talking-replica-probe");
        Directory.CreateDirectory(directory);
        return directory;
    }

    private async Task CaptureTalkingMaterialsProbeAsync(FrameworkElement surface, MediaPlayerElement referencePreview)
    {
        var directory = TalkingProbeDirectory();
        surface.UpdateLayout();
        await Task.Delay(300);
        await SaveElementPngAsync(surface, Path.Combine(directory, "materials.png"));
        await File.WriteAllTextAsync(Path.Combine(directory, "materials.json"), JsonSerializer.Serialize(new
        {
            image_count = ViewModel.AllImagePaths.Count,
            reference_loaded = referencePreview.Source is not null,
            reference_width = referencePreview.ActualWidth,
            reference_height = referencePreview.ActualHeight,
        }));
    }

    /// <summary>Captures the dialog before and after <paramref name="edit"/> changes the narration, with what <paramref name="snapshot"/> reads each time.</summary>
    private async Task CaptureTalkingEditorProbeAsync(ContentDialog dialog, FrameworkElement surface, Func<object> snapshot, Action edit)
    {
        var directory = TalkingProbeDirectory();
        var before = snapshot();
        await SaveElementPngAsync(surface, Path.Combine(directory, "editor-before.png"));
        edit();
        // The text change refreshes the dialog on a later pass; the capture waits for it.
        surface.UpdateLayout();
        await Task.Delay(300);
        var after = snapshot();
        await SaveElementPngAsync(surface, Path.Combine(directory, "editor-after.png"));
        await File.WriteAllTextAsync(Path.Combine(directory, "editor.json"),
            JsonSerializer.Serialize(new { dialog_open = dialog.IsLoaded, before, after }));
    }
}
