using AIVideoStudio.App.Controls;

namespace AIVideoStudio.App.Pages;

// What the long-video handlers call on the page and no part declares.
public sealed partial class ComposerPage
{
    private void OnLongVideoRegenerateSegment(object? sender, int index) => RegenerateLongVideoSegment(index);

    private Task ShowLongVideoMessageAsync(string title, string message) => AppDialogs.ShowInfoAsync(title, message);
}
