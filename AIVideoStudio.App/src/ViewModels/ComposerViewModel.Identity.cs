using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

// Who appears: the person of the outfit images, a picked model (the appearance image), the
// photography reference's person or a random model; and for a rerun, the random model it had.
public partial class ComposerViewModel
{
    /// <summary>The picked model's identity image: it sets the face and hair only, never the clothes.</summary>
    public MediaAssetViewModel AppearanceImage { get; } = new();

    public bool HasAppearanceImage => AppearanceImage.HasFile;
    public string? AppearanceModelName { get; private set; }
    /// <summary>FEMALE, MALE or KIDS as the model library gives it; null for an uploaded image.</summary>
    public string? AppearanceModelGender { get; private set; }
    /// <summary>The appearance image is a look (a model with makeup and hair) picked from the library.</summary>
    public bool IsIdentityLookActive { get; private set; }

    /// <summary>0 the outfit images' person, 1 the picked model, 2 the photography reference's person, 3 a random model.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ImageIdentitySummary), nameof(ImageIdentityPreviewPath), nameof(AppearanceInputEnabled))]
    private int _imageIdentityModeIndex;

    /// <summary>Which outfit image's person a photo keeps when the outfit images show several.</summary>
    [ObservableProperty] private int _imageOutfitIdentityIndex;
    /// <summary>0 follows the product, 1 female, 2 male.</summary>
    [ObservableProperty] private int _randomIdentityGenderIndex;

    public bool AppearanceInputEnabled => IsImageMode ? ImageIdentityModeIndex == 1 : VideoUsesSpecifiedModel;
    public string? ImageIdentityPreviewPath => ImageIdentityModeIndex == 1 && HasAppearanceImage ? AppearanceImage.Path : null;

    public IReadOnlyList<ModelPhotoIdentityChoice> ImageOutfitIdentityChoices =>
        AllImagePaths.Select((path, index) => new ModelPhotoIdentityChoice($"第 {index + 1} 张的人物", path)).ToList();

    public string ImageIdentitySummary => ImageIdentityModeIndex switch
    {
        1 when HasAppearanceImage => AppearanceModelName ?? Path.GetFileNameWithoutExtension(AppearanceImage.Path) ?? "指定模特",
        1 => "未选择模特",
        2 => "跟随摄影参考人物",
        3 => RandomIdentityGenderIndex switch { 1 => "随机女模特", 2 => "随机男模特", _ => "随机模特" },
        _ => "使用上传图里的人物",
    };

    partial void OnImageIdentityModeIndexChanged(int value) => RefreshReadiness();

    partial void OnRandomIdentityGenderIndexChanged(int value) => OnPropertyChanged(nameof(ImageIdentitySummary));

    public void SetAppearanceImagePath(string? path, string? name = null, string? gender = null)
    {
        AppearanceModelName = string.IsNullOrWhiteSpace(name) ? null : name;
        AppearanceModelGender = string.IsNullOrWhiteSpace(gender) ? null : gender;
        Assign(AppearanceImage, path);
        OnAppearanceChanged();
    }

    public void ClearAppearanceImage() => SetAppearanceImagePath(null);

    /// <summary>Back to the outfit images' person: the picked model and the look are dropped.</summary>
    public void ClearSpecifiedIdentity()
    {
        ClearAppearanceImage();
        IsIdentityLookActive = false;
        ImageIdentityModeIndex = 0;
        if (VideoIdentityIndex == 1) VideoIdentityIndex = 0;
    }

    public void SetIdentityLookActive(bool active) => IsIdentityLookActive = active;

    private void OnAppearanceChanged()
    {
        OnPropertyChanged(nameof(AppearanceImage));
        OnPropertyChanged(nameof(HasAppearanceImage));
        OnPropertyChanged(nameof(AppearanceModelGender));
        OnPropertyChanged(nameof(ImageIdentitySummary));
        OnPropertyChanged(nameof(ImageIdentityPreviewPath));
        OnPropertyChanged(nameof(VideoIdentityPreviewPath));
        RefreshReadiness();
    }

    // ---- Random model of a rerun ----

    /// <summary>The random model of the job being rerun, so the rerun shoots the same person.</summary>
    public bool HasRerunRandomIdentity => !string.IsNullOrWhiteSpace(RerunRandomIdentitySeed);
    public string? RerunRandomIdentitySeed { get; private set; }
    public string? RerunRandomIdentityGender { get; private set; }
    public string RerunRandomIdentityProfile { get; private set; } = "";
    public string RerunRandomIdentitySummary { get; private set; } = "";

    private void SetRerunRandomIdentity(string? seed, string? gender, string profile, string summary)
    {
        RerunRandomIdentitySeed = string.IsNullOrWhiteSpace(seed) ? null : seed;
        RerunRandomIdentityGender = string.IsNullOrWhiteSpace(gender) ? null : gender;
        RerunRandomIdentityProfile = profile;
        RerunRandomIdentitySummary = summary;
        OnPropertyChanged(nameof(HasRerunRandomIdentity));
    }

    /// <summary>Where the photo's person comes from, as jobs record it.</summary>
    private ModelPhotoIdentitySource ImageIdentitySource => ImageIdentityModeIndex switch
    {
        1 => IsIdentityLookActive ? ModelPhotoIdentitySource.LookBoard : ModelPhotoIdentitySource.Specified,
        2 => ModelPhotoIdentitySource.PhotographyReference,
        3 => ModelPhotoIdentitySource.Random,
        _ => ModelPhotoIdentitySource.Outfit,
    };
}
