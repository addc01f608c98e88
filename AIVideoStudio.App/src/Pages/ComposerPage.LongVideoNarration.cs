/*
 * Reads the long-video workspace's current project and supplies small helpers for JSON lists, BGM
 * state, audio picking and dialog layout. The picker reports rejected files on the app status bar.
 * The UI-thread helper lets work started off the dispatcher still touch controls and report its
 * failure back to the caller.
 */
using System.Text.Json;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The whole-long-video narration dialog (.NarrationDialog.cs): the project it edits, its BGM pick and the helpers it calls.
public sealed partial class ComposerPage
{
    private readonly WorkflowUi.ThemeResources theme = new();

    /// <summary>
    /// Read on each access, so it reflects whichever project the workspace currently holds and may
    /// be null.
    /// </summary>
    private LongVideoWorkspaceViewModel? _project => LongVideoWorkspaceControl.Project;

    private static JsonElement? WorkflowList(JsonElement root, string name) =>
        WorkflowField(root, name) is { ValueKind: JsonValueKind.Array } list ? list : null;

    /// <summary>
    /// A non-empty BgmStatus wins. Otherwise the path decides: an empty BgmStatus with BgmPath
    /// "a.mp3" gives "BGM 已就绪".
    /// </summary>
    private static string BgmSummary(LongVideoWorkspaceViewModel project) =>
        project.BgmStatus is { Length: > 0 } status ? status
        : string.IsNullOrWhiteSpace(project.BgmPath) ? "未设置 BGM" : "BGM 已就绪";

    // A creator-library BGM is kept by its address; a picked file is a local path.
    private static bool IsCloudBgmPath(string path) =>
        Uri.TryCreate(path, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);

    private async Task<string?> PickBgmAsync()
    {
        var picked = await FilePickerHelpers.PickAudioCheckedAsync(WindowHandle);
        // Problems are shown, but any accepted path is still returned. Null means nothing was
        // picked.
        if (picked.Problems.Count > 0) App.ViewModel!.StatusBar = string.Join(" ", picked.Problems);
        return picked.Paths.FirstOrDefault();
    }

    private Task InvokeOnUiThreadAsync(Func<Task> action)
    {
        // Already on the UI thread, the action runs directly and its own task is returned.
        if (DispatcherQueue.HasThreadAccess) return action();
        // Continuations run asynchronously, so awaiters do not resume inside the dispatcher
        // callback.
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!DispatcherQueue.TryEnqueue(async () =>
            {
                try { await action(); done.TrySetResult(); }
                catch (Exception error) { done.TrySetException(error); }
            }))
            done.TrySetCanceled();
        return done.Task;
    }

    private static ScrollViewer ScrollableDialogBody(UIElement content) => new()
    {
        Content = content,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
    };
}
