using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// A change of scene for a reference video: "background" (a background image the user picked) or
/// "remake" (one of the recommended scenes). The hashes tie the edit to the files it was made for.
/// </summary>
public sealed class VideoSceneEdit
{
    public string Mode { get; set; } = "";
    public string? RecommendationId { get; set; }
    public string Title { get; set; } = "";
    public string OriginalScene { get; set; } = "";
    public string TargetScene { get; set; } = "";
    public string Adaptation { get; set; } = "";
    /// <summary>What the user wrote for the action and the whole plan when editing the recommendation.</summary>
    public string? Action { get; set; }
    public string? Script { get; set; }
    public string? BackgroundImagePath { get; set; }
    public string? BackgroundImageHash { get; set; }
    public string? VideoHash { get; set; }

    /// <summary>The SHA-256 (lower-case hex) of a file's content.</summary>
    public static string Hash(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }

    /// <summary>
    /// The paragraph added to the video prompt; the labels name the reference video and the
    /// background image as the prompt's materials call them.
    /// </summary>
    public static string Injection(VideoSceneEdit edit, string? videoLabel = null, string? backgroundLabel = null)
    {
        var video = string.IsNullOrWhiteSpace(videoLabel) ? "the reference video" : videoLabel;
        var text = new StringBuilder($"Scene change: replace the original scene of {video}");
        text.Append(string.IsNullOrWhiteSpace(edit.OriginalScene) ? "" : $" ({edit.OriginalScene})");
        text.Append($" with {(string.IsNullOrWhiteSpace(edit.TargetScene) ? "the new scene" : edit.TargetScene)}.");
        if (!string.IsNullOrWhiteSpace(edit.BackgroundImagePath))
            text.Append($" Use {(string.IsNullOrWhiteSpace(backgroundLabel) ? "the background image" : backgroundLabel)} as the new background.");
        if (!string.IsNullOrWhiteSpace(edit.Adaptation)) text.Append(' ').Append(edit.Adaptation.Trim());
        if (!string.IsNullOrWhiteSpace(edit.Action)) text.Append(" Action: ").Append(edit.Action.Trim());
        if (!string.IsNullOrWhiteSpace(edit.Script)) text.Append(" Plan: ").Append(edit.Script.Trim());
        text.Append(" Keep the person, outfit, movements, timing and camera of the reference video unchanged.");
        return text.ToString();
    }

    public VideoSceneEdit Snapshot() => (VideoSceneEdit)MemberwiseClone();

    public VideoWorkflowRecommendationEdit CreateRecommendationEdit() =>
        new(RecommendationId ?? "", Title, Adaptation, TargetScene, Action ?? "", Script ?? "");

    /// <summary>A copy carrying the user's rewrite of this recommendation.</summary>
    public VideoSceneEdit WithRecommendationEdit(VideoWorkflowRecommendationEdit edit)
    {
        var copy = Snapshot();
        copy.Title = edit.Title;
        copy.Adaptation = edit.Summary;
        copy.TargetScene = edit.Scene;
        copy.Action = edit.Action;
        copy.Script = edit.Script;
        return copy;
    }
}
