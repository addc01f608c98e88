using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using AIVideoStudio.Core.Services;
using AIVideoStudio.App.Platform;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
#if false // second copy of the public accessory view: a public accessory card's 查看 opens PublicAccessoryDialog (StyleLibraryPage.BoardActions.cs)
    async Task ShowPublicAccessoryAsync(StyleLibraryItem item, PublicStyle owner)
    {
        // This check does not look at _busy, so the preview can open while other work runs; only a
        // second dialog is blocked.
        if (_dialogOpen || _client is not { } client) return;
        _dialogOpen = true;
        var ct = _lifetime.Token;
        try
        {
            CheckSession();
            var image = new Image { Width = 330, Height = 270, Stretch = Stretch.Uniform };
            // The photo is loaded before the dialog is built, so a failed download shows a status
            // message and no dialog.
            var path = await client.PublicAccessoryPhotoAsync(owner.PublicId, item, false, ct);
            CheckSession();
            image.Source = await LocalBitmap.LoadAsync(path, 800, ct);
            var video = new Button
            {
                Content = "带入拍视频",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Style = (Style)Application.Current.Resources["PrimaryActionButtonStyle"]
            };
            var photo = new Button { Content = "带入拍照", HorizontalAlignment = HorizontalAlignment.Stretch };
            var actions = new Grid { ColumnSpacing = 8 };
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            actions.Children.Add(video);
            Grid.SetColumn(photo, 1);
            actions.Children.Add(photo);
            var panel = new StackPanel { Spacing = 12, Width = 350 };
            panel.Children.Add(image);
            panel.Children.Add(Text($"{CategoryLabel(item.Category)} · 公共 · {owner.DisplayTitle}", 12));
            panel.Children.Add(Text("公共搭配品只读；带入后进入拍摄页的搭配区。", 12));
            panel.Children.Add(actions);
            // The dialog is created before the click handlers so they can capture it and act on
            // it.
            var dialog = Dialog(item.Name, Scroll(panel), null);
            dialog.CloseButtonText = "关闭";
            // Both buttons use the same handler; only forVideo differs.
            video.Click += (_, _) => BringPublicAccessory(dialog, item, owner, forVideo: true);
            photo.Click += (_, _) => BringPublicAccessory(dialog, item, owner, forVideo: false);
            // _dialogOpen stays true until the dialog closes, which also pauses batch progress
            // polling.
            await dialog.ShowAsync();
        }
        catch (OperationCanceledException) { }
        catch (Exception error) { Status.Text = $"公共搭配品读取失败：{error.Message}"; }
        finally { _dialogOpen = false; }
    }
#endif
}
