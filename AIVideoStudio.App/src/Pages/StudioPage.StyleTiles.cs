/*
 * Prepares style-library tiles for the photo studio and applies them to the shoot.
 * ResolveStyleTileAsync works out which backgrounds to use, reuses a cached StyleShootReference
 * when its files still exist, and otherwise resolves new materials under a 30-second limit,
 * copying the result onto the tile. ApplyStyleTileAsync goes on to preview the tile only after
 * that returns true, then records the applied style and refreshes the page. The tile's IsBusy flag
 * stops one tile from being prepared twice at once, and _styleReferenceCache is shared by all
 * prepares on the page. The remaining helpers track the style-makeup checkbox, check whether the
 * V2 shoot can run, and turn blocker codes into Chinese status text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// The photo-studio page: styles picked from the style library are prepared (reference, background,
/// makeup) and fed into the shoot.
/// </summary>
public sealed partial class StudioPage : Page
{
    /// <summary>How many 风格 cards are currently ticked — drives the multi-style status line.</summary>
    private int SelectedStyleCount => Styles.Count(style => style.IsSelected);

    /// <summary>Reports the current multi-style selection: with 2+ ticked, that one 拍摄 shoots them
    /// all; otherwise the line is cleared.</summary>
    private void UpdateStyleSelectionStatus()
    {
        int count = SelectedStyleCount;
        // More than one ticked card shows the count, e.g. 3 gives "已选 3 个风格…"; zero or one clears
        // the line.
        SetStyleStatus(count > 1 ? $"已选 {count} 个风格，点「拍摄」一次生成。" : string.Empty);
    }

    /// <summary>Opens the framing-mix editor; on confirm the footer is refreshed.</summary>
    private async void OnEditFramingMix(object sender, RoutedEventArgs e)
    {
        // The footer is refreshed only when the dialog returns true, so a cancelled edit leaves it
        // as it was.
        if (await FramingMixDialog.ShowAsync(this.XamlRoot, _vm)) RefreshFooter();
    }

    /// <summary>
    /// Walks up the visual tree from the tapped element to the first FrameworkElement whose Tag is
    /// a StudioStyleTile, so taps on a tile's inner image or text still find the tile.
    /// </summary>
    private async void OnStyleGridDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (e.OriginalSource is not DependencyObject origin) return;
        StudioStyleTile? tile = null;
        for (DependencyObject? current = origin;
             current is not null;
             current = VisualTreeHelper.GetParent(current))
        {
            if (current is FrameworkElement element && element.Tag is StudioStyleTile bound)
            {
                tile = bound;
                break;
            }
        }

        PublicStyle? style = tile?.Public;
        // Only tiles backed by a public style react; for local-only tiles the event is left
        // unhandled.
        if (style is null) return;
        // The event is marked handled before the client is created, so it stays handled even when
        // no client is available and the method returns early.
        e.Handled = true;
        CloudStyleLibraryClient? client = CreateStyleClient();
        if (client is null) return;
        await ShowPublicStyleAsync(client, style);
    }

    private async Task ShowMissingBackgroundPromptAsync(StudioStyleTile tile)
    {
        // Navigation to the style library happens only when the dialog returns true and a shell
        // can be found; otherwise the tile keeps using its first reference image.
        if (await AppDialogs.ConfirmAsync(
                "这个风格还没有背景",
                $"「{tile.Name}」没有封面，也没有抽取背景，当前卡片用第一张参考图代替。去风格库给这个风格提取背景后，拍摄台和拍照片页都能直接选择背景。",
                "去风格库",
                "继续使用",
                false,
                null,
                null)
            && TryGetShell(out var shell))
            shell.ShowStyleLibrary();
    }

    /// <summary>
    /// Returns true once the tile holds usable references; force re-prepares a tile that already
    /// has them. Returns false when the tile is busy, on page cancellation, on timeout or on
    /// failure, and sets a status message in every false case except page cancellation.
    /// </summary>
    private async Task<bool> ResolveStyleTileAsync(
        StudioStyleTile tile,
        CloudStyleLibraryClient client,
        bool force = false)
    {
        if (tile.HasReference && !force) return true;
        // A second request for a tile still being prepared gets false and a wait message instead
        // of a second parallel prepare.
        if (tile.IsBusy)
        {
            SetStyleStatus($"正在准备「{tile.Name}」，请稍候…");
            return false;
        }

        tile.IsBusy = true;
        Stopwatch started = Stopwatch.StartNew();
        SetStyleStatus($"正在准备「{tile.Name}」…");
        Logger.Write($"风格拍摄场：开始准备「{tile.Name}」。");
        // The linked source cancels on either the page's ApplyToken or the 30-second timer; the
        // catch filters below check which one fired to pick the message.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ApplyToken);
        timeout.CancelAfter(TimeSpan.FromSeconds(30));
        try
        {
            StyleShootReference prepared;
            PublicStyle? publicStyle = tile.Public;
            IReadOnlyList<string> rememberedBackgroundIds =
                StyleBackgroundMemory.Recall(publicStyle?.PublicId ?? tile.Style?.StyleId);
            IReadOnlyList<StyleBackground> selectedBackgrounds = Array.Empty<StyleBackground>();
            if (publicStyle is not null)
            {
                IReadOnlyList<StyleBackground> availableBackgrounds = Array.Empty<StyleBackground>();
                // Cancellation is rethrown so that timeout and page cancellation still reach the
                // outer handlers; any other failure only empties the list.
                try { availableBackgrounds = await client.PublicBackgroundsAsync(publicStyle, timeout.Token); }
                catch (OperationCanceledException) { throw; }
                catch (Exception error)
                {
                    // Listing the style's background items only feeds the picker — a failed read is
                    // logged and the prepare goes on without them.
                    Logger.Write($"风格拍摄场：公共风格背景列表读取失败（{tile.Name}）：{error.Message}");
                }
                // Remembered ids are mapped to the available backgrounds in remembered order, and
                // ids that no longer exist are dropped: remembered [b2, b9] with available [b1,
                // b2] gives [b2].
                if (rememberedBackgroundIds.Count > 0)
                    selectedBackgrounds = rememberedBackgroundIds
                        .Select(id => availableBackgrounds.FirstOrDefault(background =>
                            string.Equals(background.BackgroundId, id, StringComparison.Ordinal)))
                        .Where(background => background is not null)
                        .Select(background => background!)
                        .ToArray();
                // With nothing remembered or nothing matched, the active background is used, else
                // the first one; an empty list leaves no background selected.
                if (selectedBackgrounds.Count == 0)
                {
                    var fallbackBackground = availableBackgrounds.FirstOrDefault(background => background.Active)
                        ?? availableBackgrounds.FirstOrDefault();
                    if (fallbackBackground is not null)
                    {
                        selectedBackgrounds = new[] { fallbackBackground };
                    }
                }

                StyleBackground? publicActive = selectedBackgrounds.FirstOrDefault();
                // 发布的只是当时的快照；所选背景与发布快照不是同一张时写进日志。
                if (publicActive is not null && publicStyle.Background is not null
                    && !string.Equals(publicActive.Sha256, publicStyle.Background.Sha256, StringComparison.OrdinalIgnoreCase))
                    Logger.Write($"风格拍摄场：公共风格按源风格当前背景拍摄（{tile.Name}，背景 {publicActive.BackgroundId}，发布快照为另一张）。");
            }
            else if (rememberedBackgroundIds.Count > 0)
            {
                // Local styles use only remembered backgrounds that still exist; unlike public
                // styles there is no fallback to the active or first background.
                IReadOnlyList<StyleBackground> availableBackgrounds = tile.Style?.Backgrounds
                    ?? Array.Empty<StyleBackground>();
                selectedBackgrounds = rememberedBackgroundIds
                    .Select(id => availableBackgrounds.FirstOrDefault(background =>
                        string.Equals(background.BackgroundId, id, StringComparison.Ordinal)))
                    .Where(background => background is not null)
                    .Select(background => background!)
                    .ToArray();
            }

            publicStyle = tile.Public;
            // A public selection names the first chosen background as primary; a local selection
            // passes a null primary and only the list, and a null list when nothing was chosen.
            StyleShootSelection selection = publicStyle is not null
                ? StyleShootSelection.Of(
                    publicStyle,
                    selectedBackgrounds.FirstOrDefault(),
                    selectedBackgrounds.Count > 0 ? selectedBackgrounds : null)
                : StyleShootSelection.Of(
                    tile.Style,
                    (StyleBackground?)null,
                    selectedBackgrounds.Count > 0 ? selectedBackgrounds : null);
            string cacheKey = StyleReferenceCacheKey(tile, selectedBackgrounds);
            // A cache hit counts only when every file of the cached reference is still on disk;
            // otherwise materials are resolved again and the entry is overwritten.
            if (_styleReferenceCache.TryGetValue(cacheKey, out StyleShootReference? cachedReference)
                && StyleReferencePathsExist(cachedReference))
            {
                ApplyPreparedStyle(tile, cachedReference);
                Logger.Write($"风格拍摄场：命中风格素材缓存 {tile.Name}。");
                return true;
            }

            prepared = await StyleShootPreparation.ResolveAsync(client, selection, timeout.Token);
            ApplyPreparedStyle(tile, prepared);
            // The entry is stored under the key computed before resolving, so the next prepare
            // with the same style, backgrounds, cover and grooming hits the cache.
            _styleReferenceCache[cacheKey] = prepared;
            Logger.Write($"风格拍摄场：准备搭配方法风格 {tile.Name}（1 张随机参考图 + 风格摘要）。");
            return true;
        }
        catch (OperationCanceledException) when (ApplyToken.IsCancellationRequested)
        {
            // Page cancellation returns quietly, without a status message, because this filter is
            // checked before the timeout one.
            return false;
        }
        catch (OperationCanceledException) when (timeout.IsCancellationRequested)
        {
            SetStyleStatus($"准备「{tile.Name}」超过 30 秒，已停止；请重试。");
            Logger.Write($"风格拍摄场：准备「{tile.Name}」超时（30 秒）。");
            return false;
        }
        catch (OperationCanceledException error)
        {
            // Cancellation from neither the page token nor the timer, such as one raised inside
            // the client, is reported as a dropped network connection.
            SetStyleStatus($"准备「{tile.Name}」时网络连接中断，请检查网络后重试。");
            Logger.Write($"风格拍摄场：准备「{tile.Name}」连接中断（{started.ElapsedMilliseconds}ms）：{error.Message}");
            return false;
        }
        catch (Exception error)
        {
            SetStyleStatus($"准备风格失败：{error.Message}");
            Logger.Write($"风格拍摄场准备风格失败：{error}");
            return false;
        }
        finally
        {
            // Runs on every exit, cache hits included, so the tile is never left busy.
            tile.IsBusy = false;
            Logger.Write($"风格拍摄场：准备结束「{tile.Name}」{started.ElapsedMilliseconds}ms。");
        }
    }

    /// <summary>
    /// Copies every prepared field onto the tile; a null ActionEvidencePaths becomes an empty array
    /// so later checks can enumerate it.
    /// </summary>
    private static void ApplyPreparedStyle(StudioStyleTile tile, StyleShootReference prepared)
    {
        tile.ReferenceStyleId = prepared.Reference.StyleId;
        tile.ReferencePath = prepared.ReferencePath;
        tile.OriginalReferencePath = prepared.OriginalReferencePath;
        tile.HalfBodyHeroCrop = prepared.HalfBodyHeroCrop;
        tile.BackgroundPath = prepared.BackgroundPath;
        tile.BackgroundPaths = prepared.EffectiveBackgroundPaths;
        tile.FullBodyReferencePath = prepared.FullBodyReferencePath;
        tile.BodyReferencePath = prepared.BodyReferencePath;
        tile.BodyMetrics = prepared.BodyMetrics;
        tile.CaptureEvidencePath = prepared.CaptureEvidencePath;
        tile.ActionEvidencePaths = prepared.ActionEvidencePaths ?? Array.Empty<string>();
        tile.BackgroundLabel = prepared.BackgroundLabel;
        tile.SuggestedCapture = prepared.SuggestedCapture;
        tile.SuggestedHeadless = prepared.SuggestedHeadless;
        tile.PreviewPath = prepared.PreviewPath;
        tile.Reference = prepared.Reference;
        tile.MakeupPath = prepared.MakeupPath;
        tile.MakeupDescription = prepared.MakeupDescription;
    }

    private static string StyleReferenceCacheKey(
        StudioStyleTile tile,
        IReadOnlyList<StyleBackground> backgrounds)
    {
        // Missing parts become empty strings. The key looks like
        // "id|bgA,bgB|coverSha|groomingSha", so a change of background order, cover or grooming
        // gives a new key.
        string styleId = tile.Public?.PublicId ?? tile.Style?.StyleId ?? "";
        string coverSha = tile.Public?.Cover?.Sha256 ?? tile.Style?.Cover?.Sha256 ?? "";
        string groomingSha = tile.Public?.Grooming?.Sha256 ?? tile.Style?.Grooming?.Sha256 ?? "";
        string backgroundIds = string.Join(",", backgrounds.Select(background => background.BackgroundId));
        return $"{styleId}|{backgroundIds}|{coverSha}|{groomingSha}";
    }

    /// <summary>
    /// File.Exists is false for null or empty paths, so a cached reference counts as usable only
    /// when every listed path is set and present.
    /// </summary>
    private static bool StyleReferencePathsExist(StyleShootReference reference) =>
        File.Exists(reference.ReferencePath)
        && File.Exists(reference.OriginalReferencePath)
        && File.Exists(reference.BackgroundPath)
        && reference.EffectiveBackgroundPaths.All(File.Exists)
        && File.Exists(reference.FullBodyReferencePath)
        && File.Exists(reference.BodyReferencePath)
        && File.Exists(reference.CaptureEvidencePath)
        && (reference.ActionEvidencePaths ?? Array.Empty<string>()).All(File.Exists)
        && File.Exists(reference.PreviewPath)
        && File.Exists(reference.MakeupPath);

    private void PreviewStyleTile(StudioStyleTile tile)
    {
        // Does nothing until the tile has both a Reference and a ReferencePath, which
        // ResolveStyleTileAsync sets.
        if (tile.Reference is not { } reference || string.IsNullOrWhiteSpace(tile.ReferencePath)) return;
        _vm.ActiveStyleShootSelection = tile.Public is { } publicStyle
            ? StyleShootSelection.Of(publicStyle)
            : tile.Style is not null ? StyleShootSelection.Of(tile.Style) : null;
        // The preview image is passed as the makeup reference, and usableBackgrounds is null
        // rather than an empty list when the tile has no background paths.
        _vm.SelectPhotoStyle(
            reference,
            referencePaths: new[] { tile.ReferencePath },
            makeupReferencePath: tile.PreviewPath,
            backgroundSceneLabel: tile.BackgroundLabel,
            backgroundScenePath: tile.BackgroundPath,
            usableBackgrounds: tile.BackgroundPaths.Count > 0 ? tile.BackgroundPaths : null);
    }

    private async Task ApplyStyleTileAsync(StudioStyleTile tile, CloudStyleLibraryClient client)
    {
        // Nothing is previewed or recorded unless preparation succeeds; the steps after it depend
        // on the tile's prepared fields.
        if (!await ResolveStyleTileAsync(tile, client)) return;
        PreviewStyleTile(tile);
        _appliedStyleId = tile.ReferenceStyleId;
        RefreshAutoIdentityForStyle();
        SetStyleStatus(string.Empty);
        App.ViewModel.StatusBar = $"已选风格：{tile.Name}。";
        RefreshAll();
        await ShowStageImageAsync();
    }

    // 当前选中的风格若没有可用妆发图，立刻把「使用风格妆发」清回 false 并隐藏开关；
    // 从「不可用」变成「可用」时默认勾选「使用风格妆发」，之后沿用用户的选择。
    private void RefreshStudioStyleMakeupChoice()
    {
        // Makeup counts as available when any ticked tile has a makeup path whose file exists.
        bool available = Styles.Any(tile => tile.IsSelected
            && !string.IsNullOrWhiteSpace(tile.MakeupPath) && File.Exists(tile.MakeupPath));
        bool wasAvailable = _styleMakeupAvailable;
        _styleMakeupAvailable = available;
        if (!available)
        {
            _useStyleMakeup = false;
            UseStyleMakeupCheck.IsChecked = false;
            UseStyleMakeupCheck.Visibility = Visibility.Collapsed;
            return;
        }

        if (!wasAvailable) _useStyleMakeup = true;
        UseStyleMakeupCheck.IsChecked = _useStyleMakeup;
        UseStyleMakeupCheck.Visibility = Visibility.Visible;
    }

    private void OnUseStyleMakeupChanged(object sender, RoutedEventArgs e)
    {
        // IsChecked is a nullable bool, so an indeterminate state counts as not using style
        // makeup.
        _useStyleMakeup = UseStyleMakeupCheck.IsChecked == true;
        Logger.Write(_useStyleMakeup
            ? "风格拍摄场：使用风格妆发。"
            : "风格拍摄场：不使用风格妆发，按 author 妆发生成。");
    }

    private string[] V2Targets()
    {
        // Takes up to six distinct existing image paths, compared without case; product images are
        // used only when none of these qualify.
        string[] targets = _vm.AllImagePaths.Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(6)
            .ToArray();
        if (targets.Length != 0) return targets;
        return _vm.ProductImagePaths.Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(6)
            .ToArray();
    }

    /// <summary>
    /// V2 needs at least one ready tile, at most 10 images and a known target role, and every tile
    /// must be a library or public style that is not headless and has no body reference.
    /// </summary>
    private static bool CanUseStyleShootV2(IReadOnlyList<StudioStyleTile> ready, int count, string targetRole)
        => ready.Count > 0 && count <= 10 && targetRole != "UNKNOWN"
           && ready.All(tile => !tile.SuggestedHeadless && string.IsNullOrWhiteSpace(tile.BodyReferencePath)
               && (tile.Style is not null || tile.Public is not null));

    private static bool HasStyleBackgroundPlate(StudioStyleTile tile)
    {
        // A non-empty BackgroundPaths list takes priority; the single BackgroundPath is checked
        // only when that list is null or empty.
        IReadOnlyList<string> backgrounds = tile.BackgroundPaths is { Count: > 0 } paths
            ? paths
            : string.IsNullOrWhiteSpace(tile.BackgroundPath) ? [] : [tile.BackgroundPath];
        return backgrounds.Any(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path));
    }

    private static string DescribeV2Blockers(IReadOnlyList<string> reasons)
    {
        // Each reason is "code" or "code:detail", split at the first colon; e.g.
        // "outfit_incomplete:鞋" becomes "搭配不完整（缺 鞋）". Unknown codes are shown as the raw reason,
        // the parts are joined with "、", and an empty list gives "未准备完成".
        if (reasons.Count == 0) return "未准备完成";
        return string.Join("、", reasons.Select(reason =>
        {
            int colon = reason.IndexOf(':');
            string code = colon < 0 ? reason : reason[..colon];
            string detail = colon < 0 ? "" : reason[(colon + 1)..];
            return code switch
            {
                "background_missing" => "风格没有背景板",
                "identity_missing" => "缺少身份图",
                "random_identity_profile_missing" => "随机模特档案缺失",
                "target_missing" => "缺少商品图",
                "target_role_unknown" => "认不出商品的穿着部位",
                "line_unsupported" => "拍摄线路不支持",
                "count_out_of_range" => "张数超出范围",
                "outfit_incomplete" => "搭配不完整" + (detail.Length > 0 ? $"（缺 {detail}）" : ""),
                _ => reason,
            };
        }));
    }
}
