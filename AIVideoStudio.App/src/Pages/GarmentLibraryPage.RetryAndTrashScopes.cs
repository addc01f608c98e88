using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
#if false // another batch viewer (BatchViewScope) that nothing creates: ShowGroupStyleBatchesAsync (.GroupStyleBatches.cs) with GroupStyleBatchDialog (.GroupStyleBatchRefresh) builds it
    private sealed partial class GroupItemRetryScope
    {
        internal async void OnRetryClick(object sender, RoutedEventArgs e)
        {
            // Disabled at once so a double click cannot send two paid retries; every path that
            // does not start a reload turns it back on.
            retry.IsEnabled = false;
            // The first click only arms the retry: it swaps the text to the paid confirm label and
            // locks the picker. The charge is sent only on a second click while Tag is true.
            if (!Equals(retry.Tag, true))
            {
                row.batch.view.retryConfirmation = true;
                row.batch.view.picker.IsEnabled = false;
                retry.Tag = true;
                retry.Content = "确认重试 · 50分";
                cancelRetry.Visibility = Visibility.Visible;
                retry.IsEnabled = true;
                return;
            }

            // Confirmation state is cleared before the request, so a failure leaves the button
            // ready for a fresh two-step retry.
            row.batch.view.retryConfirmation = false;
            retry.Tag = false;
            row.batch.view.picker.IsEnabled = true;
            cancelRetry.Visibility = Visibility.Collapsed;

            try
            {
                // The identity is checked before and after the await, so a result from an account
                // that was switched away is not loaded into the page.
                row.batch.view.session.CheckIdentity();
                await row.batch.view.session.identity.DispatchAsync(
                                        row.batch.view.session.page._scope,
                                        ct => row.batch.view.session.client.RetryGroupStyleItemAsync(row.batch.batchId, garment, ct));
                row.batch.view.session.CheckIdentity();
                await row.batch.view.LoadBatchAsync(false);
            }
            catch (Exception ex)
            {
                row.batch.view.session.page.Message(ex.Message, InfoBarSeverity.Warning);
                retry.IsEnabled = true;
            }
        }
    }

    private sealed class ContinuationPreviewScope
    {
        public string batchId;

        public BatchViewScope view;

        /// <summary>
        /// Asks the server what a continuation of this batch would do, before anything is started.
        /// </summary>
        internal Task<JsonElement> PreviewAsync(CancellationToken ct)
        {
            return view.session.client.PreviewGroupContinuationAsync(batchId, ct);
        }
    }

    private sealed class ContinueBatchScope
    {
        public string key;

        public string fingerprint;

        public string[] selected;

        public ContinuationPreviewScope preview;

        /// <summary>
        /// The key and fingerprint from the preview travel with the continue call, so the server
        /// can match it to what was previewed.
        /// </summary>
        internal Task<JsonElement> ContinueAsync(CancellationToken ct)
        {
            return preview.view.session.client.ContinueGroupBatchAsync(preview.batchId, key, fingerprint, selected, ct);
        }
    }
#endif

    private sealed class GroupStyleTrashScope
    {
        public string groupId;

        public GarmentLibraryPage page;

        public CloudGarmentClient client;

        public string scope;

        public string groupName;

        internal bool IsGroup(JsonElement g)
        {
            return GarmentLibraryPage.Text(g, "group_id") == groupId;
        }

        /// <summary>
        /// Throws if the page is closing, the identity changed, or the client or scope differs from
        /// the ones captured when this run began. Every await below is followed by this call so
        /// later steps never act for another account.
        /// </summary>
        internal void EnsureCurrent()
        {
            page._lifetime.Token.ThrowIfCancellationRequested();
            page.CheckIdentity();
            if (client != page._client || scope != page._scope)
            {
                throw new InvalidOperationException("账号已切换，请重新选择分组。");
            }
        }

        internal async Task RunAsync()
        {
            TrashStylePickerScope pickerScope = new TrashStylePickerScope { group = this };
            JsonElement result2 = await client.GetGroupStyleTrashStylesAsync(groupId, page._lifetime.Token);
            EnsureCurrent();
            // An empty item list ends the flow with a notice instead of showing an empty dialog.
            List<JsonElement> list = result2.GetProperty("items").EnumerateArray().ToList();
            if (list.Count == 0)
            {
                page.Message("分组“" + groupName + "”没有可删除的搭配图。", InfoBarSeverity.Informational);
                return;
            }

            // Rows are 96 each, kept between 160 and a cap that is itself held to 160–320 by the
            // window height minus 390. Three styles in an 800-high window: 288, under the cap of
            // 320; one style gives 96, raised to 160.
            double height = Math.Clamp(list.Count * 96d, 160d, Math.Clamp(page.XamlRoot.Size.Height - 390d, 160d, 320d));
            pickerScope.picker = new ListView
            {
                SelectionMode = ListViewSelectionMode.Multiple,
                IsMultiSelectCheckBoxEnabled = true,
                Height = height,
                MinWidth = 350.0,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            // Names that occur more than once are collected here so each copy can be labelled with
            // its position and kept disabled, since the picker only shows names and two styles
            // sharing one could not be told apart.
            HashSet<string> occupied = list.GroupBy(s => Text(s, "name"))
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToHashSet();
            Dictionary<string, int> seen = new Dictionary<string, int>();
            foreach (JsonElement current in list)
            {
                StyleEntryScope styleEntry = new StyleEntryScope { list = pickerScope, style = current };
                string name = Text(styleEntry.style, "name");
                // Counts occurrences so far, so the suffix number follows list order and starts at
                // 1.
                seen[name] = seen.GetValueOrDefault(name) + 1;
                // For two styles both named "A", the first shows as "A（来源 1）" and the second as
                // "A（来源 2）"; a unique name shows unchanged.
                string display = (occupied.Contains(name) ? $"{name}（来源 {seen[name]}）" : name);
                styleEntry.image = new Microsoft.UI.Xaml.Controls.Image
                {
                    Width = 60.0,
                    Height = 80.0,
                    Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform
                };
                StackPanel panel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 12.0
                };
                panel.Children.Add(styleEntry.image);
                StackPanel bodyPanel = new StackPanel
                {
                    Spacing = 4.0,
                    VerticalAlignment = VerticalAlignment.Center,
                    MaxWidth = 300.0
                };
                bodyPanel.Children.Add(new TextBlock
                {
                    Text = display,
                    TextWrapping = TextWrapping.Wrap
                });
                TextBlock details = new TextBlock
                {
                    Text = Text(styleEntry.style, "product_count") + " 件商品 / " + Text(styleEntry.style, "board_count") + " 张搭配图",
                    FontSize = 12.0,
                    TextWrapping = TextWrapping.Wrap
                };
                bodyPanel.Children.Add(details);
                panel.Children.Add(bodyPanel);
                styleEntry.entry = new ListViewItem
                {
                    Content = panel,
                    Tag = styleEntry.style,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    Padding = new Thickness(4.0),
                    IsEnabled = !occupied.Contains(name)
                };
                styleEntry.list.picker.Items.Add(styleEntry.entry);
                // Thumbnails are fetched only once each image is in the visual tree, so rows never
                // shown cost no download.
                styleEntry.image.Loaded += styleEntry.OnImageLoaded;
            }

            StackPanel panel2 = new StackPanel
            {
                Spacing = 12.0
            };
            panel2.Children.Add(new TextBlock
            {
                Text = "商品分组：" + groupName,
                TextWrapping = TextWrapping.Wrap
            });
            panel2.Children.Add(new TextBlock
            {
                Text = "勾选风格（可多选）",
                TextWrapping = TextWrapping.Wrap
            });
            StackPanel toolbar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8.0
            };
            Button all = new Button
            {
                Content = "全选可删除风格",
                Style = (Style)page.Resources["GarmentSecondaryButton"]
            };
            Button none = new Button
            {
                Content = "取消全选",
                Style = (Style)page.Resources["GarmentSecondaryButton"]
            };
            toolbar.Children.Add(all);
            toolbar.Children.Add(none);
            panel2.Children.Add(toolbar);
            panel2.Children.Add(pickerScope.picker);
            pickerScope.selectedCount = new TextBlock
            {
                Text = "尚未勾选风格",
                TextWrapping = TextWrapping.Wrap
            };
            panel2.Children.Add(pickerScope.selectedCount);
            panel2.Children.Add(new TextBlock
            {
                Text = "包含组内全部商品、全部颜色和分页中的所选风格搭配图。删除后可从各商品的回收站恢复。",
                TextWrapping = TextWrapping.Wrap
            });
            pickerScope.choose = page.ProductDialog("按风格删除搭配", panel2, "删除所选搭配");
            pickerScope.choose.IsSecondaryButtonEnabled = false;
            pickerScope.picker.SelectionChanged += pickerScope.OnSelectionChanged;
            all.Click += pickerScope.OnSelectAll;
            none.Click += pickerScope.OnSelectNone;
            // Anything but the secondary (delete) button, including closing the dialog, ends with
            // no change.
            if (await pickerScope.choose.ShowAsync() != ContentDialogResult.Secondary)
            {
                return;
            }

            EnsureCurrent();
            string[] selected = (from i in pickerScope.picker.SelectedItems.OfType<ListViewItem>()
                                 select Text((JsonElement)i.Tag, "style_key")).ToArray();
            if (selected.Length == 0)
            {
                return;
            }

            // The preview gives the current board count and a fingerprint. The trash call passes
            // that fingerprint so the server acts on the set that was shown.
            JsonElement preview = await client.PreviewGroupStyleTrashAsync(groupId, selected, page._lifetime.Token);
            EnsureCurrent();
            // Zero boards means the chosen styles were emptied since the list loaded; nothing is
            // sent.
            if (preview.GetProperty("board_count").GetInt32() == 0)
            {
                page.Message("所选风格已没有可删除的搭配图，请重新选择。", InfoBarSeverity.Informational);
                return;
            }

            JsonElement result;
            try
            {
                result = await client.TrashGroupStyleAsync(groupId, selected, Text(preview, "fingerprint"), page._lifetime.Token);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is InvalidOperationException)
            {
                page.Message(ex.Message + " 请重新打开「按风格删除搭配」并重新选择。", InfoBarSeverity.Warning);
                return;
            }

            EnsureCurrent();
            // The cached records and gallery signature are reset so the next render rebuilds from
            // the server instead of showing moved boards.
            page._catalogRecords.Clear();
            page._gallerySignature = "";
            // Records are reloaded only when a garment is open; otherwise the product list
            // re-render is enough.
            if (page._garment != null)
            {
                await page.LoadRecordsAsync();
            }

            EnsureCurrent();
            page.RenderProducts(false);
            page.Message($"已将 {Text(result, "product_count")} 件商品的 {Text(result, "deleted_count")} 张搭配图移入回收站。", InfoBarSeverity.Informational);
        }
    }

    private sealed class TrashStylePickerScope
    {
        public ListView picker;

        public ContentDialog choose;

        public TextBlock selectedCount;

        public GroupStyleTrashScope group;

        internal void OnSelectionChanged(object a, SelectionChangedEventArgs b)
        {
            JsonElement[] selections = (from i in picker.SelectedItems.OfType<ListViewItem>()
                                        select (JsonElement)i.Tag).ToArray();
            // Delete stays disabled until at least one style is ticked, matching the empty check
            // after the dialog closes.
            choose.IsSecondaryButtonEnabled = selections.Length != 0;
            // The total adds each selected style's board_count, e.g. styles with 3 and 5 boards
            // show "已选 2 个风格，共 8 张搭配图".
            selectedCount.Text = ((selections.Length != 0) ? $"已选 {selections.Length} 个风格，共 {selections.Sum((JsonElement s) => s.GetProperty("board_count").GetInt32())} 张搭配图" : "尚未勾选风格");
        }

        internal void OnSelectAll(object a, RoutedEventArgs b)
        {
            // Select-all skips disabled rows, so rows that are disabled at that moment are not
            // ticked.
            foreach (ListViewItem item2 in picker.Items.OfType<ListViewItem>().Where((ListViewItem i) => i.IsEnabled))
            {
                item2.IsSelected = true;
            }
        }

        internal void OnSelectNone(object a, RoutedEventArgs b)
        {
            // Clearing covers every row, whether enabled or not.
            foreach (ListViewItem item in picker.Items.OfType<ListViewItem>())
            {
                item.IsSelected = false;
            }
        }
    }

    private sealed class StyleEntryScope
    {
        public JsonElement style;

        public Microsoft.UI.Xaml.Controls.Image image;

        public ListViewItem entry;

        public TrashStylePickerScope list;

        internal async void OnImageLoaded(object a, RoutedEventArgs b)
        {
            try
            {
                JsonElement sample = style.GetProperty("sample_board");
                string path = await CachedThumbnailFileAsync(list.group.client, list.group.scope, Text(sample, "garment_id"), sample, list.group.page._lifetime.Token);
                list.group.EnsureCurrent();
                // The row may have been unloaded while the file was fetched, so the result is
                // dropped.
                if (!image.IsLoaded)
                {
                    return;
                }

                // Decoded at 120 pixels wide, twice the 60-wide image box, to keep it sharp on
                // high-DPI screens without decoding the full file.
                image.Source = new BitmapImage(new Uri(path))
                {
                    DecodePixelWidth = 120
                };
                entry.IsEnabled = !list.picker.Items.OfType<ListViewItem>().Any(i => i != entry && Text((JsonElement)i.Tag, "name") == Text(style, "name"));
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception)
            {
                // Other failures only add a tooltip, and only while the image is still shown, so
                // one bad thumbnail does not break the dialog.
                if (image.IsLoaded)
                {
                    ToolTipService.SetToolTip(image, "搭配示例暂不可用，请重新打开后重试。");
                }

                return;
            }
        }
    }

    private sealed class SourceDialogScope
    {
        public ContentDialog dialog;

        public ComboBox source;

        internal void OnSourceChanged(object a, SelectionChangedEventArgs b)
        {
            // Index 2 switches the action to entering product details by hand; every other source
            // shows "选择资料".
            dialog.SecondaryButtonText = ((source.SelectedIndex == 2) ? "填写商品信息" : "选择资料");
        }
    }

    private sealed partial class PanelScope
    {
        public Grid panel;
    }
}
