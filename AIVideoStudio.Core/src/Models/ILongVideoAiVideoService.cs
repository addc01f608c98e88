/*
 * One-method contract that turns a long-video segment's inputs into a
 * LongVideoGenerationSubmission.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Core.Models;

/// <summary>Makes one long-video segment's video from its reference clip and prompt.</summary>
public interface ILongVideoAiVideoService
{
    /// <summary>
    /// Only the first four arguments are required; the other seven default to off or null, except
    /// WaitForCompletion, which defaults to true.
    /// </summary>
    Task<LongVideoGenerationSubmission> GenerateAsync(string ReferenceVideoPath, string Prompt, string RequestId, string OutputDirectory,
        bool GenerateWithReferenceAudio = false, string? ReferenceImagePath = null, string? ReferenceBindings = null,
        bool PrepareReferenceVideo = false, bool WaitForCompletion = true, CancellationToken CancellationToken = default,
        string? CloudAccount = null);
}
