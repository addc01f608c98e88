using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.Text.Json;
namespace AIVideoStudio.App.Pages;
public sealed partial class GarmentLibraryPage
{
#if false // second copy: OpenMaterialsAsync (GarmentLibraryPage_Materials.cs) opens or recognises a board's material package and extracts it; RetryMaterialExtractionAsync retries it
    async Task OpenOutfitVideoAsync(JsonElement item)
    {
        var board = Text(item, "board_id");
        await RunMaterialActionAsync(async () =>
        {
            // Looks up this board's material package; a default (non-object) element means no
            // package exists yet, and pending records whether the user confirmed extraction.
            var package = _materialPackages.FirstOrDefault(p => Text(p, "board_id") == board); var pending = false;
            // Outside demo mode, extraction is confirmed when there is no package, the package is
            // READY or DRAFT, or it FAILED with no entries; declining aborts the whole action.
            if (!_demo && (package.ValueKind != JsonValueKind.Object || Text(package, "state") is "READY" or "DRAFT" || (Text(package, "state") == "FAILED" && MaterialEntries(package).Length == 0)))
            {
                pending = await ConfirmOutfitExtractionAsync();
                if (!pending) return;
            }
            // Missing packages and failed empty ones are prepared from scratch; demo mode never
            // prepares and stops with an informational message instead.
            if (package.ValueKind != JsonValueKind.Object || (Text(package, "state") == "FAILED" && MaterialEntries(package).Length == 0))
            {
                if (_demo) { Message("离线样例没有此搭配的素材包，不调用模型、不收费。", InfoBarSeverity.Informational); return; }
                Message("正在识别可提取素材，识别不收费…", InfoBarSeverity.Informational); package = await PrepareMaterialPackageAsync(board);
            }
            // Clearing the signature makes the next render rebuild the materials even if the
            // package id is unchanged.
            _materialPackageId = Text(package, "package_id"); _materialSignature = ""; ApplyMaterialsLayout(); await RenderMaterialsAsync();
            // A saved-atlas error retries the save and a failed location retries the location;
            // only otherwise are DRAFT or FAILED entries sent to extraction, and never while this
            // board's action is busy.
            if (Text(package, "state") == "ATLAS_READY" && _materialSaveErrors.ContainsKey(Text(package, "atlas_asset_id"))) await RetryMaterialSaveAsync(package);
            else if (Text(package, "state") == "LOCATION_FAILED") await RetryMaterialLocationAsync(package);
            else
            {
                var confirmed = MaterialEntries(package).Where(i => Text(i, "state") is "DRAFT" or "FAILED").ToArray();
                if (confirmed.Length > 0 && !MaterialActionState(board).Busy) await SelectExtractionAsync(package, confirmed, pending);
            }
        });
    }
#endif

    async Task HandoffToOutfitComposerAsync(Button handoff, JsonElement package, bool ready)
    {
        // A shared flag lets only one handoff run at a time; a second click returns without
        // touching either button.
        if (_materialHandoffBusy) return;
        _materialHandoffBusy = true;
        handoff.Content = ButtonContent("准备素材中…", Symbol.Pictures); handoff.IsEnabled = false;
        try { await RunMaterialActionAsync(() => OpenOutfitComposerAsync(package)); }
        finally
        {
            _materialHandoffBusy = false;
            // The finally block restores the label and re-enables the button from the ready state
            // passed in, even if the action throws.
            handoff.Content = ButtonContent("生成模特照", Symbol.Pictures); handoff.IsEnabled = ready;
        }
    }

    async Task HandoffToOutfitVideoAsync(Button handoff, Button videoHandoff, JsonElement package, bool ready, bool videoReady)
    {
        if (_materialHandoffBusy) return;
        _materialHandoffBusy = true;
        videoHandoff.Content = ButtonContent("准备模特图中…", Symbol.Video); videoHandoff.IsEnabled = false; handoff.IsEnabled = false;
        try { await RunMaterialActionAsync(() => OpenOutfitVideoAsync(package)); }
        finally
        {
            _materialHandoffBusy = false;
            videoHandoff.Content = ButtonContent("生成视频", Symbol.Video); videoHandoff.IsEnabled = videoReady; handoff.IsEnabled = ready;
        }
    }

    Task ToggleMaterialFavoriteAsync(JsonElement package)
    {
        // The favourite flag is read as text, so "true", "True" and "1" all count as set and the
        // patch sends the inverse.
        var favorite = Text(package, "favorite") is "true" or "True" or "1";
        return PatchMaterialAsync(package, null, new PatchValue<bool>(!favorite));
    }

    async Task HideMaterialAsync(JsonElement package, JsonElement item)
    {
        if (!await MaterialConfirmAsync("删除素材", Text(item, "name") + "将从素材包隐藏。", "删除")) return;
        await PatchMaterialAsync(package, item, new PatchFlag<bool>(true));
    }

    async Task PreviewMaterialAsync(string asset, DoubleTappedRoutedEventArgs args)
    {
        args.Handled = true;
        await PreviewAsync(asset);
    }

#if false // second copy: RenderMaterialsAsync (.MaterialsList.cs) restores the scroll inline
    void RestoreMaterialScroll(string renderedPackage, double offset)
    {
        // Skipped when another package was rendered meanwhile, so an old offset never applies to a
        // different list.
        if (_materialPackageId != renderedPackage) return;
        MaterialItemsScroll.UpdateLayout();
        MaterialItemsScroll.ChangeView(null, offset, null, true);
    }
#endif

#if false // second copies: OpenOutfitComposerAsync (.MaterialsAndModels.cs) loads the materials and reports progress inline
    async Task<string> MaterialSourceFileAsync(JsonElement item)
    {
        var asset = Text(item, "asset_id");
        // In demo mode a file-backed preview image is used directly instead of fetching the
        // original.
        if (_demo && _images.TryGetValue(asset, out var image) && image.UriSource?.IsFile == true) return image.UriSource.LocalPath;
        return await OriginalImageFileAsync(asset);
    }

    async Task<string> MaterialSourceFileAsync(JsonElement item, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        return await MaterialSourceFileAsync(item);
    }

    static void ReportOutfitPreparation(MainViewModel main, int completed, int total) => main.StatusBar = $"正在准备搭配素材 {completed}/{total}…";
#endif
}
