/*
 * Runs the companion-item picker of the batch settings view: it builds a paged gallery of saved
 * items, keeps card checkboxes and the locked-selection summary in step with _choices, and decodes
 * thumbnails only for cards inside the scroll viewport. Cancellation is layered: Start links a
 * visible session to _lifetime, RenderGallery links a gallery session to that, and each thumbnail
 * load links its own source to the gallery session, so Stop or a re-render cancels everything
 * beneath it. After every await the code calls Current and drops late results once the view is
 * inactive, disposed or fails the identity check. Thumbnail and original-image requests share the
 * _images semaphore, and QueueVisibleCards folds many layout and scroll triggers into one
 * dispatcher pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Directory = System.IO.Directory;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    private sealed partial class RecipeBatchSettingsView : IDisposable
    {
        /// <summary>
        /// Puts the diagram above a size-12 caption with 6 units of spacing.
        /// </summary>
        private static StackPanel Option(string label, FrameworkElement diagram) =>
            new() { Spacing = 6, Children = { diagram, Text(label, 12) } };

        /// <summary>
        /// Draws a 96×54 schematic. When framing is true, index 1 moves the figure to the left with
        /// a 24 margin and other indexes centre it. When framing is false, index 1 adds an outlined
        /// box in the top right and index 2 adds two bottom-aligned blocks. Every variant gets a
        /// baseline and the accent figure.
        /// </summary>
        private static Grid Diagram(int index, bool framing)
        {
            Grid graphic = new() { Width = 96, Height = 54, Background = ReportBrush("SurfaceInsetBrush") };
            if (!framing && index == 1)
            {
                graphic.Children.Add(new Border
                {
                    Width = 28, Height = 32, BorderThickness = new(2), BorderBrush = ReportBrush("StrokeGlassBrush"),
                    HorizontalAlignment = HorizontalAlignment.Right, Margin = new(0, 4, 8, 0),
                    VerticalAlignment = VerticalAlignment.Top
                });
            }
            else if (!framing && index == 2)
            {
                // Each tuple is a block's width, height and left offset: an 18×34 block at 6 and a
                // 22×43 block at 65.
                foreach ((double width, double height, double left) in new[] { (18.0, 34.0, 6.0), (22.0, 43.0, 65.0) })
                {
                    graphic.Children.Add(new Rectangle
                    {
                        Width = width, Height = height, Fill = ReportBrush("SurfaceGlassBrush"),
                        HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom,
                        Margin = new(left, 0, 0, 0)
                    });
                }
            }
            // The baseline is added after the optional shapes, so it draws on top of them.
            graphic.Children.Add(new Border
            {
                Height = 1, Background = ReportBrush("StrokeGlassBrush"), VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new(4, 0, 4, 7)
            });
            StackPanel stand = new()
            {
                Spacing = 2, HorizontalAlignment = framing && index == 1 ? HorizontalAlignment.Left : HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new(framing && index == 1 ? 24 : 0, 0, 0, 0)
            };
            stand.Children.Add(new Ellipse { Width = 8, Height = 8, Fill = ReportBrush("BrandAccentBrush") });
            stand.Children.Add(new Rectangle { Width = 14, Height = 28, Fill = ReportBrush("BrandAccentBrush"), RadiusX = 3, RadiusY = 3 });
            graphic.Children.Add(stand);
            // Raw view keeps these decorative shapes out of the accessibility tree, so screen
            // readers only hear the option label.
            AutomationProperties.SetAccessibilityView(graphic, AccessibilityView.Raw);
            return graphic;
        }

        public void Activate() => Start();

        public void Deactivate() => Stop();

        /// <summary>
        /// Does nothing if already active, disposed or past the lifetime. If the identity check
        /// throws OperationCanceledException, _active stays false and no session is created.
        /// </summary>
        private void Start()
        {
            if (_active || _disposed || _lifetime.IsCancellationRequested)
            {
                return;
            }
            try
            {
                _checkIdentity();
            }
            catch (OperationCanceledException)
            {
                return;
            }
            _active = true;
            // Linking to _lifetime means that cancelling the lifetime also cancels every gallery
            // and card token derived from this session.
            _visibleSession = CancellationTokenSource.CreateLinkedTokenSource(_lifetime);
            RenderGallery();
            Logger.Write("批量设置：搭配品图片预览已激活。");
        }

        /// <summary>
        /// Tears down child sessions before the parent and then each card's load. Clearing
        /// Image.Source drops the decoded bitmaps. The null-conditional calls make a repeat Stop
        /// harmless.
        /// </summary>
        private void Stop()
        {
            _active = false;
            _gallerySession?.Cancel();
            _gallerySession?.Dispose();
            _gallerySession = null;
            _visibleSession?.Cancel();
            _visibleSession?.Dispose();
            _visibleSession = null;
            foreach (CompanionCard card in _cards)
            {
                card.Loading?.Cancel();
                card.Loading?.Dispose();
                card.Loading = null;
                card.Image.Source = null;
            }
        }

        /// <summary>
        /// _disposed is set before Stop, so Current fails from here on and any await still in
        /// flight discards its result.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Stop();
        }

        /// <summary>
        /// The shared post-await guard. It returns false when the view is inactive, disposed or
        /// cancelled, or when _checkIdentity throws OperationCanceledException. Other exceptions
        /// from that check propagate.
        /// </summary>
        private bool Current(CancellationToken ct)
        {
            if (!_active || _disposed || ct.IsCancellationRequested || _lifetime.IsCancellationRequested)
            {
                return false;
            }
            try
            {
                _checkIdentity();
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        private void RenderSelection()
        {
            // Missing ids are ids that are still locked but whose item can no longer be resolved.
            // They are listed after the real items so the user can remove them.
            IReadOnlyList<string> missing = _choices.MissingIds;
            _selectionSummary.Text = $"已锁定 {_choices.SelectedIds.Count} / 8 件" +
                (missing.Count > 0 ? $" · {missing.Count} 件原单品当前不可用，可在下方移除" : "");
            _chooseCompanions.Content = $"选择真实搭配品 · 已锁定 {_choices.SelectedIds.Count} / 8 件 ↓";
            _footerSummary.Text = $"锁定 {_choices.SelectedIds.Count} 件真实搭配品 · 整批使用同一模特";
            _selected.Children.Clear();
            // Resolved items supply their own name and category label. Missing ids get fixed
            // placeholder text instead, but each row still carries its id for the remove button.
            foreach ((string id, string name, string category) in _choices.SelectedItems.Select(x => (x.ItemId, x.Name, CategoryLabel(x.Category))).Concat(
                missing.Select(id => (id, "原锁定单品当前不可用", "请移除或重新选择"))))
            {
                Grid row = new()
                {
                    ColumnSpacing = 8, Padding = new(10, 6, 10, 6), Background = ReportBrush("SurfaceInsetBrush")
                };
                row.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
                TextBlock label = Text($"{name} · {category}", 12);
                label.VerticalAlignment = VerticalAlignment.Center;
                row.Children.Add(label);
                // Only missing rows show the raw id in a tooltip, because they have no readable
                // name.
                if (missing.Contains(id))
                {
                    ToolTipService.SetToolTip(label, $"原单品编号：{id}");
                }
                Button remove = new() { Content = "移除", MinHeight = 36, Style = RecipeSecondaryStyle() };
                AutomationProperties.SetName(remove, $"移除锁定：{name}");
                // The lambda captures this iteration's id. SelectionChanged rebuilds this list, so
                // the clicked row is replaced.
                remove.Click += (_, _) =>
                {
                    _choices.Remove(id);
                    SelectionChanged();
                };
                Grid.SetColumn(remove, 1);
                row.Children.Add(remove);
                _selected.Children.Add(row);
            }
            // The hint text is added only when nothing is locked. Missing ids alone still produce
            // rows above it.
            if (_choices.SelectedIds.Count == 0)
            {
                _selected.Children.Add(Text("暂不锁定搭配品，将按整批要求搭配。", 12));
            }
            // Rebuilding the summary can change the layout height and move the cards, so
            // visibility is re-queued after reflow.
            Reflow();
            QueueVisibleCards();
        }

        /// <summary>Coalesces scroll/search updates before decoding only viewport cards.</summary>
        private void QueueVisibleCards()
        {
            // _visibilityQueued allows only one pending callback at a time. If TryEnqueue fails,
            // the flag is reset so a later trigger can try again instead of staying blocked.
            if (_visibilityQueued || _disposed)
            {
                return;
            }
            _visibilityQueued = true;
            if (!Root.DispatcherQueue.TryEnqueue(() =>
            {
                // The flag is cleared before the update runs, so a trigger raised during the pass
                // queues a new pass instead of being lost.
                _visibilityQueued = false;
                UpdateVisibleCards();
            }))
            {
                _visibilityQueued = false;
            }
        }

        private void UpdateVisibleCards()
        {
            // A zero-sized scroll viewer has not been laid out yet, so there is no viewport to
            // test against.
            if (!_active || _disposed || _lifetime.IsCancellationRequested || _scroll.ActualWidth <= 0 || _scroll.ActualHeight <= 0)
            {
                return;
            }
            foreach (CompanionCard card in _cards)
            {
                // Cards that have not been measured are skipped. Their Loaded handler queues
                // another pass once they are.
                if (card.Root.ActualWidth <= 0 || card.Root.ActualHeight <= 0)
                {
                    continue;
                }
                Rect area;
                try
                {
                    // Converts the card's bounds into scroll-viewer coordinates. If the transform
                    // throws ArgumentException, the card is skipped for this pass.
                    area = card.Root.TransformToVisual(_scroll)
                        .TransformBounds(new Rect(0, 0, card.Root.ActualWidth, card.Root.ActualHeight));
                }
                catch (ArgumentException)
                {
                    continue;
                }
                // This is an overlap test with open edges. For example, in a 600-high viewport a
                // card whose top is at 590 counts as visible, but one whose top is exactly 600
                // does not.
                card.InViewport = area.Right > 0 && area.Bottom > 0 && area.Left < _scroll.ActualWidth && area.Top < _scroll.ActualHeight;
                if (card.InViewport && !_viewportReported)
                {
                    // Nothing shown resets this flag, so the log line is written once per view
                    // instance.
                    _viewportReported = true;
                    Logger.Write("批量设置：可见搭配品开始读取已有图片。");
                }
                if (card.InViewport)
                {
                    // A card that has failed is not retried automatically; only its reload button
                    // clears Failed.
                    if (card.Image.Source == null && card.Loading == null && !card.Failed)
                    {
                        _ = LoadThumbnail(card);
                    }
                }
                else
                {
                    // Leaving the viewport cancels any pending load and drops the bitmap, so only
                    // visible cards hold decoded images. Failed is kept as it is.
                    card.Loading?.Cancel();
                    card.Loading?.Dispose();
                    card.Loading = null;
                    card.Image.Source = null;
                    card.Placeholder.Visibility = Visibility.Visible;
                }
            }
        }

        private void SelectionChanged()
        {
            foreach (CompanionCard card in _cards)
            {
                // Re-reads the selection for every card, because removing an item from the summary
                // must also uncheck its card in the gallery.
                card.Select.IsChecked = _choices.SelectedIds.Contains(card.Item.ItemId);
                card.Root.BorderBrush = ReportBrush(card.Select.IsChecked == true ? "StrokeAccentBrush" : "StrokeGlassBrush");
                card.Root.Background = ReportBrush(card.Select.IsChecked == true ? "SurfaceAccentSoftBrush" : "SurfaceGlassBrush");
            }
            RenderSelection();
        }

        /// <summary>
        /// Rebuilds the current page from scratch. The old gallery session is cancelled first so
        /// that loads started for discarded cards cannot write to them.
        /// </summary>
        private void RenderGallery()
        {
            _gallerySession?.Cancel();
            _gallerySession?.Dispose();
            // When Start has not run, _visibleSession is null, so the gallery session is null too
            // and LoadThumbnail and OpenOriginal return at once.
            _gallerySession = _visibleSession is null ? null : CancellationTokenSource.CreateLinkedTokenSource(_visibleSession.Token);
            foreach (CompanionCard card in _cards)
            {
                card.Loading?.Cancel();
                card.Loading?.Dispose();
                card.Loading = null;
                card.Image.Source = null;
            }
            _cards.Clear();
            _gallery.Children.Clear();
            IReadOnlyList<StyleLibraryItem> matches = _choices.Matching(_search.Text.Trim(), (_category.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "");
            // Ceiling division with a minimum of 1. For example, 25 matches at 12 per page gives
            // (25 + 11) / 12 = 3 pages, and 0 matches still gives 1.
            int pages = Math.Max(1, (matches.Count + PageSize - 1) / PageSize);
            // Clamping keeps _page valid when a narrower search or category filter shrinks the
            // page count.
            _page = Math.Clamp(_page, 0, pages - 1);
            _resultSummary.Text = matches.Count == 0
                ? "暂无匹配的已保存搭配品。可调整搜索或类别，已锁定项仍保留。"
                : $"找到 {matches.Count} 件已保存搭配品 · 点击原图可放大，筛选和翻页保留已选";
            _previousPage.IsEnabled = _page > 0;
            _nextPage.IsEnabled = _page + 1 < pages;
            _pageSummary.Text = $"第 {_page + 1} / {pages} 页";
            // Only the current page's items become cards, which keeps _cards at most PageSize
            // long.
            foreach (StyleLibraryItem item in matches.Skip(_page * PageSize).Take(PageSize))
            {
                CompanionCard card = CreateCard(item);
                _cards.Add(card);
                _gallery.Children.Add(card.Root);
            }
            Reflow();
            QueueVisibleCards();
        }

        private CompanionCard CreateCard(StyleLibraryItem item)
        {
            StackPanel panel = new() { Spacing = 8 };
            // The placeholder is added after the image, so it sits on top until a load succeeds
            // and collapses it.
            Grid imageHost = new() { Height = 200, Background = ReportBrush("SurfaceInsetBrush") };
            Image image = new() { Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
            TextBlock placeholder = Text("真实单品预览", 12);
            placeholder.Margin = new(12);
            placeholder.HorizontalAlignment = HorizontalAlignment.Center;
            placeholder.VerticalAlignment = VerticalAlignment.Center;
            imageHost.Children.Add(image);
            imageHost.Children.Add(placeholder);
            Button enlarge = new()
            {
                Content = imageHost, Padding = new(0), HorizontalContentAlignment = HorizontalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch, BorderThickness = new(0)
            };
            AutomationProperties.SetName(enlarge, $"放大搭配品原图：{item.Name}");
            ToolTipService.SetToolTip(enlarge, "放大原图");
            panel.Children.Add(enlarge);
            panel.Children.Add(ReportHeading(item.Name, 14));
            panel.Children.Add(Text($"{CategoryLabel(item.Category)} · {item.SourceStyleName}", 12));
            CheckBox check = new()
            {
                Content = "锁定此单品", IsChecked = _choices.SelectedIds.Contains(item.ItemId)
            };
            panel.Children.Add(check);
            Button enlargeButton = new()
            {
                Content = "放大原图",
                HorizontalAlignment = HorizontalAlignment.Stretch, Style = RecipeSecondaryStyle()
            };
            panel.Children.Add(enlargeButton);
            Button reload = new()
            {
                Content = "重新读取图片", Visibility = Visibility.Collapsed,
                HorizontalAlignment = HorizontalAlignment.Stretch, Style = RecipeSecondaryStyle()
            };
            panel.Children.Add(reload);
            // The initial border colours are taken from the checkbox state, using the same brush
            // pair as SelectionChanged.
            bool checkedNow = check.IsChecked == true;
            Border border = new()
            {
                Child = panel, Padding = new(10), CornerRadius = new(10), BorderThickness = new(1),
                BorderBrush = ReportBrush(checkedNow ? "StrokeAccentBrush" : "StrokeGlassBrush"),
                Background = ReportBrush(checkedNow ? "SurfaceAccentSoftBrush" : "SurfaceGlassBrush")
            };
            CompanionCard card = new(item, border, image, placeholder, check, enlargeButton, reload);
            check.Checked += (_, _) =>
            {
                // If TrySelect refuses, the checkbox is reverted and an error is shown instead of
                // updating the summary.
                if (!_choices.TrySelect(item.ItemId))
                {
                    check.IsChecked = false;
                    Error.Text = "最多锁定 8 件，同类非配饰单品只能锁定一件。请先从已锁定汇总中移除。";
                    return;
                }
                Error.Text = "";
                SelectionChanged();
            };
            check.Unchecked += (_, _) =>
            {
                _choices.Remove(item.ItemId);
                SelectionChanged();
            };
            // Cards have no size until they are loaded, so each Loaded event queues a visibility
            // pass.
            border.Loaded += (_, _) => QueueVisibleCards();
            reload.Click += (_, _) =>
            {
                // Reload starts only when no load is in flight. It clears Failed so the visibility
                // pass can also retry the card later.
                if (card.Loading == null)
                {
                    card.Failed = false;
                    _ = LoadThumbnail(card);
                }
            };
            enlargeButton.Click += async (_, _) => await OpenOriginal(card);
            enlarge.Click += async (_, _) => await OpenOriginal(card);
            return card;
        }

        /// <summary>Downsamples one cached companion preview without blocking selection.</summary>
        private async Task LoadThumbnail(CompanionCard card)
        {
            // Takes a snapshot of the session, so a RenderGallery during the awaits cannot switch
            // this load onto the new session.
            CancellationTokenSource? gallery = _gallerySession;
            if (gallery is null || !Current(gallery.Token))
            {
                return;
            }
            // The per-card source doubles as an ownership token. Later checks compare card.Loading
            // against it to see whether a newer load has replaced this one.
            CancellationTokenSource cancellation = CancellationTokenSource.CreateLinkedTokenSource(gallery.Token);
            card.Loading = cancellation;
            CancellationToken token = cancellation.Token;
            bool entered = false;
            try
            {
                card.Placeholder.Text = "正在读取真实单品…";
                card.Reload.Visibility = Visibility.Collapsed;
                // Waits on a slot in the image semaphore. entered records whether a slot was
                // taken, so finally releases only what was acquired.
                await _images.WaitAsync(token);
                entered = true;
                if (!Current(token))
                {
                    return;
                }
                string photo = await _client.ThumbnailAsync(card.Item, token);
                if (!Current(token))
                {
                    return;
                }
                // Decodes at a size of 440 rather than at full resolution, to limit memory use per
                // card.
                BitmapImage preview = await LocalBitmap.LoadAsync(photo, 440, token);
                // Besides the usual current-view check, this confirms the card still belongs to
                // this load; otherwise the bitmap is discarded.
                if (!Current(token) || !ReferenceEquals(card.Loading, cancellation))
                {
                    return;
                }
                card.Image.Source = preview;
                card.Placeholder.Visibility = Visibility.Collapsed;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // The failure is shown only if this load is still the card's own and the view is
                // current; stale failures are ignored.
                if (Current(token) && ReferenceEquals(card.Loading, cancellation))
                {
                    card.Failed = true;
                    card.Placeholder.Text = "图片未读取，请重试";
                    card.Reload.Visibility = Visibility.Visible;
                    ToolTipService.SetToolTip(card.Reload, ex.Message);
                }
            }
            finally
            {
                if (entered)
                {
                    _images.Release();
                }
                // Clears Loading only if it still holds this load's source, so a newer load's
                // source is left in place.
                if (ReferenceEquals(card.Loading, cancellation))
                {
                    card.Loading = null;
                }
                cancellation.Dispose();
            }
        }

        /// <summary>
        /// Uses the gallery token directly. Disabling Enlarge while a request runs ignores repeated
        /// clicks from either of the two enlarge buttons.
        /// </summary>
        private async Task OpenOriginal(CompanionCard card)
        {
            CancellationTokenSource? gallery = _gallerySession;
            if (gallery is null || !Current(gallery.Token) || !card.Enlarge.IsEnabled)
            {
                return;
            }
            CancellationToken token = gallery.Token;
            bool entered = false;
            card.Enlarge.IsEnabled = false;
            try
            {
                await _images.WaitAsync(token);
                entered = true;
                if (!Current(token))
                {
                    return;
                }
                string photo = await _client.AccessoryPhotoAsync(card.Item, false, token);
                if (!Current(token))
                {
                    return;
                }
                // The viewer call is not awaited, so the semaphore slot is released as soon as the
                // call returns.
                ImageViewer.ShowAsync(Root.XamlRoot, photo, null);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                if (Current(token))
                {
                    Error.Text = "原图未打开：" + ex.Message;
                }
            }
            finally
            {
                if (entered)
                {
                    _images.Release();
                }
                // The button is re-enabled only while the view is current. Otherwise the card has
                // been discarded or the view stopped, and its state no longer matters.
                if (Current(token))
                {
                    card.Enlarge.IsEnabled = true;
                }
            }
        }
    }
}
