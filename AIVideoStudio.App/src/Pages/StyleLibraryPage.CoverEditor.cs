using AIVideoStudio.App.Platform;
using AIVideoStudio.Core;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.Concurrent;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Opens the cover-and-publish dialog for one style. The dialog is re-shown in a loop so the
    /// person picker can replace it, since only one ContentDialog can be open at a time. Returns
    /// early if another dialog is open, the page is busy, or no client exists.
    /// </summary>
    private async Task EditStyleCover(StyleLibraryStyle style)
    {
        var client = _client;
        if (_dialogOpen || _busy || client == null) return;
        if (!CloudAdmin.IsSignedInAsAdmin(Services.Settings))
        {
            Status.Text = "只有管理员可以设置公共风格封面并发布。";
            return;
        }
        _dialogOpen = true;
        // Linked to the page lifetime. Cancelling it on a real close stops thumbnail loads and
        // cloud calls that belong to this dialog only.
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        try
        {
            CheckSession();
            // Prefers the page's selected copy of the style when it has the same id, so edits made
            // there are used instead of the possibly stale list item.
            var current = _selected is { } selectedStyle && selectedStyle.StyleId == style.StyleId
                ? selectedStyle
                : style;
            // A cover job that already finished holds a newer copy of the style, including its new
            // cover, so that copy wins over both list and selection.
            if (_coverJobs.TryGetValue(current.StyleId, out var job) && job.Updated is { } updated)
                current = updated;
            // The dialog's session (CoverDialogSession) holds its controls and handles its buttons.
            var state = new CoverDialogSession { page = this, client = client, lifetime = lifetime, current = current };
            var managed = await client.PublicManageAsync(lifetime.Token);
            CheckSession();
            var published = managed.FirstOrDefault(state.IsCurrentSource);
            IReadOnlyList<LibraryModel> publicModels = Array.Empty<LibraryModel>();
            // A failed model-library load is logged and treated as an empty library. The dialog
            // still opens so a cover can be uploaded, and the note below tells the user about the
            // empty library.
            try { publicModels = await LoadPublicModelsAsync(lifetime.Token); }
            catch (Exception ex) { Services.Logger.Write($"读取公用模特库失败：{ex.Message}"); }
            CheckSession();
            var selectedModel = PublicModelMatcher.Pick(
                publicModels, StyleText(current), current.StyleId) ?? publicModels.FirstOrDefault();
            string? selectedIdentityPath = null;
            var modelClient = CreateModelClient();
            // Caps concurrent thumbnail downloads for this dialog at 6.
            var thumbnailGate = new SemaphoreSlim(6);
            // Set only when the person comes from the picker, and passed on to generation so it
            // can tell an explicit choice from the automatic match.
            bool userSelectedModel = false;
            var modelTitle = Text("封面人物（公用模特库）", 13);
            var modelImage = new Image
            {
                Width = 64,
                Height = 80,
                Stretch = Stretch.UniformToFill,
            };
            var modelName = Text("尚未选择", 13);
            modelName.FontWeight = FontWeights.SemiBold;
            modelName.TextTrimming = TextTrimming.CharacterEllipsis;
            var modelGender = Text(string.Empty, 11);
            modelGender.Foreground = (Brush)Application.Current.Resources["TextTertiaryOnGlassBrush"];
            var modelText = new StackPanel { Spacing = 3, VerticalAlignment = VerticalAlignment.Center };
            modelText.Children.Add(modelName);
            modelText.Children.Add(modelGender);
            var modelRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
            };
            modelRow.Children.Add(modelImage);
            modelRow.Children.Add(modelText);
            var modelBox = new Border
            {
                Width = 220,
                Padding = new Thickness(8),
                CornerRadius = new CornerRadius(9),
                BorderThickness = new Thickness(1),
                BorderBrush = (Brush)Application.Current.Resources["StrokeGlassBrush"],
                Background = (Brush)Application.Current.Resources["SurfaceGlassBrush"],
                Child = modelRow,
            };
            AutomationProperties.SetName(modelBox, "封面人物");
            ToolTipService.SetToolTip(modelBox, "点击从公用模特库更换封面人物。");
            var modelButton = new Button { Content = "选择模特…", VerticalAlignment = VerticalAlignment.Center };
            var modelChoice = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
            };
            modelChoice.Children.Add(modelBox);
            modelChoice.Children.Add(modelButton);
            var modelNote = Text(
                publicModels.Count == 0
                    ? "公用模特库没有可用模特，暂时不能生成封面；可以先上传封面，或点「选择模特…」重试。"
                    : "脸和发型来自公用模特库；妆容与造型按当前风格调整，不复制风格参考图里的脸。",
                12);
            var preview = new Image { Width = 216, Height = 384, Stretch = Stretch.Uniform };
            var coverCaption = Text("当前封面；重新生成会使用右侧所选人物。", 11);
            var previewHint = Text("尚未设置封面：请上传或用出图系统生成；风格照片不能直接作为封面。", 12);
            var status = Text(string.Empty, 14);
            var progressBar = new ProgressBar { IsIndeterminate = true, Height = 4, Visibility = Visibility.Collapsed };
            var progressText = Text(string.Empty, 12);
            var elapsedTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            var publishButton = new Button { Content = "发布为公共风格" };
            var unpublishButton = new Button { Content = "取消发布", Visibility = published == null ? Visibility.Collapsed : Visibility.Visible };
            var clearButton = new Button { Content = "清除封面", Visibility = current.Cover == null ? Visibility.Collapsed : Visibility.Visible };
            var upload = new Button { Content = "上传封面" };
            // Generation needs at least one style photo and a chosen model. UpdateButtons reruns
            // after the model changes.
            var generate = new Button { Content = "生成封面", IsEnabled = current.Photos.Count > 0 && selectedModel != null };
            var content = new Grid { RowSpacing = 12, MinWidth = 700, MaxWidth = 820 };
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var notice = new InfoBar { IsOpen = false, IsClosable = true };
            var noticeBox = new StackPanel { Spacing = 8 };
            noticeBox.Children.Add(notice);
            noticeBox.Children.Add(Text("客户只会看到封面，看不到照片和分析。封面必须上传或用出图系统生成；没有封面不能发布。", 12));
            content.Children.Add(noticeBox);
            var main = new Grid { ColumnSpacing = 20 };
            main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(260) });
            main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var leftColumn = new StackPanel { Spacing = 8 };
            leftColumn.Children.Add(Text("当前封面", 14));
            leftColumn.Children.Add(preview);
            leftColumn.Children.Add(coverCaption);
            leftColumn.Children.Add(previewHint);
            var rightColumn = new StackPanel { Spacing = 8 };
            rightColumn.Children.Add(modelTitle);
            rightColumn.Children.Add(modelChoice);
            rightColumn.Children.Add(modelNote);
            rightColumn.Children.Add(Text("封面会先按当前风格演变一套新造型（不保证和 hero 同一套衣服），再生成一张封面海报；共 2 张出图费用（约 ¥1.00，以云端实际账单为准）。点击「生成封面」即确认，生成后先预览，不会自动发布。", 12));
            Grid.SetColumn(rightColumn, 1);
            main.Children.Add(leftColumn);
            main.Children.Add(rightColumn);
            Grid.SetRow(main, 1);
            content.Children.Add(main);
            var footer = new StackPanel { Spacing = 8 };
            var topButtons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            topButtons.Children.Add(upload);
            topButtons.Children.Add(generate);
            topButtons.Children.Add(clearButton);
            var publishButtons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            publishButtons.Children.Add(publishButton);
            publishButtons.Children.Add(unpublishButton);
            footer.Children.Add(topButtons);
            footer.Children.Add(publishButtons);
            footer.Children.Add(progressBar);
            footer.Children.Add(progressText);
            footer.Children.Add(status);
            Grid.SetRow(footer, 2);
            content.Children.Add(footer);
            state.modelImage = modelImage; state.selectedModel = selectedModel; state.selectedIdentityPath = selectedIdentityPath; state.modelTitle = modelTitle;
            state.modelName = modelName; state.modelGender = modelGender; state.modelClient = modelClient; state.thumbnailGate = thumbnailGate; state.notice = notice;
            state.publishButton = publishButton; state.published = published; state.clearButton = clearButton; state.unpublishButton = unpublishButton; state.preview = preview;
            state.coverCaption = coverCaption; state.previewHint = previewHint; state.generate = generate; state.upload = upload; state.progressBar = progressBar;
            state.progressText = progressText; state.status = status; state.elapsedTimer = elapsedTimer; state.userSelectedModel = userSelectedModel;
            elapsedTimer.Tick += state.OnElapsedTick;
            // Unsubscribed in Closed. Without that, the page event would keep this dialog's
            // controls alive and keep updating them after close.
            CoverJobChanged += state.RefreshJob;
            upload.Click += state.OnUploadCoverClick;
            generate.Click += state.OnGenerateCoverClick;
            clearButton.Click += state.OnClearClick;
            publishButton.Click += state.OnPublishClick;
            unpublishButton.Click += state.OnUnpublishClick;
#if false // second copy of the model card: CoverDialogSession.ShowModel (StyleLibraryPage.CoverDialogState.cs)
            // Records the chosen person and refreshes the card. A null model only clears the
            // stored choice and leaves the card text as it was.
            void SetModel(LibraryModel? model, string? identityPath)
            {
                selectedModel = model;
                selectedIdentityPath = identityPath;
                if (model == null) return;
                modelName.Text = model.Name;
                modelGender.Text = GenderLabel(model.Gender);
                // A head crop from a picked look takes precedence over the model's stored face
                // image.
                var mediaPath = string.IsNullOrWhiteSpace(identityPath) ? model.FacePath : identityPath;
                // The thumbnail loads only when the image file exists on disk. Otherwise the card
                // shows no image, and public models are marked as needing a re-warm.
                if (File.Exists(mediaPath))
                {
                    ToolTipService.SetToolTip(modelBox, null);
                    _ = LoadThumbnail(
                        modelImage,
                        () => client.GetModelMediaAsync(model.ModelId, model.Sha256, mediaPath, lifetime.Token),
                        64,
                        thumbnailGate);
                }
                else
                {
                    modelImage.Source = null;
                    if (model.ModelScope == "public")
                    {
                        modelGender.Text = $"{GenderLabel(model.Gender)}（需管理员重预热）";
                        ToolTipService.SetToolTip(modelBox, "这位公用模特需要管理员重新预热；换一位有可用缩略图的模特即可设封面。");
                    }
                }
            }
#endif
            state.ShowModel(selectedModel);
            state.RefreshJob();
            await state.LoadCoverPreviewAsync();
            var dialog = Dialog("封面与公共风格", content);
            state.dialog = dialog;
            dialog.Resources["ContentDialogMaxWidth"] = 900.0;
            dialog.Resources["ContentDialogMaxHeight"] = double.PositiveInfinity;
            dialog.CloseButtonText = "关闭";
            dialog.DefaultButton = ContentDialogButton.Close;
            dialog.Closed += state.OnDialogClosed;
            modelButton.Click += state.OnPickModelClick;
            modelBox.Tapped += state.OnPickModelTapped;
#if false // second copies of the dialog's close and model picker request: CoverDialogSession.OnDialogClosed, RequestModelPicker (StyleLibraryPage.CoverDialogActions.cs)
            bool closingForPicker = false;
            bool pickModelRequested = false;
            // Hiding the dialog to open the picker also raises Closed. The flag keeps that hide
            // from tearing down the lifetime, timer and event subscription while the dialog is
            // about to be shown again.
            dialog.Closed += (_, _) =>
            {
                if (closingForPicker) return;
                _activeDialog = null;
                lifetime.Cancel();
                elapsedTimer.Stop();
                CoverJobChanged -= UpdateCoverProgress;
            };
            void OpenModelPicker()
            {
                pickModelRequested = true;
                closingForPicker = true;
                dialog.Hide();
            }
            modelButton.Click += (_, _) => OpenModelPicker();
            modelBox.Tapped += (_, _) => OpenModelPicker();
#endif

            // Each pass shows the dialog. A plain close ends the loop; a picker request runs the
            // picker and then shows the same dialog again.
            while (true)
            {
                await dialog.ShowAsync();
                if (!state.pickModelRequested) break;
                state.pickModelRequested = false;
                try
                {
                    try
                    {
                        var result = await ModelIdentityLookPicker.PickAsync(XamlRoot, publicOnly: true, title: "选择封面人物（公用模特库）");
                        // Only a non-empty path that exists on disk is accepted; cancelling the
                        // picker or picking a missing file leaves the current choice as it was.
                        if (result is { Path: { Length: > 0 } } picked && File.Exists(picked.Path))
                        {
                            // A picked look without a full model record gets a minimal model with
                            // fixed gender and media-type values.
                            var model = picked.Model ?? (picked.Look is { } pickedLook
                                ? new LibraryModel(
                                    pickedLook.ModelId,
                                    pickedLook.ModelName,
                                    "FEMALE",
                                    pickedLook.Sha256,
                                    "image/jpeg",
                                    false,
                                    pickedLook.ModelScope)
                                : null);
                            if (model != null)
                            {
                                state.userSelectedModel = true;
                                // For a look, a head crop is derived from the picked image
                                // (fractions 0.7, 0.3, 0.65), and the full image is used if no
                                // crop is produced. A plain model pick uses its path as is.
                                var identityPath = picked.Look == null
                                    ? picked.Path
                                    : HeadCrop.Derive(
                                        picked.Path,
                                        HeadCrop.DirectoryFor(picked.Path),
                                        null,
                                        null,
                                        0.7,
                                        0.3,
                                        0.65) ?? picked.Path;
                                state.ShowModel(model, identityPath);
                                state.RefreshButtons();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Services.Logger.Write($"封面：选择模特失败：{ex}");
                    }
                }
                finally
                {
                    // Runs even if the picker throws. It reattaches the content and re-registers
                    // the dialog as active, and it clears closingForPicker so the next real close
                    // tears down normally.
                    dialog.Content = content;
                    _activeDialog = dialog;
                    state.closingForPicker = false;
                }
            }
#if false // second copies of the cover steps: CoverDialogSession.OnGenerateCoverClick, OnUploadCoverClick (StyleLibraryPage.CoverDialogActions.cs)

            void GenerateTargetCover()
            {
                // Shadows the outer client by re-reading the field at click time. The values below
                // are captured first so that a model change during the job does not alter the
                // request.
                var client = _client!;
                if (selectedModel == null || _coverGenerationRunning) return;
                var style = current;
                var model = selectedModel;
                var identityPath = selectedIdentityPath;
                var startedByUserModel = userSelectedModel;
                // Runs off the UI thread. The result is stored by style id, so a job that finishes
                // after the dialog has closed is still picked up when the dialog reopens, at the
                // top of this method.
                _coverGenerationRunning = true;
                _ = Task.Run(async () =>
                {
                    try
                    {
                        var updated = await client.GenerateTargetStyleCoverAsync(style, model.ModelId, identityPath, startedByUserModel);
                        // Keyed by the returned style's id; a failure is keyed by the requested
                        // style's id.
                        _coverJobs[updated.StyleId] = new CoverJobState(
                            true,
                            "封面（去重中）已生成：" + updated.StyleName,
                            CoverPhase.Done,
                            DateTimeOffset.Now,
                            updated);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        _coverJobs[style.StyleId] = new CoverJobState(
                            false,
                            "封面生成失败：" + ex.Message.Split('\n').FirstOrDefault(),
                            CoverPhase.Failed,
                            DateTimeOffset.Now);
                    }
                    finally { _coverGenerationRunning = false; NotifyCoverJobChanged(); }
                });
            }

            async void UploadCover()
            {
                RunCoverJob(() => UploadTargetStyleCoverAsync(current));
            }
#endif
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = $"打开封面设置失败：{ex.Message}"; }
        finally { _dialogOpen = false; }
    }
}
