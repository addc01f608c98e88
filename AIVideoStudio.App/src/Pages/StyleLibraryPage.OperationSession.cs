using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using MediaBrush = Microsoft.UI.Xaml.Media.Brush;
namespace AIVideoStudio.App.Pages;
public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Per-style state for one load of generated outfit pictures; a session stops acting once
    /// IsCurrent turns false, so stale async work never touches a newer selection's grid.
    /// </summary>
    private sealed class OperationSession
    {
        public required StyleLibraryPage Page;
        public required CancellationTokenSource Lifetime;
        public required int Version;
        public required CancellationToken Token;
        public required StyleLibraryStyle Style;
        public required StyleGeneratedOutfitsClient Client;
        public required Button Action;
        public required TextBlock State;
        public required Grid Grid;
        public required TextBlock Heading;
        public required HashSet<string> Seen;
        public bool Loading;
        public int Offset;
        public int Count;

        public bool IsCurrent()
        {
            // All four checks are needed: cancellation, detail version, selected style and the
            // lifetime source each change independently when the user switches or reloads.
            return !Token.IsCancellationRequested && Version == Page._detailVersion
                && Page._selected?.StyleId == Style.StyleId && Page._generatedLifetime == Lifetime;
        }

        public async void LoadMore_Click(object sender, RoutedEventArgs e)
        {
            await LoadGeneratedPageAsync();
        }

        public async Task LoadGeneratedPageAsync()
        {
            // Loading blocks overlapping page requests, so Offset and Count are never advanced
            // twice for one server page.
            if (Loading || !IsCurrent()) return;
            Loading = true;
            Action.IsEnabled = false;
            State.Text = "正在加载搭配图…";
            try
            {
                var page = await Client.PageAsync(Style.StyleId, Offset, Token);
                // Re-check after every await; the page may have been torn down or another style
                // selected while the request ran.
                Page.CheckSession();
                if (!IsCurrent()) return;
                foreach (var item in page.Items)
                {
                    var key = item.GarmentId + "/" + item.AssetId;
                    // Keyed by garment and asset so an item repeated across pages, e.g. after
                    // offsets shift, is shown only once.
                    if (!Seen.Add(key)) continue;
                    var card = new GeneratedOutfitCard(item);
                    Page._generatedCards.Add(card);
                    var panel = new StackPanel { Spacing = 6 };
                    panel.Children.Add(card.Image);
                    panel.Children.Add(Text(item.GarmentName, 14));
                    panel.Children.Add(Text(DateTimeOffset.FromUnixTimeSeconds(item.CreatedAt).ToLocalTime().ToString("yyyy-MM-dd HH:mm"), 12));
                    panel.Children.Add(card.State);
                    var frame = new Border
                    {
                        Child = panel,
                        Padding = new Thickness(10),
                        CornerRadius = new CornerRadius(8),
                        Background = (MediaBrush)Application.Current.Resources["SurfaceAccentSoftBrush"],
                    };
                    AutomationProperties.SetName(frame, item.GarmentName + "，双击查看搭配图原图");
                    // Visible only when the effective viewport overlaps the frame's own bounds, so
                    // images load only for cards on screen.
                    frame.EffectiveViewportChanged += (_, args) =>
                    {
                        var viewport = args.EffectiveViewport;
                        var visible = IsCurrent() && frame.IsLoaded
                            && viewport.Width > 0 && viewport.Height > 0
                            && viewport.Right > 0 && viewport.Bottom > 0
                            && viewport.X < frame.ActualWidth && viewport.Y < frame.ActualHeight;
                        Page.SetVisible(card, visible, Client, Version, Token);
                    };
                    // Unloading counts as leaving the viewport, letting SetVisible drop the card's
                    // image work.
                    frame.Unloaded += (_, _) => Page.SetVisible(card, false, Client, Version, Token);
                    frame.DoubleTapped += async (_, args) =>
                    {
                        args.Handled = true;
                        // Opening guards against a second double-tap starting a parallel fetch of
                        // the same original.
                        if (!IsCurrent() || card.Opening) return;
                        card.Opening = true;
                        var acquired = false;
                        try
                        {
                            // The shared semaphore limits concurrent original downloads across all
                            // cards; acquired tracks whether Release is owed.
                            await Page._generatedImages.WaitAsync(Token);
                            acquired = true;
                            // A cached path skips the download on later double-taps.
                            var path = card.Path ?? await Client.OriginalAsync(item, Token);
                            Page.CheckSession();
                            if (IsCurrent())
                            {
                                card.Path = path;
                                _ = ImageViewer.ShowAsync(Page.XamlRoot, path, null);
                            }
                        }
                        catch (OperationCanceledException) { }
                        catch (Exception ex)
                        {
                            if (IsCurrent()) card.State.Text = ex.Message;
                        }
                        finally
                        {
                            // Release only when WaitAsync succeeded, otherwise the semaphore count
                            // would grow past its limit.
                            if (acquired) Page._generatedImages.Release();
                            card.Opening = false;
                        }
                    };
                    var retry = Button("重试图片", () =>
                    {
                        if (IsCurrent() && card.Visible) Page.LoadGeneratedImage(card, Client, Version, Token);
                    }, false);
                    retry.FontSize = 12;
                    retry.Visibility = Visibility.Collapsed;
                    card.Retry = retry;
                    panel.Children.Add(retry);
                    var repeat = new Button { Content = "重新搭配", Style = (Style)Application.Current.Resources["GlassButtonStyle"], HorizontalAlignment = HorizontalAlignment.Stretch };
                    ToolTipService.SetToolTip(repeat, "只重做这一款色；先免费预检并确认费用，成功后替换旧图。失败时旧图保留。");
                    AutomationProperties.SetName(repeat, "重新搭配：" + item.GarmentName);
                    repeat.Click += async (_, _) =>
                    {
                        if (IsCurrent()) await Page.RemakeGeneratedOutfit(Style, item);
                    };
                    panel.Children.Add(repeat);
                    // Two columns: card 5 goes to row 2, column 1; a new row is added only when
                    // the grid lacks it.
                    var row = Count / 2;
                    if (Grid.RowDefinitions.Count <= row) Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    Grid.SetRow(frame, row);
                    Grid.SetColumn(frame, Count % 2);
                    Grid.Children.Add(frame);
                    Count++;
                }
                // NextOffset comes from the server, not Count, because duplicates skipped above do
                // not count toward the server's position.
                Offset = page.NextOffset;
                Heading.Text = $"生成的搭配图 · 已显示 {Count} 张";
                // Empty state only when nothing at all is shown; otherwise the end message appears
                // once HasMore is false.
                State.Text = Count == 0 ? "还没有用这个风格生成搭配图。" : page.HasMore ? "" : "已显示全部搭配图。";
                Action.Content = "加载更多";
                Action.Visibility = page.HasMore ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                if (IsCurrent())
                { State.Text = e.Message; Action.Content = "重试加载"; Action.Visibility = Visibility.Visible; }
            }
            finally { Loading = false; if (IsCurrent()) Action.IsEnabled = true; }
        }
    }

#if false // second copies: RunAsync of the accessory actions (AccessoryDialogState, StyleLibraryPage.DialogStates.cs; a card opens AddAccessoryAsync, .AddAccessory.cs) and the item-policy dialog's handlers (built inline in StyleItemPolicyAsync, StyleLibraryPage.ItemPolicies.cs)
    /// <summary>
    /// Runs one accessory operation with the buttons disabled, then refreshes the item list so the
    /// view matches the server.
    /// </summary>
    private async Task RunAsync(Func<Task> action, string success)
    {
        _working = true; reuse.IsEnabled = remove.IsEnabled = rename.IsEnabled = false;
        try
        {
            _ct.ThrowIfCancellationRequested(); CheckSession(); await action();
            _ct.ThrowIfCancellationRequested(); CheckSession(); message.Text = success;
            _items = await _client.AccessoriesAsync(_ct); CheckSession();
        }
        catch (OperationCanceledException) { }
        catch (Exception e) { message.Text = e.Message; }
        finally
        {
            // Reuse stays disabled until a target is selected.
            _working = false; remove.IsEnabled = rename.IsEnabled = true; reuse.IsEnabled = target.SelectedIndex >= 0;
            if (_removed) dialog.Hide();
        }
    }

    private async void EditSaveButton_Click(ContentDialog dialog, ContentDialogButtonClickEventArgs args)
    {
        // Cancel first so the dialog stays open while saving; it is cleared only after a
        // successful save.
        args.Cancel = true;
        // The deferral keeps the dialog waiting for this async handler; it must be completed in
        // finally or the dialog hangs.
        var deferral = args.GetDeferral();
        _saving = true; reset.IsEnabled = dialog.IsPrimaryButtonEnabled = false;
        foreach (var c in choices.Values) c.IsEnabled = false;
        try
        {
            _ct.ThrowIfCancellationRequested(); CheckSession();
            // Index 1 maps to REQUIRED, 2 to FORBIDDEN, anything else including no selection to
            // AUTO.
            var selected = choices.ToDictionary(item => item.Key, item =>
                item.Value.SelectedIndex == 1 ? "REQUIRED" : item.Value.SelectedIndex == 2 ? "FORBIDDEN" : "AUTO");
            message.Text = "正在保存…";
            var style = await _client.SaveItemPolicyAsync(this.style.StyleId, selected, _ct);
            _ct.ThrowIfCancellationRequested(); CheckSession(); UpdateStyle(style); _selected = style; success = true;
            args.Cancel = false;
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) { message.Text = exception.Message; }
        finally
        {
            _saving = false; reset.IsEnabled = dialog.IsPrimaryButtonEnabled = true;
            foreach (var c in choices.Values) c.IsEnabled = true;
            deferral.Complete();
        }
    }

    private void EditDialog_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        // Blocks closing during a save unless the page is being cancelled, so teardown can still
        // close it.
        args.Cancel = _saving && !_ct.IsCancellationRequested;
    }

    private void ResetEditPolicy_Click(object sender, RoutedEventArgs e)
    {
        // Index 0 is the AUTO choice.
        foreach (var c in choices.Values) c.SelectedIndex = 0;
    }
#endif
}
