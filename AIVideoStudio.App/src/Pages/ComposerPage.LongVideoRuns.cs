/*
 * Forwards the long-video workspace's preparation and generation entry points. Preparation always
 * uses the project's reference video, and generation goes through the confirm-and-generate path
 * with both flags passed through unchanged.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

// Entry points of the long-video workspace's analysis and generation runs.
public sealed partial class ComposerPage
{
    private static Task<JointVideoPreparation.Result> PrepareLongVideoAsync(JointVideoPreparation preparation, LongVideoWorkspaceViewModel project,
        AnalysisOption option, IReadOnlyList<string> images, IReadOnlyList<string> roles, string prompt, string directory, CancellationToken cancellationToken) =>
        preparation.PrepareAsync(project.ReferenceVideoPath, option, images, roles, prompt, directory, cancellationToken);

    private Task StartLongVideoGenerationAsync(bool skipConfirmation = false, bool regenerate = false) =>
        ConfirmAndGenerateLongVideoAsync(skipConfirmation, regenerate);
}
