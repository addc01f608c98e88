/*
 * Handles the page's catalog steps: it creates a product group through the cloud client and adds
 * it to the given combo box, exports the current style to the catalog under the selected group,
 * and then replaces the footer buttons with navigation choices. A helper turns raw image bytes
 * into a decoded bitmap.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    private async Task CreateGroupAsync(ComboBox groups)
    {
        var field = Field("分组名称", "");
        var dialog = new ContentDialog
        {
            Title = "新建商品分组",
            Content = field,
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
            PrimaryButtonText = "取消",
            SecondaryButtonText = "创建分组"
        };
        // The primary button is the cancel action, so only the secondary button continues; closing
        // the dialog any other way also returns early.
        if (await dialog.ShowAsync() != ContentDialogResult.Secondary) return;
        var c = await new CloudGarmentClient(Services.HttpClient, Endpoint, Token, null, null).CreateGroupAsync(field.Text, _life.Token);
        Check();
        // The new group's id is stored in Tag, which SaveToCatalogAsync later reads as the group
        // id.
        var item = new ComboBoxItem { Content = S(c, "name"), Tag = S(c, "group_id") };
        groups.Items.Add(item);
        groups.SelectedItem = item;
    }

    private async Task SaveToCatalogAsync(ComboBox groups, TextBox name, TextBlock result)
    {
        var group = groups.SelectedItem as ComboBoxItem;
        var groupId = group?.Tag as string;
        // A missing or empty tag sends null for group_id instead of an empty string.
        var k = await Api("styles/" + S(_style, "id") + "/catalog-export", new { name = name.Text, group_id = !string.IsNullOrEmpty(groupId) ? groupId : null }, null);
        result.Text = "已存入商品中心：" + S(k, "name");
        _notice.Message = "商品已保存。拍照和视频继续使用现有商品库流程。";
        _notice.Severity = InfoBarSeverity.Success;
        _notice.IsOpen = true;
        // The footer is cleared first so earlier buttons don't stay next to the two new navigation
        // buttons.
        _footer.Children.Clear();
        Footer("打开商品中心", () => { App.ViewModel?.RequestNavigation("garments"); return Task.CompletedTask; }, true, "返回开发款式", () => App.ViewModel?.GoDevelopmentAsync() ?? Task.CompletedTask);
    }

    private static async Task<BitmapImage> BitmapFromBytesAsync(byte[] bytes)
    {
        using var stream = new InMemoryRandomAccessStream();
        using (var writer = new DataWriter(stream.GetOutputStreamAt(0)))
        {
            writer.WriteBytes(bytes);
            await writer.StoreAsync();
        }
        // The stream is rewound after writing so SetSourceAsync reads the image from its start.
        stream.Seek(0);
        // The image is decoded at a width of 1080 pixels rather than at full size.
        var image = new BitmapImage { DecodePixelWidth = 1080 };
        await image.SetSourceAsync(stream);
        return image;
    }
}
