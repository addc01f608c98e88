/*
 * Rebuilds the background-extraction panel for the current style from scratch each time it runs.
 * It picks the newest style snapshot, removes already-extracted photos from the selection, and
 * redraws the source-photo strip and preview caption. It then draws the active background, the
 * extracted-background list and the results of this style's batch, and finally derives capacity,
 * cost, the extract button state and the status line. Photo clicks change `_selectedPhotoIds` and
 * `_primaryPhotoId` and then call `RefreshSourcePhotos` again, so every selection change produces
 * a full redraw. When the dialog closes, `OnBackgroundDialogClosed` stops listening for
 * `BackgroundJobChanged` and cancels `_lifetime`, which every thumbnail load started here uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    private void RefreshSourcePhotos()
    {
        // Prefers the style returned by the background job when that job belongs to the same
        // style, so newly extracted backgrounds show up; otherwise it keeps `_current`, which must
        // already be set.
        var style = _backgroundJob?.Updated is { } completed && completed.StyleId == _current!.StyleId
            ? completed
            : _current!;
        // Writes the chosen snapshot back so that later reads of `_current`, including those made
        // by click handlers, see the updated backgrounds.
        _current = style;
        // Collects the photo ids that already have an extracted background, compared ordinally; a
        // null `Backgrounds` list counts as empty, giving zero extracted ids.
        var extracted = (style.Backgrounds ?? [])
            .Select(background => background.PhotoId)
            .ToHashSet(StringComparer.Ordinal);
        _sourceTitle.Text = extracted.Count == 0
            ? "选择来源照片"
            : $"选择来源照片 · 已抽取 {extracted.Count} 张（不可重复）";
        // `ToArray` takes a snapshot first, because removing from `_selectedPhotoIds` while the
        // `Where` enumerates it would throw. This drops photos that became extracted since they
        // were selected.
        foreach (var id in _selectedPhotoIds.Where(extracted.Contains).ToArray()) _selectedPhotoIds.Remove(id);
        // Keeps the primary photo valid. If it is unset or no longer selected, the first selected
        // photo becomes primary, or null when nothing is selected.
        if (_primaryPhotoId is null || !_selectedPhotoIds.Contains(_primaryPhotoId))
            _primaryPhotoId = SelectedPhotos.FirstOrDefault()?.PhotoId;
        var selected = _primaryPhoto;
        var selectedCount = SelectedPhotos.Length;
        // Counts the photos that can still be extracted; when this is zero and nothing is
        // selected, the captions explain that old backgrounds must be deleted first.
        var extractableCount = style.Photos.Count(photo => !extracted.Contains(photo.PhotoId));
        // Shows a job only when it belongs to this style; a job running for another style is
        // handled separately through `otherBatch` below.
        var batch = _backgroundJob?.StyleId == style.StyleId ? _backgroundJob : null;
        _sourceStrip.Children.Clear();
        for (var index = 0; index < style.Photos.Count; index++)
        {
            var photo = style.Photos[index];
            var used = extracted.Contains(photo.PhotoId);
            // An extracted photo never shows as selected, even if its id were still in the set.
            var selectedForBatch = !used && _selectedPhotoIds.Contains(photo.PhotoId);
            var image = new Image { Width = 56, Height = 72, Stretch = Stretch.Uniform };
            var check = new Border
            {
                Width = 18,
                Height = 18,
                CornerRadius = new CornerRadius(9),
                Background = (Brush)Application.Current.Resources["BrandAccentBrush"],
                BorderBrush = (Brush)Application.Current.Resources["SurfaceInsetBrush"],
                BorderThickness = new Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 2, 2, 0),
                Visibility = selectedForBatch ? Visibility.Visible : Visibility.Collapsed,
                Child = new FontIcon
                {
                    Glyph = "\uE73E",
                    FontSize = 10,
                    Foreground = (Brush)Application.Current.Resources["SurfaceInsetBrush"]
                }
            };
            var usedBadge = new Border
            {
                Background = (Brush)Application.Current.Resources["SurfaceAccentSoftBrush"],
                BorderBrush = (Brush)Application.Current.Resources["StrokeAccentBrush"],
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(999),
                Padding = new Thickness(4, 1, 4, 1),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 0, 2),
                Visibility = used ? Visibility.Visible : Visibility.Collapsed,
                Child = new TextBlock
                {
                    Text = "已抽取",
                    FontSize = 9.5,
                    Foreground = (Brush)Application.Current.Resources["BrandAccentBrush"]
                }
            };
            var content = new Grid();
            content.Children.Add(image);
            content.Children.Add(check);
            content.Children.Add(usedBadge);
            // Extracted photos get a disabled button, so they cannot be charged twice. The thicker
            // accent border marks photos selected for the batch.
            var button = new Button
            {
                Content = content,
                Width = 64,
                Height = 80,
                Padding = new Thickness(4),
                IsEnabled = !used,
                BorderThickness = new Thickness(selectedForBatch ? 2 : 1),
                BorderBrush = (Brush)Application.Current.Resources[selectedForBatch
                    ? "BrandAccentBrush"
                    : "StrokeGlassBrush"],
                CornerRadius = new CornerRadius(8)
            };
            // The accessible name uses a one-based photo number plus a selected or extracted
            // suffix, matching the tooltip text.
            AutomationProperties.SetName(button, $"来源照片 {index + 1}{(selectedForBatch ? "，已选" : used ? "，已抽取" : "")}");
            ToolTipService.SetToolTip(button, used
                ? $"来源照片 {index + 1} · 已抽取过，不重复扣费"
                : selectedForBatch ? $"来源照片 {index + 1} · 已选，再点取消" : $"来源照片 {index + 1} · 点击加入批量");
            // The handler captures `photo` and `used` from this redraw; this stays correct because
            // each click ends with a full rebuild that makes new handlers.
            button.Click += (_, _) =>
            {
                if (used) return;
                if (_selectedPhotoIds.Contains(photo.PhotoId))
                {
                    // Refuses to deselect the only remaining selected photo and shows a status
                    // message instead, so a click never empties a non-empty selection.
                    if (_selectedPhotoIds.Count == 1)
                    {
                        _status.Text = "至少选择一张尚未抽取的照片。";
                        return;
                    }
                    _selectedPhotoIds.Remove(photo.PhotoId);
                    // If the removed photo was primary, the first remaining selected photo takes
                    // over; at least one remains, because the count was above one before the
                    // removal.
                    if (_primaryPhotoId == photo.PhotoId) _primaryPhotoId = SelectedPhotos[0].PhotoId;
                }
                else
                {
                    _selectedPhotoIds.Add(photo.PhotoId);
                    // A newly added photo becomes primary only when no primary exists yet.
                    _primaryPhotoId ??= photo.PhotoId;
                }
                // Any selection change disarms the pending confirmation, so the two-click confirm
                // must start again for the new set and cost.
                ResetBackgroundConfirmation();
                RefreshSourcePhotos();
            };
            _sourceStrip.Children.Add(button);
            // Loads the thumbnail without awaiting it; the `_lifetime` token lets a dialog close
            // cancel loads that are still pending.
            _ = LoadBackgroundSourceThumbnailAsync(image, style.StyleId, photo, _lifetime!.Token);
        }
        // The caption cases are checked in order: no photos at all, nothing selected, primary
        // preview unavailable, otherwise a cost summary.
        if (style.Photos.Count == 0)
        {
            _sourcePreview.Source = null;
            _sourceCaption.Text = "这个风格还没有参考照片。";
        }
        else if (selectedCount == 0)
        {
            _sourcePreview.Source = null;
            _sourceCaption.Text = extractableCount == 0
                ? "这个风格的参考照片都已抽取过；删除旧背景后可重新抽取。"
                : "请选择一张或多张尚未抽取的来源照片。";
        }
        else if (selected is null)
        {
            _sourcePreview.Source = null;
            _sourceCaption.Text = "来源照片预览读取失败。";
        }
        else
        {
            // Cost is 50 per selected photo. For example, 3 selected photos give "已选 3 张 · 预计 150
            // 分", with the preview number taken from the primary photo's one-based position.
            _sourceCaption.Text = selectedCount == 1
                ? $"已选照片 {style.Photos.ToList().FindIndex(photo => photo == selected) + 1} · 50 分"
                : $"已选 {selectedCount} 张 · 预计 {selectedCount * 50} 分（预览：照片 {style.Photos.ToList().FindIndex(photo => photo == _primaryPhoto) + 1}）";
            _ = LoadSelectedSourcePhotoAsync(_lifetime!.Token);
        }
        _activeHost.Children.Clear();
        // The active background is read from `style.Background`, separately from the `Active`
        // flags that the list below uses for highlighting.
        var activeBackground = style.Background;
        if (activeBackground is not null)
        {
            var activeImage = new Image { Width = 150, Height = 200, Stretch = Stretch.Uniform };
            var activeFrame = new Border
            {
                Child = activeImage,
                Width = 158,
                Height = 208,
                Padding = new Thickness(4),
                CornerRadius = new CornerRadius(10),
                Background = (Brush)Application.Current.Resources["SurfaceInsetBrush"],
                BorderBrush = (Brush)Application.Current.Resources["StrokeAccentBrush"],
                BorderThickness = new Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            // `FindIndex` returns -1 when the source photo is no longer among the style's photos,
            // which gives 0 here and selects the generic label on the next line.
            var activeSource = style.Photos.ToList().FindIndex(photo => photo.PhotoId == activeBackground.PhotoId) + 1;
            var activeDetails = new StackPanel { Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
            activeDetails.Children.Add(Text(activeSource > 0 ? $"来源照片 {activeSource}" : "已设为当前背景", 12));
            activeDetails.Children.Add(Text($"{activeBackground.Width} × {activeBackground.Height}", 11));
            // The large-preview button and the double-tap on list thumbnails both open the same
            // `ShowBackgroundPreview` view.
            activeDetails.Children.Add(Button("查看大图", () => ShowBackgroundPreview(activeBackground), false));
            var activeRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 14 };
            activeRow.Children.Add(activeFrame);
            activeRow.Children.Add(activeDetails);
            _activeHost.Children.Add(activeRow);
            _ = LoadBackgroundThumbnailAsync(activeImage, activeBackground, _lifetime!.Token);
        }
        else
        {
            _activeHost.Children.Add(Text("还没有当前背景。抽取一张后会自动设为当前背景。", 12));
        }
        _backgroundsHost.Children.Clear();
        // A null `Backgrounds` list is treated as empty, so the empty-state text is added and the
        // loop below does nothing.
        IReadOnlyList<StyleBackground> backgrounds = style.Backgrounds ?? [];
        if (backgrounds.Count == 0)
            _backgroundsHost.Children.Add(Text("还没有抽取过背景。", 12));
        foreach (var background in backgrounds)
        {
            var thumbnail = new Image { Width = 132, Height = 176, Stretch = Stretch.Uniform };
            var frame = new Border
            {
                Child = thumbnail,
                Width = 140,
                Height = 184,
                Padding = new Thickness(4),
                CornerRadius = new CornerRadius(9),
                Background = (Brush)Application.Current.Resources["SurfaceInsetBrush"],
                BorderBrush = (Brush)Application.Current.Resources[background.Active
                    ? "StrokeAccentBrush"
                    : "StrokeGlassBrush"],
                BorderThickness = new Thickness(background.Active ? 2 : 1)
            };
            // Each row's handlers capture that row's `background` instance for preview, activation
            // and deletion.
            frame.DoubleTapped += (_, _) => ShowBackgroundPreview(background);
            ToolTipService.SetToolTip(frame, "双击查看背景大图");
            // Same one-based lookup as for the active background; 0 means the source photo is
            // gone, and the title then omits the photo number.
            var sourceNumber = style.Photos.ToList().FindIndex(photo => photo.PhotoId == background.PhotoId) + 1;
            var info = new StackPanel { Spacing = 5, VerticalAlignment = VerticalAlignment.Center };
            var title = Text(sourceNumber > 0 ? $"背景 · 来源照片 {sourceNumber}" : "背景", 13);
            title.FontWeight = FontWeights.SemiBold;
            info.Children.Add(title);
            if (background.Active)
            {
                info.Children.Add(new Border
                {
                    Background = (Brush)Application.Current.Resources["SurfaceAccentSoftBrush"],
                    BorderBrush = (Brush)Application.Current.Resources["StrokeAccentBrush"],
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(999),
                    Padding = new Thickness(7, 2, 7, 2),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Child = new TextBlock
                    {
                        Text = "当前背景",
                        FontSize = 10.5,
                        Foreground = (Brush)Application.Current.Resources["BrandAccentBrush"]
                    }
                });
            }
            info.Children.Add(Text($"{background.Width} × {background.Height}", 11));
            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The button is disabled on the background that is already active, so only other
            // backgrounds can be made current.
            var activateButton = new Button { Content = "设为当前", IsEnabled = !background.Active };
            activateButton.Click += (_, _) => SetActiveBackground(background);
            actions.Children.Add(activateButton);
            var deleteButton = new Button { Content = "删除" };
            // The delete button itself is passed to `DeleteBackground` along with the background.
            deleteButton.Click += (_, _) => DeleteBackground(background, deleteButton);
            actions.Children.Add(deleteButton);
            // Three columns: the thumbnail and the actions size to their content, and the details
            // column takes the remaining width.
            var row = new Grid { ColumnSpacing = 12 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.Children.Add(frame);
            Grid.SetColumn(info, 1);
            row.Children.Add(info);
            Grid.SetColumn(actions, 2);
            row.Children.Add(actions);
            _backgroundsHost.Children.Add(row);
            _ = LoadBackgroundThumbnailAsync(thumbnail, background, _lifetime!.Token);
        }
        _batchHost.Children.Clear();
        if (batch is not null)
        {
            _batchHost.Visibility = Visibility.Visible;
            // The summary shows successes out of total items and adds the failure count only when
            // it is above zero.
            var summary = Text($"本次批量 · 成功 {batch.SuccessCount}/{batch.Items.Count}"
                + (batch.FailureCount > 0 ? $" · 失败 {batch.FailureCount}" : ""), 12);
            summary.FontWeight = FontWeights.SemiBold;
            _batchHost.Children.Add(summary);
            foreach (var item in batch.Items)
            {
                var line = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
                var label = Text($"照片 {item.PhotoIndex} · {item.Status}", 11.5);
                if (!string.IsNullOrEmpty(item.Error))
                    label.Foreground = (Brush)Application.Current.Resources["DangerOnGlassBrush"];
                line.Children.Add(label);
                // The resave button appears only for an item whose image was generated but not
                // saved (`GeneratedPath` set, `Updated` null, `Error` set); its label says
                // resaving does not charge again.
                if (item.GeneratedPath is not null && item.Updated is null && !string.IsNullOrEmpty(item.Error))
                {
                    var resaveButton = new Button
                    {
                        Content = "重新保存（不重复扣费）",
                        FontSize = 11,
                        MinHeight = 0,
                        Padding = new Thickness(8, 2, 8, 2)
                    };
                    resaveButton.Click += (_, _) => ResaveBackground(item);
                    line.Children.Add(resaveButton);
                }
                _batchHost.Children.Add(line);
            }
        }
        else
        {
            // With no batch for this style, the results area is collapsed rather than left empty.
            _batchHost.Visibility = Visibility.Collapsed;
        }
        // Remaining room is `PageSize` minus the existing backgrounds, never below zero. For
        // example, with 2 slots left, selecting 3 photos sets `exceedsPage` and blocks extraction.
        var remainingCapacity = Math.Max(0, PageSize - (style.Backgrounds?.Count ?? 0));
        var exceedsPage = selectedCount > remainingCapacity;
        var cost = selectedCount * 50;
        var batchActive = batch?.Running == true;
        // A running job for a different style also blocks extraction here, so only one background
        // job runs at a time.
        var otherBatch = _backgroundJob is { Running: true } active && active.StyleId != style.StyleId;
        _progress.Visibility = batchActive || otherBatch || _preparing ? Visibility.Visible : Visibility.Collapsed;
        // Extraction is allowed only when nothing is preparing or running anywhere, at least one
        // photo is selected, and the selection fits the remaining room.
        _extractButton.IsEnabled = !_preparing && !batchActive && !otherBatch && selectedCount > 0 && !exceedsPage;
        // The button label follows the same priority as the status line, and the
        // armed-confirmation text appears only when extraction could actually start.
        _extractButton.Content = _preparing
            ? "正在准备来源照片…"
            : batchActive || otherBatch ? "正在抽取…"
            : selectedCount == 0 ? "抽取背景 · 50 分"
            : _confirmArmed ? $"确认抽取 {selectedCount} 张 · {cost} 分"
            : $"抽取 {selectedCount} 张 · {cost} 分";
        // The first matching condition sets the status. Blocking states (another style's job, a
        // running job, preparation, too many selected) come before the selection and confirmation
        // prompts.
        if (otherBatch)
            _status.Text = "另一个风格的背景正在抽取，完成后再试。";
        else if (batch?.Running == true)
            _status.Text = string.IsNullOrEmpty(batch.Error) ? batch.Status : $"抽取失败：{batch.Error}";
        else if (_preparing)
            _status.Text = "正在准备来源照片…";
        else if (exceedsPage)
            _status.Text = $"当前已有 {style.Backgrounds?.Count ?? 0} 张背景，最多还能抽 {remainingCapacity} 张；请减少选择。";
        else if (selectedCount == 0 && batch is not null)
            _status.Text = string.IsNullOrEmpty(batch.Error) ? batch.Status : $"抽取失败：{batch.Error}";
        else if (selectedCount == 0)
            _status.Text = style.Photos.Count == 0 ? "请先添加参考照片。"
                : extractableCount == 0 ? "这个风格的参考照片都已抽取过；删除旧背景后可重新抽取。"
                : "选择一张或多张尚未抽取的照片，每张 50 分；可一次抽取多张。";
        else if (_confirmArmed)
            _status.Text = $"确认后将提交 {selectedCount} 张背景出图，并从账号扣 {cost} 分。再点一次开始。";
        else
            _status.Text = $"已选 {selectedCount} 张；每张 50 分，共 {cost} 分。";
    }

    /// <summary>
    /// Cleans up when the background dialog closes; the subscription and `_lifetime` are the state
    /// that `RefreshSourcePhotos` depends on.
    /// </summary>
    private void OnBackgroundDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
    {
        // Unsubscribing stops later job updates from redrawing a panel that is no longer shown.
        BackgroundJobChanged -= RefreshSourcePhotos;
        // Cancels the token that the pending source, preview and background thumbnail loads were
        // given.
        _lifetime!.Cancel();
        // Restores the style detail view only if its scroll area was visible when the dialog
        // closed.
        if (DetailScroll.Visibility == Visibility.Visible)
            ShowDetailSafe();
    }
}
