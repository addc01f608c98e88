namespace AIVideoStudio.Core.Services;

/// <summary>The fixed part of every OOTD video prompt.</summary>
public static class OotdPromptComposer
{
    /// <summary>The runway brief that goes before the look's own prompt.</summary>
    public static string SelectedRunwayAppend() =>
        "OOTD 走秀短视频，竖屏 9:16，手机实拍质感：同一位模特、同一套造型贯穿全片；"
        + "服装的颜色、图案、版型和细节严格以参考图为准；步态自然、节奏干脆；"
        + "画面里不出现字幕、贴纸、水印、平台 UI 或第二个人。";
}
