/*
 * Connects the composer page's input controls to ComposerViewModel and reports each outcome in the
 * shared status bar. It reflows the image settings grid when the workspace is resized, routes
 * resolution radio buttons, and seeds inputs from environment variables once per view model. It
 * also handles the buttons that pick library models, appearance, model, product and style
 * reference images, and reference videos. The image pickers share one flow: open the checked
 * picker, screen the paths, add them through a view-model "Detailed" method, then fold the
 * problems from every stage into one message. After the library, appearance and clear handlers
 * run, at most one of _identityLookPreview and _styleIdentityModel is set.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// Uses two breakpoints. Wide (at least 620) goes to PositionWorkspace, and fullWidth (at least
    /// 900) flattens the settings into one row. At a width of 700, wide is true and fullWidth is
    /// false, so the workspace uses its wide layout while the settings stay in the two-column grid.
    /// </summary>
    private void OnImageWorkspaceSizeChanged(object sender, SizeChangedEventArgs e)
    {
        var wide = e.NewSize.Width >= 620;
        var fullWidth = e.NewSize.Width >= 900;
        ImageSettingsFields.RowSpacing = fullWidth ? 0 : 8;
        _imageWorkspaceIsWide = wide;
        // PositionWorkspace also receives the new height and the product-photo flag, so a change
        // to either one is only picked up on the next size change.
        PositionWorkspace(ImageColumns, ImageBodyViewport, ImageLeftScroll, ImageIdentityScroll, ImagePhotographyScroll, wide, e.NewSize.Height, ViewModel.IsProductPhoto);
        ResizeWorkspacePreviews();
        ImageSettingsFields.RowSpacing = fullWidth ? 0 : 8;
        // When narrow, the footer actions drop below the settings (column 0, row 1) and stretch.
        // When full width, they sit beside the settings in column 1 and align right.
        Grid.SetColumn(ImageFooterActions, fullWidth ? 1 : 0);
        Grid.SetRow(ImageFooterActions, fullWidth ? 0 : 1);

        // A zero width hides the layout's second column in narrow mode, so the footer moved into
        // row 1 takes the full width.
        ImageSettingsLayout.ColumnDefinitions[1].Width = fullWidth ? GridLength.Auto : new GridLength(0);
        ImageFooterActions.HorizontalAlignment = fullWidth ? HorizontalAlignment.Right : HorizontalAlignment.Stretch;
        ImageFooterActions.ColumnDefinitions[0].Width = fullWidth ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
        FrameworkElement[] controls =
        [
            ImageSettingsTitle, ImageSettingsResolution, ImageSettingsCount,
            ImageSettingsPhotoLineSet, ImageSettingsAspect
        ];
        // Narrow placement uses index % 2 and index / 2. Title goes to (0,0), Resolution to (1,0),
        // Count to (0,1), PhotoLineSet to (1,1) and Aspect to (0,2). Full width puts all five in
        // row 0, columns 0 to 4. The order of this array therefore decides the grid positions.
        for (var index = 0; index < controls.Length; index++)
        {
            Grid.SetColumn(controls[index], fullWidth ? index : index % 2);
            Grid.SetRow(controls[index], fullWidth ? 0 : index / 2);
        }
        // In narrow mode Aspect sits alone on row 2 and spans both columns. The secondary block
        // then goes to row 3, or to row 1 across all five columns when full width.
        Grid.SetColumnSpan(ImageSettingsAspect, fullWidth ? 1 : 2);
        Grid.SetRow(ImageSettingsSecondary, fullWidth ? 1 : 3);
        Grid.SetColumn(ImageSettingsSecondary, 0);
        Grid.SetColumnSpan(ImageSettingsSecondary, fullWidth ? 5 : 2);

        var columns = ImageSettingsFields.ColumnDefinitions;
        // The full-width star weights are 1.55, 0.8, 0.9, 1.15 and 1.7, which sum to 6.1, so the
        // first column gets about 25% of the width. In narrow mode columns 2 to 4 collapse to zero
        // and the first two split the width equally.
        columns[0].Width = new GridLength(fullWidth ? 1.55 : 1, GridUnitType.Star);
        columns[1].Width = new GridLength(fullWidth ? 0.8 : 1, GridUnitType.Star);
        columns[2].Width = fullWidth ? new GridLength(0.9, GridUnitType.Star) : new GridLength(0);
        columns[3].Width = fullWidth ? new GridLength(1.15, GridUnitType.Star) : new GridLength(0);
        columns[4].Width = fullWidth ? new GridLength(1.7, GridUnitType.Star) : new GridLength(0);
    }

    private void OnShootingResolutionChecked(object sender, RoutedEventArgs e)
    {
        // Only a checked RadioButton whose Tag parses as an integer is acted on, so unchecked
        // events and bad tags are ignored. The group name picks the image or the video index, and
        // any other group changes nothing.
        if (sender is not RadioButton { IsChecked: true, Tag: string tag } radio || !int.TryParse(tag, out var index))
        {
            return;
        }
        if (radio.GroupName == "ComposerImageResolution")
        {
            ShootingSettings.ImageResolutionIndex = index;
        }
        else if (radio.GroupName == "ComposerVideoResolution")
        {
            ShootingSettings.VideoResolutionIndex = index;
        }
    }

    /// <summary>
    /// The entry for the current ViewModel in InitializedPreviews is the guard. The first call adds
    /// it, so the presets are applied only once per view model, even though navigation reuses the
    /// page.
    /// </summary>
    private void ApplyPresetPathsFromEnvironment()
    {
        if (InitializedPreviews.TryGetValue(ViewModel, out _))
        {
            return;
        }
        InitializedPreviews.Add(ViewModel, new object());
        // Demo feedback cards are added only when the list is empty, AIVIDEO_PRESET_FEEDBACK is
        // exactly "1", and AIVIDEO_DATA_ROOT is not blank.
        if (ViewModel.SubmissionFeedbacks.Count == 0
            && Environment.GetEnvironmentVariable("AIVIDEO_PRESET_FEEDBACK") == "1"
            && !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AIVIDEO_DATA_ROOT")))
        {
            var pending = new SubmissionFeedbackViewModel("图片任务 · 界面预览");
            pending.Update(new JobRecord
            {
                Status = JobStatus.Submitting,
                StatusDetail = "正在提交第 1 / 3 张图片，等待任务号…"
            }, DateTimeOffset.UtcNow);
            var failed = new SubmissionFeedbackViewModel("视频任务 · 界面预览");
            failed.Fail("预览示例：素材上传失败，请检查网络后重试。");
            ViewModel.SubmissionFeedbacks.Add(pending);
            ViewModel.SubmissionFeedbacks.Add(failed);
        }
        var image = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_IMAGE");
        var video = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_VIDEO");
        if (!string.IsNullOrWhiteSpace(image))
        {
            // A semicolon-separated list. Entries are trimmed, blanks are dropped, and paths that
            // don't exist are silently filtered out.
            var images = image.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                              .Where(File.Exists).ToList();
            if (images.Count > 0)
            {
                // The first existing file becomes the main image and the rest go into extra slots.
                ViewModel.SetImagePath(images[0]);
                // Extras are deduplicated case-insensitively against the paths already in extra
                // slots and against each other, because HashSet.Add returns false on a repeat.
                var existing = ViewModel.ExtraImages.Select(slot => slot.Asset.Path)
                    .Where(path => !string.IsNullOrWhiteSpace(path))
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
                foreach (var extra in images.Skip(1))
                {
                    if (!existing.Add(extra))
                    {
                        continue;
                    }
                    // AddImageSlot can return null, for example when no slot is available. The
                    // null-conditional call then leaves that extra unset.
                    var slot = ViewModel.AddImageSlot();
                    slot?.Asset.SetPath(extra);
                }
            }
        }
        if (!string.IsNullOrWhiteSpace(video))
        {
            var presetVideos = video.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                                    .Where(File.Exists).ToList();
            // Two or more videos go through asynchronous preparation into the reference video
            // list. Exactly one is set directly as the selected video, and zero does nothing.
            if (presetVideos.Count > 1)
            {
                // 预置多段参考视频：最多取 10 段，逐段准备后加入参考视频列表。
                _ = DispatcherQueue.TryEnqueue(async () =>
                {
                    try
                    {
                        // 参考视频默认只取开头片段。
                        double trimSeconds = Math.Min(15, Services.ActiveInputLimits.VideoMaxSeconds is > 0 ? Services.ActiveInputLimits.VideoMaxSeconds : 15);
                        string stagingRoot = Path.Combine(AppPaths.RootDirectory, "selected-reference-videos");
                        // Only the first ten paths are used. Each one is awaited in turn, so the
                        // list keeps the order given in the variable.
                        foreach (var path in presetVideos.Take(10))
                        {
                            // Preparation runs on the thread pool so the UI thread stays free. An
                            // exception stops the remaining videos and is logged once by the catch
                            // below.
                            var prepared = await Task.Run(() => ReferenceVideoPreparation.PrepareAsync(path, stagingRoot, trimSeconds, VideoTimestampRepairMode.Auto, Services.Logger.Write));
                            ViewModel.EnsureReferenceVideo(prepared);
                        }
                        // Selects the first prepared video so the workspace has an active
                        // reference.
                        if (ViewModel.ReferenceVideos.Count > 0)
                        {
                            ViewModel.SelectReferenceVideo(ViewModel.ReferenceVideos[0]);
                        }
                    }
                    catch (Exception ex)
                    {
                        Services.Logger.Write("预置多段参考视频失败：" + ex.Message);
                    }
                });
            }
            else if (presetVideos.Count == 1)
            {
                var path = presetVideos[0];
                ViewModel.SetVideoPath(path);
                // 预置路径绕过了文件选择器：这里补读一次视频时间戳。
                _ = DispatcherQueue.TryEnqueue(async () =>
                {
                    try
                    {
                        await ViewModel.CheckSelectedVideoTimestampAsync();
                    }
                    catch (Exception ex)
                    {
                        Services.Logger.Write("预置参考视频准备失败：" + ex.Message);
                    }
                });
            }
        }
        // 模特形象图预选：预置路径直接填上。
        var appearance = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_APPEARANCE");
        // The appearance variable is a single path and is not split. In image mode it also
        // switches the identity mode to "use appearance image".
        if (!string.IsNullOrWhiteSpace(appearance) && File.Exists(appearance))
        {
            ViewModel.SetAppearanceImagePath(appearance);
            if (ViewModel.IsImageMode)
            {
                ViewModel.ImageIdentityModeIndex = 1;
            }
        }
        var styleRaw = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_STYLE");
        // Style and product presets use the same parsing as the image list but are appended
        // without the slot logic.
        var styleReferences = ExistingPaths(styleRaw);
        if (styleReferences.Count > 0)
        {
            ViewModel.AppendStyleReferenceImagePathsDetailed(styleReferences);
        }
        var productRaw = Environment.GetEnvironmentVariable("AIVIDEO_PRESET_PRODUCT");
        var productImages = ExistingPaths(productRaw);
        if (productImages.Count > 0)
        {
            ViewModel.AppendProductImagePathsDetailed(productImages);
        }
    }

    /// <summary>
    /// Never returns null. Input that is null or whitespace gives an empty list, and otherwise the
    /// result is the existing files in their original order.
    /// </summary>
    private static List<string> ExistingPaths(string? raw)
    {
        return string.IsNullOrWhiteSpace(raw)
            ? new List<string>()
            : raw.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(File.Exists).ToList();
    }

    public ComposerViewModel ViewModel { get; }

    private void OnDismissSubmissionFeedback(object sender, RoutedEventArgs e)
    {
        // Each feedback card's DataContext identifies which entry to dismiss, so one handler
        // serves every card.
        if (sender is FrameworkElement { DataContext: SubmissionFeedbackViewModel feedback })
        {
            ViewModel.DismissSubmissionFeedback(feedback);
        }
    }

    private void OnDismissSubmissionLayer(object sender, RoutedEventArgs e)
    {
        ViewModel.DismissSubmissionLayer();
    }

    private void OnSubmissionFeedbackTimerTick(object? sender, object e)
    {
        // One timestamp is shared by both expiry checks, so the list and the layer judge expiry
        // against the same moment.
        var now = DateTimeOffset.UtcNow;
        ViewModel.RemoveExpiredSubmissionFeedbacks(now);
        ViewModel.ExpireSubmissionLayer(now);
    }

    private void OnViewSubmittedTask(object sender, RoutedEventArgs e)
    {
        // Walks up the visual tree to the hosting ShellPage. If no ShellPage is found, the click
        // does nothing.
        DependencyObject? parent = this;
        while (parent is not null && parent is not ShellPage)
        {
            parent = VisualTreeHelper.GetParent(parent);
        }
        if (parent is ShellPage shell)
        {
            shell.ShowTaskHistory();
        }
    }
    private nint WindowHandle => App.MainWindowHandle;

    // 拍摄页面分三个入口：短视频 / 图片 / 超清长视频。
    // Navigate 会复用页面实例，因此每次进入都要重新带上这个模式。
    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Only the three known mode strings change the mode. Any other parameter, including null,
        // keeps the previous mode.
        if (e.Parameter is string { Length: > 0 } requestedMode && requestedMode is "shoot-video" or "shoot-photo" or "shoot-long-video")
        {
            ViewModel.IsImageMode = requestedMode == "shoot-photo";
            ViewModel.IsLongVideoWorkspace = requestedMode == "shoot-long-video";
        }
        // The provider context is reloaded on every entry. The async loads after it are
        // fire-and-forget and run concurrently.
        ViewModel.ReloadProviderContext();
        _ = PrefetchStyleListsAsync();
        if (ViewModel.IsProductVideo && !ViewModel.IsLongVideoWorkspace)
        {
            _ = EnterProductVideoAsync();
        }
        if (ViewModel.IsImageMode)
        {
            _ = RefreshRestoredStyleCoverAsync();
        }
        // One resize is queued now and another at low priority after layout has settled. The
        // second is skipped if the page was unloaded in between.
        QueueWorkspaceResize();
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            if (!IsLoaded)
            {
                return;
            }
            ResizeWorkspacePreviews();
            QueueWorkspaceResize();
        });
    }

    // 从模特库选一个模特或一张妆发图用于这次拍摄。
    private async void OnPickLibraryModel(object sender, RoutedEventArgs e)
    {
        // The button is disabled while the library dialog is open, which prevents a second picker.
        // The finally block re-enables it even after a cancel or an error.
        if (sender is Button pickButton)
        {
            pickButton.IsEnabled = false;
        }
        try
        {
            // Null means the user cancelled, and the return still passes through finally.
            var picked = await ModelLibraryPage.PickIdentityAsync(XamlRoot, true);
            if (picked is null)
            {
                return;
            }
            if (picked.Look is { } look)
            {
                _identityLookPreview = look;
                _styleIdentityModel = null; // 两种都选中时以妆发图为准。
                // In video mode the flag is set to false, because there the look image feeds the
                // model image list instead.
                ViewModel.SetIdentityLookActive(ViewModel.IsImageMode);
                var name = string.IsNullOrWhiteSpace(look.ModelName) ? "模特妆发图" : look.ModelName + " · 妆发图";
                if (ViewModel.IsImageMode)
                {
                    ViewModel.ImageIdentityModeIndex = 1; // 打开「用形象图」：妆发图直接当形象主图用。
                    ViewModel.SetAppearanceImagePath(look.Path, name);
                    RefreshPhotoGallery();
                }
                else if (ViewModel.SetImagePathsDetailed([look.Path]).Accepted != 1)
                {
                    throw new InvalidOperationException("妆发图未能导入，请检查图片格式。");
                }
                if (App.ViewModel is { } lookStatus)
                {
                    lookStatus.StatusBar = $"已选用妆发图「{name}」，本次直接使用其脸、发型和妆容。";
                }
            }
            else if (picked.Model is { } model)
            {
                // 取到的图已经是六视角时直接使用，否则先解析出身份图。
                if (ViewModel.IsImageMode)
                {
                    _styleIdentityModel = model;
                    _identityLookPreview = null;
                    ViewModel.SetIdentityLookActive(true);
                    ViewModel.ImageIdentityModeIndex = 1; // 打开「用形象图」：一张干净的身份参考。
                    // The picked image is shown at once. It is then replaced by the resolved
                    // identity image if resolution returns a non-blank path.
                    ViewModel.SetAppearanceImagePath(picked.Path, model.Name);
                    RefreshPhotoGallery();
                    var identityPath = picked.SixView
                        ? picked.Path
                        : await ResolveModelIdentityPathAsync(model, picked.Path, System.Threading.CancellationToken.None);
                    if (!string.IsNullOrWhiteSpace(identityPath))
                    {
                        ViewModel.SetAppearanceImagePath(identityPath, model.Name);
                    }
                    // Grooming is synced after the identity is set, and the gallery is refreshed
                    // again to show the final images.
                    await SyncModelGroomingAsync(model);
                    RefreshPhotoGallery();
                }
                else
                {
                    // Video mode uses a six-view image directly and resolves any other image
                    // first. That image then replaces the model image list.
                    var imagePath = picked.SixView
                        ? picked.Path
                        : await ResolveModelIdentityPathAsync(model, picked.Path, System.Threading.CancellationToken.None);
                    if (ViewModel.SetImagePathsDetailed([imagePath]).Accepted != 1)
                    {
                        throw new InvalidOperationException("模特照未能导入，请检查照片格式。");
                    }
                }
                if (App.ViewModel is { } modelStatus)
                {
                    modelStatus.StatusBar = $"已选用模特“{model.Name}”，可设置后生成。";
                }
            }
        }
        catch (Exception ex)
        {
            if (App.ViewModel is { } errorStatus)
            {
                errorStatus.StatusBar = ex.Message;
            }
            Services.Logger.Write("从模特库选择失败：" + ex.Message);
        }
        finally
        {
            if (sender is Button returnedButton)
            {
                returnedButton.IsEnabled = true;
            }
        }
    }

    // MARK: - File picking helpers

    private async void OnPickImage(object sender, RoutedEventArgs e)
    {
        // 提交锁定期间不允许改动正在提交的素材。
        if (IsComposerInputLockedBySubmission)
        {
            return;
        }
        // The picker reports its own problems, and screening adds more. Both go into one reason
        // string.
        var candidate = await FilePickerHelpers.PickImagesCheckedAsync(WindowHandle);
        var screened = ComposerViewModel.ScreenImagePaths(candidate.Paths);
        var reasons = DescribeProblems(candidate.Problems, screened.ProblemText);
        if (screened.Accepted.Count == 0)
        {
            App.ViewModel.StatusBar = reasons.Length > 0
                ? "没有加进 —— " + reasons : "没有选中任何图片。";
            return;
        }
        // 换料前先清掉上一份批次输入，避免新旧图片混在同一次请求里。
        if (ViewModel.IsImageTask)
        {
            ViewModel.ClearPhotoBatch();
        }
        // The batch state is read before ClearVideoBatch runs, so the choice between replacing and
        // appending reflects the state before clearing.
        var wasBatch = ViewModel.IsVideoBatch;
        if (ViewModel.IsVideoTask)
        {
            ViewModel.ClearVideoBatch();
        }
        // 原本是批次时整体替换，否则追加。
        var result = wasBatch ? ViewModel.SetImagePathsDetailed(screened.Accepted)
                              : ViewModel.AppendImagePathsDetailed(screened.Accepted);
        // Rebuilt so that files the view model could not read are also listed.
        reasons = DescribeProblems(candidate.Problems, DescribeProblems(result.Unreadable, screened.ProblemText));
        if (result.Accepted == 0)
        {
            App.ViewModel.StatusBar = reasons.Length > 0
                ? "没有加进 —— " + reasons : "这些图都已经在列表里了。";
            return;
        }
        // Some images did not fit the limit. The message gives the accepted and dropped counts and
        // ends early.
        if (result.DroppedByLimit > 0)
        {
            App.ViewModel.StatusBar = ViewModel.DescribeImagePick(
                $"已加 {result.Accepted} 张，另外 {result.DroppedByLimit} 张放不下（{ViewModel.ImageCountText}）。") + AppendProblem(reasons);
            return;
        }
        // Three messages: compilation mode explains the order, more than one image explains the
        // merged description, and a single image names the last accepted file.
        App.ViewModel.StatusBar = ViewModel.DescribeImagePick(ViewModel.IsCompilationMode
            ? $"已加 {result.Accepted} 张模特图（{ViewModel.ImageCountText}）。顺序就是提示词里的分配顺序，可以自己调整。"
            : result.Accepted > 1
                ? $"已加 {result.Accepted} 张（同一件衣服的不同角度）。AI 写提示词时会把它们合成一份完整描述，" +
                  "生成时也会一起作为参考图发出去。"
                : $"已加入模特图：{Path.GetFileName(screened.Accepted[^1])}（{ViewModel.ImageCountText}。") + AppendProblem(reasons);
    }

    // 模特形象一致性：把一张模特形象图设为单独一栏。
    // 它作为参考图 1 发出，并向提示词压入一句身份保留指令。
    private async void OnPickAppearanceImage(object sender, RoutedEventArgs e)
    {
        // Multiple files can be chosen, but only the first accepted one is used as the appearance
        // image.
        var candidate = await FilePickerHelpers.PickImagesCheckedAsync(WindowHandle);
        var screened = ComposerViewModel.ScreenImagePaths(candidate.Paths);
        var reasons = DescribeProblems(candidate.Problems, screened.ProblemText);
        if (screened.Accepted.Count == 0)
        {
            App.ViewModel.StatusBar = reasons.Length > 0 ? "形象图没有换 —。" + reasons : "没有选中任何图片。";
            return;
        }
        // A picked file replaces any library look or model, so both references are cleared.
        _identityLookPreview = null;
        _styleIdentityModel = null;
        // 视频打开身份参考，图像打开「用形象图」开关。
        if (ViewModel.IsVideoTask)
        {
            ViewModel.VideoIdentityIndex = 1;
        }
        else
        {
            ViewModel.SetIdentityLookActive(true);
            ViewModel.ImageIdentityModeIndex = 1;
        }
        ViewModel.SetAppearanceImagePath(screened.Accepted[0]);
        // 形象图只用一张，多选时要说出来。
        App.ViewModel.StatusBar = (candidate.Paths.Count > 1
            ? $"形象图只取第一张（{ViewModel.AppearanceImage.Info?.FileName ?? screened.Accepted[0]}）；" +
              "多出来的没有使用 —— 形象图用一张就好。"
            : $"已选择模特形象图：{ViewModel.AppearanceImage.Info?.FileName ?? screened.Accepted[0]}。" +
              "它会作为参考图排在第一位，并写进提示词（只定长相/发型，不提供服装）。") + AppendProblem(reasons);
    }

    // 清除形象图。清掉后这次提示词不再带身份图。
    private void OnClearAppearanceImage(object sender, RoutedEventArgs e)
    {
        _identityLookPreview = null;
        _styleIdentityModel = null;
        ViewModel.SetIdentityLookActive(false);
        ViewModel.ClearAppearanceImage();
        App.ViewModel.StatusBar = "已清除模特形象图：这次只用模特图。";
    }

    // 添加产品图：产品图被当成商品，排在模特图之后发出去。
    private async void OnPickProductImages(object sender, RoutedEventArgs e)
    {
        // Product images are always appended. Unlike model images, they never replace an existing
        // batch.
        var candidate = await FilePickerHelpers.PickImagesCheckedAsync(WindowHandle);
        var screened = ComposerViewModel.ScreenImagePaths(candidate.Paths);
        var reasons = DescribeProblems(candidate.Problems, screened.ProblemText);
        if (screened.Accepted.Count == 0)
        {
            App.ViewModel.StatusBar = reasons.Length > 0 ? "产品图没有加进来 —。" + reasons : "没有选中任何图片。";
            return;
        }
        var result = ViewModel.AppendProductImagePathsDetailed(screened.Accepted);
        reasons = DescribeProblems(candidate.Problems, DescribeProblems(result.Unreadable, screened.ProblemText));
        if (result.Accepted == 0)
        {
            App.ViewModel.StatusBar = reasons.Length > 0 ? "产品图没有加进来 —。" + reasons : "这些产品图都已经在列表里了。";
            return;
        }
        if (result.DroppedByLimit > 0)
        {
            App.ViewModel.StatusBar = ViewModel.DescribeImagePick(
                $"已加 {result.Accepted} 张产品图，另外 {result.DroppedByLimit} 张放不下（{ViewModel.ImageCountText}）。") + AppendProblem(reasons);
            return;
        }
        App.ViewModel.StatusBar = ViewModel.DescribeImagePick(
            $"已加 {result.Accepted} 张产品图（{ViewModel.ImageCountText}）。" +
            "它们会被当成商品、排在模特图之后发出去。") + AppendProblem(reasons);
    }

    private void OnRemoveProductImage(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the item to remove.
        if (sender is FrameworkElement { Tag: LocalImageItem image })
        {
            ViewModel.RemoveProductImage(image);
            App.ViewModel.StatusBar = "已移除一张产品图。" + ViewModel.ImageCountText;
        }
    }

    private void OnClearProductImages(object sender, RoutedEventArgs e)
    {
        ViewModel.ClearProductImages();
        App.ViewModel.StatusBar = "已清除产品图：这次不单独指定商品图。";
    }

    // 添加参考模特图：只提供拍摄风格，不决定是谁；风格模式下不可用。
    private async void OnPickStyleReferenceImages(object sender, RoutedEventArgs e)
    {
        // Checked before the picker opens, so no dialog appears while a style is active.
        if (ViewModel.HasPhotoStyleReference)
        {
            App.ViewModel.StatusBar = "风格模式下不能添加普通摄影参考图；请先移除风格。";
            return;
        }
        var candidate = await FilePickerHelpers.PickImagesCheckedAsync(WindowHandle);
        var screened = ComposerViewModel.ScreenImagePaths(candidate.Paths);
        var reasons = DescribeProblems(candidate.Problems, screened.ProblemText);
        if (screened.Accepted.Count == 0)
        {
            App.ViewModel.StatusBar = reasons.Length > 0 ? "参考模特图没有加进 —— " + reasons : "没有选中任何图片。";
            return;
        }
        var result = ViewModel.AppendStyleReferenceImagePathsDetailed(screened.Accepted);
        reasons = DescribeProblems(candidate.Problems, DescribeProblems(result.Unreadable, screened.ProblemText));
        if (result.Accepted == 0)
        {
            App.ViewModel.StatusBar = reasons.Length > 0 ? "参考模特图没有加进 —— " + reasons : "这些参考模特图都已经在列表里了。";
            return;
        }
        App.ViewModel.StatusBar = (result.DroppedByLimit > 0
            ? ViewModel.DescribeImagePick($"已加 {result.Accepted} 张参考模特图，另外 {result.DroppedByLimit} 张放不下" +
                $"（（这一栏最多 {20} 张）。")
            : ViewModel.DescribeImagePick($"已加 {result.Accepted} 张参考模特图。它们只提供拍摄风格（光。构图/背景），不决定是谁。")) +
            AppendProblem(reasons);
    }

    private void OnRemoveStyleReferenceImage(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: LocalImageItem image })
        {
            ViewModel.RemoveStyleReferenceImage(image);
            App.ViewModel.StatusBar = "已移除一张参考模特图。";
        }
    }

    private void OnClearStyleReferenceImages(object sender, RoutedEventArgs e)
    {
        ViewModel.ClearStyleReferenceImages();
        App.ViewModel.StatusBar = "已清除参考模特图：这次不指定拍摄风格。";
    }

    private async void OnPickVideo(object sender, RoutedEventArgs e)
    {
        // 提交中不允许更换参考视频。
        if (ViewModel.IsSubmitting)
        {
            return;
        }
        // 套图批量模式：选的是勾选搭配共用的参考视频。
        if (ViewModel.IsVideoBatch)
        {
            await PickVideoBatchReferenceAsync(null!);
            return;
        }
        // 参考视频修正模式下改走参考视频列表选择。
        if (ViewModel.IsVideoTask && ViewModel.IsReferenceEditVideo && ViewModel.IsVideoSingle)
        {
            await PickReferenceVideoListAsync();
            return;
        }
        await PickSingleReferenceVideoAsync();
    }
}
