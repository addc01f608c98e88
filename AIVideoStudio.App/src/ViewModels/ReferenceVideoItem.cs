using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// A reference video of the compilation list: the file the user picked and the prepared copy that
/// is uploaded (cut to length and re-encoded when needed).
/// </summary>
public sealed partial class ReferenceVideoItem : ObservableObject
{
    public ReferenceVideoItem(string sourcePath, ReferenceVideoPreparation.Prepared prepared, bool wasTrimmed)
    {
        SourcePath = sourcePath;
        Prepared = prepared;
        WasTrimmed = wasTrimmed;
        var info = MediaProbe.Probe(prepared.Path);
        Width = info.Width;
        Height = info.Height;
    }

    public string SourcePath { get; }
    public ReferenceVideoPreparation.Prepared Prepared { get; }
    public bool WasTrimmed { get; }
    /// <summary>The name the video batch plan knows the video by.</summary>
    public string Id => System.IO.Path.GetFileName(Path);
    public string Path => Prepared.Path;
    public string FileName => System.IO.Path.GetFileName(SourcePath);
    public int Width { get; }
    public int Height { get; }
    public double DurationSeconds => Prepared.DurationSeconds;
    public string DurationLabel => MediaFileProbe.FormatDuration(TimeSpan.FromSeconds(DurationSeconds));
    /// <summary>Thumbnails are 120 wide at the video's own aspect; square when it is unknown.</summary>
    public double ThumbnailHeight => Width > 0 && Height > 0 ? Math.Round(120.0 * Height / Width) : 120;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasThumbnail))] private string? _thumbnailPath;
    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private int _index;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasStatus))] private string _statusLabel = "";

    public bool HasThumbnail => !string.IsNullOrWhiteSpace(ThumbnailPath) && File.Exists(ThumbnailPath);
    public bool HasStatus => StatusLabel.Length > 0;
}
