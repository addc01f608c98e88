using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The talking dialogs' self-check captures (.38.xaml.cs and .10.cs, behind their probe variables): the
// dialog as drawn, and what it shows.
public sealed partial class ComposerPage
{
    private static string TalkingProbeDirectory(string name)
    {
        var directory = Path.Combine(AppPaths.RootDirectory, name);
        Directory.CreateDirectory(directory);
        return directory;
    }

    private async Task CaptureTalkingMaterialsProbeAsync(FrameworkElement surface, MediaPlayerElement referencePreview)
    {
        var directory = TalkingProbeDirectory("talking-replica-probe");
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

    /// <summary>
    /// Captures the dialog, then runs <paramref name="then"/> (an edit of the narration, or closing
    /// the dialog) and captures what <paramref name="snapshot"/> reads before and after it.
    /// </summary>
    private async Task CaptureTalkingEditorProbeAsync(ContentDialog dialog, FrameworkElement surface, Func<object> snapshot, Action then)
    {
        var directory = TalkingProbeDirectory("talking-editor-probe");
        var before = snapshot();
        await SaveElementPngAsync(surface, Path.Combine(directory, "editor-before.png"));
        then();
        // A text change refreshes the dialog on a later pass; the capture waits for it.
        await Task.Delay(300);
        var after = snapshot();
        if (surface.IsLoaded) await SaveElementPngAsync(surface, Path.Combine(directory, "editor-after.png"));
        await File.WriteAllTextAsync(Path.Combine(directory, "editor.json"),
            JsonSerializer.Serialize(new { dialog_open = dialog.IsLoaded, before, after }));
    }
}
