using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>A file saved in the downloads folder, as the video download page lists it.</summary>
public sealed partial class DownloadedAssetViewModel : ObservableObject
{
    private DownloadedAssetViewModel(FileInfo file)
    {
        Path = file.FullName;
        FileName = file.Name;
        Saved = file.LastWriteTime;
        Bytes = file.Length;
    }

    public string Path { get; }
    public string FileName { get; }
    public DateTime Saved { get; }
    public long Bytes { get; }

    /// <summary>Filled in later, once a frame has been taken from the video.</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasThumbnail))] private string? _thumbnailPath;

    public bool HasThumbnail => !string.IsNullOrEmpty(ThumbnailPath);
    public string DisplayName => System.IO.Path.GetFileNameWithoutExtension(FileName);
    public string MetaLine => $"{Saved:yyyy-MM-dd HH:mm} · {Bytes / 1048576d:F1} MB";
    public string FullSummary => $"{FileName}\n{MetaLine}\n{Path}";
    public bool LooksLikeVideo => System.IO.Path.GetExtension(FileName).ToLowerInvariant() is ".mp4" or ".mov" or ".webm" or ".mkv" or ".avi" or ".flv";

    /// <summary>
    /// Every finished file of the downloads folder, newest first (a download is written under a
    /// ".part" name until it is complete); none when the folder doesn't exist yet.
    /// </summary>
    public static IReadOnlyList<DownloadedAssetViewModel> LoadAll()
    {
        var folder = new DirectoryInfo(AppPaths.DownloadsDirectory);
        if (!folder.Exists) return [];
        return folder.EnumerateFiles().Where(file => file.Extension != ".part")
            .OrderByDescending(file => file.LastWriteTimeUtc).Select(file => new DownloadedAssetViewModel(file)).ToList();
    }
}
