/*
 * Provides two dialog-driven pickers for the model library page. PickGroomingPreviewAsync lists
 * saved grooming previews from ModelGroomingPreviewStore in a single-selection list and enables
 * its primary button only while a row is selected. It returns the chosen preview, fetching the
 * image again through EnsureImageAsync when the local file is gone. PreviewDigitalHumanAsync shows
 * a read-only viewer for a card's original images, and the page's _dialogOpen flag keeps a second
 * viewer from opening. Its nested LoadSelected uses a revision counter, a per-load cancellation
 * source linked to the dialog's lifetime, and the Session captured at open, so stale or
 * cross-account results are discarded; the finally block tears all of this down.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage : Page
{
    /// <summary>选择一张已保存的模特妆发图；本地文件缺失时先补下载，取消或失败返回 null。</summary>
    private static async Task<ModelGroomingPreview?> PickGroomingPreviewAsync(XamlRoot root)
    {
        var previews = ModelGroomingPreviewStore.ListAll();
        // With nothing saved, only an informational dialog is shown and the method returns null
        // without building the list.
        if (previews.Count == 0)
        {
            await new ContentDialog
            {
                XamlRoot = root,
                Title = "还没有妆发图",
                Content = "请先到模特库 → 妆发资产，生成一张妆发预览并保存。",
                CloseButtonText = "知道了",
                RequestedTheme = ElementTheme.Dark,
            }.ShowAsync();
            return null;
        }

        // The fixed height keeps the dialog the same size no matter how many previews exist;
        // longer lists scroll.
        var list = new ListView
        {
            Height = 430,
            SelectionMode = ListViewSelectionMode.Single,
            IsItemClickEnabled = true,
        };
        foreach (var preview in previews)
        {
            var thumbnail = new Image { Width = 64, Height = 64, Stretch = Stretch.UniformToFill };
            // Only the preview's id, name, hash and scope carry over into this LibraryModel; every
            // other argument is a fixed literal, so the thumbnail loader has just these fields to
            // work with.
            var model = new LibraryModel(preview.ModelId, preview.ModelName, "FEMALE", preview.Sha256, "image/jpeg", false,
                preview.ModelScope, null, null, 0L, null, null, null, null, 0, 0);
            // The thumbnail loads asynchronously at 256 px and is marshalled back through the
            // image's own dispatcher queue, so the row appears before its picture does.
            ModelGroomingThumbnailUi.Load(thumbnail, model, preview, Client(), 256, thumbnail.DispatcherQueue);

            // The name falls back to the id when blank, and the style is appended only when
            // present; for example, a blank name, id "m1" and style "S" give "m1 · S".
            var title = new TextBlock
            {
                Text = (string.IsNullOrWhiteSpace(preview.ModelName) ? preview.ModelId : preview.ModelName)
                    + (string.IsNullOrWhiteSpace(preview.StyleName) ? "" : " · " + preview.StyleName),
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            var detail = new TextBlock
            {
                Text = DateTimeOffset.FromUnixTimeSeconds(preview.CreatedAt).ToString("MM-dd HH:mm")
                    + (string.IsNullOrWhiteSpace(preview.Description) ? "" : " · " + preview.Description),
                FontSize = 11,
                MaxLines = 2,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = (Brush)Application.Current.Resources["TextTertiaryOnGlassBrush"],
            };
            var text = new StackPanel { Spacing = 2 };
            text.Children.Add(title);
            text.Children.Add(detail);

            var row = new Grid { ColumnSpacing = 10 };
            // The 68 px column leaves a little slack around the 64 px thumbnail, and the star
            // column gives the text whatever width remains.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(68) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(thumbnail, 0);
            row.Children.Add(thumbnail);
            Grid.SetColumn(text, 1);
            row.Children.Add(text);

            // Tag carries the preview record so it can be recovered from SelectedItem after the
            // dialog closes; MinHeight 0 lets the 78 px height go below the default item minimum.
            list.Items.Add(new ListViewItem
            {
                Content = row,
                Tag = preview,
                Height = 78,
                MinHeight = 0,
                Padding = new Thickness(6),
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Center,
            });
        }

        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = "选择模特妆发图",
            Content = new StackPanel
            {
                Width = 600,
                Spacing = 8,
                Children =
                {
                    new TextBlock
                    {
                        Text = "选一张已经生成好的妆发图，本次拍照/视频会直接使用它的脸、发型和妆容。",
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 12,
                        Foreground = (Brush)Application.Current.Resources["TextSecondaryOnGlassBrush"],
                    },
                    list,
                },
            },
            PrimaryButtonText = "使用这张妆发图",
            CloseButtonText = "取消",
            IsPrimaryButtonEnabled = false,
            DefaultButton = ContentDialogButton.Primary,
            RequestedTheme = ElementTheme.Dark,
            MaxWidth = 680,
        };
        // Overriding the template's width resource is what actually lets the 600 px panel fit;
        // MaxWidth on its own is still capped by that resource.
        dialog.Resources["ContentDialogMaxWidth"] = 680d;
        // This is re-evaluated on every selection change, so clearing the selection disables the
        // primary button again.
        list.SelectionChanged += (_, _) => dialog.IsPrimaryButtonEnabled = list.SelectedItem is ListViewItem;

        // Cancel or any non-primary result returns null.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return null;
        }
        if ((list.SelectedItem as ListViewItem)?.Tag is not ModelGroomingPreview selected)
        {
            return null;
        }
        // An existing file is returned unchanged, with no network call.
        if (File.Exists(selected.Path))
        {
            return selected;
        }

        var selectedModel = new LibraryModel(selected.ModelId, selected.ModelName, "FEMALE", selected.Sha256, "image/jpeg", false,
            selected.ModelScope, null, null, 0L, null, null, null, null, 0, 0);
        // A missing file is fetched again without cancellation; a blank result or a path that
        // still does not exist yields null.
        var path = await ModelGroomingPreviewStore.EnsureImageAsync(Client(), selectedModel, selected, CancellationToken.None);
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            return null;
        }
        // The with-expression returns a copy carrying the new path, so the record held in the
        // list's Tag keeps its old Path.
        return selected with { Path = path };
    }

    /// <summary>只读查看数字人原图（全身三视图 / 头肩六视图），同一时间只开一个弹窗。</summary>
    private async Task PreviewDigitalHumanAsync(ModelLibraryCard card)
    {
        // A second call while a viewer is open returns at once; the flag is cleared only in the
        // outer finally.
        if (_dialogOpen)
        {
            return;
        }
        _dialogOpen = true;

        // Because this is linked to the page lifetime, cancelling the page cancels the preview,
        // and the registration below then hides the dialog.
        using var previewLifetime = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        CancellationTokenSource? loadLifetime = null;
        // Session and client are captured at open so that later comparisons can detect an account
        // or cloud switch.
        var previewSession = Session;
        var library = _client;
        var closed = false;
        // revision increases with every load request and at teardown; loadedRevision and
        // loadedKind record the last successful load, and -1 means none yet.
        var revision = 0;
        var loadedRevision = -1;
        var loadedKind = -1;
        string? resultPath = null;

        var selector = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        selector.Items.Add("全身三视图 · 正面 / 侧面 / 背面");
        selector.Items.Add("头肩六视图 · 同一人物");
        selector.SelectedIndex = 0;
        AutomationProperties.SetName(selector, "选择数字人原图类型");

        var photo = new Image
        {
            Stretch = Stretch.Uniform,
            MaxWidth = 1000,
            MaxHeight = Math.Clamp(XamlRoot.Size.Height - 340, 120, 620),
        };
        var photoButton = OriginalPhotoButton(photo);
        // The button stays disabled until an image loads, so clicks and double-taps do nothing
        // before then.
        photoButton.IsEnabled = false;
        var progress = new ProgressBar { IsIndeterminate = true, Height = 3, Visibility = Visibility.Collapsed };
        var message = new TextBlock { Text = "请选择要查看的原图。", TextWrapping = TextWrapping.Wrap };
        var retry = new Button
        {
            Content = "重新加载当前原图 · 不收费",
            IsEnabled = false,
            HorizontalAlignment = HorizontalAlignment.Left,
            MinHeight = 36,
        };
        // The glass style is applied only if the resource exists and is a Style; otherwise the
        // default button style remains.
        if (Application.Current.Resources.TryGetValue("GlassButtonStyle", out var glassStyle) && glassStyle is Style style)
        {
            retry.Style = style;
        }

        var content = new StackPanel
        {
            Spacing = 12,
            MaxWidth = Math.Clamp(XamlRoot.Size.Width - 140, 260, 1000),
        };
        content.Children.Add(selector);
        content.Children.Add(progress);
        content.Children.Add(new ScrollViewer
        {
            Content = photoButton,
            MinHeight = 120,
            MaxHeight = Math.Clamp(XamlRoot.Size.Height - 340, 120, 620),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollMode = ScrollMode.Disabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        });
        content.Children.Add(message);
        content.Children.Add(retry);

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
            Title = card.Name + " · 完整数字人",
            Content = content,
            CloseButtonText = "关闭",
            MaxHeight = Math.Max(180, XamlRoot.Size.Height - 48),
        };
        // The width cap follows the window, clamped to 300–1100, and an infinite height resource
        // removes the template's cap so that the dialog's own MaxHeight governs.
        dialog.Resources["ContentDialogMaxWidth"] = Math.Clamp(XamlRoot.Size.Width - 48, 300, 1100);
        dialog.Resources["ContentDialogMaxHeight"] = double.PositiveInfinity;

        // This is async void because event handlers call it, so every exception is caught inside;
        // it skips when the dialog is closed, nothing is selected, or the same kind is already
        // loaded at the current revision, unless the call is forced.
        async void LoadSelected(bool force)
        {
            var kind = selector.SelectedIndex;
            if (closed || kind < 0 || (!force && kind == loadedKind && loadedRevision == revision))
            {
                return;
            }
            // Taking a new revision before cancelling the previous load marks that load stale even
            // if it finishes anyway; the new source is linked so that closing the preview cancels
            // it.
            var requestRevision = ++revision;
            loadLifetime?.Cancel();
            loadLifetime?.Dispose();
            loadLifetime = CancellationTokenSource.CreateLinkedTokenSource(previewLifetime.Token);
            var token = loadLifetime.Token;

            progress.Visibility = Visibility.Visible;
            retry.IsEnabled = false;
            photoButton.IsEnabled = false;
            message.Text = "正在加载原图…";
            try
            {
                var path = await LoadDigitalHumanOriginalAsync(library, card, kind, token);
                // After the await, the result is dropped if the dialog closed, a newer request
                // started, or the session changed.
                if (closed || requestRevision != revision || previewSession != Session)
                {
                    return;
                }
                resultPath = path;
                photo.Source = new BitmapImage(new Uri(path));
                loadedKind = kind;
                loadedRevision = requestRevision;
                photoButton.IsEnabled = true;
                message.Text = (string)selector.SelectedItem;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Cancellation above is silent because it only happens when superseded or closing;
                // other errors are shown, and retry is enabled, only for the latest request.
                if (!closed && requestRevision == revision)
                {
                    message.Text = "原图加载失败：" + ex.Message;
                    retry.IsEnabled = true;
                }
            }
            finally
            {
                // Only the latest request hides the progress bar, so a superseded load's finally
                // cannot hide the spinner of the load now running.
                if (!closed && requestRevision == revision)
                {
                    progress.Visibility = Visibility.Collapsed;
                }
            }
        }

        // Settings changes are marshalled onto this page's dispatcher and force a reload, since
        // the same kind may now resolve to a different image; after an account switch the old
        // account's original is cleared instead.
        void OnSettingsChanged() => DispatcherQueue.TryEnqueue(() =>
        {
            // With an unchanged session this forces a reload (LoadSelected returns at its own
            // guard once closed); otherwise bumping revision makes any in-flight load discard its
            // result, and every control, the selector included, is disabled.
            if (closed || previewSession == Session) { LoadSelected(true); return; }
            revision++;
            loadLifetime?.Cancel();
            photo.Source = null; resultPath = null; photoButton.IsEnabled = selector.IsEnabled = retry.IsEnabled = false;
            progress.Visibility = Visibility.Collapsed;
            message.Text = "账号或云端已切换，原图预览已清空。请关闭后重新打开。";
        });

        photoButton.Click += (_, _) =>
        {
            if (resultPath is not null)
            {
                // Clicking toggles between fit-to-box and natural size, and does so only once an
                // image is loaded.
                photo.Stretch = photo.Stretch == Stretch.Uniform ? Stretch.None : Stretch.Uniform;
            }
        };
        // Double-tap opens the loaded original large, as the photo button's tooltip says.
        photoButton.AddHandler(UIElement.DoubleTappedEvent, new Microsoft.UI.Xaml.Input.DoubleTappedEventHandler((_, _) =>
        {
            // The viewer opens only while the dialog is open, an image is loaded and the session
            // is unchanged; the call is started without being awaited.
            if (!closed && resultPath is not null && previewSession == Session) Controls.ImageViewer.ShowAsync(XamlRoot, resultPath, card.Name);
        }), true);
        // A selection change loads without forcing, retry forces, and Opened starts the first load
        // only after the dialog is on screen.
        selector.SelectionChanged += (_, _) => LoadSelected(false);
        retry.Click += (_, _) => LoadSelected(true);
        dialog.Opened += (_, _) => LoadSelected(false);
        dialog.Closed += (_, _) => closed = true;
        // The handler is subscribed here and removed in finally, so it lives exactly as long as
        // this dialog.
        Services.SettingsChanged += OnSettingsChanged;
        // Page-lifetime cancellation hides the dialog via the dispatcher; the registration is
        // disposed when the method exits.
        using var registration = previewLifetime.Token.Register(() => DispatcherQueue.TryEnqueue(() =>
        {
            if (!closed)
            {
                dialog.Hide();
            }
        }));

        try
        {
            // An exception from CheckSession or ShowAsync lands in the catch blocks below, and
            // cancellation is ignored.
            CheckSession();
            await dialog.ShowAsync();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // A failure is reported on the page only if the session is unchanged and the page is
            // still loaded.
            if (previewSession == Session && IsLoaded)
            {
                Status.Text = "数字人原图未打开：" + ex.Message;
            }
        }
        finally
        {
            // closed and revision are set first so any pending load continuation discards its
            // result; then the sources are cancelled, the handler is unsubscribed and the image is
            // released, and _dialogOpen is cleared last.
            closed = true;
            revision++;
            previewLifetime.Cancel();
            loadLifetime?.Cancel();
            loadLifetime?.Dispose();
            Services.SettingsChanged -= OnSettingsChanged;
            photo.Source = null;
            resultPath = null;
            _dialogOpen = false;
        }
    }
}
