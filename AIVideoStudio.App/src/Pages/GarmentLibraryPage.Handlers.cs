/*
 * Handlers for picking a catalog item and for moving a group's style looks to the recycle bin,
 * plus the rule for the trash button: it is enabled only outside demo mode and with a concrete
 * group selected in the product group filter.
 */
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>「从商品库选择」：为搭配挑一件自有的另一半。</summary>
    private async void CatalogChooseClick(object sender, RoutedEventArgs e) => await RunAsync(CatalogAsync);

    /// <summary>「按风格删除搭配」：把当前分组里所选风格的搭配图移入回收站。</summary>
    private async void GroupStyleTrashClick(object sender, RoutedEventArgs e)
    {
        var groupId = (ProductGroupFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString();
        var trash = new GroupStyleTrashScope { groupId = groupId!, page = this, client = _client!, scope = _scope };
        var group = _productGroups.FirstOrDefault(trash.IsGroup);
        // The trash flow stops without a message in demo mode, when no group is selected, or when
        // no loaded group passes trash.IsGroup, because FirstOrDefault then yields a default
        // element whose kind is not Object.
        if (_demo || string.IsNullOrEmpty(groupId) || group.ValueKind != JsonValueKind.Object) return;
        trash.groupName = Text(group, "name");
        await RunAsync(trash.RunAsync, false);
    }

    /// <summary>按风格删除只对一个具体分组开放，和分组的改名、删除一样。</summary>
    private void UpdateGroupStyleTrashEnabled()
    {
        if (GroupStyleTrashButton is null) return;
        var groupId = (ProductGroupFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString();
        GroupStyleTrashButton.IsEnabled = !_demo && !string.IsNullOrEmpty(groupId);
    }
}
