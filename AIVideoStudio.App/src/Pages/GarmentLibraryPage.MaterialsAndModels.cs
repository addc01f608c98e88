/*
 * Manages outfit material packages and model photos on the garment library page. Preview rows are
 * added to MaterialPreview, items are renamed, replaced or added through PATCH/POST routes under
 * the garment's material package, and the package list is reloaded after each change. Finished
 * item images can be copied to disk. A package's white-background model, and for photo work its
 * other parts, can be passed to the composer on the main view model. Styling-model selection and
 * model-photo paging are also handled here; paging keeps a linked cancellation source keyed by the
 * visible page. Most steps read the shared _garment, _scope, _client, _demo and _lifetime state
 * and re-check it after awaits before touching the UI.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Input;
using Windows.UI;
using AIVideoStudio.Core;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Bitmap = System.Drawing.Bitmap;
using Graphics = System.Drawing.Graphics;
using Pen = System.Drawing.Pen;
using Rectangle = System.Drawing.Rectangle;
using SysColor = System.Drawing.Color;
using SkiaCanvas = SkiaSharp.SKCanvas;
using SkiaColor = SkiaSharp.SKColor;
using SkiaImage = SkiaSharp.SKImage;
using SkiaImageInfo = SkiaSharp.SKImageInfo;
using SkiaPaint = SkiaSharp.SKPaint;
using SkiaPath = SkiaSharp.SKPath;
using SkiaRect = SkiaSharp.SKRect;
using SkiaSurface = SkiaSharp.SKSurface;
namespace AIVideoStudio.App.Pages;

/// <summary>本地和云端共用的真实图库，不保留演示专用布局。</summary>
public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>
    /// Adds the label row to MaterialPreview: the label alone, or a two-column grid with the label
    /// in an auto-width column and the action button left-aligned in column 1. Then it adds the
    /// image when an asset is given.
    /// </summary>
    private async Task AddMaterialPreviewAsync(string label, string asset, double height, Button? action = null)
    {
        TextBlock text = new() { Text = label, FontSize = 14, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        if (action is null) MaterialPreview.Children.Add(text);
        else
        {
            Grid row = new() { ColumnSpacing = 12 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.Children.Add(text);
            action.HorizontalAlignment = HorizontalAlignment.Left;
            action.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(action, 1);
            row.Children.Add(action);
            MaterialPreview.Children.Add(row);
        }
        // An empty asset id gives a text-only row, with no image holder and no double-tap handler.
        if (asset.Length == 0) return;
        Grid holder = new() { HorizontalAlignment = HorizontalAlignment.Stretch };
        // The inline image comes from the two-argument PreviewAsync(asset, false), while a
        // double-tap calls the single-argument overload for the original image.
        holder.Children.Add(new Image { Source = await PreviewAsync(asset, false), Height = height, Stretch = Stretch.Uniform });
        ToolTipService.SetToolTip(holder, "双击查看原图");
        // Marking the event handled keeps the double-tap from also reaching handlers on parent
        // elements.
        holder.DoubleTapped += async (_, args) => { args.Handled = true; await PreviewAsync(asset); };
        MaterialPreview.Children.Add(holder);
    }

    /// <summary>
    /// A null item patches the package itself; otherwise "/items/{item_id}" is appended. Packages
    /// are reloaded afterwards so the list shows server state. Demo mode only shows a message and
    /// sends nothing.
    /// </summary>
    private async Task PatchMaterialAsync(JsonElement package, JsonElement? item, object body)
    {
        if (_demo) { Message("离线验收不修改云端素材。", InfoBarSeverity.Informational); return; }
        await _client.SendAsync(HttpMethod.Patch, MaterialRoute(package) + (item is null ? "" : "/items/" + Uri.EscapeDataString(Text(item.Value, "item_id"))), JsonContent.Create(body), _lifetime.Token);
        await LoadMaterialPackagesAsync();
    }
    /// <summary>
    /// Both ids are URI-escaped, so a garment id of "a b" becomes "a%20b" in the route.
    /// </summary>
    private string MaterialRoute(JsonElement package) => "garments/" + Uri.EscapeDataString(_garment) + "/material-packages/" + Uri.EscapeDataString(Text(package, "package_id"));

    private async Task RenameMaterialAsync(JsonElement package, JsonElement? item)
    {
        // For a package (null item) the name is read from the package, and the category picker is
        // built but never shown. Package edits therefore send only the name.
        TextBox name = new() { Header = "名称", Text = Text(item ?? package, "name"), MaxLength = 100 };
        ComboBox category = MaterialCategoryPicker(item is null ? "ACCESSORY" : Text(item.Value, "category"));
        StackPanel panel = new() { Spacing = 12 };
        panel.Children.Add(name);
        if (item is not null) panel.Children.Add(category);
        // If the trimmed name is empty after confirmation, nothing is sent. For example, "   " is
        // dropped even when the user pressed save.
        if (await MaterialConfirmAsync("编辑素材", panel, "保存") && name.Text.Trim().Length > 0) await PatchMaterialAsync(package, item, item is null ? new { name = name.Text.Trim() } : new { name = name.Text.Trim(), category = MaterialCategoryCode(category) });
    }

    /// <summary>
    /// A null item adds a new image to the package with POST /items; otherwise the existing item is
    /// patched with the new upload. A cancelled file picker or dialog stops before any upload.
    /// </summary>
    private async Task ReplaceMaterialAsync(JsonElement package, JsonElement? item)
    {
        if (_demo) { Message("离线验收不上传素材。", InfoBarSeverity.Informational); return; }
        string? file = await FilePickerHelpers.PickImageAsync(App.MainWindowHandle);
        if (file is null) return;
        TextBox name = new() { Header = "名称", Text = item is null ? Path.GetFileNameWithoutExtension(file) : Text(item.Value, "name") };
        ComboBox category = MaterialCategoryPicker(item is null ? "ACCESSORY" : Text(item.Value, "category"));
        StackPanel panel = new() { Spacing = 12 };
        panel.Children.Add(name); panel.Children.Add(category);
        if (!await MaterialConfirmAsync(item is null ? "添加素材" : "替换素材", panel, "上传并保存")) return;
        // The upload is typed MODEL_PHOTO when MODEL is chosen, otherwise OUTFIT_ITEM. It is
        // linked to the package's look_id and its single board_id, with a fresh GUID string on
        // each call.
        var upload = await _client.UploadLinkedAssetAsync(_garment, file, Guid.NewGuid().ToString(), MaterialCategoryCode(category) == "MODEL" ? "MODEL_PHOTO" : "OUTFIT_ITEM", Text(package, "look_id"), [Text(package, "board_id")], _lifetime.Token);
        // The uploaded asset id is taken from Id(upload) and falls back to the response's asset_id
        // field when that is empty.
        string uploadAsset = Id(upload); if (uploadAsset.Length == 0) uploadAsset = Text(upload, "asset_id");
        var body = new { name = name.Text.Trim(), category = MaterialCategoryCode(category), uploaded_asset_id = uploadAsset };
        if (item is not null) await PatchMaterialAsync(package, item, body);
        else { await _client.SendAsync(HttpMethod.Post, MaterialRoute(package) + "/items", JsonContent.Create(body), _lifetime.Token); await LoadMaterialPackagesAsync(); }
    }

    /// <summary>
    /// The folder is output/搭配素材/&lt;heading&gt;_&lt;garment&gt;/&lt;package name&gt;_&lt;package
    /// id&gt;, with each part passed through SafeName. Only UnauthorizedAccessException leads to
    /// the folder-picker fallback; other I/O errors propagate to the caller.
    /// </summary>
    private async Task DownloadMaterialsAsync(JsonElement package, string? onlyItem = null)
    {
        string root = Path.Combine(App.ResolveOutputDirectory(), "搭配素材", SafeName(Heading.Text) + "_" + SafeName(_garment), SafeName(Text(package, "name")) + "_" + SafeName(Text(package, "package_id")));
        try { Directory.CreateDirectory(root); }
        catch (UnauthorizedAccessException)
        {
            Message("输出目录暂时无法写入，请选择素材保存文件夹。", InfoBarSeverity.Warning);
            string? chosen = await FilePickerHelpers.PickFolderAsync(App.MainWindowHandle);
            if (chosen is null) return;
            root = Path.Combine(chosen, SafeName(Text(package, "name")) + "_" + SafeName(Text(package, "package_id")));
            // Under a user-chosen folder only the package-level folder is created, without the
            // heading/garment level.
            Directory.CreateDirectory(root);
        }
        // Only SUCCEEDED items with an asset id are copied, and onlyItem narrows that to one
        // item_id. If nothing matches, the message still shows and the folder still opens.
        foreach (JsonElement item in MaterialEntries(package).Where(i => Text(i, "state") == "SUCCEEDED" && Text(i, "asset_id").Length > 0 && (onlyItem is null || Text(i, "item_id") == onlyItem)))
        {
            string asset = Text(item, "asset_id");
            // In demo mode a cached BitmapImage backed by a local file is copied directly;
            // otherwise the original image file is fetched.
            string source = _demo && _images.TryGetValue(asset, out BitmapImage? demoImage) && demoImage.UriSource?.IsFile == true
                ? demoImage.UriSource.LocalPath : await OriginalImageFileAsync(asset);
            // Files are named <name>_<item id> plus the source's extension. Overwrite is on, so
            // downloading again replaces earlier copies.
            File.Copy(source, Path.Combine(root, SafeName(Text(item, "name")) + "_" + SafeName(Text(item, "item_id")) + Path.GetExtension(source)), true);
        }
        Message("素材已保存到：" + root, InfoBarSeverity.Informational);
        OpenSystemFile(root);
    }

    /// <summary>
    /// Every item must be SUCCEEDED with an asset id, and there must be a MODEL item; the first one
    /// found is used. Non-MODEL items become parts, loaded in the order [model, parts…]. That makes
    /// paths[0] the model and keeps the remaining paths aligned with the part names.
    /// </summary>
    private async Task OpenOutfitComposerAsync(JsonElement package)
    {
        MainViewModel main = App.ViewModel ?? throw new InvalidOperationException("模特照页面尚未就绪，请稍后再试。");
        JsonElement[] items = MaterialEntries(package);
        if (items.Any(i => Text(i, "state") != "SUCCEEDED" || Text(i, "asset_id").Length == 0)) throw new InvalidOperationException("请先完成全部搭配素材的提取。");
        JsonElement model = items.FirstOrDefault(i => Text(i, "category") == "MODEL");
        if (model.ValueKind != JsonValueKind.Object) throw new InvalidOperationException("这套搭配缺少白底模特图。");
        var parts = items.Where(i => Text(i, "category") != "MODEL").ToArray();
        string[] paths = await WorkspaceMaterialPreparation.LoadOrderedAsync([model, .. parts], async (i, token) =>
        {
            string asset = Text(i, "asset_id");
            return _demo && _images.TryGetValue(asset, out BitmapImage? demoImage) && demoImage.UriSource?.IsFile == true
                ? demoImage.UriSource.LocalPath
                : await OriginalImageFileAsync(asset);
        }, (done, total) => main.StatusBar = "正在下载搭配素材" + done + "/" + total, _lifetime.Token);
        // The part images and their names are combined into one white-board image under
        // garment-cache/<scope>/handoff.
        string modelPath = paths[0], collage = await OutfitMaterialHandoff.PrepareWhiteBoardAsync(paths.Skip(1).ToArray(), Path.Combine(AppPaths.RootDirectory, "garment-cache", _scope, "handoff"), parts.Select(i => Text(i, "name")).ToArray(), _lifetime.Token);
        // Both previews are warmed at size 176. The token and identity are checked before the
        // composer is changed, so leaving the page or switching garment during downloads aborts
        // the handoff.
        await Task.WhenAll(ImagePreviewFactory.LoadAsync(modelPath, 176, _lifetime.Token), ImagePreviewFactory.LoadAsync(collage, 176, _lifetime.Token));
        _lifetime.Token.ThrowIfCancellationRequested(); CheckIdentity();
        main.Composer.ImportOutfitMaterials(modelPath, collage);
        // A catalog source is set only outside demo mode. The cloud base comes first from the
        // environment variable, then from settings, then from the built-in default.
        if (!_demo) main.Composer.SetCatalogSource(new CatalogGenerationSource(_garment, Text(model, "asset_id"), Text(package, "color_name"), CatalogMediaSync.AccountScope(Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl ?? "https://cloud.example:18444/cloud", Services.Settings.CloudAccountToken)), modelPath, false);
        main.StatusBar = $"已带入「{Text(package, "name")}」白底模特与{parts.Length}件搭配。请选择拍摄参考图，设置后生成模特照。";
        main.RequestNavigation("composer");
    }

    private async Task OpenOutfitVideoAsync(JsonElement package)
    {
        MainViewModel main = App.ViewModel ?? throw new InvalidOperationException("视频页面尚未就绪，请稍后再试。");
        // Unlike the photo handoff, only one succeeded MODEL item with an asset id is required,
        // and the other parts are ignored.
        JsonElement model = MaterialEntries(package).FirstOrDefault(i => Text(i, "category") == "MODEL" && Text(i, "state") == "SUCCEEDED" && Text(i, "asset_id").Length > 0);
        if (model.ValueKind != JsonValueKind.Object) throw new InvalidOperationException("请先完成白底模特图的提取。");
        string asset = Text(model, "asset_id");
        string modelPath = _demo && _images.TryGetValue(asset, out BitmapImage? modelImage) && modelImage.UriSource?.IsFile == true
            ? modelImage.UriSource.LocalPath
            : await OriginalImageFileAsync(asset);
        await ImagePreviewFactory.LoadAsync(modelPath, 176, _lifetime.Token);
        _lifetime.Token.ThrowIfCancellationRequested(); CheckIdentity();
        main.Composer.ImportOutfitVideoModel(modelPath);
        if (!_demo) main.Composer.SetCatalogSource(new CatalogGenerationSource(_garment, asset, Text(package, "color_name"), CatalogMediaSync.AccountScope(Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl ?? "https://cloud.example:18444/cloud", Services.Settings.CloudAccountToken)), modelPath, false);
        main.StatusBar = "已带入「" + Text(package, "name") + "」的白底模特图。请设置视频内容后生成。";
        main.RequestNavigation("composer");
    }

    /// <summary>
    /// Search changes are ignored until the page has loaded.
    /// </summary>
    private async void MaterialSearchChanged(object sender, TextChangedEventArgs e)
    { if (_loaded) await RunMaterialActionAsync(RenderMaterialsAsync); }

    private async void MaterialPackageChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes raised while _renderingMaterials is set are ignored, so rebuilding the
        // list does not trigger another render.
        if (_renderingMaterials || MaterialPackagesList.SelectedItem is not ListViewItem item) return;
        _materialPackageId = item.Tag?.ToString();
        await RunMaterialActionAsync(RenderMaterialsAsync);
    }

    private CloudGarmentClient.BoardModelReference? SelectedStylingModel => _stylingModel is null ? null
        : new CloudGarmentClient.BoardModelReference(_stylingModel.ModelId, _stylingModel.Sha256);

    /// <summary>
    /// Clears the chosen styling model and restores the placeholder UI. Passing restoreGender =
    /// false leaves the stored styling preference untouched.
    /// </summary>
    private void ResetStylingModel(bool restoreGender = true)
    {
        _stylingModel = null;
        StylingModelPhoto.Source = null;
        StylingModelPhoto.Visibility = Visibility.Collapsed;
        StylingModelIcon.Visibility = Visibility.Visible;
        StylingModelName.Text = "指定模特（可选）";
        StylingModelHint.Text = "从模特库选择，固定人物形象";
        ClearStylingModelButton.Visibility = Visibility.Collapsed;
        if (restoreGender) RestoreStylingPreference();
    }

    private async void PickStylingModelClick(object sender, RoutedEventArgs e)
    {
        await RunAsync(async () =>
        {
            // Garment, client, scope, token and customer scope are captured before the picker
            // opens. They are compared after the awaits, so a selection made while the page
            // switched garment, scope, client or account is dropped silently.
            string garment = _garment; CloudGarmentClient client = _client; string scope = _scope;
            CancellationToken token = _lifetime.Token;
            string customer = GarmentStylingPreferences.CustomerScope(Services.Settings, StylingPreferenceEndpoint);
            var selected = await ModelLibraryPage.PickAsync(XamlRoot);
            CheckIdentity();
            if (selected is null) return;
            // The thumbnail is resolved for the picked model and decoded at size 112.
            BitmapImage photo = await LocalBitmap.LoadAsync(await ModelLibraryIdentity.ResolveThumbnailForAppAsync(selected.Value.Model, selected.Value.Path, token), 112);
            token.ThrowIfCancellationRequested(); CheckIdentity();
            if (_garment != garment || _scope != scope || !ReferenceEquals(_client, client)
                || customer != GarmentStylingPreferences.CustomerScope(Services.Settings, StylingPreferenceEndpoint)) return;
            _stylingModel = selected.Value.Model;
            StylingModelPhoto.Source = photo;
            StylingModelPhoto.Visibility = Visibility.Visible;
            StylingModelIcon.Visibility = Visibility.Collapsed;
            StylingModelName.Text = _stylingModel.Name;
            StylingModelHint.Text = "已指定人物 · 点击更换模特";
            ClearStylingModelButton.Visibility = Visibility.Visible;
            ApplyStylingModelGender();
            Message("已选择模特“" + _stylingModel.Name + "”，下一次搭配图使用该人物形象。", InfoBarSeverity.Informational);
        });
    }

    private void ClearStylingModelClick(object sender, RoutedEventArgs e) { ResetStylingModel(); SetEnabled(); }

    /// <summary>
    /// A currently selected styling model takes priority. Otherwise the look payload's
    /// model_reference (model_id, photo_sha256) is reused, and the result is null when neither
    /// exists.
    /// </summary>
    private CloudGarmentClient.BoardModelReference? ModelForAdditionalBoard(JsonElement look)
    {
        if (SelectedStylingModel is { } selected) return selected;
        JsonElement payload = Payload(look);
        return payload.TryGetProperty("model_reference", out JsonElement saved)
            ? new CloudGarmentClient.BoardModelReference(Text(saved, "model_id"), Text(saved, "photo_sha256"))
            : null;
    }

    /// <summary>
    /// When scope, garment, trash view or the cover-only filter changes, the signature changes and
    /// paging restarts at page 0. Cover-only counts only outside the trash view.
    /// </summary>
    private List<JsonElement> ModelPhotoPage(List<JsonElement> assets)
    {
        string signature = _scope + "|" + _garment + "|" + _lookTrash + "|" + (_modelCoverOnly && !_lookTrash);
        if (signature != _modelPhotoContext) { _modelPhotoContext = signature; _modelPhotoPage = 0; }
        HistoryWindow<JsonElement> page = HistoryPagination.Slice(assets, _modelPhotoPage, ModelPhotoPageSize);
        // The index and page count returned by Slice are stored back, so later previous/next
        // clicks clamp against the current page count.
        _modelPhotoPage = page.Index; _modelPhotoPages = page.Pages;
        ModelPhotoPagination.Visibility = Visibility.Visible;
        ModelPhotoPageText.Text = $"第 {page.Index + 1} / {page.Pages} 页 · {page.Total} 张 · 每页 {ModelPhotoPageSize} 张";
        PreviousModelPhotoPage.IsEnabled = page.Index > 0;
        NextModelPhotoPage.IsEnabled = page.Index + 1 < page.Pages;
        // The ids and sha256 of the visible items are included, so a change in content at the same
        // page index still starts a new preview session.
        string pageSignature = signature + ":" + page.Index + JsonSerializer.Serialize(page.Items.Select(a => new { id = Id(a), sha = Text(Payload(a), "sha256") }));
        // XAML virtualization may detach an image before its asynchronous preview
        // completes. Key the preview session by the visible page, not by Image
        // instance; generation and Cancel cannot yet tell whether a layout refresh
        // is detaching the same control. A real filter/page change starts a new
        // session and clears all loaded preview references.
        if (pageSignature != _modelPhotoWindow || _modelPhotoPreviewLife is null || _modelPhotoPreviewLife.IsCancellationRequested)
        {
            CancelModelPhotoPreviews();
            _modelPhotoWindow = pageSignature;
            _modelPhotoPreviewLife = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        }
        return page.Items.ToList();
    }

    /// <summary>
    /// Cancels and disposes the session, clears cached previews and the warning flag, and
    /// increments _modelPhotoRevision on every call.
    /// </summary>
    private void CancelModelPhotoPreviews()
    {
        _modelPhotoPreviewLife?.Cancel();
        _modelPhotoPreviewLife?.Dispose();
        _modelPhotoPreviewLife = null;
        _modelPhotoPreviews.Clear();
        _modelPhotoPreviewWarning = false;
        _modelPhotoRevision++;
    }

    /// <summary>
    /// Clearing both signatures makes the next ModelPhotoPage call reset to page 0 and open a new
    /// preview session.
    /// </summary>
    private void StopModelPhotoPreviews()
    {
        if (_modelPhotoPreviewLife is not null) CancelModelPhotoPreviews();
        _modelPhotoContext = _modelPhotoWindow = "";
    }

    private async void PreviousModelPhotoPageClick(object sender, RoutedEventArgs e) => await ChangeModelPhotoPageAsync(-1);
    private async void NextModelPhotoPageClick(object sender, RoutedEventArgs e) => await ChangeModelPhotoPageAsync(1);

    private async Task ChangeModelPhotoPageAsync(int delta)
    {
        // Ignored while busy or when the tab at index 1 is not selected.
        if (_busy || ContentTabs.SelectedIndex != 1) return;
        // The page is clamped to the known range: on page index 2 of 3 pages, +1 stays at 2.
        _modelPhotoPage = Math.Clamp(_modelPhotoPage + delta, 0, _modelPhotoPages - 1);
        _gallerySignature = "";
        // Scrolls the gallery to the top without animation before the new page renders.
        GalleryScroll.ChangeView(null, 0, null, true);
        await RunAsync(RenderGalleryAsync);
    }

    /// <summary>
    /// Selections belong to a scope|garment context; switching context clears the selected set and
    /// the checkbox map.
    /// </summary>
    private void RefreshModelSelection(bool visible)
    {
        string context = _scope + "|" + _garment;
        if (context != _modelSelectionContext)
        {
            _selectedModelPhotos.Clear(); _modelPhotoChecks.Clear(); _modelSelectionContext = context;
        }
        // Live ids are the non-deleted ASSET records whose asset_type is MODEL_PHOTO. Selections
        // and checkboxes for anything else are pruned, and the remaining checkboxes are re-synced.
        HashSet<string> live = _records.Where(r => Text(r, "kind") == "ASSET" && Text(Payload(r), "asset_type") == "MODEL_PHOTO" && !IsSourceDeleted(r)).Select(Id).ToHashSet();
        _selectedModelPhotos.IntersectWith(live);
        foreach (string id in _modelPhotoChecks.Keys.Where(id => !live.Contains(id)).ToArray()) _modelPhotoChecks.Remove(id);
        foreach (var pair in _modelPhotoChecks) pair.Value.IsChecked = _selectedModelPhotos.Contains(pair.Key);
        ModelPhotoTools.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        UpdateModelSelectionTools();
    }
}
