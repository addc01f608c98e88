using System.Net;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Style edits while the cloud analyses the style's items: the cloud refuses them (409) so an AI run never
/// sees the style change under it, and the editor gets the style as it now is instead.
/// </summary>
public static class AnalysisRunConflictHandler
{
    public static async Task<(AnalysisRunConflictOutcome Outcome, StyleLibraryStyle? Result)> ExecuteAsync(
        Func<CloudStyleLibraryClient, Task<StyleLibraryStyle>> update, CloudStyleLibraryClient client, StyleLibraryStyle selected,
        CancellationToken cancellationToken)
    {
        try
        {
            return (AnalysisRunConflictOutcome.Updated, await update(client));
        }
        catch (StyleLibraryRequestException conflict) when (conflict.StatusCode == HttpStatusCode.Conflict)
        {
            try
            {
                return (AnalysisRunConflictOutcome.ReturnedLatest, await client.GetAsync(selected.StyleId, cancellationToken));
            }
            catch (Exception unread) when (unread is StyleLibraryRequestException or HttpRequestException)
            {
                return (AnalysisRunConflictOutcome.NotCompleted, null);
            }
        }
    }

    public static void ThrowIfNotCompleted(AnalysisRunConflictOutcome outcome)
    {
        if (outcome == AnalysisRunConflictOutcome.NotCompleted)
            throw new InvalidOperationException("风格正在分析，这次修改没有保存，请稍后重试。");
    }
}
