namespace AIVideoStudio.Core.Services;

/// <summary>The background-music states a video project shows as its BGM status text; empty means none is set.</summary>
public static class BgmStatus
{
    public const string None = "";
    public const string Ready = "BGM 已就绪";
    public const string Failed = "BGM 处理失败";
}
