/*
 * Checks a script edit before it is saved and throws ArgumentException naming the first rule
 * broken: the title is not blank, there are one to nine shots, each shot is two to eight seconds
 * long with a visual written, and the shot seconds add up exactly to the video duration.
 */
namespace AIVideoStudio.Core.Services;

/// <summary>What an edited script must be before it is saved.</summary>
public static class ProductVideoScriptRules
{
    public const int MaxShots = 9;
    public const int MinShotSeconds = 2;
    public const int MaxShotSeconds = 8;

    /// <summary>Throws with the reason when <paramref name="edit"/> cannot be saved.</summary>
    public static void ValidateEdit(ProductVideoScriptEdit edit)
    {
        if (string.IsNullOrWhiteSpace(edit.Title)) throw new ArgumentException("剧本标题不能为空。");
        if (edit.Shots.Count is 0 or > MaxShots) throw new ArgumentException($"剧本要有 1–{MaxShots} 个镜头。");
        foreach (var shot in edit.Shots)
        {
            if (shot.Seconds is < MinShotSeconds or > MaxShotSeconds)
                throw new ArgumentException($"第 {shot.Index} 镜的秒数要在 {MinShotSeconds}–{MaxShotSeconds} 秒之间。");
            if (string.IsNullOrWhiteSpace(shot.VisualCn)) throw new ArgumentException($"第 {shot.Index} 镜还没写画面。");
        }
        // For a 15-second video, shots of 5, 5 and 5 pass, but shots of 5, 5 and 4 add up to 14
        // and fail.
        var total = edit.Shots.Sum(shot => shot.Seconds);
        if (total != edit.DurationSeconds)
            throw new ArgumentException($"镜头共 {total} 秒，要正好等于视频时长 {edit.DurationSeconds} 秒。");
    }
}
