/*
 * Shows a detail dialog for one saved accessory and a picker that copies accessories from the
 * public style library into a style. Both methods return early while _dialogOpen is set, set it
 * for as long as their dialog runs, read _client once and pass _lifetime.Token to every request.
 * The accessory dialog builds its controls in code and wires rename, attach-to-style and delete
 * handlers that call the client. It changes _items only after ShowAsync returns. The public picker
 * imports the selected companions one at a time, then reloads _items and refreshes the page.
 */
#nullable enable

using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    /// <summary>
    /// Opens the detail dialog for a saved accessory. The flag checked first is cleared in the
    /// outer finally, so a failure or cancellation still lets the next dialog open.
    /// </summary>
    private async Task AddAccessoryAsync(StyleLibraryItem item)
    {
        if (_dialogOpen || _client is null) return;
        _dialogOpen = true;
        // The handlers below use this captured client for the whole dialog, even if _client is
        // replaced while it is open.
        var client = _client;
        CancellationToken ct = _lifetime.Token;
        try
        {
            CheckSession();
            var photo = new Image
            {
                Width = 330,
                Height = 270,
                Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform
            };
            // The photo is fetched before the dialog is built, so a failed fetch ends in the outer
            // catch and no dialog is shown.
            string sourcePath = await client.AccessoryPhotoAsync(item, false, ct);
            ct.ThrowIfCancellationRequested();
            CheckSession();
            photo.Source = await LocalBitmap.LoadAsync(sourcePath, 800, ct);
            var name = new TextBox { Header = "搭配品名称", Text = item.Name, MaxLength = 200 };
            var facts = Text($"{CategoryLabel(item.Category)} · 来自 {item.SourceStyleName}", 14);
            var useVideo = new Button { Content = "带入拍视频", HorizontalAlignment = HorizontalAlignment.Stretch, Style = (Style)Application.Current.Resources["PrimaryActionButtonStyle"] };
            var usePhoto = new Button { Content = "带入拍照", HorizontalAlignment = HorizontalAlignment.Stretch };
            var useGrid = new Grid { ColumnSpacing = 8 };
            useGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            useGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            useGrid.Children.Add(useVideo);
            Grid.SetColumn(usePhoto, 1);
            useGrid.Children.Add(usePhoto);
            var target = new ComboBox { Header = "复用到风格", HorizontalAlignment = HorizontalAlignment.Stretch };
            // Every style in _styles becomes an entry, and its Tag carries the StyleId that the
            // reuse handler reads back.
            foreach (var style in _styles) target.Items.Add(new ComboBoxItem { Content = style.Name, Tag = style.StyleId });
            var message = Text("");
            var rename = new Button { Content = "保存名称" };
            // This stays disabled until the SelectionChanged handler sees a selected ComboBoxItem.
            var reuse = new Button { Content = "加入所选风格", IsEnabled = false };
            var remove = new Button { Content = "移出我的搭配品" };
            var panel = new StackPanel { Spacing = 12, Width = 350 };
            panel.Children.Add(photo); panel.Children.Add(facts); panel.Children.Add(useGrid);
            panel.Children.Add(name); panel.Children.Add(rename); panel.Children.Add(target); panel.Children.Add(reuse); panel.Children.Add(remove); panel.Children.Add(message);
            var dialog = Dialog(item.Name, Scroll(panel));
            dialog.CloseButtonText = "关闭";
            useVideo.Click += (_, _) => UseAccessory(item, "video");
            usePhoto.Click += (_, _) => UseAccessory(item, "photo");
            target.SelectionChanged += (_, _) => reuse.IsEnabled = target.SelectedItem is ComboBoxItem;
            // Both flags are shared by the Closing handler, the button handlers and the code after
            // ShowAsync.
            bool working = false, removed = false;
            dialog.Closing += (_, e) =>
            {
                // A close request is refused while any request is running. Each handler's finally
                // clears working, so the dialog can close again once the request ends.
                if (working) e.Cancel = true;
                else if (removed) e.Cancel = false;
            };
            rename.Click += async (_, _) =>
            {
                // A blank or whitespace-only name is ignored. Any other name is trimmed before it
                // is sent.
                if (string.IsNullOrWhiteSpace(name.Text)) return;
                working = true; rename.IsEnabled = false; rename.Content = "正在保存";
                try
                {
                    StyleLibraryItem saved = await client.UpdateAccessoryAsync(item.AccessoryId, new { name = name.Text.Trim() }, ct);
                    CheckSession();
                    message.Text = "搭配品名称已保存。";
                    // The item returned by the server, not the local one, is shown in the detail
                    // view before the list is redrawn.
                    await ShowDetailAsync(saved);
                    CheckSession();
                    ShowList();
                }
                catch (OperationCanceledException) { }
                catch (Exception error) when (error is HttpRequestException || error is StyleLibraryRequestException || error is AIVideoStudio.Core.Configuration.ConfigurationException || error is InvalidOperationException || error is ArgumentException)
                {
                    // The message and button are updated only while _generation still equals
                    // _sessionGeneration.
                    if (_generation == _sessionGeneration) message.Text = $"保存失败：{error.Message}";
                }
                finally
                {
                    working = false;
                    if (_generation == _sessionGeneration) { rename.IsEnabled = true; rename.Content = "保存名称"; }
                }
            };
            reuse.Click += async (_, _) =>
            {
                // Nothing happens unless the selected entry carries a string Tag, which is the
                // StyleId set when the combo was filled.
                if (target.SelectedItem is not ComboBoxItem selected || selected.Tag is not string styleId) return;
                working = true; reuse.IsEnabled = false; reuse.Content = "正在加入";
                try
                {
                    await client.AttachAccessoryAsync(styleId, item.AccessoryId, ct);
                    CheckSession();
                    message.Text = "已加入所选风格。";
                    dialog.Hide();
                }
                catch (OperationCanceledException) { }
                catch (Exception error) when (error is HttpRequestException || error is StyleLibraryRequestException || error is AIVideoStudio.Core.Configuration.ConfigurationException || error is InvalidOperationException || error is ArgumentException)
                {
                    if (_generation == _sessionGeneration) message.Text = $"加入失败：{error.Message}";
                }
                finally
                {
                    working = false;
                    if (_generation == _sessionGeneration) { reuse.Content = "加入所选风格"; reuse.IsEnabled = true; }
                }
            };
            remove.Click += async (_, _) =>
            {
                working = true; remove.IsEnabled = false; remove.Content = "正在移出";
                try
                {
                    await client.DeleteAccessoryAsync(item.AccessoryId, ct);
                    CheckSession();
                    // This is set before Hide, so the code after ShowAsync sees it and drops the
                    // item from _items.
                    removed = true;
                    StyleLibraryPage? home = GetHome();
                    // The confirmation goes to the page that GetHome returns, if there is one,
                    // because this dialog is about to close.
                    if (home is not null) home.Status.Text = "已移出我的搭配品。";
                    dialog.Hide();
                }
                catch (OperationCanceledException) { }
                catch (Exception error) when (error is HttpRequestException || error is StyleLibraryRequestException || error is AIVideoStudio.Core.Configuration.ConfigurationException || error is InvalidOperationException || error is ArgumentException)
                {
                    if (_generation == _sessionGeneration) message.Text = $"移出失败：{error.Message}";
                }
                finally
                {
                    working = false;
                    if (_generation == _sessionGeneration) { remove.Content = "移出我的搭配品"; remove.IsEnabled = true; }
                }
            };
            await dialog.ShowAsync();
            CheckSession();
            // All entries with the same ItemId are removed locally, so no reload is needed after a
            // delete.
            if (removed) _items.RemoveAll(candidate => candidate.ItemId == item.ItemId);
            ShowList();
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            // Errors not caught by the handlers, such as a failed photo fetch, are shown in the
            // page status.
            Status.Text = error.Message;
        }
        finally
        {
            _dialogOpen = false;
        }
    }

    /// <summary>
    /// Lets the user copy companions from public styles into the given style. Unlike the accessory
    /// dialog, this also returns early while _busy is set.
    /// </summary>
    private async Task AddPublicAccessoriesAsync(StyleLibraryStyle style)
    {
        if (_dialogOpen || _busy) return;
        var client = _client;
        if (client is null) return;
        (PublicStyle Style, PublicStyleCompanion Companion)[] choices = _publicStyles
            .SelectMany(publicStyle => (publicStyle.Companions ?? Array.Empty<PublicStyleCompanion>())
                .Select(item => (publicStyle, item)))
            .Where(choice => !string.IsNullOrWhiteSpace(choice.item.ItemId) && !string.IsNullOrWhiteSpace(choice.publicStyle.PublicId))
            .ToArray();
        // With no pairs, the method returns before _dialogOpen is set, so the finally that clears
        // it is not needed.
        if (choices.Length == 0)
        {
            Status.Text = "公共风格库里还没有可用的搭配品。";
            return;
        }
        _dialogOpen = true;
        CancellationToken ct = _lifetime.Token;
        try
        {
            CheckSyntax();
            // The height follows the window and is kept between 220 and 520. A 900-pixel window
            // gives 580, capped at 520. A 400-pixel window gives 80, raised to 220.
            var list = new ListView { SelectionMode = ListViewSelectionMode.Multiple, Height = Math.Clamp(XamlRoot.Size.Height - 320, 220, 520) };
            foreach ((PublicStyle publicStyle, PublicStyleCompanion item) in choices)
            {
                var row = new StackPanel { Spacing = 2 };
                row.Children.Add(new TextBlock { Text = item.Name, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
                row.Children.Add(new TextBlock { Text = $"{CategoryLabel(item.Category)} · {publicStyle.DisplayTitle}", FontSize = 12, Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"], TextWrapping = TextWrapping.Wrap });
                // The Tag holds the pair as a boxed value tuple, which the OfType in the import
                // loop unpacks again.
                list.Items.Add(new ListViewItem { Content = row, Tag = (publicStyle, item) });
            }
            var panel = new StackPanel { Spacing = 10, Width = 380 };
            panel.Children.Add(new TextBlock { Text = "从公共风格库选择搭配品，复制并关联到当前风格。复制后是当前风格自己的真实商品，后续修改不会影响公共风格。", TextWrapping = TextWrapping.Wrap, FontSize = 12 });
            panel.Children.Add(list);
            ContentDialogResult result = await Dialog($"从公共风格库添加 · {style.Name}", Scroll(panel), "添加").ShowAsync();
            // Any result other than the primary "添加" button imports nothing.
            if (result != ContentDialogResult.Primary) return;
            CheckSession();
            StyleLibraryStyle? updated = null;
            int imported = 0;
            foreach ((PublicStyle publicStyle, PublicStyleCompanion companion) in list.SelectedItems.OfType<ListViewItem>().Select(item => item.Tag).OfType<(PublicStyle, PublicStyleCompanion)>())
            {
                ct.ThrowIfCancellationRequested();
                // Imports run one after another, and only the style returned by the last import is
                // kept in updated.
                updated = await client.ImportPublicAccessoryAsync(style.StyleId, publicStyle.PublicId, companion.ItemId, ct);
                imported++;
            }
            // If nothing was selected, no request was made and the status says so.
            if (imported == 0)
            {
                Status.Text = "没有选择搭配品。";
                return;
            }
            CheckSession();
            if (updated is not null) UpdateStyle(updated);
            // _items is reloaded from the server, because each import adds new accessories that
            // the local list does not yet hold.
            _items = await client.AccessoriesAsync(ct);
            CheckSession();
            await ShowDetailSafe();
            Status.Text = $"已从公共风格库添加 {imported} 件搭配品。";
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            Status.Text = error.Message;
        }
        finally
        {
            _dialogOpen = false;
        }
    }
}
