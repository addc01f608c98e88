using System.Collections.ObjectModel;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.ViewModels;

// What the composer page's bindings read and no other part declares.
public sealed partial class ProductVideoViewModel
{
    /// <summary>The properties below, by the ones they are read from (raised when those change).</summary>
    private static readonly Dictionary<string, string[]> ComposerPageDependents = new()
    {
        [nameof(VideoModeIndex)] = [nameof(VideoModeDescription)],
        [nameof(MaterialPaths)] = [nameof(MaterialSummary)],
        [nameof(BackgroundPath)] = [nameof(BackgroundSummary)],
        [nameof(UseFirstFrame)] = [nameof(CanChooseFirstFrameFace)],
        [nameof(IdentityPhotoPath)] = [nameof(CanChooseFirstFrameFace)],
        // The product images' changes are raised under this name.
        [nameof(CanAddProductImage)] = [nameof(ProductImageCountText)],
        [nameof(HasMoreRailSessions)] = [nameof(RailMoreText)],
    };

    /// <summary>In VideoModeIndex order.</summary>
    public IReadOnlyList<string> VideoModeNames { get; } = ["分镜逐段成片", "整段一次成片"];

    public string VideoModeDescription => VideoModeIndex == 1
        ? "按整个剧本一次生成连贯的视频，分镜图作参考。" : "每张分镜图生成一段，再按顺序接成视频。";

    public string MaterialSummary => MaterialPaths.Count > 0
        ? $"已加 {MaterialPaths.Count}/{MaxMaterials} 份资料" : $"可加 {MaxMaterials} 份资料（选填）";

    public string BackgroundSummary => HasBackground ? "背景：" + Path.GetFileName(BackgroundPath) : "未选背景，场景按剧本";

    /// <summary>In FirstFrameFaceIndex order: the storyboard's person, or the face of <see cref="IdentityPhotoPath"/>.</summary>
    public IReadOnlyList<string> FirstFrameFaceNames { get; } = ["分镜里的人物", "人物照片的脸"];

    /// <summary>The first frame's face is chosen only when the first frame is used and a person photo is there.</summary>
    public bool CanChooseFirstFrameFace => UseFirstFrame && !string.IsNullOrWhiteSpace(IdentityPhotoPath);

    public string ProductImageCountText => $"{ProductImages.Count}/{MaxProductImages} 张产品图";

    public string RailMoreText => $"加载更多（还有 {_sessions.Count - RailSessions.Count} 个）";

    /// <summary>The storyboard's frames as planned, by their captions.</summary>
    public ObservableCollection<string> PlannedCaptions { get; } = [];

    /// <summary>The chosen script's shots, one line each.</summary>
    public ObservableCollection<string> ShotLines { get; } = [];

    /// <summary>Fills the two lists from the project shown (see OnProjectChanged).</summary>
    private void FillComposerPageLists(ProductVideoProjectView? project)
    {
        PlannedCaptions.Clear();
        foreach (var caption in project?.Storyboard?.Captions ?? []) PlannedCaptions.Add(caption);
        ShotLines.Clear();
        foreach (var shot in SelectedScript?.Shots ?? []) ShotLines.Add($"第 {shot.Index} 镜 · {shot.Seconds} 秒：{shot.VisualCn}");
    }
}
