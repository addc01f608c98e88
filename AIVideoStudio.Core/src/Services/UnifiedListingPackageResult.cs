namespace AIVideoStudio.Core.Services;

/// <summary>A listing package on disk: its folder, how many images it holds and what the listing workbench will still ask for.</summary>
public sealed record UnifiedListingPackageResult(string Root, int ImageCount, IReadOnlyList<string> Missing);
