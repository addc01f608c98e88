using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage : Page
{
    async Task Edit(ModelLibraryCard? card)
    {
        ModelEditorScope edit = new()
        {
            page = this,
            card = card
        };
        // This guard runs before _dialogOpen is set, so an early return leaves the flag untouched
        // and the finally never clears it.
        if (_dialogOpen || _busy) return;
        _dialogOpen = true;
        try
        {
            CheckSession();
            // Existing cards keep their id, and a new model gets a fresh GUID.
            edit.id = edit.card?.Model.ModelId ?? Guid.NewGuid().ToString();
            edit.chosen = null;
            // For digital humans only the name is editable. Gender, upload, tab focus and
            // clipboard paste are all disabled for them.
            edit.nameOnly = edit.card?.Model.IsDigitalHuman == true;
            edit.name = new TextBox
            {
                Header = "模特名字",
                PlaceholderText = "输入名字",
                MaxLength = 100,
                Text = edit.card?.Name ?? ""
            };
            edit.gender = new ComboBox
            {
                Header = "性别",
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            edit.gender.Items.Add("女");
            edit.gender.Items.Add("男");
            // Any gender value other than "MALE", including null, selects the first item.
            edit.gender.SelectedIndex = edit.card?.Model.Gender == "MALE" ? 1 : 0;
            edit.gender.IsEnabled = !edit.nameOnly;
            edit.image = new Image
            {
                Width = 240,
                Height = 240,
                Stretch = Stretch.Uniform
            };
            if (edit.card != null) edit.image.Source = edit.card.Photo;
            edit.placeholder = new StackPanel
            {
                Spacing = 12,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Visibility = edit.card == null ? Visibility.Visible : Visibility.Collapsed
            };
            edit.placeholder.Children.Add(new SymbolIcon(Symbol.Pictures));
            edit.placeholder.Children.Add(new TextBlock
            {
                Text = "上传一张模特照"
            });
            Grid preview = new();
            preview.Children.Add(edit.image);
            preview.Children.Add(edit.placeholder);
            edit.upload = new Button
            {
                Content = preview,
                Width = 240,
                Height = 240,
                Padding = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            edit.upload.IsEnabled = !edit.nameOnly;
            edit.error = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            StackPanel panel = new()
            {
                Spacing = 14,
                MinWidth = 280
            };
            panel.Children.Add(edit.name);
            panel.Children.Add(edit.gender);
            panel.Children.Add(new TextBlock
            {
                Text = edit.nameOnly ? "全身三视图（已保存）" : "模特照"
            });
            panel.Children.Add(edit.upload);
            panel.Children.Add(new TextBlock
            {
                Text = edit.nameOnly
                    ? "这里只修改数字人名字，性别与两张生成图保持不变。调整外观请使用“修改数字人”，重新制作后更新当前数字人。"
                    : "点击照片可更换。保留完整脸部，使用清晰的JPG、PNG或WebP照片。",
                TextWrapping = TextWrapping.Wrap
            });
            panel.Children.Add(edit.error);
            preview.IsTabStop = !edit.nameOnly;
            if (!edit.nameOnly)
            {
                ClipboardImagePaste.Attach(preview, edit.ShowChosenAsync, true);
            }
            edit.dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                RequestedTheme = ElementTheme.Dark,
                Title = edit.nameOnly ? "修改数字人名字" : (edit.card == null ? "新建模特" : "修改模特"),
                Content = panel,
                PrimaryButtonText = edit.nameOnly ? "保存名字" : "保存模特",
                CloseButtonText = "取消",
                DefaultButton = ContentDialogButton.Primary
            };
            edit.upload.Click += edit.PickPhoto;
            // Both flags are reset before ShowAsync because the click handlers set them while the
            // dialog is showing.
            edit.saved = false;
            edit.saving = false;
            edit.dialog.CloseButtonClick += edit.OnCloseButtonClick;
            edit.dialog.PrimaryButtonClick += edit.OnPrimaryButtonClick;
            await edit.dialog.ShowAsync();
            if (edit.saved)
            {
                // A newly created model switches the library source to index 2 before the refresh.
                if (edit.card == null)
                    LibrarySource.SelectedIndex = 2;
                await RefreshSafe();
                Status.Text = edit.nameOnly
                    ? "数字人名字已保存。"
                    : "模特已保存。";
            }
        }
        catch (Exception ex)
        {
            Status.Text = ex.Message;
        }
        finally
        {
            // The flag is cleared even when setup or refresh throws; otherwise no later dialog
            // could open.
            _dialogOpen = false;
        }
    }
    /// <summary>
    /// This is async void, so an escaping exception would not be observed by any caller. Both
    /// awaited steps are therefore wrapped in try/catch.
    /// </summary>
    async void StopPortraitWaitAsync()
    {
        // This does nothing unless a pending job and a client both exist and neither the picker
        // nor a busy operation is active.
        if (_picker || _busy || _portraitJob?.IsPending != true || _portraitClient == null)
            return;
        // Close is the default button, so pressing Enter keeps waiting and does not abandon the
        // job.
        ContentDialog dialog = new()
        {
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
            Title = "停止等待 AI 模特",
            Content =
                "原任务可能仍在后台制作。停止等待后可以重新制作；如果原任务之后完成，结果可能不会自动回来，而且重新制作会再次收取50分。"
                + "如果一直无响应，云端会在约 45 分钟后判超时；50 分还停留在预授权时会自动作废、不扣费。确定停止等待吗？",
            PrimaryButtonText = "停止等待",
            CloseButtonText = "继续等待",
            DefaultButton = ContentDialogButton.Close
        };
        try
        {
            if (await dialog.ShowAsync() !=
                ContentDialogResult.Primary)
                return;
        }
        catch (Exception ex)
        {
            Services.Logger.Write("停止等待对话框打开失败：" +
                ex.Message);
            return;
        }
        try
        {
            // The account may have switched while the confirmation was open.
            CheckSession();
            ModelPortraitJob job =
                await _portraitClient.AbandonAsync(default);
            CheckSession();
            ShowPortraitState(job);
            PortraitStatus.Text =
                "已停止等待，可以重新制作。原任务如果之后完成，结果可能不会自动回来；重新制作会再次收取50分。";
            PortraitProgress.Visibility = Visibility.Collapsed;
            PortraitWait.Visibility = Visibility.Collapsed;
        }
        catch (Exception ex)
        {
            PortraitStatus.Text = "停止等待失败：" + ex.Message;
            PortraitStatus.Visibility = Visibility.Visible;
        }
    }
#if false // second copy of the model-or-look picker: PickIdentityAsync (.xaml.cs) opens ModelIdentityLookPicker
    sealed partial class PickResultScope
    {
        internal void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            selection.Cancel();
        }
        internal async void StartClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The deferral plus Cancel = true keeps the dialog open while the photo loads. Cancel
            // is cleared only on success, so any failure or an empty selection leaves the dialog
            // open with the error in Status.
            ContentDialogButtonClickDeferral deferral = args.GetDeferral();
            args.Cancel = true;
            dialog.IsPrimaryButtonEnabled = false;
            try
            {
                page.CheckSession();
                if (page.Selected is { } card)
                {
                    if (card.Look is { } look)
                    {
                        // A card with a Look returns its saved path directly and skips the server
                        // fetch.
                        selected = new ModelLibraryPickResult(null, look.Path, look, false);
                        args.Cancel = false;
                        return;
                    }
                    page.Status.Text = "正在载入原图…";
                    LibraryModel latest = await page._client.GetAsync(card.Model.ModelId!,
                        selection.Token, card.Model.Scope == "PUBLIC");
                    string path = await page._client.PhotoAsync(latest,
                        selection.Token);
                    // The session is checked again after the awaits because it may have ended
                    // while the model and photo were loading.
                    page.CheckSession();
                    selected = new ModelLibraryPickResult(latest, path, null, false);
                    args.Cancel = false;
                }
            }
            catch (Exception ex)
            {
                page.Status.Text = ex.Message;
            }
            finally
            {
                // This runs on every exit path. It re-enables Start only while a card is still
                // selected, so a second click cannot start while the first load is running.
                dialog.IsPrimaryButtonEnabled = page.Selected != null;
                deferral.Complete();
            }
        }
    }
#endif
}
