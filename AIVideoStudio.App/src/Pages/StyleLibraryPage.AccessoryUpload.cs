/*
 * Two upload flows that let the user pick an image, fill in a small dialog, and send the picture
 * to the service client, either as a stand-alone accessory or linked to one style. Both return
 * early while another dialog is open or the page is busy, pick the file before opening the dialog,
 * and hold the dialog flag until the finally block clears it. After each awaited call the session
 * is checked again, and a cancelled token ends the flow without a message. On success the
 * accessory list is reloaded from the client and the view is redrawn.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    async Task UploadAccessoryAsync()
    {
        // The status line is set only when the client is missing; a busy page or an open dialog
        // returns without any message.
        if (_dialogOpen || _busy || _client is not { } client)
        {
            if (_client is null) Status.Text = "风格库还在加载，请稍后重试。";
            return;
        }
        var path = await FilePickerHelpers.PickImageAsync(App.MainWindowHandle);
        // A cancelled or empty pick ends the flow before the dialog flag is set.
        if (string.IsNullOrWhiteSpace(path)) return;
        _dialogOpen = true;
        var ct = _lifetime.Token;
        try
        {
            CheckSession();
            var name = new TextBox { Header = "搭配品名称（可留空自动命名）", MaxLength = 200 };
            var englishName = new TextBox { Header = "英文名（可选，留空自动识别）", MaxLength = 120 };
            var category = new ComboBox { Header = "搭配品类别", HorizontalAlignment = HorizontalAlignment.Stretch };
            foreach (var option in new[] { ("上装", "TOP"), ("下装", "LOWER"), ("外套", "OUTER"), ("连衣裙", "DRESS"), ("鞋履", "SHOES"), ("包袋", "BAG"), ("配饰", "ACCESSORY") })
                category.Items.Add(new ComboBoxItem { Content = option.Item1, Tag = option.Item2 });
            // Index 6 is the last option, so the category starts on ACCESSORY.
            category.SelectedIndex = 6;
            var content = new StackPanel { Spacing = 12, Width = 380 };
            content.Children.Add(new TextBlock { Text = "上传后直接进入「我的搭配品」，拍照、拍视频和搭配板制作都可以选用。", TextWrapping = TextWrapping.Wrap, FontSize = 12 });
            content.Children.Add(name);
            content.Children.Add(englishName);
            content.Children.Add(category);
            // Any result other than the primary button returns here, and finally still clears the
            // dialog flag.
            if (await Dialog("上传搭配品", content, "上传").ShowAsync() != ContentDialogResult.Primary) return;
            CheckSession();
            // Falls back to ACCESSORY when nothing is selected or the tag is not a string.
            var value = (category.SelectedItem as ComboBoxItem)?.Tag as string ?? "ACCESSORY";
            await client.CreateAccessoryAsync(path!, name.Text, englishName.Text, value, ct);
            CheckSession();
            // The full accessory list is fetched again instead of adding the new entry locally,
            // and ShowList then draws from it.
            _items = await client.AccessoriesAsync(ct);
            CheckSession();
            ShowList();
            Status.Text = "搭配品已上传到我的搭配品。";
            (name, englishName, category) = (null!, null!, null!);
        }
        catch (OperationCanceledException) { }
        catch (Exception e) { Status.Text = $"上传搭配品失败：{e.Message}"; }
        finally { _dialogOpen = false; }
    }

    async Task UploadStyleAccessoryAsync(StyleLibraryStyle style)
    {
        if (_dialogOpen || _busy) return;
        // Unlike the stand-alone upload, a missing client returns without a status message.
        if (_client is not { } client) return;
        var path = await FilePickerHelpers.PickImageAsync(App.MainWindowHandle);
        if (string.IsNullOrWhiteSpace(path)) return;
        _dialogOpen = true;
        var ct = _lifetime.Token;
        try
        {
            CheckSession();
            var name = new TextBox { Header = "搭配品名称（可留空自动命名）", MaxLength = 200 };
            var category = new ComboBox { Header = "搭配品类别", HorizontalAlignment = HorizontalAlignment.Stretch };
            foreach (var option in new[] { ("上装", "TOP"), ("下装", "LOWER"), ("外套", "OUTER"), ("连衣裙", "DRESS"), ("鞋履", "SHOES"), ("包袋", "BAG"), ("配饰", "ACCESSORY") })
                category.Items.Add(new ComboBoxItem { Content = option.Item1, Tag = option.Item2 });
            category.SelectedIndex = 6;
            var content = new StackPanel { Spacing = 12, Width = 360 };
            content.Children.Add(new TextBlock { Text = "图片会作为真实商品搭配品加入这个风格，拍照和生成搭配图时可直接使用。", TextWrapping = TextWrapping.Wrap, FontSize = 12 });
            content.Children.Add(name);
            content.Children.Add(category);
            if (await Dialog($"上传搭配品 · {style.Name}", content, "上传并关联").ShowAsync() != ContentDialogResult.Primary) return;
            CheckSession();
            var value = (category.SelectedItem as ComboBoxItem)?.Tag as string ?? "ACCESSORY";
            // No English name is sent; the client returns the updated style, which replaces the
            // cached copy before the detail view is redrawn.
            var updated = await client.UploadAccessoryAsync(style.StyleId, path!, name.Text, null, value, ct);
            CheckSession();
            UpdateStyle(updated);
            _items = await client.AccessoriesAsync(ct);
            CheckSession();
            await ShowDetailSafe();
            Status.Text = "搭配品已上传并关联到当前风格。";
            name = null!;
            category = null!;
        }
        catch (OperationCanceledException) { }
        catch (Exception e) { Status.Text = e.Message; }
        finally { _dialogOpen = false; }
    }
}
