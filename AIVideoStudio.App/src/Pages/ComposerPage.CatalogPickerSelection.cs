/*
 * Drives the selection side of a catalog picker dialog: it summarizes what is chosen, lists the
 * chosen images grouped by SKU, pages the asset grid, and loads thumbnails lazily. RenderAssets
 * rebuilds displayedBoards from materialCache plus selectedBoards, filtered by the focused SKU and
 * the category, adds up to 24 grid items per call, and ends by calling UpdateSelectionSummary. The
 * summary rewrites the counts text, the button labels and the selected list, whose buttons change
 * focusedSku or selectedBoards and then redraw through RenderProducts and RenderAssets. Thumbnails
 * go through session.previewGate and are cached as jpg files under root/thumbs.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using Microsoft.Win32;
using AIVideoStudio.Shared;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    sealed partial class CatalogPickerState
    {
        internal string SelectedStyleTag()
        {
            // Yields an empty string when nothing is selected, the item is not a ComboBoxItem, or
            // it has no Tag.
            return (style.SelectedItem as Microsoft.UI.Xaml.Controls.ComboBoxItem)?.Tag?.ToString() ?? "";
        }

        internal void UpdateSelectionSummary()
        {
            RebuildSelectionKeys();
            // count is images, while tasks is distinct garment plus color keys; three images of
            // one garment in two colors give count 3 and tasks 2.
            var count = selectedBoards.Count; var tasks = selectedBoards.Values
                .Select(x => CatalogSkuSelection.SkuKey(CatalogText(x, "garment_id"), CatalogText(x, "catalog_sku_color"))).Distinct().Count();
            counts.Text = $"已选 {selectedProducts.Count} 款 · {selectedSkus.Count} 个颜色 SKU · {count} 张图片 · {tasks} 个任务";
            // The label is chosen in order: photography, then productVideo, then videoBatch or
            // photo preparation.
            dialog.SecondaryButtonText = session.photography ? "使用选中参考（" + count + "）" : session.productVideo ? "添加选中图片（" + count + " 张）" : (session.videoBatch ? "准备视频（" + tasks + "个颜色）" : "准备拍照（" + tasks + "个颜色）");
            // For videoSources sessions, both branches below replace the counts text and button
            // label set just above.
            if (session.videoSources && SingleVideoModeSelected())
            {
                counts.Text = $"已选 {selectedProducts.Count} 款 · {selectedSkus.Count} 个颜色 SKU · {count} 张图片；确认后进入视频批量，再添加参考视频。";
                dialog.SecondaryButtonText = $"准备批量视频（{selectedSkus.Count} 个颜色）";
            }
            else if (session.videoSources)
            {
                counts.Text = $"已选 {selectedProducts.Count} 款 · {selectedSkus.Count} 个颜色 · {count} 张照片，加入当前{(session.page.ViewModel.IsVideoGroup ? "多人同框" : "穿搭展示视频")}。";
                dialog.SecondaryButtonText = $"添加选中照片（{count}张）";
            }
            // Confirming needs at least one image and no catalog or material loading in progress.
            dialog.IsSecondaryButtonEnabled = count > 0 && !loading && materialLoading == 0;
            // productVideo replaces the text outright; the other branches append a second hint
            // line.
            if (session.productVideo)
                counts.Text = $"已选 {selectedProducts.Count} 款 · {count} 张图片；还可添加 {RemainingCapacity()} 张（产品视频最多 {4} 张）。";
            else if (session.videoSources && !SingleVideoModeSelected())
                counts.Text += $"\n{(session.page.ViewModel.IsVideoGroup ? "每张照片对应一位人物" : "同套角度与细节归并，不同完整穿搭按顺序展示")}；当前还可添加 {RemainingCapacity()} 张。";
            else if (session.videoSources)
                counts.Text += "\n一个颜色 SKU 是一条商品单元；确认后按顺序与参考视频循环配对。";
            else if (!session.photography)
                counts.Text += $"\n超过{(session.videoBatch ? RemainingCapacity() : Math.Min(6, RemainingCapacity()))}张优先精简细节图，保留搭配、模特和正背面颜色图。{(session.videoBatch? "\n同款同颜色图片合并为参考，不同颜色分开生成。": "")}";
            // Select-all is off in the primary mode and while loading.
            all.IsEnabled = !PrimaryModeSelected() && !loading;
            allImages.IsEnabled = clearImages.IsEnabled = category.SelectedIndex > 0 && displayedBoards.Count > 0 && !loading && materialLoading == 0;
            selectedPanel.Header = $"已选清单（{tasks}个颜色 · {selectedBoards.Count}张图片）";
            // The list is rebuilt from scratch on every call, so rows never go stale.
            selectedList.Children.Clear();
            if (count == 0)
                selectedList.Children.Add(new TextBlock { Text = "浏览颜色不会自动添加图片；勾选右侧素材后显示在这里。", TextWrapping = TextWrapping.Wrap, Opacity = 0.7, FontSize = 12 });
            // One row per garment plus color key, with image counts per category shown in the
            // title.
            foreach (var sku in selectedBoards.Values.GroupBy(r => CatalogSkuSelection.SkuKey(CatalogText(r, "garment_id"), CatalogText(r, "catalog_sku_color"))))
            {
                var first = sku.First();
                var categories = string.Join("、", sku.GroupBy(CatalogProductSelection.Category).Select(g => g.Key + " " + g.Count() + "张"));
                var row = new Microsoft.UI.Xaml.Controls.Grid { ColumnSpacing = 8 };
                row.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star) });
                row.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = Microsoft.UI.Xaml.GridLength.Auto });
                var title = new Microsoft.UI.Xaml.Controls.Button { Content = CatalogText(first, "garment_name") + " · " + CatalogText(first, "catalog_sku_color") + "：" + categories, HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch, HorizontalContentAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Left };
                ToolTipService.SetToolTip(title, title.Content);
                // Focusing a SKU also expands its garment so the product list shows it, then both
                // panes redraw.
                title.Click += (_, _) => { focusedSku = sku.Key; expandedProducts.Add(CatalogText(first, "garment_id")); RenderProducts(); RenderAssets(); };
                var remove = new Microsoft.UI.Xaml.Controls.Button { Content = "移除", MinWidth = 60 };
                Microsoft.UI.Xaml.Controls.Grid.SetColumn(remove, 1);
                remove.Click += (_, _) =>
                {
                    // Removes every image captured in this row's group; the redraw ends in
                    // UpdateSelectionSummary, which rebuilds this list.
                    foreach (var key in sku.Select(CatalogSkuSelection.ImageKey).ToArray()) selectedBoards.Remove(key);
                    RenderProducts(); RenderAssets();
                };
                row.Children.Add(title); row.Children.Add(remove);
                selectedList.Children.Add(row);
            }
        }
        internal void UpdateDialogTitle()
        {
            // Only videoSources sessions carry a mode-dependent title.
            if (!session.videoSources) return;
            dialog.Title = SingleVideoModeSelected() ? "批量选择商品（多商品 → 多条视频）" : "为当前视频选择穿搭素材（单套 / 多套）";
        }

        /// <summary>
        /// Selection-changed handler for the mode control: the title and every mode-dependent label
        /// refresh together.
        /// </summary>
        internal void OnModeChangedRetitle(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            UpdateDialogTitle();
            UpdateSelectionSummary();
        }

        internal async System.Threading.Tasks.Task LoadThumbnailAsync(Microsoft.UI.Xaml.Controls.Image image, System.Text.Json.JsonElement record, bool board)
        {
            // entered makes the finally release the gate only after WaitAsync actually succeeded,
            // so a cancelled wait does not over-release it.
            var entered = false;
            try
            {
                await session.previewGate.WaitAsync(session.previews.Token);
                entered = true;
                // EnsureCurrent is checked before and after the download so work belonging to an
                // older session stops there.
                session.EnsureCurrent();
                // An image already unloaded from the grid needs no thumbnail.
                if (!image.IsLoaded) return;
                var id = CatalogText(record, "garment_id");
                var sku = board ? CatalogText(record, "record_id") : "";
                // Board thumbnails are keyed by record_id; garment thumbnails by id and
                // updated_at, so a changed garment gets a new file.
                var key = board ? sku : $"{id}-{CatalogText(record, "updated_at")}";
                var file = Path.Combine(root, "thumbs", $"{key}.jpg");
                // A cached file is reused; only missing thumbnails are downloaded.
                if (!File.Exists(file))
                {
                    var destination = file;
                    await GarmentVideoOutput.WriteAsync(destination, await client.DownloadThumbnailAsync(id, board ? sku : null, session.previews.Token), session.previews.Token);
                }
                session.EnsureCurrent();
                // Decoded at 320 pixels; any failure falls to the catch blocks and leaves the
                // image empty.
                if (image.IsLoaded) image.Source = await LocalBitmap.LoadAsync(file, 320, session.previews.Token);
            }
            catch (OperationCanceledException) { }
            catch { }
            finally { if (entered) session.previewGate.Release(); }
        }

        /// <summary>
        /// reset true recomputes displayedBoards and clears the grid; reset false only appends the
        /// next page.
        /// </summary>
        internal void RenderAssets(bool reset = true)
        {
        rebuildingAssets = true;
        if (reset) { assets.Items.Clear(); shown = 0;
            // An empty focusedSku passes an empty set to Visible.
            var sku = new HashSet<string>(); if (focusedSku.Length > 0) sku.Add(focusedSku);
            // Selected boards are concatenated so chosen images stay visible even when absent from
            // materialCache; DistinctBy drops the resulting duplicates by ImageKey. Category index
            // 0 means no category filter.
            var source = materialCache.Values.SelectMany(x => x).Concat(selectedBoards.Values);
            displayedBoards = CatalogSkuSelection.Visible(source, sku, category.SelectedIndex == 0 ? "" : category.SelectedItem?.ToString() ?? "").DistinctBy(CatalogSkuSelection.ImageKey).ToList();
            // focusedSku has the form garment_id, newline, color, which both the StartsWith match
            // and Split('\n').Last() rely on.
            var profile = loaded.FirstOrDefault(p => focusedSku.StartsWith(CatalogText(p, "garment_id") + "\n", StringComparison.Ordinal));
            var record = selectedBoards.Values.FirstOrDefault(r => CatalogSkuSelection.SkuKey(CatalogText(r, "garment_id"), CatalogText(r, "catalog_sku_color")) == focusedSku);
            // Falls back to the selected record's garment_name when the garment is not in loaded.
            var garment = profile.ValueKind == JsonValueKind.Object ? CatalogText(profile, "name") : CatalogText(record, "garment_name");
            currentSkuTitle.Text = focusedSku.Length == 0 ? "点击左侧颜色，查看对应素材" : garment + " · " + focusedSku.Split('\n').Last();
        }
        // Pages of 24: with 50 boards, successive calls show 24, 48, then 50.
        foreach (var board in displayedBoards.Skip(shown).Take(24))
        {
            Microsoft.UI.Xaml.Controls.Image image = null!;
            image = new Microsoft.UI.Xaml.Controls.Image { Width = 120, Height = 154, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
            var panel = new Microsoft.UI.Xaml.Controls.StackPanel { Width = 130, Spacing = 4, Margin = new Microsoft.UI.Xaml.Thickness(4) };
            panel.Children.Add(image);
            panel.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock { Text = CatalogText(board, "garment_name") + " · " + CatalogProductSelection.Color(board), TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, FontSize = 12 });
            var type = CatalogProductSelection.Category(board);
            // Color images are marked back or front from the payload's source_view.
            if (type == "颜色图") type += CatalogText(CatalogProductSelection.Payload(board), "source_view") == "BACK" ? " · 背面" : " · 正面";
            else if (CatalogText(board, "style_name").Length > 0) type += " · " + CatalogText(board, "style_name");
            panel.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock { Text = type, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, FontSize = 12, Opacity = 0.7 });
            // Items already in selectedBoards are reselected so the grid mirrors the selection
            // while rebuildingAssets is set.
            var item = new Microsoft.UI.Xaml.Controls.GridViewItem { Content = panel, Tag = board }; assets.Items.Add(item); if (selectedBoards.ContainsKey(CatalogSkuSelection.ImageKey(board))) assets.SelectedItems.Add(item); shown++;
            // Thumbnails load only once an item is realized, not for every board up front.
            item.Loaded += async (_, _) =>
            {
                await LoadThumbnailAsync(image, board, true);
            };
        }
        moreAssets.IsEnabled = shown < displayedBoards.Count;
        moreAssets.Content = moreAssets.IsEnabled ? $"显示更多图片（{shown}/{displayedBoards.Count}）" : $"图片已全部显示（{displayedBoards.Count}张）";
        // The flag is cleared before the summary so the final counts reflect the rebuilt grid.
        rebuildingAssets = false; UpdateSelectionSummary();
        }
    }
}
