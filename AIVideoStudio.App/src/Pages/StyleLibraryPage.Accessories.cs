using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

// The accessories tab and the board and accessory dialogs: the accessory caches an item change
// clears, and the images the dialogs show.
public sealed partial class StyleLibraryPage : Page
{
    // The account's accessories as last loaded, and the saved ones among them that styling uses;
    // null once an item changed, so the next load asks the service again.
    List<StyleLibraryItem>? _accessories, _stylingItems;
    bool? _shownAsAdmin;

    async Task LoadAccessoriesAsync()
    {
        if (_client is not { } client) return;
        try
        {
            _accessories ??= await client.AccessoriesAsync(_lifetime.Token);
            CheckSession();
            _stylingItems ??= [.. _accessories.Where(item => item.Saved)];
            _items = [.. _accessories];
            WindowContent();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "搭配品加载失败：" + ex.Message; }
    }

    // The signed-in role changed while a board was open: the lists are shown again for it.
    void ApplyRole(bool admin)
    {
        if (_shownAsAdmin == admin) return;
        _shownAsAdmin = admin;
        WindowContent();
    }

    // An image scaled down smoothly, showing the placeholder until its picture has loaded.
    static Image SmoothImage(string placeholder) => new()
    {
        Stretch = Stretch.Uniform,
        Source = placeholder.EndsWith(".svg", StringComparison.OrdinalIgnoreCase)
            ? new SvgImageSource(new Uri(placeholder))
            : new BitmapImage(new Uri(placeholder))
    };

    async Task LoadImageAsync(Image image, Task<string> path, string failure)
    {
        try { image.Source = await LocalBitmap.LoadAsync(await path, 900, _lifetime.Token); }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = $"{failure}：{ex.Message}"; }
    }

    // The accessories tab's upload into the account's own accessories (上传搭配品 → 上传图片).
    async void OnUploadOwnAccessory(object sender, RoutedEventArgs e) => await UploadAccessoryAsync();

    // An accessory made for the style goes on into the style's batch outfits.
    void OnOutfitClick(StyleLibraryStyle style) => _ = ShowBatchActionsAsync(style, null);

    // A board's items in equal columns, as many as given, stretched to the width.
    sealed class AispGridLayout : UniformGridLayout
    {
        public AispGridLayout(int columns)
        {
            MaximumRowsOrColumns = columns;
            ItemsStretch = UniformGridLayoutItemsStretch.Fill;
            MinColumnSpacing = MinRowSpacing = 8;
        }
    }
}
