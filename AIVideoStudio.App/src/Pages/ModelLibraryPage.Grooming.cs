/*
 * Holds the grooming dialog's asset list, paid preview runs, style cover thumbnails,
 * reference-image extraction and colour-board export. The members share the dialog's fields, such
 * as status, boardPath, activeAsset and pendingPreview. After each await the code checks
 * dialogClosed and stops before touching controls of a closed dialog.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage
{
    // The grooming (妆发) dialog's members that its parts call and none of them declares.
    private sealed partial class GroomingDialogState
    {
        /// <summary>The element the dialog's viewers and dispatching hang on.</summary>
        public FrameworkElement root => page;

        /// <summary>Lists the model's grooming assets, newest first, each with view, load, default and delete.</summary>
        internal Task RefreshAssetsAsync()
        {
            // The panel is cleared first, so each call rebuilds the list from the store instead of
            // appending to it.
            assetsPanel.Children.Clear();
            var assets = ModelGroomingStore.List(model.ModelId);
            assetsTitle.Text = $"妆发资产 · {assets.Count}";
            if (assets.Count == 0)
            {
                assetsPanel.Children.Add(new TextBlock { Text = "还没有妆发资产。抽取参考图妆发或使用风格妆发后保存。", FontSize = 12, TextWrapping = TextWrapping.Wrap });
                return Task.CompletedTask;
            }
            // CreatedAt is in Unix seconds, so sorting it descending puts the newest asset at the
            // top.
            foreach (var asset in assets.OrderByDescending(item => item.CreatedAt))
            {
                // Each row gets its own scope, so its four buttons act on that row's asset.
                var scope = new GroomingAssetScope { asset = asset, owner = this };
                var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
                foreach (var (text, click) in new (string, RoutedEventHandler)[]
                         { ("色板", scope.ViewBoard), ("载入", scope.LoadAsset), ("设为默认", scope.SetDefault), ("删除", scope.Delete) })
                {
                    var button = new Button { Content = text, FontSize = 11, Padding = new Thickness(8, 3, 8, 3) };
                    button.Click += click;
                    actions.Children.Add(button);
                }
                // FromUnixTimeSeconds yields offset zero, so the time shown is UTC. For example,
                // an asset with a blank StyleName that is the default reads "参考图妆发 · 默认 · "
                // followed by that UTC time.
                var caption = (string.IsNullOrWhiteSpace(asset.StyleName) ? "参考图妆发" : asset.StyleName)
                    + (asset.IsDefault ? " · 默认" : "") + " · " + DateTimeOffset.FromUnixTimeSeconds(asset.CreatedAt).ToString("MM-dd HH:mm");
                var row = new StackPanel { Spacing = 3 };
                row.Children.Add(new TextBlock { Text = caption, FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis });
                row.Children.Add(actions);
                assetsPanel.Children.Add(new Border { Padding = new Thickness(6), CornerRadius = new CornerRadius(8), Child = row });
            }
            // All the work runs synchronously; the Task return only lets callers await it.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs one paid grooming preview (a stored job is resumed, never sent twice), then shows
        /// its picture and lists it with the model's previews.
        /// </summary>
        private async Task RunPreviewJobAsync(Func<Task<ModelGroomingPreviewJob>> start)
        {
            previewRunning = true;
            generatePreview.IsEnabled = false;
            previewProgress.Visibility = Visibility.Visible;
            try
            {
                // The started job is kept in pendingPreview and cleared only on success, so a
                // failed or unfinished job stays pending.
                var job = pendingPreview = await start();
                var done = await ModelGroomingPreviewRunner.RunAsync(job, model, cloud, ReportStatus);
                // The dialog may have closed during the run; returning here skips its controls,
                // while finally still clears previewRunning.
                if (dialogClosed) return;
                // ResultPath is preferred, with OutputPath as the fallback.
                var path = done.ResultPath ?? done.OutputPath;
                // The preview counts as done only when the state is "done" and the file exists.
                // Otherwise a non-blank Error is shown, and if there is none the status is left as
                // it was.
                if (done.State == "done" && File.Exists(path))
                {
                    pendingPreview = null;
                    lastPreviewPath = path;
                    preview.Source = new BitmapImage(new Uri(path));
                    viewPreview.IsEnabled = true;
                    status.Text = "妆发预览已生成。";
                    await RefreshPreviewsAsync();
                }
                else if (!string.IsNullOrWhiteSpace(done.Error)) status.Text = done.Error;
            }
            catch (Exception ex) when (!dialogClosed)
            {
                // The filter lets exceptions raised after the dialog closed pass through uncaught.
                status.Text = "生成妆发预览失败：" + ex.Message;
            }
            finally
            {
                previewRunning = false;
                // Controls are re-enabled only while the dialog is still open.
                if (!dialogClosed)
                {
                    generatePreview.IsEnabled = true;
                    previewProgress.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>Loads the style's cover thumbnail into its row; a style without a cover keeps an empty image.</summary>
        private async void ApplyStyleThumbnail(Image image, GroomingStyleChoice choice)
        {
            // A private cover wins over a public one; with neither, the image stays empty.
            if ((choice.Private?.Cover ?? choice.Public?.Cover) is not { } cover) return;
            try
            {
                // The load is never cancelled, so dialogClosed is checked once it returns.
                var path = await styleClient.CoverThumbnailAsync(choice.Id, cover, CancellationToken.None);
                // DecodePixelWidth 96 decodes the cover at row size rather than full size.
                if (!dialogClosed && File.Exists(path)) image.Source = new BitmapImage(new Uri(path)) { DecodePixelWidth = 96 };
            }
            catch (Exception ex) when (ex is HttpRequestException or IOException or InvalidOperationException)
            {
                Services.Logger.Write("妆发风格封面没有载入：" + ex.Message);
            }
        }

        /// <summary>
        /// Cuts the head and made-up face out of the reference image, draws the colour board and,
        /// where billing goes through the cloud, asks for the English description.
        /// </summary>
        internal async void Extract_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(referencePath) || !File.Exists(referencePath))
            {
                status.Text = "请先选择参考图。";
                return;
            }
            // The path is captured once, so every step works on the same file.
            var source = referencePath;
            extract.IsEnabled = false;
            status.Text = "正在裁脸并生成妆发色板…";
            try
            {
                var temp = Path.Combine(AppPaths.RootDirectory, "model-cache", "model-grooming-temp");
                var head = HeadCrop.DeriveGroomingHead(source, temp, Services.Logger.Write);
                // Without a head crop there is nothing to build a board from, so extraction stops.
                if (string.IsNullOrWhiteSpace(head) || !File.Exists(head))
                {
                    status.Text = "参考图没有检测到清晰的人脸，请换一张。";
                    return;
                }
                var face = HeadCrop.DeriveMakeupFace(source, temp, Services.Logger.Write);
                // The made-up face is used when it was produced, with the head as the fallback.
                // The head is also passed as the last argument.
                var board = StyleMakeupBoard.Render(!string.IsNullOrWhiteSpace(face) && File.Exists(face) ? face : head,
                    Path.Combine(temp, "board-" + Guid.NewGuid().ToString("N") + ".png"), Services.Logger.Write, head);
                if (board is null)
                {
                    status.Text = "妆发色板生成失败，请换一张或重试。";
                    return;
                }
                // A freshly extracted look is a new asset until it is saved.
                activeAsset = null;
                DisplayGrooming(board, head, "");
                if (Services.Billing is not CloudBillingClient billing)
                {
                    status.Text = "已抽取妆发色板；云端分析未启用，请手动填写英文描述。";
                    return;
                }
                status.Text = "已生成妆发色板，正在分析英文描述…";
                var text = await StyleGroomingAuthor.DescribeAsync(Services.HttpClient, billing, head, Services.Logger.Write, CancellationToken.None);
                // The text is dropped if the dialog closed or boardPath no longer points to this
                // extraction's board.
                if (dialogClosed || boardPath != board) return;
                // A null description becomes an empty box.
                description.Text = text ?? "";
                status.Text = string.IsNullOrWhiteSpace(text) ? "已抽取妆发；自动描述为空，可手动填写英文后保存。" : "已抽取妆发和英文描述；可以预览或保存。";
            }
            catch (Exception ex) when (!dialogClosed)
            {
                status.Text = "抽取妆发失败：" + ex.Message;
            }
            finally
            {
                // Runs on every early return too, so the button is never left disabled while the
                // dialog is open.
                if (!dialogClosed) extract.IsEnabled = true;
            }
        }

        /// <summary>Saves a copy of the current colour board where the user chooses.</summary>
        internal async void ExportBoard_Click(object sender, RoutedEventArgs e)
        {
            // With no board on disk there is nothing to export, and the click does nothing.
            if (string.IsNullOrWhiteSpace(boardPath) || !File.Exists(boardPath)) return;
            try
            {
                var file = await FilePickerHelpers.PickSaveImageAsync(App.MainWindowHandle, model.Name + "-妆发色板", Path.GetExtension(boardPath));
                // No file picked means nothing is written.
                if (file is null) return;
                // The true argument lets the copy overwrite an existing file at the chosen path.
                File.Copy(boardPath, file.Path, true);
                status.Text = "已导出色板：" + file.Path;
            }
            catch (Exception ex)
            {
                status.Text = "导出色板失败：" + ex.Message;
            }
        }
    }
}
