namespace AIVideoStudio.Core.Services;

/// <summary>Ad copy written for a product, for Xiaohongshu and for Douyin.</summary>
public sealed record QianchuanCopy(QianchuanCopyPlatform Xiaohongshu, QianchuanCopyPlatform Douyin);
