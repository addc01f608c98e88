/*
 * Builds the composer's style picker: one panel of extracted backgrounds for the chosen style, and
 * a list of style choices that grows as the user scrolls. ShowBackgroundPickerInner rebuilds the
 * background tiles and restores the earlier pick for the style key. Each tile click goes through
 * ToggleBackgroundAsync, which keeps an ordered selection list, saves its ids per key in memory
 * and through StyleBackgroundMemory, and fetches a full-size preview path for the first selected
 * entry. RefreshBackgroundSelection and RefreshBackgroundViewer repaint the tiles and the summary
 * from that shared list and path. The style list is rendered in pages of eight through the shared
 * rendered cursor, and covers load at most four at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using Microsoft.UI.Xaml.Input;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private sealed partial class StylePickerState
    {
        /// <summary>
        /// Rebuilds the picker for one style. backgroundMediaStyleId holds the key only when no
        /// public style is passed, and ToggleBackgroundAsync compares against it to choose the
        /// private or public preview call. The preview path is cleared so a path left from the
        /// previous style is not offered.
        /// </summary>
        private void ShowBackgroundPickerInner(string key, string styleName, IReadOnlyList<StyleBackground> all,
            PublicStyle? publicStyle, CancellationToken ct)
        {
            backgroundRows.Clear();
            backgroundList.Children.Clear();
            backgroundMediaStyleId = publicStyle == null ? key : null;
            currentPublicStyle = publicStyle;
            selectedBackgroundPreviewPath = null;
            selectedBackgrounds.Clear();
            // Restores the saved order for this key, or falls back to the active background, or
            // else the first one.
            selectedBackgrounds.AddRange(SelectedBackgrounds(key, all));
            backgroundPanel.Visibility = Visibility.Visible;
            // With no backgrounds, SelectedBackgrounds has returned an empty list, so the refresh
            // below collapses the summary label and the view button before returning.
            if (all.Count == 0)
            {
                backgroundHint.Text = "没有可拍摄背景。请先去风格库给这个风格提取背景，再回来拍摄。";
                backgroundScroll.Visibility = Visibility.Collapsed;
                RefreshBackgroundSelection();
                return;
            }

            backgroundScroll.Visibility = Visibility.Visible;
            backgroundHint.Text = $"共 {all.Count} 张已抽取背景；可多选，系统按点选顺序在本次任务里逐张轮换。环境背景可双击查看。";
            // Active backgrounds come first, then newest first; for example, an active tile from
            // last month sorts above two inactive tiles made today.
            foreach (var background in all.OrderByDescending(item => item.Active).ThenByDescending(item => item.CreatedAt))
            {
                var image = new Image { Width = 84, Height = 112, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
                var kind = BackgroundKind(background);
                var label = new TextBlock
                {
                    Text = background.Active ? $"当前 · {kind}" : kind,
                    FontSize = 10,
                    Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["TextTertiaryOnGlassBrush"],
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                var content = new StackPanel { Spacing = 3 };
                content.Children.Add(image);
                content.Children.Add(label);
                var clear = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
                var button = new Button
                {
                    Content = content,
                    Padding = new Thickness(4),
                    Background = clear,
                    BorderThickness = new Thickness(0),
                    HorizontalContentAlignment = HorizontalAlignment.Center
                };
                // These theme overrides keep the button transparent in the pointer-over and
                // pressed states, so the selection colour painted on the surrounding border stays
                // visible.
                button.Resources["ButtonBackground"] = clear;
                button.Resources["ButtonBackgroundPointerOver"] = clear;
                button.Resources["ButtonBackgroundPressed"] = clear;
                // The returned task is discarded; only the preview fetch inside
                // ToggleBackgroundAsync is wrapped in a try.
                button.Click += (_, _) => _ = ToggleBackgroundAsync(key, styleName, background, ct);
                // Only the environment kind gets a double-tap preview.
                if (BackgroundKind(background) == "环境")
                {
                    image.DoubleTapped += async (_, _) =>
                    {
                        if (ct.IsCancellationRequested) return;
                        // Selects the tapped background if it is not selected yet. The overlay
                        // then opens on selectedBackgroundPreviewPath, which ToggleBackgroundAsync
                        // fills from the first entry of the selection list.
                        if (!selectedBackgrounds.Any(item => string.Equals(item.BackgroundId, background.BackgroundId, StringComparison.Ordinal)))
                            await ToggleBackgroundAsync(key, styleName, background, ct);
                        if (string.IsNullOrWhiteSpace(selectedBackgroundPreviewPath)) return;
                        _ = ShowPreviewOverlayAsync(selectedBackgroundPreviewPath);
                    };
                }
                var border = new Border
                {
                    Padding = new Thickness(2),
                    CornerRadius = new CornerRadius(8),
                    Child = button
                };
                backgroundList.Children.Add(border);
                // The row keeps the border, data and label so RefreshBackgroundSelection can
                // restyle tiles without rebuilding them.
                backgroundRows.Add((border, background, label));
                // Thumbnails load in parallel with the loop; the same token lets a cancelled
                // picker drop loads that are still pending.
                _ = LoadBackgroundThumbnailAsync(image, key, background, publicStyle, ct);
            }
            RefreshBackgroundSelection();
            RefreshBackgroundViewer();
        }

        /// <summary>
        /// Removes a background already in the list, matched by ordinal id, or appends it, so list
        /// order is click order. For example, clicking A, B, C gives [A, B, C] with labels 1 to 3;
        /// clicking B again gives [A, C], and C becomes 2.
        /// </summary>
        internal async Task ToggleBackgroundAsync(string key, string styleName, StyleBackground background,
            CancellationToken ct)
        {
            if (ct.IsCancellationRequested) return;
            var index = selectedBackgrounds.FindIndex(item =>
                string.Equals(item.BackgroundId, background.BackgroundId, StringComparison.Ordinal));
            if (index >= 0) selectedBackgrounds.RemoveAt(index);
            else selectedBackgrounds.Add(background);
            // A new id list is stored for the key, so reopening the picker for the same key
            // restores this order through SelectedBackgrounds.
            selectedBackgroundsByStyle[key] = selectedBackgrounds.Select(item => item.BackgroundId).ToList();
            // Kept on disk too, so the studio's shoot of this style takes the same backgrounds.
            StyleBackgroundMemory.Remember(key, selectedBackgroundsByStyle[key]);
            // Cleared before the await, so the view button stays hidden until the new first
            // entry's path arrives.
            selectedBackgroundPreviewPath = null;
            RefreshBackgroundSelection();
            // Apply is enabled when at least one background is picked, or when a public style is
            // selected whose own background has a non-empty Sha256; && binds tighter than ||.
            SetCanApplyStyle(selectedBackgrounds.Count > 0 ||
                publicSelected && currentPublicStyle?.Background?.Sha256 is { Length: > 0 });
            UpdateApplySummary();
            // An empty selection stops here, after the UI has been updated.
            if (selectedBackgrounds.FirstOrDefault() is not { } selected) return;
            try
            {
                // The key matches backgroundMediaStyleId only when the picker was opened without a
                // public style; otherwise the public call uses currentPublicStyle with the same
                // flag that the thumbnail loader passes as true.
                var path = string.Equals(key, backgroundMediaStyleId, StringComparison.Ordinal)
                    ? await client.BackgroundAsync(key, selected, ct)
                    : await client.PublicBackgroundAsync(currentPublicStyle!, selected, false, ct);
                // A fetch that finishes after cancellation is dropped so a replaced picker is not
                // changed.
                if (ct.IsCancellationRequested) return;
                selectedBackgroundPreviewPath = path;
                RefreshBackgroundViewer();
            }
            catch (OperationCanceledException) { }
            catch (Exception exception)
            {
                Services.Logger.Write($"风格背景预览读取失败（{styleName}）：{exception.Message}");
            }
        }

        /// <summary>
        /// Each tile's position in the selection list gives its "n. " prefix, and the active marker
        /// is kept; selected tiles get the accent fill, the accent stroke and a thickness of 2.
        /// </summary>
        private void RefreshBackgroundSelection()
        {
            foreach (var (border, background, label) in backgroundRows)
            {
                var order = selectedBackgrounds.FindIndex(item => item.BackgroundId == background.BackgroundId);
                var selected = order >= 0;
                label.Text = (selected ? $"{order + 1}. " : "") + (background.Active ? "当前 · " : "") +
                    BackgroundKind(background);
                border.Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources[
                    selected ? "SurfaceAccentSelectedBrush" : "SurfaceGlassBrush"];
                border.BorderBrush = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources[
                    selected ? "StrokeAccentBrush" : "StrokeGlassBrush"];
                border.BorderThickness = new Thickness(selected ? 2 : 1);
            }
            RefreshBackgroundViewer();
        }

        /// <summary>
        /// The summary shows the kind for a single pick or the count for several. The view button
        /// appears only when the first pick is an environment background and its preview path has
        /// been loaded.
        /// </summary>
        private void RefreshBackgroundViewer()
        {
            if (selectedBackgrounds.FirstOrDefault() is not { } background)
            {
                selectedBackgroundLabel.Text = "";
                selectedBackgroundLabel.Visibility = Visibility.Collapsed;
                viewBackgroundButton.Visibility = Visibility.Collapsed;
                return;
            }
            selectedBackgroundLabel.Text = selectedBackgrounds.Count == 1
                ? "本次背景：" + BackgroundKind(background)
                : $"本次背景：{selectedBackgrounds.Count} 张（按顺序轮换）";
            selectedBackgroundLabel.Visibility = Visibility.Visible;
            viewBackgroundButton.Visibility = BackgroundKind(background) == "环境" &&
                !string.IsNullOrWhiteSpace(selectedBackgroundPreviewPath)
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Saved ids are mapped back in saved order, and ids missing from the list are dropped. For
        /// example, saved [x, y] with only y present gives [y]. If none survive, the active
        /// background is used, else the first in the given order, else an empty list.
        /// </summary>
        private List<StyleBackground> SelectedBackgrounds(
            string key, IReadOnlyList<StyleBackground> all)
        {
            if (selectedBackgroundsByStyle.TryGetValue(key, out var ids))
            {
                var selected = ids.Select(id => all.FirstOrDefault(item =>
                    string.Equals(item.BackgroundId, id, StringComparison.Ordinal)))
                    .Where(item => item != null).Cast<StyleBackground>().ToList();
                if (selected.Count > 0) return selected;
            }
            return all.FirstOrDefault(background => background.Active) is { } active
                ? [active] : [.. all.Take(1)];
        }

        /// <summary>
        /// Normalises Type to trimmed lower case. An empty type borrows the current public style's
        /// background type when the Sha256 values match, ignoring case. An unrecognised type yields
        /// the generic label for a real background and an empty string when the background is null.
        /// </summary>
        private string BackgroundKind(StyleBackground? background)
        {
            var type = background?.Type?.Trim().ToLowerInvariant() ?? "";
            if (string.IsNullOrWhiteSpace(type) &&
                currentPublicStyle?.Background is { } selected &&
                string.Equals(selected.Sha256, background?.Sha256, StringComparison.OrdinalIgnoreCase))
                type = (selected.Type ?? "").Trim().ToLowerInvariant();
            return type switch
            {
                "studio_white" => "白棚",
                "studio_plain" => "灰棚",
                "environment" => "环境",
                _ => background == null ? "" : "已选背景"
            };
        }

        /// <summary>
        /// Tries the thumbnail first; if that throws and the token is not cancelled, the full-size
        /// image is fetched instead. Cancellation is swallowed, and any other failure is only
        /// logged.
        /// </summary>
        private async Task LoadBackgroundThumbnailAsync(Image image, string key,
            StyleBackground background, PublicStyle? publicStyle, CancellationToken ct)
        {
            try
            {
                string path;
                try
                {
                    path = publicStyle == null
                        ? await client.BackgroundThumbnailAsync(key, background, ct)
                        : await client.PublicBackgroundAsync(publicStyle, background, true, ct);
                }
                catch (Exception) when (!ct.IsCancellationRequested)
                {
                    path = publicStyle == null
                        ? await client.BackgroundAsync(key, background, ct)
                        : await client.PublicBackgroundAsync(publicStyle, background, false, ct);
                }
                if (!ct.IsCancellationRequested)
                    image.Source = await LocalBitmap.LoadAsync(path, 180, ct);
            }
            catch (OperationCanceledException) { }
            catch (Exception exception) { Services.Logger.Write($"背景缩略图读取失败：{exception.Message}"); }
        }

        /// <summary>
        /// Thin wrapper over PrivateStyleImageAsync with its flag set to true.
        /// </summary>
        private async Task<string?> ChooseStylePreviewImageAsync(StyleLibraryStyle style, CancellationToken ct)
        {
            return await PrivateStyleImageAsync(style, true, ct);
        }

        /// <summary>
        /// A public choice tries its cover, then its background, and gives an empty string when it
        /// has no background or both attempts fail; cancellation is always rethrown. For a private
        /// choice, errors from PrivateStyleImageAsync propagate to the caller's retry, and null
        /// becomes an empty string.
        /// </summary>
        internal async Task<string?> LoadChoiceCoverAsync(PhotoStyleChoice choice)
        {
            if (choice.IsPublic)
            {
                try { return await client.PublicCoverAsync(choice.Public!, true, owner.lifetime.Token); }
                catch (OperationCanceledException) { throw; }
                catch
                {
                    try
                    {
                        return choice.Public!.Background == null
                            ? ""
                            : await client.PublicBackgroundAsync(
                                choice.Public, true, owner.lifetime.Token);
                    }
                    catch (OperationCanceledException) { throw; }
                    catch { return ""; }
                }
            }
            return await PrivateStyleImageAsync(choice.Private!, false, owner.lifetime.Token) ?? "";
        }

        private async Task RenderCoverBatchAsync(
            IReadOnlyList<(Image image, PhotoStyleChoice choice)> batch)
        {
            // Limits cover loading to four at a time; the semaphore is disposed only after every
            // item has finished.
            using var gate = new SemaphoreSlim(4);
            await Task.WhenAll(batch.Select(async item =>
            {
                await gate.WaitAsync(owner.lifetime.Token);
                try
                {
                    string cover;
                    // There are two attempts in total, with a 250 ms pause after the first failure
                    // only; the failure is logged only after both attempts fail.
                    try { cover = await LoadChoiceCoverAsync(item.choice); }
                    catch (Exception) when (!owner.lifetime.Token.IsCancellationRequested)
                    {
                        await Task.Delay(250, owner.lifetime.Token);
                        cover = await LoadChoiceCoverAsync(item.choice);
                    }
                    // An empty cover leaves the image blank, as happens for a public style with
                    // neither a cover nor a background.
                    if (!owner.lifetime.Token.IsCancellationRequested && !string.IsNullOrWhiteSpace(cover))
                        item.image.Source = await LocalBitmap.LoadAsync(
                            cover, 88, owner.lifetime.Token);
                }
                catch (Exception exception) when (!owner.lifetime.Token.IsCancellationRequested)
                {
                    Services.Logger.Write(
                        $"风格封面读取失败（{item.choice.Name}）：{exception.Message}");
                }
                finally
                {
                    gate.Release();
                }
            }));
        }

        /// <summary>
        /// For a public choice listed without a background, any public backgrounds found on the
        /// server switch its caption to the cover label in the accent brush, matching choices where
        /// HasBackground is true.
        /// </summary>
        private async Task UpdatePublicStyleBackgroundMarkerAsync(
            PhotoStyleChoice choice, TextBlock photoCount)
        {
            try
            {
                var background = await client.PublicBackgroundsAsync(
                    choice.Public!, owner.lifetime.Token);
                if (background.Count == 0) return;
                photoCount.Text = "公共风格 · 封面";
                photoCount.Foreground = (Microsoft.UI.Xaml.Media.Brush)
                    Application.Current.Resources["BrandAccentBrush"];
            }
            catch (OperationCanceledException) { }
            catch (Exception exception)
            {
                Services.Logger.Write(
                    $"公共风格背景标记读取失败（{choice.Name}）：{exception.Message}");
            }
        }

        /// <summary>
        /// Renders up to eight more choices starting at the shared rendered cursor. For example,
        /// with 20 choices and rendered at 16, stop is 20 and four rows are added.
        /// </summary>
        private void RenderMoreStyleChoices()
        {
            const int PageSize = 8;
            var batch = new List<(Image image, PhotoStyleChoice choice)>();
            var stop = Math.Min(rendered + PageSize, choices.Length);
            while (rendered < stop)
            {
                // The index is copied so each click handler selects its own row, because rendered
                // keeps changing.
                var index = rendered;
                var choice = choices[index];
                var image = new Image { Width = 44, Height = 56, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
                var preview = new Border { Width = 44, Height = 56, CornerRadius = new CornerRadius(6), Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["SurfaceInsetBrush"], Child = image };
                var title = new TextBlock { Text = choice.Name, FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis };
                // The caption depends on whether a background exists and whether the style is
                // public; the caution brush marks choices without a background.
                var photoCount = new TextBlock
                {
                    Text = choice.HasBackground
                        ? choice.IsPublic ? "公共风格 · 封面" : $"私有风格 · {choice.PhotoCount} 张"
                        : choice.IsPublic ? "公共风格 · 未提取背景" : "私有风格 · 未提取背景",
                    FontSize = 10,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources[
                        !choice.HasBackground ? "SystemFillColorCautionBrush" :
                        choice.IsPublic ? "BrandAccentBrush" : "TextTertiaryOnGlassBrush"]
                };
                var copy = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
                copy.Children.Add(title);
                copy.Children.Add(photoCount);
                if (!string.IsNullOrWhiteSpace(choice.SourceStyleName))
                    copy.Children.Add(new TextBlock
                    {
                        Text = "来源私有风格：" + choice.SourceStyleName,
                        FontSize = 10,
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["TextTertiaryOnGlassBrush"]
                    });
                var row = new Grid { ColumnSpacing = 8 };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Grid.SetColumn(copy, 1);
                row.Children.Add(preview);
                row.Children.Add(copy);

                var transparentBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
                var clear = new Button
                {
                    Content = row,
                    Padding = new Thickness(6),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    CornerRadius = new CornerRadius(8),
                    Background = transparentBrush,
                    BorderThickness = new Thickness(0)
                };
                // All six overrides keep the button transparent in every state, so the card's own
                // fill and stroke form the frame.
                clear.Resources["ButtonBackground"] = transparentBrush;
                clear.Resources["ButtonBackgroundPointerOver"] = transparentBrush;
                clear.Resources["ButtonBackgroundPressed"] = transparentBrush;
                clear.Resources["ButtonBorderBrush"] = transparentBrush;
                clear.Resources["ButtonBorderBrushPointerOver"] = transparentBrush;
                clear.Resources["ButtonBorderBrushPressed"] = transparentBrush;

                var card = new Border
                {
                    Margin = new Thickness(0, 0, 4, 0),
                    CornerRadius = new CornerRadius(8),
                    Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["SurfaceGlassBrush"],
                    BorderBrush = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["StrokeGlassBrush"],
                    BorderThickness = new Thickness(1),
                    Child = clear
                };
                clear.Click += (_, _) => SelectPhotoStyle(index);
                styleList.Children.Add(card);
                styleRows.Add((card, clear, choice));
                batch.Add((image, choice));
                // Only public choices not flagged with a background are checked again with the
                // server.
                if (choice.IsPublic && !choice.HasBackground && choice.Public != null)
                    _ = UpdatePublicStyleBackgroundMarkerAsync(choice, photoCount);
                rendered++;
            }
            // Covers for the whole page are requested together once its rows are in the list, and
            // the task is discarded.
            if (batch.Count > 0) _ = RenderCoverBatchAsync(batch);
            HighlightSelectedStyle();
            Services.Logger.Write($"风格库选图：已渲染 {rendered}/{choices.Length} 个风格。");
        }

        /// <summary>
        /// Loads the next page when the view is within 240 pixels of the bottom. For example, with
        /// extent 2000 and viewport 600, an offset of 1200 reaches 1800, which is not below 1760,
        /// so a page renders; an offset of 1100 gives 1700 and returns.
        /// </summary>
        private void OnStyleScrollViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
        {
            if (rendered >= choices.Length) return;
            if (styleScroll.VerticalOffset + styleScroll.ViewportHeight < styleScroll.ExtentHeight - 240) return;
            RenderMoreStyleChoices();
        }
    }
}
