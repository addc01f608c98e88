using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages
{
    public sealed partial class GarmentLibraryPage : Page, Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private sealed partial class ProductCardLoadState
        {
            internal int CountAssets(string type)
            {
                return assets.Count(r => Text(Payload(r), "asset_type") == type);
            }

            internal void ShowSummary()
            {
                loader.counts.Text = summary;
            }

            internal void ShowCover()
            {
                if (!loader.page._productCoverImages.TryGetValue(id, out BitmapImage image))
                {
                    image = new BitmapImage(new Uri(path)) { DecodePixelWidth = 400 };
                    loader.page._productCoverImages[id] = image;
                }
                loader.cover.Source = image;
                loader.placeholder.Visibility = Visibility.Collapsed;
            }
        }

#if false // second copy: DownloadGroupClick (.GroupActions.cs) downloads the group's pictures through DownloadSelectedProductsAsync
        private sealed class GroupDownloadState
        {
            public GarmentLibraryPage page;
            public CancellationTokenSource download;
            public CancellationToken ct;
            public CloudGarmentClient client;
            public string scope;
            public long total;

            internal void ThrowIfStale()
            {
                ct.ThrowIfCancellationRequested();
                page.CheckIdentity();
                if (!ReferenceEquals(client, page._client) || scope != page._scope)
                {
                    throw new OperationCanceledException();
                }
            }

            internal void ReportProgress(long bytes)
            {
                if (ReferenceEquals(page._groupDownloadRequest, download))
                {
                    page.GroupDownloadProgress.Value = Math.Min(page.GroupDownloadProgress.Maximum, bytes);
                    page.GroupDownloadStatus.Text = $"正在下载压缩包：{bytes / 1024d / 1024d:F1} / {total / 1024d / 1024d:F1} MB";
                }
            }
        }
#endif

#if false // second copies: RenderGroupFilter, ProductGroupPicker (.GroupActions.cs) and the group dialogs match and toggle inline
        private sealed class PreviousTagMatcher
        {
            public string previous;

            internal bool Matches(ComboBoxItem item)
            {
                return item.Tag?.ToString() == previous;
            }
        }

        private sealed class NewGroupNameToggle
        {
            public TextBox name;
            public ComboBox picker;

            internal void OnPickerSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                string tag = (picker.SelectedItem as ComboBoxItem)?.Tag?.ToString();
                name.Visibility = tag == "NEW" ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private sealed class GroupMatcher
        {
            public JsonElement group;

            internal bool Matches(JsonElement g)
            {
                return Text(g, "group_id") == Text(group, "group_id");
            }
        }

        private sealed class GroupIdMatcher
        {
            public string groupId;

            internal bool Matches(JsonElement g)
            {
                return Text(g, "group_id") == groupId;
            }
        }
#endif

#if false // second copies: DeleteGroupClick and RenameGroupClick (.GroupActions.cs) delete and rename the chosen group
        private sealed class GroupDeletion
        {
            public GarmentLibraryPage page;
            public string groupId;

            internal async Task DeleteAsync()
            {
                JsonElement group = page._productGroups.FirstOrDefault(Matches);
                if (group.ValueKind != JsonValueKind.Object)
                {
                    return;
                }
                string systemDefault = Text(group, "system_default");
                if (systemDefault == "true" || systemDefault == "True" || systemDefault == "1")
                {
                    page.Message("历史商品分组不能删除。", InfoBarSeverity.Warning);
                    return;
                }
                if (group.TryGetProperty("product_count", out JsonElement count) && count.GetInt32() > 0)
                {
                    page.Message($"分组“{Text(group, "name")}”还有 {count.GetInt32()} 个商品，请在商品资料中改到其他分组后再删除。", InfoBarSeverity.Warning);
                    return;
                }
                if (!await page.MaterialConfirmAsync("删除分组？", "删除空分组“" + Text(group, "name") + "”。商品、图片和生成记录保留。", "删除分组"))
                {
                    return;
                }
                page.CheckIdentity();
                await page._client.DeleteGroupAsync(groupId, page._lifetime.Token);
                page.CheckIdentity();
                await page.LoadProductGroupsAsync();
                page._productDisplayLimit = 30;
                page.RenderProducts(false);
                page.Message("分组已删除。", InfoBarSeverity.Informational);
            }

            internal bool Matches(JsonElement g)
            {
                return Text(g, "group_id") == groupId;
            }
        }

        private sealed class GroupRename
        {
            public GarmentLibraryPage page;
            public string groupId;

            internal async Task RenameAsync()
            {
                JsonElement group = page._productGroups.FirstOrDefault(Matches);
                TextBox nameBox = new TextBox
                {
                    Header = "分组名称",
                    Text = Text(group, "name"),
                    MaxLength = 100
                };
                if (!await page.MaterialConfirmAsync("修改分组名称", nameBox, "保存") || string.IsNullOrWhiteSpace(nameBox.Text))
                {
                    return;
                }
                await page._client.RenameGroupAsync(groupId, nameBox.Text.Trim(), page._lifetime.Token);
                page.CheckIdentity();
                await page.LoadProductGroupsAsync();
                page.RenderProducts(false);
                page.Message("分组名称已保存。", InfoBarSeverity.Informational);
            }

            internal bool Matches(JsonElement g)
            {
                return Text(g, "group_id") == groupId;
            }
        }
#endif

        private async void CatalogPairMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CatalogPairStrip == null || _catalogChanging || !_loaded)
            {
                return;
            }
            bool roleKnown = _catalogPrimaryRole == "UPPER" || _catalogPrimaryRole == "LOWER";
            if (CatalogPaired && !roleKnown)
            {
                if (_targetScope == "FULL_BODY" || _targetScope == "SET")
                {
                    Message("连身装与套装请使用自由搭配。", InfoBarSeverity.Informational);
                    CatalogPairMode.SelectedIndex = 0;
                    return;
                }
                _catalogChanging = true;
                try
                {
                    ContentDialogResult result = await new ContentDialog
                    {
                        Title = "确认当前商品的搭配角色",
                        Content = "只用于本次搭配，不修改商品分类。",
                        PrimaryButtonText = "作为上装",
                        SecondaryButtonText = "作为下装",
                        CloseButtonText = "取消",
                        XamlRoot = XamlRoot
                    }.ShowAsync();
                    if (result == ContentDialogResult.None)
                    {
                        CatalogPairMode.SelectedIndex = 0;
                    }
                    else
                    {
                        _catalogPrimaryRole = result == ContentDialogResult.Primary ? "UPPER" : "LOWER";
                    }
                }
                finally
                {
                    _catalogChanging = false;
                }
            }
            RenderCatalogPair();
            SetEnabled();
        }

        private async Task ShowProductImportSourceAsync(string targetProductId)
        {
            SourceDialogScope state = new SourceDialogScope();
            if (_demo)
            {
                Message("离线验收不导入商品。", InfoBarSeverity.Informational);
                return;
            }
            if (_supplierImportBusy)
            {
                await ShowSupplierImportProgressAsync();
                return;
            }
            state.source = new ComboBox
            {
                Header = "资料来源",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ItemsSource = targetProductId == null
                    ? new string[] { "选择图片（同一款，多张）", "选择单款文件夹", "仅创建商品，稍后补充资料" }
                    : new string[] { "选择图片（补充当前商品）", "选择单款文件夹" },
                SelectedIndex = 0
            };
            StackPanel panel = new StackPanel { Spacing = 16d, MinWidth = 300d, MaxWidth = 440d };
            panel.Children.Add(state.source);
            panel.Children.Add(new TextBlock { Text = "先预览和分类，再确认保存。商品原始资料上传云端；本机主图、详情页和照片、视频成品保留本地。", TextWrapping = TextWrapping.Wrap });
            state.dialog = ProductDialog(targetProductId == null ? "导入单个商品" : "添加商品资料", panel, "选择资料");
            state.source.SelectionChanged += state.OnSourceChanged;
            if (await state.dialog.ShowAsync() != ContentDialogResult.Secondary)
            {
                return;
            }
            if (state.source.SelectedIndex == 2)
            {
                await CreateCatalogAsync();
                return;
            }
            if (state.source.SelectedIndex == 0)
            {
                PickedFiles picked = await FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, false);
                if (picked.Problems.Count > 0)
                {
                    Message(string.Join("；", picked.Problems), InfoBarSeverity.Warning);
                }
                if (picked.Paths.Count == 0)
                {
                    return;
                }
                await ShowSupplierImportAsync(targetProductId, true, picked.Paths, null, null, null);
            }
            else
            {
                await ShowSupplierImportAsync(targetProductId, true, null, null, null, null);
            }
        }

#if false // a decompiled async state machine without its MoveNext; nothing uses it
        [StructLayout(LayoutKind.Auto)]
        private partial struct CatalogPairModeMachine : IAsyncStateMachine
        {
            public int machineState;
            public AsyncVoidMethodBuilder builder;
            public GarmentLibraryPage page;
            private TaskAwaiter awaiter;
        }
#endif
    }
}
