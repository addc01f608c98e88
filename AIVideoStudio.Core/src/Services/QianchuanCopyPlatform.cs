namespace AIVideoStudio.Core.Services;

/// <summary>Candidate titles and one body text for one platform.</summary>
public sealed record QianchuanCopyPlatform(IReadOnlyList<string> Titles, string Body);
