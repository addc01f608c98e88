using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

// What the garment, style, model and Qianchuan pages bring into the workspace.
public partial class ComposerViewModel
{
    /// <summary>The image an imported outfit's grouped product images belong to.</summary>
    [ObservableProperty] private string? _groupedOutfitAnchorPath;

    /// <summary>
    /// The catalog product the images come from; <paramref name="anchorPath"/> is the image it
    /// was imported with, and <paramref name="groupedOutfit"/> whether that image is a grouped outfit.
    /// </summary>
    public void SetCatalogSource(CatalogGenerationSource? source, string? anchorPath, bool groupedOutfit)
    {
        CurrentCatalogSource = source;
        GroupedOutfitAnchorPath = anchorPath;
        HasImportedOutfit = groupedOutfit;
    }

    /// <summary>A look board as the only outfit image: for a photo, or for a single-outfit video.</summary>
    public void ImportLookBoard(string path, bool photo)
    {
        ResetImportedOutfit();
        IsImageMode = photo;
        if (photo) ImageIdentityModeIndex = 0;
        else
        {
            VideoPresentationIndex = 0;
            VideoIdentityIndex = 0;
        }
        SetImagePathsDetailed([path]);
        IsLookBoardTarget = true;
    }

    /// <summary>A model wearing an outfit collage from the library: the model as outfit image, the collage as the product.</summary>
    public void ImportOutfitMaterials(string modelPath, string outfitPath, bool photo = true)
    {
        ResetImportedOutfit();
        IsImageMode = photo;
        SetImagePathsDetailed([modelPath]);
        AppendProductImagePathsDetailed([outfitPath]);
        IsCompleteOutfitTarget = true;
        HasImportedOutfit = true;
        GroupedOutfitAnchorPath = outfitPath;
    }

    /// <summary>A white-background outfit board with no model yet: it is what is worn, the person is picked later.</summary>
    public void ImportWhiteBoardAsStyling(string boardPath, bool photo)
    {
        ResetImportedOutfit();
        IsImageMode = photo;
        AppendProductImagePathsDetailed([boardPath]);
        IsWhiteBoardTarget = true;
    }

    /// <summary>A white-background model from the garment library as the video's outfit image.</summary>
    public void ImportOutfitVideoModel(string modelPath)
    {
        ResetImportedOutfit();
        IsImageMode = false;
        IsLongVideoWorkspace = false;
        SetImagePathsDetailed([modelPath]);
    }

    /// <summary>One styling piece added to the product images of the photo or the video.</summary>
    public void ImportStylingMaterial(string imagePath, bool photo)
    {
        IsImageMode = photo;
        AppendProductImagePathsDetailed([imagePath]);
    }

    private void ResetImportedOutfit()
    {
        ClearPhotoBatch();
        ClearVideoBatch();
        ClearProductImages();
        IsCompleteOutfitTarget = false;
        IsLookBoardTarget = false;
        IsWhiteBoardTarget = false;
        HasImportedOutfit = false;
        GroupedOutfitAnchorPath = null;
    }
}
