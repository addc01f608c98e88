using System.Text.Json;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.Input;

namespace AIVideoStudio.App.ViewModels;

// The talking remake the original-workflow dialog (ComposerPage.15) confirms for the next video.
public partial class ComposerViewModel
{
    /// <summary>A step of a talking command: its stage name and, where it repeats, the attempt.</summary>
    public sealed record TalkingCommandProgress(string Stage, int Value);

    private TaskCompletionSource<bool>? _talkingCommand;

    /// <summary>
    /// Uses the confirmed remake for the next video; it finishes false when cancelled and fails when the
    /// main window's video or the confirmed configuration changed in between.
    /// </summary>
    public TaskCompletionSource<bool> BeginTalkingCommandAsync(VideoWorkflowInput input, VideoWorkflowSelection selection,
        string configurationVersion, string? speechAssetToken, Action<TalkingCommandProgress> report)
    {
        _talkingCommand?.TrySetResult(false);
        var finished = _talkingCommand = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (selection.Version != configurationVersion || !string.Equals(input.VideoPath, Video.Path, StringComparison.OrdinalIgnoreCase))
        {
            finished.TrySetException(new InvalidOperationException("主窗口素材或所选方案已变化，请重新确认。"));
            return finished;
        }
        report(new TalkingCommandProgress("completing", 0));
        ApplyVideoWorkflow(selection.Workflow, "original", 0, speechAssetToken);
        finished.TrySetResult(true);
        return finished;
    }

    [RelayCommand]
    private void TalkingCancel() => _talkingCommand?.TrySetResult(false);
}
