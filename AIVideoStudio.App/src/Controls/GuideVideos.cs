/*
 * Holds the fixed list of guide videos, one per task flow. Each entry carries an id, a title, a
 * one-line summary, a ready-to-display duration text and a remote video URL.
 */
namespace AIVideoStudio.App.Controls;
// 操作视频素材表：每条任务一段操作视频，按链接在线播放。
public static class GuideVideos
{
    /// <summary>
    /// Entries keep the order written here. Duration is plain display text rather than a TimeSpan,
    /// so it is shown exactly as written.
    /// </summary>
    public static readonly IReadOnlyList<GuideVideo> All = new GuideVideo[]
    {
        new("bianzhuang", "换人任务 · 上身变装 + 搭配", "上传穿搭主图 → 添加搭配 → 指定人物 → 选参考视频 → 生成", "49 秒", "https://videos.studio.example/assets/video/guide-bianzhuang-v2.mp4"),
        new("ootd-advanced", "上身变装 OOTD · 高级版", "整套 OOTD 主图 + 多选搭配，人物沿用 01，不用再单独指定脸", "41 秒", "https://videos.studio.example/assets/video/guide-ootd-advanced-v2.mp4"),
        new("multi-look", "多套合集 · 4 套穿搭", "一次选 4 套，按图片顺序分段展示，顺序可在 02 调整", "44 秒", "https://videos.studio.example/assets/video/guide-multi-look-v2.mp4"),
        new("multi-person", "多人同框 · 两位人物", "每位人物各一张图 → 选两人同框的参考视频 → 人物数量要和参考一致", "38 秒", "https://videos.studio.example/assets/video/guide-multi-person-v1.mp4"),
        new("batch-photo", "拍照片 · 从商品库批量拍", "商品库批量选色 → 准备拍照 → 人物 / 风格 → 确认张数与费用", "1 分 48 秒", "https://videos.studio.example/assets/video/guide-batch-photo-v1.mp4")
    };
}

/// <summary>
/// Url must be an absolute URI string, or the guide dialog reports the video address as invalid.
/// </summary>
public sealed record GuideVideo(string Id, string Title, string Summary, string Duration, string Url);
