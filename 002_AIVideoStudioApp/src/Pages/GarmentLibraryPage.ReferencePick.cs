using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>
    /// Lets the user tick one to three of a product's source photos, at least one of them a primary
    /// one, as the references of a paired look. The first primary photo starts ticked. Closing the
    /// dialog without confirming stops the caller's flow.
    /// </summary>
    async Task<List<JsonElement>> SelectCatalogReferencesAsync(string garment, List<JsonElement> records, string title)
    {
        var originals = CatalogOriginals(records);
        if (originals.Length == 0) throw new InvalidOperationException($"「{title}」没有可用图片，请先补充商品资料。");
        var picker = new ReferencePicker { checks = [] };
        picker.checkedHandler = picker.OnChecked;
        picker.uncheckedHandler = picker.OnUnchecked;
        var list = new StackPanel { Spacing = 8 };
        var first = originals.FirstOrDefault(IsPrimaryMaterial);
        foreach (var item in originals)
        {
            var image = new Image { Width = 64, Height = 72, Stretch = Stretch.Uniform };
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            row.Children.Add(image);
            row.Children.Add(new TextBlock { Text = SourceDescription(item), VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap });
            var check = new CheckBox { Content = row, IsChecked = Id(item) == Id(first) };
            check.Checked += picker.checkedHandler;
            check.Unchecked += picker.uncheckedHandler;
            picker.checks.Add((check, item));
            list.Children.Add(check);
            if (_demo) image.Source = _images.GetValueOrDefault(Id(item));
            else _ = LoadReferenceThumbnailAsync(image, garment, item);
        }
        picker.dialog = ProductDialog($"选择「{title}」的参考图", new ScrollViewer { Content = list, MaxHeight = 420 }, "使用所选图片");
        picker.UpdateConfirm();
        if (await picker.dialog.ShowAsync() != ContentDialogResult.Secondary) throw new InvalidOperationException("未选择参考图，已取消。");
        CheckIdentity();
        return [.. picker.checks.Where(x => x.Check.IsChecked == true).Select(x => x.Item)];
    }

    async Task LoadReferenceThumbnailAsync(Image image, string garment, JsonElement item)
    {
        try { image.Source = new BitmapImage(new Uri(await CachedThumbnailFileAsync(_client, _scope, garment, item, _lifetime.Token))) { DecodePixelWidth = 128 }; }
        catch (OperationCanceledException) { }
        catch (Exception error) { ToolTipService.SetToolTip(image, "图片暂不可用：" + error.Message); }
    }
}
