using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Pages;

/// <summary>云端模特库管理页。</summary>
public sealed partial class ModelLibraryPage : Page, IComponentConnector
{
    private sealed partial class GroomingDialogState
    {
        internal async Task RefreshPreviewsAsync()
        {
            // The whole list is rebuilt on every call; rows are not updated in place.
            previewsPanel.Children.Clear();
            IReadOnlyList<ModelGroomingPreview> previews = ModelGroomingPreviewStore.List(model.ModelId);
            previewsTitle.Text = $"已生成预览 · {previews.Count}";
            // With no previews, a hint replaces the list and no rows are built.
            if (previews.Count == 0)
            {
                previewsPanel.Children.Add(new TextBlock
                {
                    Text = "生成付费妆发预览后，会保存在这里。",
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = (Brush)Application.Current.Resources["TextTertiaryOnGlassBrush"]
                });
                return;
            }

            foreach (ModelGroomingPreview item in previews)
            {
                Image thumbnail = new Image { Width = 56, Height = 56, Stretch = Stretch.UniformToFill };
                ModelGroomingThumbnailUi.Load(thumbnail, model, item, ModelLibraryPage.Client(), 256, root.DispatcherQueue);
                TextBlock caption = new TextBlock
                {
                    Text = (string.IsNullOrWhiteSpace(item.StyleName) ? "参考图妆发" : item.StyleName) + " · " + DateTimeOffset.FromUnixTimeSeconds(item.CreatedAt).ToString("MM-dd HH:mm"),
                    FontSize = 12,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Button view = new Button { Content = "查看", FontSize = 11, Padding = new Thickness(8, 3, 8, 3) };
                view.Click += async (_, _) =>
                {
                    try
                    {
                        string path = await ModelGroomingPreviewStore.EnsureImageAsync(ModelLibraryPage.Client(), model, item, CancellationToken.None);
                        // The path must be non-blank and exist on disk before the viewer opens;
                        // otherwise the user is asked to retry.
                        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                        {
                            status.Text = "妆发预览下载失败，请重试。";
                            return;
                        }
                        await ImageViewer.ShowAsync(root.XamlRoot, path, "妆发预览");
                    }
                    catch (Exception ex)
                    {
                        status.Text = "打开妆发预览失败：" + ex.Message;
                    }
                };
                Button delete = new Button { Content = "删除", FontSize = 11, Padding = new Thickness(8, 3, 8, 3) };
                delete.Click += async (_, _) =>
                {
                    try
                    {
                        // A remote preview is deleted on the server first; if that throws, the
                        // local entry is kept and the error shown. With no client the remote step
                        // is skipped and only the local entry is removed.
                        if (item.Remote)
                        {
                            CloudModelLibraryClient client = ModelLibraryPage.Client();
                            if (client != null)
                            {
                                await client.DeleteLookAsync(model, item.PreviewId, CancellationToken.None);
                            }
                        }
                        ModelGroomingPreviewStore.Remove(item.PreviewId);
                        // The list is rebuilt from the store, so the deleted row disappears and
                        // the count in the title updates.
                        await RefreshPreviewsAsync();
                    }
                    catch (Exception ex)
                    {
                        status.Text = "删除妆发图失败：" + ex.Message;
                    }
                };
                StackPanel actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
                actions.Children.Add(view);
                actions.Children.Add(delete);
                StackPanel text = new StackPanel { Spacing = 3 };
                text.Children.Add(caption);
                text.Children.Add(actions);
                Grid row = new Grid { ColumnSpacing = 8 };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Grid.SetColumn(thumbnail, 0);
                row.Children.Add(thumbnail);
                Grid.SetColumn(text, 1);
                row.Children.Add(text);
                previewsPanel.Children.Add(new Border
                {
                    Padding = new Thickness(6),
                    CornerRadius = new CornerRadius(8),
                    Background = (Brush)Application.Current.Resources["SurfaceAccentSoftBrush"],
                    Child = row
                });
            }
        }
    }

#if false // second copies: PopulateStylePicker's and FilterStylePicker's lambdas (.GroomingDialog.cs) select a row and scroll to the first match
    private sealed class StyleChipScope
    {
        public int capturedIndex;
        public GroomingDialogState owner;

        internal void OnClick(object sender, RoutedEventArgs e)
        {
            owner.SelectStyle(capturedIndex);
        }
    }

    private sealed class StyleScrollScope
    {
        public Border firstMatch;
        public GroomingDialogState owner;

        internal void ScrollToFirstMatch()
        {
            owner.stylePicker.ScrollIntoView(firstMatch);
        }
    }
#endif

    private sealed class GroomingAssetScope
    {
        public ModelGroomingAsset asset;
        public GroomingDialogState owner;

        internal async void ViewBoard(object sender, RoutedEventArgs e)
        {
            try
            {
                string board = await ModelGroomingStore.EnsureBoardAsync(ModelLibraryPage.Client(), owner.model, asset, CancellationToken.None);
                if (string.IsNullOrWhiteSpace(board) || !File.Exists(board))
                {
                    owner.status.Text = "妆发色板下载失败，请重试。";
                    return;
                }
                await ImageViewer.ShowAsync(owner.root.XamlRoot, board, "模特妆发色板");
            }
            catch (Exception ex)
            {
                owner.status.Text = "打开妆发色板失败：" + ex.Message;
            }
        }

        internal async void LoadAsset(object sender, RoutedEventArgs e)
        {
            try
            {
                string board = await ModelGroomingStore.EnsureBoardAsync(ModelLibraryPage.Client(), owner.model, asset, CancellationToken.None);
                if (string.IsNullOrWhiteSpace(board) || !File.Exists(board))
                {
                    owner.status.Text = "妆发色板下载失败，请重试。";
                    return;
                }
                // activeAsset is set only after the board file is confirmed on disk, so a failed
                // download leaves the previous asset active.
                owner.activeAsset = asset;
                // A blank SourceCropPath is passed on as null.
                owner.DisplayGrooming(board, string.IsNullOrWhiteSpace(asset.SourceCropPath) ? null : asset.SourceCropPath, asset.Description);
                owner.status.Text = "已载入这个资产；可以直接查看/生成预览，或另存为新资产。";
            }
            catch (Exception ex)
            {
                owner.status.Text = "载入妆发色板失败：" + ex.Message;
            }
        }

        internal async void SetDefault(object sender, RoutedEventArgs e)
        {
            try
            {
                // The server default is set first, so a server failure leaves the local default
                // unchanged.
                if (asset.Remote)
                {
                    CloudModelLibraryClient client = ModelLibraryPage.Client();
                    if (client != null)
                    {
                        await client.SetDefaultGroomingAsync(owner.model, asset.AssetId, CancellationToken.None);
                    }
                }
                ModelGroomingStore.SetDefault(owner.model.ModelId, asset.AssetId);
                await owner.RefreshAssetsAsync();
                owner.status.Text = "已设为该模特的默认妆发。";
            }
            catch (Exception ex)
            {
                owner.status.Text = "设为默认失败：" + ex.Message;
            }
        }

        internal async void Delete(object sender, RoutedEventArgs e)
        {
            try
            {
                // As with setting a default, the server delete runs before the local one, and a
                // failure there keeps the local asset.
                if (asset.Remote)
                {
                    CloudModelLibraryClient client = ModelLibraryPage.Client();
                    if (client != null)
                    {
                        await client.DeleteGroomingAsync(owner.model, asset.AssetId, CancellationToken.None);
                    }
                }
                ModelGroomingStore.Remove(asset.AssetId);
                await owner.RefreshAssetsAsync();
                owner.status.Text = "已删除该妆发资产。";
            }
            catch (Exception ex)
            {
                owner.status.Text = "删除失败：" + ex.Message;
            }
        }
    }

#if false // second copy: the preview run reports through GroomingDialogState.ReportStatus (.GroomingDialog.cs), which drops a report once the dialog closes
    private sealed class GroomingStatusScope
    {
        public string message;
        public GroomingDialogState owner;

        internal void ShowStatus()
        {
            // The status update is dropped once the dialog has closed.
            if (!owner.dialogClosed)
            {
                owner.status.Text = message;
            }
        }
    }
#endif

    private sealed class ModelEditorScope
    {
        public ModelLibraryPage page;
        public ModelLibraryCard card;
        public string chosen;
        public Image image;
        public StackPanel placeholder;
        public TextBlock error;
        public bool nameOnly;
        public Button upload;
        public bool saving;
        public ContentDialog dialog;
        public TextBox name;
        public ComboBox gender;
        public string id;
        public bool saved;

        internal async Task ShowChosenAsync(string path)
        {
            chosen = path;
            image.Source = await LocalBitmap.LoadAsync(path, 480, default);
            placeholder.Visibility = Visibility.Collapsed;
            error.Text = "";
        }

        internal async void PickPhoto(object sender, RoutedEventArgs e)
        {
            // Name-only editing never changes the photo, so the picker is not opened.
            if (nameOnly)
            {
                return;
            }
            upload.IsEnabled = false;
            try
            {
                PickedFiles picked = await FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, true);
                // Only the first picked path is used; listed problems are shown only when nothing
                // usable was picked.
                if (picked.Paths.Count > 0)
                {
                    chosen = picked.Paths[0];
                    image.Source = await LocalBitmap.LoadAsync(chosen, 480, default);
                    placeholder.Visibility = Visibility.Collapsed;
                    error.Text = "";
                    return;
                }
                if (picked.Problems.Count > 0)
                {
                    error.Text = string.Join("\n", (IEnumerable<string>)picked.Problems);
                }
            }
            catch (Exception ex)
            {
                error.Text = ex.Message;
            }
            finally
            {
                upload.IsEnabled = !nameOnly;
            }
        }

        internal void OnCloseButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // While a save is in flight, the close button is refused, so the dialog cannot close
            // under a running upload.
            args.Cancel = saving;
        }

        internal async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The deferral keeps the dialog open across the awaits; the finally always completes
            // it, even when a step throws.
            ContentDialogButtonClickDeferral deferral = args.GetDeferral();
            // Cancel stays true unless every step succeeds, so any failure leaves the dialog open
            // with its error text and the user can retry.
            args.Cancel = true;
            saving = true;
            dialog.IsPrimaryButtonEnabled = false;
            upload.IsEnabled = false;
            name.IsEnabled = false;
            gender.IsEnabled = false;
            try
            {
                try
                {
                    page.CheckSession();
                    if (string.IsNullOrWhiteSpace(name.Text))
                    {
                        throw new InvalidOperationException("请填写模特名字。");
                    }
                    // A photo is required only when creating; an existing card may be saved with
                    // no new photo.
                    if (card == null && chosen == null)
                    {
                        throw new InvalidOperationException("请上传一张模特照。");
                    }
                    error.Text = "正在保存…";
                    string photo = chosen;
                    string temporary = null;
                    try
                    {
                        if (chosen != null)
                        {
                            string chosenPath = chosen;
                            string targetBase = Path.Combine(AppPaths.RootDirectory, "model-upload", Guid.NewGuid().ToString("N"));
                            string prepared = await Task.Run(() => ImageCompressor.PrepareForModelLibrary(chosenPath, targetBase, message => Services.Logger.Write(message)));
                            // The prepared path is deleted afterwards only if it differs from the
                            // user's file (compared as full paths, ignoring case), so the picked
                            // original is never deleted.
                            if (!string.Equals(Path.GetFullPath(prepared), Path.GetFullPath(chosenPath), StringComparison.OrdinalIgnoreCase))
                            {
                                temporary = prepared;
                            }
                            photo = prepared;
                        }
                        // Name-only edits keep the card's current gender and send no photo; card
                        // == null marks a new model, and the last argument is true only for a card
                        // whose scope is "PUBLIC".
                        await page._client.SaveAsync(
                            id,
                            name.Text.Trim(),
                            nameOnly ? card.Model.Gender : gender.SelectedIndex == 1 ? "MALE" : "FEMALE",
                            nameOnly ? null : photo,
                            card == null,
                            page._lifetime.Token,
                            card?.Model.Scope == "PUBLIC");
                    }
                    finally
                    {
                        // The temporary file is removed whether or not the upload succeeded; a
                        // failed delete is ignored so it cannot hide the save result.
                        if (temporary != null)
                        {
                            try
                            {
                                File.Delete(temporary);
                            }
                            catch
                            {
                            }
                        }
                    }
                    // The session is checked again after the awaits, so a session that ended
                    // during the upload is reported as an error instead of a save.
                    page.CheckSession();
                    saved = true;
                    args.Cancel = false;
                }
                catch (Exception ex)
                {
                    error.Text = ex.Message;
                }
            }
            finally
            {
                saving = false;
                dialog.IsPrimaryButtonEnabled = true;
                // The controls return to their mode: in name-only mode the upload button and
                // gender box stay disabled, and only the name box is re-enabled.
                upload.IsEnabled = !nameOnly;
                name.IsEnabled = true;
                gender.IsEnabled = !nameOnly;
                deferral.Complete();
            }
        }
    }

    private sealed class PhotoPickerScope
    {
        public ContentDialog dialog;
        public ModelLibraryPage page;
        public CancellationTokenSource selection;
        public (LibraryModel, string)? selected;

        internal void UpdatePrimaryButton()
        {
            dialog.IsPrimaryButtonEnabled = page.Selected != null;
        }

        internal void OnCloseButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Cancelling the selection token aborts any fetch the primary button still has
            // running.
            selection.Cancel();
        }

        internal async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            ContentDialogButtonClickDeferral deferral = args.GetDeferral();
            // Cancel stays true unless the fresh model and its photo both load, so an error keeps
            // the picker open with the message in the page status.
            args.Cancel = true;
            dialog.IsPrimaryButtonEnabled = false;
            try
            {
                page.CheckSession();
                ModelLibraryCard card = page.Selected;
                if (card != null)
                {
                    page.Status.Text = "正在载入原图…";
                    // The model is fetched again rather than taken from the card, so the result
                    // reflects the latest server data; the selection token lets the close button
                    // abort it.
                    LibraryModel latest = await page._client.GetAsync(card.Model.ModelId, selection.Token, card.Model.Scope == "PUBLIC");
                    string photo = await page._client.PhotoAsync(latest, selection.Token);
                    page.CheckSession();
                    selected = (latest, photo);
                    args.Cancel = false;
                }
            }
            catch (Exception ex)
            {
                page.Status.Text = ex.Message;
            }
            finally
            {
                // After a failure the button is re-enabled only if a card is still selected.
                dialog.IsPrimaryButtonEnabled = page.Selected != null;
                deferral.Complete();
            }
        }
    }

#if false // second copy of the model-or-look picker: PickIdentityAsync (.xaml.cs) opens ModelIdentityLookPicker
    private sealed partial class PickResultScope
    {
        public ContentDialog dialog;
        public ModelLibraryPage page;
        public CancellationTokenSource selection;
        public ModelLibraryPickResult selected;

        internal void UpdatePrimaryButton()
        {
            dialog.IsPrimaryButtonEnabled = page.Selected != null;
        }
    }
#endif
}
