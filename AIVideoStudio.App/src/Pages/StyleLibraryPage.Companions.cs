using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The companion generation of public boards (AddPublicCompanionsAsync): keeping the chosen
// candidates in the style's gallery, and the caches a successful batch clears.
public sealed partial class StyleLibraryPage : Page
{
    const string CompanionAddKind = "companion-add";

    // What the public gallery shows, cleared once a companion batch saved something.
    List<StyleLibraryStyle>? _library;
    Dictionary<string, IReadOnlyList<string>>? _garmentsByStyleId;
    Dictionary<string, List<StyleLibraryAccessory>>? _galleries;
    string? _gallerySnapshot;

    // Keeps the candidate in its job's gallery; its name labels the result.
    async Task<string> ApplyStyleAsync(OutputCandidate candidate)
    {
        var name = Path.GetFileNameWithoutExtension(candidate.Path);
        await _client!.CompleteStyleJobAsync(candidate.JobId, CompanionAddKind, candidate.Path, name, _lifetime.Token);
        CheckSyntax();
        return name;
    }

    // The chosen candidates kept one after another; null when none was chosen.
    static async Task<string?> SaveOutputsAsync(Func<OutputCandidate, Task<string>> apply, IReadOnlyList<OutputCandidate>? chosen)
    {
        if (chosen is not { Count: > 0 }) return null;
        List<string> saved = [];
        foreach (var candidate in chosen) saved.Add(await apply(candidate));
        return string.Join("、", saved);
    }

    // Menu items still waiting for their image: each reference picture is sent as a companion
    // task, one after another at the job interval.
    async Task GenerateBatchCompanionMenusAsync(List<CompanionBatchWork> works, CancellationToken ct)
    {
        foreach (var work in works)
        {
            await _client!.CreateCompanionLookGapTaskAsync(await _client.UploadGenerationImageAsync(work.ReferencePath, ct), ct);
            CheckSyntax();
            await Task.Delay(CloudStyleJobPolicy.StartIntervalMilliseconds, ct);
        }
    }
}
