using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
#if false // second copy: DeleteClick (.PreviewAndProducts.cs) archives the product
    /// <summary>
    /// Moves the open product to the deleted list; refuses while any pending task still refers to
    /// it, so no awaiting-confirmation task is left pointing at a deleted product.
    /// </summary>
    async Task Archive()
    {
        if (_pending.Any(x => x.Garment == _garment)) { Message("这个商品还有待确认任务，请先确认任务结果再删除。", InfoBarSeverity.Warning); return; }
        // Only the Secondary result, the "删除商品" button, proceeds; closing or cancelling returns
        // without any change.
        if (await ProductDialog("删除商品？", "\u300c" + Heading.Text + "\u300d将移入已删除商品。数字 ID、原图和已有内容会保留，可随时恢复。", "删除商品").ShowAsync() != ContentDialogResult.Secondary) return;
        CheckIdentity();
        // CheckIdentity runs again after the await because the page may have switched products
        // while the call was in flight.
        var product = await _client.SetArchivedAsync(_garment, true, _lifetime.Token); CheckIdentity();
        ReplaceProduct(product); ShowLibrary(); RenderProducts(false); Message("商品已移入已删除商品，可从商品状态筛选中恢复。", InfoBarSeverity.Informational);
    }
#endif
    private async void EditClick(object sender, RoutedEventArgs e)
    {
        if (!_demo && _garment is not null) await RunAsync(Edit, true);
    }

    /// <summary>Changes the open product's name, group and target scope; a library change while the dialog is open drops the edit.</summary>
    async Task Edit()
    {
        var authority = _libraryRevision; var garment = _garment;
        var name = new TextBox { Style = (Style)Resources["GarmentAttributeInput"], Header = "商品名称 / 款号", MaxLength = 200, Text = Heading.Text };
        var scope = new ComboBox { Style = (Style)Resources["GarmentAttributeChoice"], Header = "指定目标商品", HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var x in new[] { "自动识别", "上装", "下装", "连身服装", "套装" }) scope.Items.Add(x);
        var scopeValues = new[] { "AUTO", "UPPER", "LOWER", "FULL_BODY", "SET" };
        // An unknown or empty _targetScope gives IndexOf -1, so Math.Max falls back to index 0,
        // "自动识别" (AUTO).
        scope.SelectedIndex = Math.Max(0, Array.IndexOf(scopeValues, _targetScope));
        await LoadProductGroupsAsync();
        var product = _products.FirstOrDefault(x => Text(x, "garment_id") == _garment);
        var group = ProductGroupPicker(Text(product, "group_id"));
        var content = new StackPanel { Spacing = 16 };
        content.Children.Add(name); content.Children.Add(group.panel); content.Children.Add(scope);
        content.Children.Add(new TextBlock { Text = "新范围用于后续分析；已有搭配图和视频保留。", TextWrapping = TextWrapping.Wrap, FontSize = 13 });
        var dialog = ProductDialog("修改商品", content, "保存");
        // Save (the secondary button) needs a non-blank name that is not another product's (ignoring
        // case and surrounding spaces), and a non-blank new group name whenever the new-group field
        // is visible.
        void Refresh() => dialog.IsSecondaryButtonEnabled = name.Text.Trim().Length > 0 && (group.name.Visibility != Visibility.Visible || group.name.Text.Trim().Length > 0)
            && !_products.Any(x => Text(x, "garment_id") != garment && string.Equals(Text(x, "product_name").Trim(), name.Text.Trim(), StringComparison.OrdinalIgnoreCase));
        name.TextChanged += (_, _) => Refresh(); group.picker.SelectionChanged += (_, _) => Refresh(); group.name.TextChanged += (_, _) => Refresh(); Refresh();
        // As in Archive, only Secondary means save.
        if (await dialog.ShowAsync() != ContentDialogResult.Secondary) return;
        CheckIdentity();
        if (authority != _libraryRevision || _garment != garment) return;
        var selectedGroup = await ResolveProductGroupAsync(group.picker, group.name);
        var changed = await _client.UpdateProductAsync(_garment, name.Text.Trim(), scopeValues[scope.SelectedIndex], selectedGroup, _lifetime.Token); CheckIdentity();
        ReplaceProduct(changed); await OpenProductAsync(changed); Message("商品名称、分组和目标范围已保存，已有内容保留。", InfoBarSeverity.Informational);
    }
}
