/*
 * Builds a dialog with a single-select grid of candidate images, starts rendering the first pair
 * without awaiting it, then awaits the dialog itself. The local generate routine serves both that
 * first call and the "more" button. The primary button saves the selected image through attempt
 * while the dialog stays open. After the dialog closes, an unsaved selection is kept unless the
 * token was cancelled.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Controls;

/// <summary>
/// The dialog that generates companion accessory candidates two at a time and keeps the one
/// chosen: saved through <c>attempt(path, false)</c>, or, when closed with one selected, kept
/// locally through <c>attempt(path, true)</c>.
/// </summary>
public static class CompanionAccessoryDialogRunner
{
    public static async Task<CompanionAccessoryChoice?> RunAsync(XamlRoot root, string title, Brush background, string intro,
        Func<int, Task<string>> render, Func<string, bool, Task<CompanionAccessoryChoice>> attempt, Action check,
        CancellationToken cancellationToken)
    {
        var candidates = new GridView { SelectionMode = ListViewSelectionMode.Single };
        var status = new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = .72 };
        var more = new Button { Content = "换个方向再生成 2 张" };
        var panel = new StackPanel { Spacing = 12, Background = background };
        panel.Children.Add(new TextBlock { Text = intro, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(candidates);
        panel.Children.Add(more);
        panel.Children.Add(status);
        var dialog = new ContentDialog
        {
            XamlRoot = root, Title = title, Content = new ScrollViewer { Content = panel, MaxHeight = 640 },
            PrimaryButtonText = "保存并进入搭配", CloseButtonText = "关闭", IsPrimaryButtonEnabled = false
        };
        // The counter lives across calls to generate, so the first batch renders rounds 1 and 2
        // and the next batch renders 3 and 4.
        var round = 0;
        async Task generate()
        {
            more.IsEnabled = false;
            status.Text = "正在生成候选…";
            try
            {
                for (var i = 0; i < 2; i++)
                {
                    var path = await render(++round);
                    // A cancellation thrown here or by render hides the dialog. Any other
                    // exception only shows its message in status.
                    check();
                    candidates.Items.Add(new Image { Source = new BitmapImage(new Uri(path)), Width = 220, Height = 220, Tag = path });
                }
                status.Text = "选中满意的一张，点「保存并进入搭配」。";
            }
            catch (OperationCanceledException) { dialog.Hide(); }
            catch (Exception ex) { status.Text = ex.Message; }
            finally { more.IsEnabled = true; }
        }
        // The primary button stays disabled until an image is selected.
        candidates.SelectionChanged += (_, _) => dialog.IsPrimaryButtonEnabled = candidates.SelectedItem is Image;
        more.Click += async (_, _) => await generate();
        CompanionAccessoryChoice? choice = null;
        dialog.PrimaryButtonClick += async (_, args) =>
        {
            if (candidates.SelectedItem is not Image { Tag: string path }) { args.Cancel = true; return; }
            // The deferral holds the dialog open until attempt finishes. Cancelling args on
            // failure keeps it open with the error shown.
            var deferral = args.GetDeferral();
            try { choice = await attempt(path, false); }
            catch (Exception ex) when (ex is not OperationCanceledException) { status.Text = ex.Message; args.Cancel = true; }
            finally { deferral.Complete(); }
        };
        // Hide is queued on the dialog's queue because the token may fire on another thread.
        using var registration = cancellationToken.Register(() => dialog.DispatcherQueue.TryEnqueue(dialog.Hide));
        // Not awaited, so ShowAsync opens the dialog while the first pair renders.
        _ = generate();
        await dialog.ShowAsync();
        if (choice is null && candidates.SelectedItem is Image { Tag: string kept } && !cancellationToken.IsCancellationRequested)
            choice = await attempt(kept, true);
        return choice;
    }
}
