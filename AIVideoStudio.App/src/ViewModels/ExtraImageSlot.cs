using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// One tile of the composer's outfit images: the primary image, an extra image, or the trailing
/// add tile. Its problem text is what keeps the picked file from being used.
/// </summary>
public sealed partial class ExtraImageSlot : ObservableObject
{
    public ExtraImageSlot(MediaAssetViewModel asset, bool isPrimary = false, bool isAddPlaceholder = false)
    {
        Asset = asset;
        IsPrimary = isPrimary;
        IsAddPlaceholder = isAddPlaceholder;
        asset.PropertyChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(Path));
            OnPropertyChanged(nameof(HasFile));
            OnPropertyChanged(nameof(ShowsAddTile));
            OnPropertyChanged(nameof(Message));
            OnPropertyChanged(nameof(HasProblem));
        };
    }

    public MediaAssetViewModel Asset { get; }
    public bool IsPrimary { get; }
    public bool IsAddPlaceholder { get; }
    public string Path => Asset.Path ?? "";
    public bool HasFile => Asset.HasFile;
    /// <summary>An extra slot that was added but has no file yet still shows as an add tile.</summary>
    public bool ShowsAddTile => !IsPrimary && !IsAddPlaceholder && !HasFile;
    public string Message => Asset.Errors;
    public bool HasProblem => Asset.HasErrors;
}
