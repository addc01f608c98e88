/*
 * Handles the studio page's material images, identity state and the shoot entry point. Picking,
 * dropping, removing or clearing materials updates `_vm` and clears `_materialFingerprint` so that
 * `RefreshAll` rebuilds the tile grid. The stage image is then redrawn and an identity resolve is
 * scheduled. A shoot goes through `ShootWithContractAsync`, which holds `_prepareInFlight` raised
 * around the core work and lowers it in a finally block. `ObserveGuidance` reports guide keys:
 * identity counts as ready only while the current files still match the fingerprint that
 * `RecordGuidanceMaterialIdentity` stored when a face was found.
 */
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System.Security.Cryptography;
using Windows.Foundation;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// 风格拍摄场 (StudioPage): 素材、身份与风格选择，驱动 <see cref="ComposerViewModel"/> 出图。
/// </summary>
public sealed partial class StudioPage : Page
{
    /// <summary>Most material images the studio accepts.</summary>
    private const int StudioMaterialLimit = 7;

    /// <summary>
    /// Fingerprint of the material set last confirmed to show a face, or null. `ObserveGuidance`
    /// compares it with a freshly computed fingerprint, so any change to a path, size or write time
    /// withdraws the confirmation.
    /// </summary>
    private string? _guideConfirmedFaceMaterials;

    private List<LibraryModel> _publicModels = new();

    /// <summary>True while the identity planner is working.</summary>
    private bool _identityBusy;

    private string? _autoModelName;
    private string? _identityMessage;

    private LibraryModel? _identityModel;

    private ModelGroomingPreview? _identityLookPreview;

    private bool _identityPinned;

    private bool _identityFallbackModel;

    /// <summary>Whether the current materials show a face; <c>null</c> until decided.</summary>
    private bool? _materialsHaveFace;

    private string? _resolvedOutfitIdentity;

    private string? _identitySixViewPath;

    private bool _identityChoiceMade;

    private CancellationTokenSource? _identityResolveCts;
    private CancellationTokenSource? _applyCts;

    private const int StylePageSize = 12;
    private int _styleOffset;
    private bool _styleHasMore;
    private bool _styleLoadingMore;
    private CancellationTokenSource? _styleMoreCts;
    private ScrollViewer? _styleScroller;
    private bool _styleMakeupAvailable;

    private readonly ComposerViewModel _vm;

    private CancellationTokenSource? _stageLoad;
    private CancellationTokenSource? _styleLoad;
    private JobItemViewModel? _job;
    private int _resultIndex;
    private bool _stageDragging;
    private bool _stageHorizontal;
    private uint _stagePointerId;
    private Point _stageDragStart;
    private double _stageDragX;
    private const double SwipeThreshold = 48d;
    private const double SwipeMaxOffset = 110d;

    // Shoot: the end of the async work always drops the preparing state from the UI,
    // so the shoot control cannot stay stuck on 正在拍摄 once the work bails out.
    private async Task ShootWithContractAsync(StudioStyleTile[] selected)
    {
        // Both guards return before `_prepareInFlight` is raised, so a press that is turned away
        // never reaches the finally block and never changes the counter.
        if (IsWorking || _vm.IsSubmitting)
        {
            return;
        }

        // A selected photo batch blocks the shoot outright; the message goes both to the page's
        // style status and to the app status bar.
        if (_vm.HasPhotoBatch)
        {
            const string Msg = "当前有批量任务已选；风格拍摄场只处理单款，不会使用批量任务。请回到「拍照片」页用「选择风格（按风格拍摄）」批量生成，或先退出批量。";
            SetStyleStatus(Msg);
            App.ViewModel.StatusBar = Msg;
            Logger.Write("风格拍摄场：检测到批量任务仍处于选中状态，已拦截，避免误用单款素材。");
            return;
        }

        // Cleared before each shoot so the core starts without an outfit identity left over from
        // an earlier run.
        _resolvedOutfitIdentity = null;
        // Mark busy for the whole method so the shutter cannot be double-hit.
        _prepareInFlight++;
        // The start time and timer drive the elapsed display, and `RefreshAll` runs after the
        // increment so the preparing state shows at once.
        _workingSince = DateTimeOffset.Now;
        _elapsedTimer.Start();
        RefreshAll();
        try
        {
            await ShootWithContractCoreAsync(selected);
        }
        finally
        {
            // Every bail-out and the post-submit cleanup pass through here, so the 正在准备…
            // button/track cannot outlive the submission regardless of which branch returned.
            _prepareInFlight = Math.Max(0, _prepareInFlight - 1);
            // The timer keeps running while other work still counts as `IsWorking`, and stops only
            // once nothing remains.
            if (!IsWorking)
            {
                _elapsedTimer.Stop();
            }
            RefreshAll();
        }
    }

    /// <summary>
    /// Copies exactly the listed fields from `source` onto `target` in place; any field not listed
    /// keeps the value `target` already had.
    /// </summary>
    private static void ApplyPreparedJob(JobRecord target, JobRecord source)
    {
        target.Title = source.Title;
        target.CatalogSource = source.CatalogSource;
        target.PhotoStyleReference = source.PhotoStyleReference;
        target.TaskKind = source.TaskKind;
        target.ImageIdentitySource = source.ImageIdentitySource;
        target.ImageOutfitIdentityIndex = source.ImageOutfitIdentityIndex;
        target.ImageGenerationCount = source.ImageGenerationCount;
        target.ImageOutputDirectory = source.ImageOutputDirectory;
        target.WorkDirectory = source.WorkDirectory;
        target.Status = source.Status;
        target.StatusDetail = source.StatusDetail;
        target.AspectRatioOverride = source.AspectRatioOverride;
        target.ImageResolution = source.ImageResolution;
        target.ImageGenerationContractVersion = source.ImageGenerationContractVersion;
        target.PhotoCaptureMode = source.PhotoCaptureMode;
        target.PhotoFinish = source.PhotoFinish;
        target.StyleToneTargetPath = source.StyleToneTargetPath;
        target.ClientShoot = source.ClientShoot;
    }

    /// <summary>
    /// Picks a direction in priority order: a library style first, then a reference with a style
    /// brief, and otherwise a catalog direction built from the tile name alone.
    /// </summary>
    private CreativeDirection CreativeDirectionFor(StudioStyleTile tile)
    {
        if (tile.Style is { } libraryStyle)
        {
            return CreativeDirection.FromLibrary(libraryStyle);
        }

        if (tile.Reference?.StyleBrief is { } brief)
        {
            // With a reference path, the whole file is read and its SHA-256 hash, as hex text,
            // goes into the single reference entry; a read failure propagates out of this method.
            ShootReferenceImage[] references = string.IsNullOrWhiteSpace(tile.ReferencePath)
                ? Array.Empty<ShootReferenceImage>()
                :
                [
                    new ShootReferenceImage(
                        tile.Reference.StyleId,
                        Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(tile.ReferencePath))),
                        "image/jpeg",
                        tile.ReferencePath,
                        null,
                        null,
                        null),
                ];
            // The last argument is true exactly when the tile carries a public entry.
            return CreativeDirection.UserBrief(
                tile.Name,
                brief,
                references,
                null,
                tile.Reference?.Companions,
                tile.Public?.PublicId,
                tile.Public is not null);
        }

        return CreativeDirection.Catalog(tile.Name, null, null, null);
    }

    internal string GuidanceShotSettingsSummary()
    {
        // The per-style count is clamped to 1..30; for example, 3 styles at 4 each reads "基础共 12
        // 张".
        var perStyle = Math.Clamp(_vm.ImageGenerationCount, 1, 30);
        var styleCount = SelectedStyleCount;
        var selection = styleCount > 0
            ? $"已选 {styleCount} 个风格 · 每风格 {perStyle} 张 · 基础共 {styleCount * perStyle} 张"
            : $"尚未选择风格 · 每风格 {perStyle} 张";
        // The plan line is appended only when the plan summary is not blank.
        var plan = _vm.ImageFramingPlanSummary;
        return "当前配置\n" + selection
            + "\n景别：" + _vm.ImageFramingMixSummary
            + (string.IsNullOrWhiteSpace(plan) ? "" : "\n每风格实际分配：" + plan);
    }

    private void RecordGuidanceMaterialIdentity(IReadOnlyList<string> paths, bool hasFace)
    {
        // A fingerprint is stored only when a face was found; a no-face result clears any earlier
        // confirmation.
        _guideConfirmedFaceMaterials = hasFace ? GuidanceMaterialFingerprint(paths) : null;
    }

    private static string? GuidanceMaterialFingerprint(IReadOnlyList<string> paths)
    {
        try
        {
            // Each entry is full path, length and UTC write ticks; a missing file yields null for
            // its entry.
            var parts = paths
                .Select(path =>
                {
                    var info = new FileInfo(path);
                    return info.Exists
                        ? $"{info.FullName}|{info.Length}|{info.LastWriteTimeUtc.Ticks}"
                        : null;
                })
                .ToArray();
            // An empty list or any missing file gives null, so an empty material set can never
            // match a confirmed fingerprint.
            return parts.Length == 0 || parts.Any(part => part is null)
                ? null
                : string.Join("\n", parts);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return null;
        }
    }

    internal void ObserveGuidance(HashSet<string> observed)
    {
        // "style.selected" is added only when at least one tile is selected and every selected
        // tile has a reference and is not busy.
        var selected = Styles.Where(tile => tile.IsSelected).ToArray();
        if (selected.Length != 0 && selected.All(tile => tile.HasReference && !tile.IsBusy))
        {
            observed.Add("style.selected");
        }

        if (_vm.Image.IsValid)
        {
            // Mode index 1 needs only a valid appearance image. Any other mode needs the planner
            // idle, a face decided as present, and the stored fingerprint equal to one recomputed
            // from the current files.
            var identityReady = _vm.ImageIdentityModeIndex == 1
                ? _vm.AppearanceImage.IsValid
                : !_identityBusy
                    && _materialsHaveFace == true
                    && _guideConfirmedFaceMaterials is not null
                    && _guideConfirmedFaceMaterials == GuidanceMaterialFingerprint(_vm.AllImagePaths);
            if (identityReady)
            {
                observed.Add("style.identity");
            }
        }
    }

    private nint WindowHandle => App.MainWindowHandle;

    /// <summary>
    /// Free slots under the limit, never negative; for example, 5 paths leave 2 and 9 paths leave
    /// 0.
    /// </summary>
    private int MaterialRoom => Math.Max(0, StudioMaterialLimit - _vm.AllImagePaths.Count);

    private void TrimMaterialsToLimit()
    {
        var removed = 0;
        // Removes extras from the end, so the primary image is never dropped here. If the extras
        // run out while the count is still above the limit, the loop stops anyway.
        while (_vm.AllImagePaths.Count > StudioMaterialLimit && _vm.ExtraImages.Count > 0)
        {
            _vm.RemoveImageSlot(_vm.ExtraImages[^1]);
            removed++;
        }

        if (removed == 0)
        {
            return;
        }

        // Clearing the fingerprint makes the next `RefreshMaterials` rebuild the tiles instead of
        // only moving the active mark.
        _materialFingerprint = string.Empty;
        Logger.Write($"风格拍摄场：素材超过 {StudioMaterialLimit} 张，已自动保留前 {StudioMaterialLimit} 张。");
        App.ViewModel.StatusBar = $"风格拍摄场最多 {StudioMaterialLimit} 张素材，已保留前 {StudioMaterialLimit} 张。";
    }

    private void RefreshMaterials()
    {
        var paths = _vm.AllImagePaths;
        // The fingerprint is the ordered path list joined by '|'. An unchanged list with tiles
        // present only re-marks the active tile and updates the tip.
        var fingerprint = string.Join("|", paths);
        if (fingerprint == _materialFingerprint && Materials.Count > 0)
        {
            foreach (var tile in Materials)
            {
                tile.IsActive = false;
            }
            // The active tile is matched by its image index, not by its position in `Materials`,
            // because the add tile also sits in the collection.
            if (Materials.FirstOrDefault(tile => tile.HasImage && tile.ImageIndex == _activeMaterial) is { } active)
            {
                active.IsActive = true;
            }
            UpdateMaterialTip(paths.Count);
            return;
        }

        _materialFingerprint = fingerprint;
        // Keeps the active index inside the list; for example, 3 paths with active 5 gives 2, and
        // 0 paths gives 0.
        _activeMaterial = Math.Clamp(_activeMaterial, 0, Math.Max(0, paths.Count - 1));
        Materials.Clear();
        var index = 0;
        // `index` counts only image slots, skipping add placeholders, so each tile's `ImageIndex`
        // is its position among the images.
        foreach (var slot in _vm.ImageTiles)
        {
            if (slot.IsAddPlaceholder || slot.ShowsAddTile)
            {
                continue;
            }
            var tile = StudioMaterialTile.Image(slot, index);
            tile.IsActive = index == _activeMaterial;
            Materials.Add(tile);
            index++;
        }
        // The grid ends with the add tile, whose click picks more photos (OnMaterialTileClick).
        Materials.Add(StudioMaterialTile.Add());
        UpdateMaterialTip(paths.Count);
        // The scroll is queued on the dispatcher so it runs after the grid has taken in the
        // rebuilt collection.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (Materials.Count > 0)
            {
                MaterialGrid.ScrollIntoView(Materials[0], ScrollIntoViewAlignment.Leading);
            }
        });
    }

    private void UpdateMaterialTip(int count)
    {
        // Zero and one image share a title and differ only in the body text.
        if (count <= 1)
        {
            MaterialTipTitle.Text = "1 张就能拍";
            MaterialTipBody.Text = count == 0
                ? "正面、背面和细节可以一起加，会当作同一件商品理解。"
                : "想更准可以再加背面或细节，它们会被合并成同一件商品。";
            return;
        }

        MaterialTipTitle.Text = $"这 {count} 张 = 同一件";
        MaterialTipBody.Text = $"不会当成 {count} 件商品，而是合成一份商品描述。";
    }

    private async void OnMaterialTileClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: StudioMaterialTile tile })
        {
            return;
        }

        if (tile.IsAdd)
        {
            await PickImagesAsync();
            return;
        }

        // The active index is clamped at 0 so a negative image index cannot be stored.
        _activeMaterial = Math.Max(0, tile.ImageIndex);
        RefreshAll();
        await ShowStageImageAsync();
    }

    private async void OnRemoveMaterial(object sender, RoutedEventArgs e)
    {
        if (_vm.IsSubmitting)
        {
            return;
        }

        if (sender is not FrameworkElement { Tag: StudioMaterialTile { Slot: { } slot } })
        {
            return;
        }

        // The primary slot goes through its own removal call; every other slot is removed by
        // reference.
        if (slot.IsPrimary)
        {
            _vm.RemovePrimaryImage();
        }
        else
        {
            _vm.RemoveImageSlot(slot);
        }
        _materialFingerprint = string.Empty;
        // The active index steps back one with a floor of 0, whichever tile was removed;
        // `RefreshMaterials` clamps it again during the rebuild.
        _activeMaterial = Math.Max(0, _activeMaterial - 1);
        RefreshAll();
        await ShowStageImageAsync();
        ScheduleIdentityResolve();
    }

    private void OnClearMaterials(object sender, RoutedEventArgs e)
    {
        if (_vm.IsSubmitting || _vm.AllImagePaths.Count == 0)
        {
            return;
        }

        _vm.ReplaceImagePaths(Array.Empty<string>());
        _materialFingerprint = string.Empty;
        _activeMaterial = 0;
        RefreshAll();
        // The stage refresh is started without awaiting, unlike the other material handlers.
        _ = ShowStageImageAsync();
        ScheduleIdentityResolve();
    }

    private async void OnPickImages(object sender, RoutedEventArgs e)
    {
        await PickImagesAsync();
    }

    private async Task PickImagesAsync()
    {
        if (_vm.IsSubmitting)
        {
            return;
        }

        var picked = await FilePickerHelpers.PickImagesCheckedAsync(WindowHandle, false);
        var screening = ComposerViewModel.ScreenImagePaths(picked.Paths);
        if (screening.Accepted.Count == 0)
        {
            // Picker problems and the screening text are joined, with blank entries dropped; if
            // nothing is left, a plain "nothing selected" message is shown.
            var problems = string.Join(" ", picked.Problems
                .Concat(new[] { screening.ProblemText })
                .Where(text => !string.IsNullOrWhiteSpace(text)));
            App.ViewModel.StatusBar = problems.Length > 0 ? "没有加进来 —— " + problems : "没有选中任何图片。";
            return;
        }

        // Room is checked after screening, so a pick with no usable images reports its problems
        // before any limit message.
        var room = MaterialRoom;
        if (room <= 0)
        {
            App.ViewModel.StatusBar = $"风格拍摄场最多 {StudioMaterialLimit} 张素材，请先移除不用的再添加。";
            return;
        }

        // The first `room` accepted paths are kept and the rest are counted as overflow.
        var taken = screening.Accepted.Take(room).ToArray();
        var overflow = screening.Accepted.Count - taken.Length;
        var result = _vm.AppendImagePathsDetailed(taken);
        _materialFingerprint = string.Empty;
        if (result.Accepted > 0)
        {
            // Points the stage at the first newly added image; for example, 2 existing images plus
            // 3 accepted gives 5 paths and active index 2.
            _activeMaterial = Math.Max(0, _vm.AllImagePaths.Count - result.Accepted);
        }
        RefreshAll();
        await ShowStageImageAsync();
        ScheduleIdentityResolve();

        // The images reported as not fitting combine those the view model dropped at its limit and
        // those trimmed here.
        var dropped = result.DroppedByLimit + overflow;
        var droppedText = dropped <= 0
            ? string.Empty
            : $"，另外 {dropped} 张放不下（最多 {StudioMaterialLimit} 张）";
        // Zero accepted after screening is reported as every image already being in the materials.
        App.ViewModel.StatusBar = result.Accepted != 0
            ? $"已加入 {result.Accepted} 张素材{droppedText}。{(result.Accepted > 1 ? "它们会当作同一套的不同角度理解。" : string.Empty)}"
            : "这些图都已经在素材里了。";
    }

    private async void OnFilesDroppedFromWindow(IReadOnlyList<string> files, int clientX, int clientY)
    {
        // Drops are ignored unless the drop subscription is active, nothing is submitting and at
        // least one file arrived.
        if (!_dropSubscribed || _vm.IsSubmitting || files.Count == 0)
        {
            return;
        }

        if (!IsDropInsidePage(clientX, clientY))
        {
            Logger.Write($"风格拍摄场：忽略落在页面外的拖放（{clientX},{clientY}）。");
            return;
        }

        await AcceptDroppedFilesAsync(files);
    }

    private bool IsDropInsidePage(int clientX, int clientY)
    {
        // A missing or non-positive rasterization scale falls back to 1.
        var scale = XamlRoot?.RasterizationScale ?? 1d;
        if (scale <= 0d)
        {
            scale = 1d;
        }

        try
        {
            var origin = TransformToVisual(null).TransformPoint(new Point(0d, 0d));
            // Window client pixels are divided by the scale to get DIPs, then offset by the page
            // origin; for example, x 300 at scale 1.5 is 200 DIP, and with origin 50 the page
            // point is 150.
            var point = new Point(clientX / scale - origin.X, clientY / scale - origin.Y);
            return point.X >= 0d && point.Y >= 0d && point.X <= ActualWidth && point.Y <= ActualHeight;
        }
        catch
        {
            // If the transform throws, the drop is treated as inside the page and accepted.
            return true;
        }
    }

    /// <summary>
    /// Index of the active image among the material images; the handlers above clamp or reset it
    /// whenever the list changes.
    /// </summary>
    private int _activeMaterial;

    private string? _stagePath;
    private double? _resultAspect;
    private (int Width, int Height)? _resultSize;
    private const int StagePreviewMaxEdge = 900;
    private const int StagePreviewCacheLimit = 4;
    private CancellationTokenSource? _stagePreload;
    private DateTimeOffset _workingSince;
    private bool _awaitingJob;
    /// <summary>Counts shoots that are still being prepared, from the press until the work returns.</summary>
    private int _prepareInFlight;
    private bool _stylesLoaded;
    private string? _styleSessionToken;
    private string? _styleSessionUrl;
    private bool _styleSessionSubscribed;
    private bool _suppressStyleClick;
    private bool _dropSubscribed;
    private string? _appliedStyleId;
    private string? _lastShootGate;
}
