using System;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Win32;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using AIVideoStudio.App;
using AIVideoStudio.Core.Services;
using static AIVideoStudio.Core.Services.CloudGarmentClient;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
#if false // second copy: GarmentLibraryPage.SharedRecords.cs builds PendingRequest
    public sealed record PendingRequest(string Garment, string Kind, string Key, string[] Sources, int Count, string Style, string Operation = "", string State = "", string Target = "", string Error = "", string Gender = "", int Seconds = 6, string Prompt = "", int VariantIndex = 0, int VariantCount = 1, CatalogCompanion[] Companions = null!, BoardModelReference? ModelReference = null, bool PollingPaused = false, bool Hidden = false,
        string[] StyleReferencePhotoIds = null!, string ParentSession = "", int LookIndex = 0, int? PlanRevision = null);
#endif
    private async System.Threading.Tasks.Task CatalogAsync()
    {
        var scope = GarmentLibraryPage.ScopeLabel(CatalogOtherRole);
        var search = new TextBox { PlaceholderText = "搜索商品名 / 款号" };
        var group = new ComboBox { PlaceholderText = "商品分组", HorizontalAlignment = HorizontalAlignment.Stretch };
        // The empty Tag stands for "all groups". Real groups carry their group_id as the tag.
        group.Items.Add(new ComboBoxItem { Content = "全部分组", Tag = "" });
        foreach (var item in _productGroups) group.Items.Add(new ComboBoxItem { Content = GarmentLibraryPage.Text(item, "name"), Tag = GarmentLibraryPage.Text(item, "group_id") });
        group.SelectedIndex = 0;
        var list = new ListView { SelectionMode = ListViewSelectionMode.Single, MaxHeight = 350, MinWidth = 440, HorizontalContentAlignment = HorizontalAlignment.Stretch };
        var empty = new TextBlock { Text = $"没有可选商品。请更换筛选，或到商品库添加对应分类的商品资料。", TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
        var stack = new StackPanel { Spacing = 10 };
        stack.Children.Add(search); stack.Children.Add(group); stack.Children.Add(list); stack.Children.Add(empty);
        var dialog = new ContentDialog { Title = $"选择自有{scope}", Content = stack, PrimaryButtonText = "取消", SecondaryButtonText = $"使用这件{scope}", IsSecondaryButtonEnabled = false, XamlRoot = XamlRoot };
        HookOtherProductPicker(list, dialog, search, group, empty, LoadCatalogEntry);
        FillOtherProducts(list, dialog, search, group, empty, LoadCatalogEntry);
        // Only the secondary button applies a choice. The primary button is labelled as cancel, so
        // closing the dialog by that button, or by any other route, leaves the current companion
        // unchanged.
        if (await dialog.ShowAsync() == ContentDialogResult.Secondary && list.SelectedItem is ListViewItem { Tag: JsonElement row })
        {
            // Re-reads the product's records at confirm time instead of trusting the listed row,
            // because its images may have gone since the list was shown.
            var originals = CatalogOriginals(await CatalogRecordsAsync(GarmentLibraryPage.Text(row, "garment_id")));
            if (originals.Length == 0) throw new InvalidOperationException("该商品已没有可用图片，请重新选择。");
            BitmapImage visual;
            // In demo mode an image already held in memory is used when present. Otherwise the
            // thumbnail file is cached and decoded at 128 px wide.
            if (_demo && _images.TryGetValue(GarmentLibraryPage.Id(originals[0]), out var demo)) visual = demo;
            else visual = new BitmapImage(new Uri(await CachedThumbnailFileAsync(_client, _scope, GarmentLibraryPage.Text(row, "garment_id"), originals[0], _lifetime.Token))) { DecodePixelWidth = 128 };
            // The companion row is set only after an image has been resolved, so a throw above
            // leaves the previous pairing untouched.
            _catalogCompanion = row;
            CatalogCompanionImage.Source = visual;
            RenderCatalogPair();
        }
    }
    private async System.Threading.Tasks.Task CreateCatalogAsync()
    {
        // Lazily initializes the client if the page has not done so yet, then refreshes groups so
        // the picker reflects current data.
        if (_client is null) await InitializeAsync();
        await LoadProductGroupsAsync();
        // Preselects the group currently chosen in the page filter, or none when nothing is
        // selected.
        var selectedGroup = (ProductGroupFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        var groupControls = ProductGroupPicker(selectedGroup);
        var name = new TextBox { Style = (Style)Resources["GarmentAttributeInput"], Header = "商品名称 / 款号", MaxLength = 200, PlaceholderText = "输入方便查找的商品名称" };
        var category = new ComboBox { Style = (Style)Resources["GarmentAttributeChoice"], Header = "商品大类", HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var item in new[] { "上装", "下装", "套装" }) category.Items.Add(item);
        category.SelectedIndex = 0;
        var stack = new StackPanel { Spacing = 16 };
        stack.Children.Add(name); stack.Children.Add(groupControls.panel); stack.Children.Add(category);
        stack.Children.Add(new TextBlock { Text = "图片、颜色、尺码和成分等商品资料可以创建后补充。", TextWrapping = TextWrapping.Wrap, FontSize = 13, MaxWidth = 380 });
        var dialog = ProductDialog("新建商品", stack, "创建商品");
        // Creating needs a name and a valid group: a chosen one, or a new one with its name.
        void Refresh() => dialog.IsSecondaryButtonEnabled = name.Text.Trim().Length > 0 && IsProductGroupValid(groupControls.picker, groupControls.name);
        name.TextChanged += (_, _) => Refresh();
        groupControls.picker.SelectionChanged += (_, _) => Refresh();
        groupControls.name.TextChanged += (_, _) => Refresh();
        Refresh();
        // Anything but the secondary "create" button abandons creation without side effects.
        if (await dialog.ShowAsync() != ContentDialogResult.Secondary) return;
        // Re-checks identity after the awaited group lookup and again after creation, so a result
        // is not applied to state that changed while awaiting. Category index 1 maps to LOWER, 2
        // to SET, and anything else, including index 0, falls back to UPPER.
        CheckIdentity(); var productGroup = await ResolveProductGroupAsync(groupControls.picker, groupControls.name); var sessionKey = Guid.NewGuid().ToString(); var scope = category.SelectedIndex switch { 1 => "LOWER", 2 => "SET", _ => "UPPER" }; var garment = productGroup.Length > 0 ? await _client!.CreateAsync(name.Text.Trim(), sessionKey, scope, productGroup, _lifetime.Token) : await _client!.CreateAsync(name.Text.Trim(), sessionKey, scope, _lifetime.Token); CheckIdentity(); ProductState.SelectedIndex = 0; ReplaceProduct(garment); await OpenProductAsync(garment); Message("商品已创建，可以通过「添加资料」补充图片和商品信息。");
    }
}
