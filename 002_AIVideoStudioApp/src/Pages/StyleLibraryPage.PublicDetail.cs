using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

// A public style card opens read-only: its cover, description and the accessories it offers,
// each of which opens the public accessory view.
public sealed partial class StyleLibraryPage : Page
{
    async Task ShowPublicDetailAsync(PublicStyle style)
    {
        if (_dialogOpen || _client is not { } client) return;
        _dialogOpen = true;
        var ct = _lifetime.Token;
        try
        {
            CheckSession();
            var panel = new StackPanel { Spacing = 10, Width = 520 };
            var cover = new Image { Height = 320, Stretch = Stretch.Uniform };
            panel.Children.Add(cover);
            panel.Children.Add(Text(style.DisplaySubtitle, 13));
            if (!string.IsNullOrWhiteSpace(style.Summary))
            {
                var summary = Text(style.Summary, 13);
                summary.TextWrapping = TextWrapping.Wrap;
                panel.Children.Add(summary);
            }
            var dialog = Dialog(style.DisplayTitle, new ScrollViewer { Content = panel, MaxHeight = 640 });
            foreach (var companion in style.Companions ?? [])
            {
                var item = AsItem(companion, style);
                panel.Children.Add(Button($"{CategoryLabel(item.Category)} · {item.Name}", async () =>
                {
                    dialog.Hide();
                    await ShowPublicAccessoryAsync(item, style);
                }));
            }
            if (style.Cover is not null)
            {
                try
                {
                    var path = await client.PublicCoverAsync(style, false, ct);
                    CheckSession();
                    cover.Source = await LocalBitmap.LoadAsync(path, 800, ct);
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex) { Services.Logger.Write("公共风格封面读取失败：" + ex.Message); }
            }
            else cover.Visibility = Visibility.Collapsed;
            // The accessory view opens its own dialog, so this one is released before it is shown.
            _dialogOpen = false;
            await dialog.ShowAsync();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "公共风格读取失败：" + ex.Message; }
        finally { _dialogOpen = false; }
    }

    // The public accessory view's "带入拍视频/拍照": the dialog closes and the accessory goes to
    // the composer like one of the user's own.
    void BringPublicAccessory(ContentDialog dialog, StyleLibraryItem item, PublicStyle owner, bool forVideo)
    {
        dialog.Hide();
        _ = ImportStylingItemAsync(item, owner, forVideo);
    }
}
