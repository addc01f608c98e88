/*
 * Opens the fixed-makeup dialog for one style. It first syncs the style's makeup from the cloud,
 * then reads any saved asset from StyleMakeupStore. A GroomingDialogScope holds the controls and
 * per-selection state, and its handlers do the download, crop, extraction and saving. Every piece
 * of handler work runs on one linked token, which is cancelled when the dialog closes or when the
 * page lifetime ends.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

// The fixed makeup dialog of a style (固定妆发), built on its scope in StyleLibraryPage.GroomingScopes.cs,
// which holds the dialog's state and handlers; the readable copy in StyleLibraryPage.MakeupFixEarlier.cs
// lost its handlers and stays out of the build.
public sealed partial class StyleLibraryPage : Page
{
    async Task FixMakeupAsync(StyleLibraryStyle style)
    {
        // Returns with no message when a dialog is already open, the page is busy or there is no
        // client. The flag is set on the next line, before any await, so a second call made during
        // the sync also returns.
        if (_dialogOpen || _busy || _client is not { } client) return;
        _dialogOpen = true;
        // Handlers receive this token as scope.ct, so downloads and description requests that are
        // still running stop once the finally block cancels it.
        using var rows = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        try
        {
            var open = new OpenGroomingScope { client = client, style = style, page = this };
            // Runs before StyleMakeupStore.Get, so existing reflects the cloud copy whenever the
            // sync succeeds; a failed sync is only logged and the local copy is used.
            await open.SyncMakeupAsync();
            CheckSession();
            var scope = new GroomingDialogScope
            {
                openScope = open, ct = rows.Token, existing = StyleMakeupStore.Get(style.StyleId), photoCache = new(StringComparer.Ordinal),
                previewBusy = new ProgressRing { Width = 32, Height = 32, HorizontalAlignment = HorizontalAlignment.Center },
                photoList = new ListView { SelectionMode = ListViewSelectionMode.Single, IsItemClickEnabled = true, MaxHeight = 420 },
                preview = new Image { Height = 340, MaxWidth = 310, Stretch = Stretch.Uniform },
                description = new TextBox { Header = "妆容文字描述（英文）", AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 72 },
                previewCaption = Text("选择照片后预览头部裁图；抽取后发送色板+文字。", 12),
                status = Text("选一张能看清妆发和发型的风格参考图，然后点「抽取妆发」。", 12),
                extract = new Button { Content = "抽取妆发", HorizontalAlignment = HorizontalAlignment.Stretch }
            };
            // The ring starts hidden; handlers show it only while their own selection is current.
            scope.SetPreviewBusy(false);
            if (scope.existing is { } existing)
            {
                // Prefers the saved source crop if it is still on disk and otherwise falls back to
                // the board image. previewPath is set even when neither file exists, because the
                // view handlers check File.Exists themselves.
                var shown = File.Exists(existing.SourceCropPath) ? existing.SourceCropPath : existing.Path;
                if (File.Exists(shown)) scope.preview.Source = new BitmapImage(new Uri(shown)) { DecodePixelWidth = 340 };
                scope.previewPath = shown;
                // Setting the board path lets view and export work without a new extraction.
                // cropPath stays null, so Save closes the dialog without changing the existing
                // asset.
                scope.boardPreviewPath = existing.Path;
                scope.description.Text = existing.Description;
                scope.status.Text = "当前已固定该风格的妆发；重新选图保存会替换。";
            }
            // Labels are 1-based, so Photos[0] shows as 照片 1. Tag carries the photo that the
            // handlers read back.
            for (var i = 0; i < style.Photos.Count; i++)
                scope.photoList.Items.Add(new ListViewItem { Content = $"照片 {i + 1}", Tag = style.Photos[i] });
            scope.photoList.SelectionChanged += scope.OnPhotoSelectionChanged;
            scope.photoList.ItemClick += scope.OnPhotoItemClick;
            scope.extract.Click += scope.OnExtractClick;
            scope.preview.Tapped += scope.OnPreviewTapped;
            Button Action(string text, RoutedEventHandler click) { var button = new Button { Content = text }; button.Click += click; return button; }
            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            actions.Children.Add(Action("查看预览（全屏）", scope.OnViewPreviewClick));
            actions.Children.Add(Action("查看色板（全屏）", scope.OnViewBoardClick));
            actions.Children.Add(Action("导出色板", scope.OnExportBoardClick));
            var previewHost = new Grid { Height = 340, MaxWidth = 310 };
            previewHost.Children.Add(scope.preview);
            previewHost.Children.Add(scope.previewBusy);
            var left = new StackPanel { Spacing = 8, Width = 170 };
            left.Children.Add(scope.photoList);
            left.Children.Add(scope.extract);
            left.Children.Add(Action("删除固定妆容", scope.OnDeleteClick));
            var right = new StackPanel { Spacing = 8 };
            right.Children.Add(previewHost);
            right.Children.Add(scope.previewCaption);
            right.Children.Add(actions);
            var panel = new Grid { Width = 500, ColumnSpacing = 12, RowSpacing = 10 };
            panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(170) });
            panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Three auto-height rows: the photo list and preview share row 0 in columns of 170 and
            // star width, while the description and status span both columns in rows 1 and 2.
            for (var row = 0; row < 3; row++) panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetColumn(right, 1);
            Grid.SetRow(scope.description, 1); Grid.SetColumnSpan(scope.description, 2);
            Grid.SetRow(scope.status, 2); Grid.SetColumnSpan(scope.status, 2);
            foreach (var part in new FrameworkElement[] { left, right, scope.description, scope.status }) panel.Children.Add(part);
            var dialog = new ContentDialog
            {
                Title = "固定妆发（该风格所有任务共用）", Content = new ScrollViewer { Content = panel, MaxHeight = 760 },
                PrimaryButtonText = "保存", CloseButtonText = "取消", DefaultButton = ContentDialogButton.Primary, XamlRoot = XamlRoot
            };
            // The save handler sets args.Cancel to keep the dialog open when the text is invalid
            // or the save fails.
            dialog.PrimaryButtonClick += scope.OnSaveButtonClick;
            _activeDialog = dialog;
            await dialog.ShowAsync();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "固定妆发失败：" + ex.Message; Services.Logger.Write("固定妆发失败：" + ex); }
        finally
        {
            // Runs before the using declaration disposes the source, so work that is still pending
            // sees cancellation rather than a disposed token source.
            rows.Cancel();
            _dialogOpen = false;
            _activeDialog = null;
        }
    }
}
