using System.Collections.ObjectModel;
using SkiaSharp;

namespace AIVideoStudio.App.ViewModels;

// The picked images: the outfit images (a primary one and extras), the product images, the
// photography references and the photo backgrounds.
public partial class ComposerViewModel
{
    /// <summary>The most outfit and product images one generation takes as references.</summary>
    public const int InputImageLimit = 10;
    private const int StyleReferenceLimit = 20;
    private const int PhotoBackgroundLimit = 8;
    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".bmp", ".webp"];

    /// <summary>Picked files that look like images, and one line about those that don't.</summary>
    public sealed record ImageScreening(IReadOnlyList<string> Accepted, string ProblemText);

    /// <summary>How many images a list took, how many did not fit, and which files could not be read.</summary>
    public sealed partial record ImageAppendResult(int Accepted, int DroppedByLimit, IReadOnlyList<string> Unreadable);

    public MediaAssetViewModel Image { get; } = new();
    public ObservableCollection<ExtraImageSlot> ExtraImages { get; } = [];
    /// <summary>The primary image, the extras and, while there is room, an add tile.</summary>
    public ObservableCollection<ExtraImageSlot> ImageTiles { get; } = [];
    public ObservableCollection<LocalImageItem> ProductImages { get; } = [];
    public ObservableCollection<LocalImageItem> StyleReferenceImages { get; } = [];
    /// <summary>The photo backgrounds and, while there is room, an add tile.</summary>
    public ObservableCollection<LocalImageItem> PhotoBackgroundTiles { get; } = [];

    /// <summary>The outfit images in order, the primary one first.</summary>
    public IReadOnlyList<string> AllImagePaths =>
        new[] { Image.Path }.Concat(ExtraImages.Select(slot => slot.Asset.Path))
            .Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path)).Select(path => path!).ToList();

    public IReadOnlyList<string> ProductImagePaths => ProductImages.Select(item => item.Path!).ToList();
    public IReadOnlyList<string> StyleReferenceImagePaths => StyleReferenceImages.Select(item => item.Path!).ToList();
    public IReadOnlyList<string> PhotoBackgroundPaths =>
        PhotoBackgroundTiles.Where(item => !item.IsAddPlaceholder).Select(item => item.Path!).ToList();

    public int ImageCount => AllImagePaths.Count + ProductImages.Count;
    /// <summary>How many outfit images a catalog pick may bring when it replaces the current ones.</summary>
    public int CatalogReferenceCapacity => Math.Max(0, InputImageLimit - ProductImages.Count);
    public string ImageCountText => $"{ImageCount}/{InputImageLimit} 张";
    public string ProductImageCountText => $"{ProductImages.Count} 张产品图";
    public bool HasStyleReferenceImages => StyleReferenceImages.Count > 0;
    public string StyleReferenceImageCountText => $"{StyleReferenceImages.Count}/{StyleReferenceLimit} 张参考模特图";
    public bool HasPhotoBackground => PhotoBackgroundPaths.Count > 0;
    public bool AllExtraImagesReady => ExtraImages.All(slot => slot.HasFile && !slot.HasProblem);

    /// <summary>The picked files that exist and have an image extension, each once.</summary>
    public static ImageScreening ScreenImagePaths(IEnumerable<string> paths)
    {
        var accepted = new List<string>();
        var missing = new List<string>();
        var notImages = new List<string>();
        foreach (var path in paths.Where(path => !string.IsNullOrWhiteSpace(path)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!File.Exists(path)) missing.Add(Path.GetFileName(path));
            else if (!ImageExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase)) notImages.Add(Path.GetFileName(path));
            else accepted.Add(path);
        }
        var problems = new List<string>();
        if (notImages.Count > 0) problems.Add("不是图片（jpg/png/bmp/webp）：" + string.Join("、", notImages));
        if (missing.Count > 0) problems.Add("文件不存在：" + string.Join("、", missing));
        return new ImageScreening(accepted, string.Join("；", problems));
    }

    /// <summary>A status line after a pick, with what the submission still needs when something is missing.</summary>
    public string DescribeImagePick(string message) =>
        ReadinessProblem() is { } problem ? $"{message} 还需：{problem}" : message;

    // ---- Outfit images ----

    public void SetImagePath(string? path) => Assign(Image, path);

    /// <summary>Replaces the outfit images with <paramref name="paths"/>.</summary>
    public ImageAppendResult SetImagePathsDetailed(IEnumerable<string> paths)
    {
        ClearOutfitImages();
        return AppendImagePathsDetailed(paths);
    }

    public void ReplaceImagePaths(IEnumerable<string> paths) => SetImagePathsDetailed(paths);

    /// <summary>Adds the images that are new, readable and still fit; the first fills an empty primary image.</summary>
    public ImageAppendResult AppendImagePathsDetailed(IEnumerable<string> paths) =>
        Append(paths, AllImagePaths, () => InputImageLimit - ImageCount, path =>
        {
            if (!Image.HasFile) Assign(Image, path);
            else AddSlot(path);
        });

    public IReadOnlyList<string> CurrentImagePathsSnapshot() => AllImagePaths.ToList();

    /// <summary>An empty extra slot for the caller to fill; null when the images are full.</summary>
    public ExtraImageSlot? AddImageSlot() => ImageCount + ExtraImages.Count(slot => !slot.HasFile) >= InputImageLimit ? null : AddSlot(null);

    public void RemoveImageSlot(ExtraImageSlot slot)
    {
        if (ExtraImages.Remove(slot)) OnImagesChanged();
    }

    /// <summary>Removes the primary image; the first extra image takes its place.</summary>
    public void RemovePrimaryImage()
    {
        var next = ExtraImages.FirstOrDefault(slot => slot.HasFile);
        if (next is not null) ExtraImages.Remove(next);
        Assign(Image, next?.Path);
        OnImagesChanged();
    }

    /// <summary>Moves an image <paramref name="delta"/> places along the order the prompt assigns them in.</summary>
    public void MoveImageSlot(ExtraImageSlot slot, int delta)
    {
        var paths = AllImagePaths.ToList();
        var from = paths.IndexOf(slot.Path);
        var to = from + delta;
        if (from < 0 || to < 0 || to >= paths.Count) return;
        (paths[from], paths[to]) = (paths[to], paths[from]);
        ReplaceImagePaths(paths);
    }

    private ExtraImageSlot AddSlot(string? path)
    {
        var slot = new ExtraImageSlot(new MediaAssetViewModel());
        ObserveAsset(slot.Asset);
        Assign(slot.Asset, path);
        ExtraImages.Add(slot);
        OnImagesChanged();
        return slot;
    }

    private void ClearOutfitImages()
    {
        ExtraImages.Clear();
        Assign(Image, null);
        OnImagesChanged();
    }

    /// <summary>A new file for an asset: what was read from the old one no longer holds.</summary>
    private static void Assign(MediaAssetViewModel asset, string? path)
    {
        asset.Errors = "";
        asset.Info = null;
        asset.Path = string.IsNullOrWhiteSpace(path) ? null : path;
    }

    private void ObserveAsset(MediaAssetViewModel asset) => asset.PropertyChanged += (_, _) => OnImagesChanged();

    private void OnImagesChanged()
    {
        RebuildImageTiles();
        OnPropertyChanged(nameof(AllImagePaths));
        OnPropertyChanged(nameof(ImageCount));
        OnPropertyChanged(nameof(ImageCountText));
        OnPropertyChanged(nameof(AllExtraImagesReady));
        OnPropertyChanged(nameof(VideoSources));
        OnPropertyChanged(nameof(VideoSourcePreviewPath));
        OnPropertyChanged(nameof(ImageOutfitIdentityChoices));
        OnPropertyChanged(nameof(VideoIdentityPreviewPath));
        RefreshReadiness();
    }

    private void RebuildImageTiles()
    {
        ImageTiles.Clear();
        ImageTiles.Add(PrimaryTile);
        foreach (var slot in ExtraImages) ImageTiles.Add(slot);
        if (Image.HasFile && ImageCount < InputImageLimit) ImageTiles.Add(AddTile);
    }

    private ExtraImageSlot PrimaryTile => _primaryTile ??= new ExtraImageSlot(Image, isPrimary: true);
    private ExtraImageSlot AddTile => _addTile ??= new ExtraImageSlot(new MediaAssetViewModel(), isAddPlaceholder: true);
    private ExtraImageSlot? _primaryTile;
    private ExtraImageSlot? _addTile;

    // ---- Product images ----

    public ImageAppendResult AppendProductImagePathsDetailed(IEnumerable<string> paths)
    {
        var result = Append(paths, ProductImagePaths, () => InputImageLimit - ImageCount, path => ProductImages.Add(new LocalImageItem(path)));
        OnProductImagesChanged();
        return result;
    }

    public void RemoveProductImage(LocalImageItem image)
    {
        if (ProductImages.Remove(image)) OnProductImagesChanged();
    }

    public void ClearProductImages()
    {
        ProductImages.Clear();
        OnProductImagesChanged();
    }

    private void OnProductImagesChanged()
    {
        OnPropertyChanged(nameof(ProductImagePaths));
        OnPropertyChanged(nameof(ProductImageCountText));
        OnPropertyChanged(nameof(ImageCount));
        OnPropertyChanged(nameof(ImageCountText));
        RebuildImageTiles();
        RefreshReadiness();
    }

    // ---- Photography references ----

    public ImageAppendResult AppendStyleReferenceImagePathsDetailed(IEnumerable<string> paths)
    {
        var result = Append(paths, StyleReferenceImagePaths, () => StyleReferenceLimit - StyleReferenceImages.Count,
            path => StyleReferenceImages.Add(new LocalImageItem(path)));
        OnStyleReferencesChanged();
        return result;
    }

    /// <summary>Removes one reference; removing a style's last reference leaves the style too.</summary>
    public void RemoveStyleReferenceImage(LocalImageItem image)
    {
        if (!StyleReferenceImages.Remove(image)) return;
        if (StyleReferenceImages.Count == 0) ClearPhotoStyle();
        OnStyleReferencesChanged();
    }

    /// <summary>Clears the photography references, and with them the style they came from.</summary>
    public void ClearStyleReferenceImages()
    {
        StyleReferenceImages.Clear();
        ClearPhotoStyle();
        OnStyleReferencesChanged();
    }

    private void OnStyleReferencesChanged()
    {
        OnPropertyChanged(nameof(StyleReferenceImagePaths));
        OnPropertyChanged(nameof(HasStyleReferenceImages));
        OnPropertyChanged(nameof(StyleReferenceImageCountText));
        RefreshReadiness();
    }

    // ---- Photo backgrounds ----

    public ImageAppendResult AppendPhotoBackgroundPathsDetailed(IEnumerable<string> paths)
    {
        var kept = PhotoBackgroundPaths.ToList();
        var result = Append(paths, kept, () => PhotoBackgroundLimit - kept.Count, kept.Add);
        SetPhotoBackgroundPaths(kept);
        return result;
    }

    public void SetPhotoBackgroundPaths(IEnumerable<string> paths)
    {
        var kept = paths.Take(PhotoBackgroundLimit).ToList();
        PhotoBackgroundTiles.Clear();
        foreach (var path in kept) PhotoBackgroundTiles.Add(new LocalImageItem(path));
        RebuildPhotoBackgroundTiles();
        OnPropertyChanged(nameof(PhotoBackgroundPaths));
        OnPropertyChanged(nameof(HasPhotoBackground));
    }

    public void RemovePhotoBackground(LocalImageItem item) => SetPhotoBackgroundPaths(PhotoBackgroundPaths.Where(path => path != item.Path));

    public void ClearPhotoBackgrounds() => SetPhotoBackgroundPaths([]);

    private void RebuildPhotoBackgroundTiles()
    {
        if (PhotoBackgroundTiles.LastOrDefault() is { IsAddPlaceholder: true } last) PhotoBackgroundTiles.Remove(last);
        if (PhotoBackgroundTiles.Count < PhotoBackgroundLimit) PhotoBackgroundTiles.Add(LocalImageItem.AddPlaceholder());
    }

    /// <summary>
    /// Adds each path that the list does not hold yet, that can be decoded and that fits in the
    /// room left; counts what was dropped for room and lists what could not be read.
    /// </summary>
    private static ImageAppendResult Append(IEnumerable<string> paths, IReadOnlyList<string> existing, Func<int> room, Action<string> add)
    {
        var taken = new HashSet<string>(existing, StringComparer.OrdinalIgnoreCase);
        int accepted = 0, dropped = 0;
        var unreadable = new List<string>();
        foreach (var path in paths.Where(path => !string.IsNullOrWhiteSpace(path)))
        {
            if (!taken.Add(path)) continue;
            if (!IsReadableImage(path)) unreadable.Add(Path.GetFileName(path));
            else if (room() <= 0) dropped++;
            else
            {
                add(path);
                accepted++;
            }
        }
        return new ImageAppendResult(accepted, dropped, unreadable);
    }

    private static bool IsReadableImage(string path)
    {
        if (!File.Exists(path)) return false;
        using var codec = SKCodec.Create(path);
        return codec is not null;
    }
}
