/*
 * Handles the confirm step of the catalog picker dialog and the bulk-add flyout that feeds it. kep
 * runs when the dialog's button is clicked. It either cancels the click with a message or, in the
 * default mode, trims the chosen boards and refills selectedBoards. keq turns one board into a
 * local cached original: it copies or downloads the file as needed and loads a preview.
 * ShowBulkAdd builds the flyout, hands its controls to a BulkAddState and adds one checkbox per
 * color choice for every loaded product. The methods share selectedBoards, materialCache, version,
 * selectionEpoch and the session flags.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    private sealed partial class CatalogPickerState
    {
        internal void kep(ContentDialog a, ContentDialogButtonClickEventArgs args)
        {
            // Setting args.Cancel keeps the dialog open, so confirming waits until the product
            // load and every material load have finished and at least one board is picked.
            if (loading || materialLoading > 0 || selectedBoards.Count == 0)
            {
                args.Cancel = true; return;
            }
            // The session flags are tested in this order and the first set flag decides, so a
            // session with both videoSources and productVideo set takes only this branch.
            if (session.videoSources)
            {
                // The photo count limit applies only when SingleVideoModeSelected() is false and no long-video sink is
                // attached. In every other case video-source selections pass unchecked.
                if (!SingleVideoModeSelected() && session.longVideoSink == null && selectedBoards.Count > RemainingCapacity()) { status.Text = $"当前还可添加 {RemainingCapacity()} 张照片，已选 {selectedBoards.Count} 张，请减少选择。"; args.Cancel = true; }
                // Video-source selections leave here without trimming, so selectedBoards stays
                // exactly as picked.
                return;
            }
            if (session.productVideo)
            {
                // Product-video mode always enforces the limit: with RemainingCapacity() = 3 and 5
                // selected, the message appears and the dialog stays open.
                if (selectedBoards.Count > RemainingCapacity()) { status.Text = $"当前还可添加 {RemainingCapacity()} 张产品图，已选 {selectedBoards.Count} 张，请减少选择。"; args.Cancel = true; }
                return;
            }
            // Photography sessions accept any selection unchanged.
            if (session.photography) return;
            try
            {
                // A snapshot is taken first because selectedBoards is cleared and refilled below.
                var chosen = selectedBoards.Values.ToArray();
                // Outside batch mode, at most 6 detail images are kept even when more slots
                // remain. For example, with RemainingCapacity() = 10 the cap is 6, and with RemainingCapacity() = 4 it is 4.
                var detailCap = session.videoBatch ? RemainingCapacity() : Math.Min(6, RemainingCapacity());
                var trimmed = CatalogSkuSelection.TrimDetails(
                    chosen, detailCap).ToArray();
                // The Build result is discarded, with every board marked "pending"; an exception
                // it throws reaches the catch below, which shows the message and keeps the dialog
                // open.
                _ = CatalogProductSelection.Build(
                    trimmed, trimmed.Select(_ => "pending").ToArray(),
                    CatalogMediaSync.AccountScope(session.baseUrl, session.token),
                    PrimaryModeSelected(), RemainingCapacity());
                // autoTrimmed counts the dropped boards: 9 chosen and 6 kept gives 3.
                autoTrimmed = chosen.Length - trimmed.Length;
                selectedBoards.Clear();
                // Entries are re-keyed by ImageKey, so boards sharing a key collapse into one
                // entry, with the later one kept.
                foreach (var board in trimmed) selectedBoards[CatalogSkuSelection.ImageKey(board)] = board;
            }
            catch (Exception exception)
            {
                // An exception thrown before the Clear leaves selectedBoards as it was.
                status.Text = exception.Message; args.Cancel = true;
            }
        }
        /// <summary>
        /// Returns the cache path of the board's original image. EnsureCurrent runs before any work
        /// and again after all awaits, so the path is only returned if that check still passes once
        /// the copy, fetch and preview load are done.
        /// </summary>
        internal async Task<string> keq(JsonElement board, CancellationToken ct)
        {
            session.EnsureCurrent();
            var payload = CatalogPayload(board);
            var id = CatalogText(board, "record_id");
            // Any missing or unlisted content_type falls back to ".png"; "image/webp" gives
            // ".webp".
            var extension = CatalogText(payload, "content_type") switch { "image/jpeg" => ".jpg", "image/webp" => ".webp", "image/gif" => ".gif", _ => ".png" };
            var cachePath = Path.Combine(AppPaths.RootDirectory, "garment-cache", scope, "originals", id + extension);
            // A file that is not yet cached is copied from root/originals, with the payload's
            // sha256 passed for verification.
            if (!File.Exists(cachePath))
                await GarmentVideoOutput.CopyVerifiedAsync(
                    Path.Combine(root, "originals", id + extension),
                    cachePath, CatalogText(payload, "sha256"), ct).ConfigureAwait(true);
            // This runs whether or not the copy ran, with a callback that downloads by garment_id
            // and record_id.
            await GarmentAssetCache.GetAsync(
                cachePath, CatalogText(payload, "sha256"),
                token => client.DownloadAsync(
                    CatalogText(board, "garment_id"), id, token),
                ct).ConfigureAwait(true);
            // The preview is loaded at size 176 before returning; its result is not kept.
            await ImagePreviewFactory.LoadAsync(cachePath, 176, ct).ConfigureAwait(true);
            session.EnsureCurrent();
            return cachePath;
        }
        /// <summary>
        /// Builds a flyout with three rows: a header, a scrolling list of color checkboxes and a
        /// footer with the summary and actions. It then loads any remaining product pages and each
        /// product's materials to fill the list.
        /// </summary>
        internal async void ShowBulkAdd()
        {
            var bulk = new BulkAddState
            {
                picker = this
            };
            // Returns before any UI is built when a primary mode is selected or a load is running.
            if (PrimaryModeSelected() || loading) return;

            var grid = new Grid();
            // Sized to the window minus 96 and clamped to 240..500 wide and 240..620 high: a
            // 1200-wide window gives 500, a 300-wide one gives 240.
            grid.Width = Math.Min(500.0, Math.Max(240.0, session.page.XamlRoot.Size.Width - 96.0));
            grid.Height = Math.Min(620.0, Math.Max(240.0, session.page.XamlRoot.Size.Height - 96.0));
            grid.RowSpacing = 10.0;
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Star)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            var header = new StackPanel
            {
                Spacing = 10.0
            };
            grid.Children.Add(header);
            header.Children.Add(new TextBlock
            {
                Text = "批量添加素材",
                FontSize = 18.0,
                FontWeight = FontWeights.SemiBold
            });
            bulk.hint = new TextBlock
            {
                Text = "正在读取当前筛选结果的颜色…",
                TextWrapping = TextWrapping.Wrap
            };
            header.Children.Add(bulk.hint);
            bulk.bulkCategories = ["搭配图", "模特图", "颜色图", "细节图"];
            var typeHeader = new Grid
            {
                ColumnSpacing = 8.0
            };
            typeHeader.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Star)
            });
            typeHeader.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });
            typeHeader.Children.Add(new TextBlock
            {
                Text = "要添加的图片类别（可多选）",
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            });
            var selectAllTypes = new HyperlinkButton
            {
                Content = "全选",
                Padding = new Thickness(8.0, 0.0, 8.0, 0.0),
                MinHeight = 28.0
            };
            Grid.SetColumn(selectAllTypes, 1);
            typeHeader.Children.Add(selectAllTypes);
            header.Children.Add(typeHeader);
            // Index 0 or no selection (-1) falls back to "搭配图"; if the selected text matches none
            // of the four categories, no type starts checked.
            var defaultType = category.SelectedIndex <= 0
                ? "搭配图"
                : category.SelectedItem?.ToString() ?? "搭配图";
            var typeRow = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            bulk.typeChecks = [];

            foreach (var type in bulk.bulkCategories)
            {
                var checkBox = new CheckBox
                {
                    Content = type,
                    IsChecked = type == defaultType,
                    MinWidth = 0.0,
                    Margin = new Thickness(0.0, 0.0, 10.0, 0.0)
                };
                AutomationProperties.SetName(checkBox, "添加" + type);
                bulk.typeChecks.Add(checkBox);
                typeRow.Children.Add(checkBox);
            }

            header.Children.Add(typeRow);
            var buttonRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8.0
            };
            // Both buttons stay disabled until every color has been read.
            var selectAll = new Button
            {
                Content = "选中下面所有颜色",
                IsEnabled = false
            };
            var clear = new Button
            {
                Content = "取消勾选",
                IsEnabled = false
            };
            buttonRow.Children.Add(selectAll);
            buttonRow.Children.Add(clear);
            header.Children.Add(buttonRow);
            var colorStack = new StackPanel
            {
                Spacing = 4.0
            };
            var scrollViewer = new ScrollViewer
            {
                Content = colorStack,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            };
            Grid.SetRow(scrollViewer, 1);
            grid.Children.Add(scrollViewer);
            var footer = new StackPanel
            {
                Spacing = 10.0
            };
            Grid.SetRow(footer, 2);
            grid.Children.Add(footer);
            bulk.summary = new TextBlock
            {
                Text = "尚未选择颜色",
                TextWrapping = TextWrapping.Wrap
            };
            footer.Children.Add(bulk.summary);
            var actions = new Grid
            {
                ColumnSpacing = 8.0
            };
            actions.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Star)
            });
            actions.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.0, GridUnitType.Star)
            });
            footer.Children.Add(actions);
            var close = new Button
            {
                Content = "关闭",
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            actions.Children.Add(close);
            bulk.add = new Button
            {
                Content = "添加选中素材",
                IsEnabled = false,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            Grid.SetColumn(bulk.add, 1);
            actions.Children.Add(bulk.add);
            var style = new Style
            {
                TargetType = typeof(FlyoutPresenter)
            };
            // The presenter may be 48 wider than the grid, and as tall as the window minus 32 but
            // never under 288.
            style.Setters.Add(new Setter(FrameworkElement.MaxWidthProperty, grid.Width + 48.0));
            style.Setters.Add(new Setter(FrameworkElement.MaxHeightProperty, Math.Max(288.0, session.page.XamlRoot.Size.Height - 32.0)));
            bulk.popup = new Flyout
            {
                Content = grid,
                FlyoutPresenterStyle = style
            };
            // Cancelled when session.previews is cancelled or when the flyout closes, which stops
            // the loading loop below.
            bulk.bulkLifetime = CancellationTokenSource.CreateLinkedTokenSource(session.previews.Token);
            var bulkToken = bulk.bulkLifetime.Token;
            close.Click += bulk.OnCloseClick;
            bulk.popup.Closed += bulk.OnPopupClosed;
            // Shown before loading starts so that the hint can report progress.
            bulk.popup.ShowAt(all);
            bulk.staged = [];
            bulk.checks = [];
            foreach (var check in bulk.typeChecks)
            {
                // Each handler delegate is created once and the same instance is attached to every
                // type checkbox.
                bulk.typeCheckedHandler ??= bulk.OnTypeChecked;
                check.Checked += bulk.typeCheckedHandler;
                bulk.typeUncheckedHandler ??= bulk.OnTypeUnchecked;
                check.Unchecked += bulk.typeUncheckedHandler;
            }

            selectAllTypes.Click += bulk.OnSelectAllTypesClick;
            selectAll.Click += bulk.OnSelectAllClick;
            clear.Click += bulk.OnClearClick;
            bulk.add.Click += bulk.OnAddClick;

            try
            {
                // Loading the next page is expected to raise version by exactly one. Starting at
                // 4, any value other than 5 means another load ran in between, and the method
                // stops.
                var expectedVersion = version;
                if (more.Visibility == Visibility.Visible)
                {
                    await LoadProductsAsync(false, true, false);
                    expectedVersion++;
                }
                // Also stops if a load is still running or the last one failed, leaving the hint
                // on its loading text.
                if (expectedVersion != version || loading || !loadSucceeded) return;
                // A change of selectionEpoch during any material load ends the method and leaves
                // the list partly filled.
                var epoch = selectionEpoch;
                var colors = loaded.ToArray();
                for (var i = 0; i < colors.Length; i++)
                {
                    bulkToken.ThrowIfCancellationRequested();
                    bulk.hint.Text = $"读取颜色 {i + 1}/{colors.Length}：{CatalogText(colors[i], "name")}";
                    await LoadMaterialsAsync(colors[i], epoch, bulkToken);
                    if (epoch != selectionEpoch) return;
                    // A product with no entry in materialCache yields no rows.
                    foreach (var choice in CatalogSkuSelection.Choices(materialCache.GetValueOrDefault(
                        CatalogText(colors[i], "garment_id")) ?? []))
                    {
                        var row = new BulkColorRow
                        {
                            bulk = bulk,
                            sku = choice
                        };
                        // The label shows product name, color and image count, for example "A ·
                        // 红（3张）".
                        var check = new CheckBox
                        {
                            Content = CatalogText(colors[i], "name") + " · " + row.sku.Color + "（" + row.sku.ImageCount + "张）"
                        };
                        check.Checked += row.OnChecked;
                        check.Unchecked += row.OnUnchecked;
                        row.bulk.checks.Add(check);
                        colorStack.Children.Add(check);
                    }
                }
                bulk.hint.Text = "只添加勾选颜色在所选类别中的图片；已有选择保留。";
                // Selection buttons are enabled only after every color has been listed.
                selectAll.IsEnabled = clear.IsEnabled = true;
                bulk.UpdateSummary();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Other failures are shown in the hint, and the selection buttons stay disabled.
                bulk.hint.Text = "读取失败：" + ex.Message;
            }
        }
    }
}
