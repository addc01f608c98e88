using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// A picked image or video of the composer: its file, what a probe read from it, and what keeps it
/// from being used (empty when nothing does).
/// </summary>
public sealed partial class MediaAssetViewModel : ObservableObject
{
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasFile), nameof(IsValid))] private string? _path;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Metadata))] private MediaInfo? _info;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasErrors), nameof(IsValid))] private string _errors = "";

    public MediaInfo? Metadata => Info;
    public bool HasFile => File.Exists(Path);
    public bool HasErrors => Errors.Length > 0;
    public bool IsValid => HasFile && !HasErrors;
}
