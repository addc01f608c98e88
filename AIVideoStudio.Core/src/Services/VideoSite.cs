namespace AIVideoStudio.Core.Services;

/// <summary>The short-video site a share link belongs to.</summary>
public enum VideoSite
{
    Douyin,
    TikTok,
}
