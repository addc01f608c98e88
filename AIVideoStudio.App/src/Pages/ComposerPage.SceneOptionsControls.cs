using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using AIVideoStudio.App.Converters;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Platform.Windows;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Media.Core;
using Windows.Media.Playback;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Pages
{
    public sealed partial class ComposerPage : Page
    {
        private sealed partial class ReleaseFeatureTipState
        {
            internal async void OnHelperAction(object sender, RoutedEventArgs e)
            {
                tip.IsOpen = false;
                // Without reference mode the action falls back to accessory removal, then the
                // original workflow, and otherwise only sets a status message.
                if (!needsReferenceMode)
                {
                    if (accessories) page.OnConfigureAccessoryRemoval(target, new RoutedEventArgs());
                    else if (page.OriginalWorkflowButton.IsEnabled) page.OnVideoWorkflow(page.OriginalWorkflowButton, new RoutedEventArgs());
                    else App.ViewModel.StatusBar = "原创玩法适用于单条视频，请先切换到单条视频。";
                    return;
                }
                try
                {
                    // Resets the capture index before showing the feature; failures are only
                    // logged.
                    page.ViewModel.VideoCaptureIndex = 0;
                    await page.ShowReleaseFeatureTipAsync(feature);
                }
                catch (Exception ex)
                {
                    Logger.Write("配饰玩法定位失败：" + ex.Message);
                }
            }
        }

#if false // second copy: ShowReleaseFeatureTipAsync (.ScriptDetails) waits for Loaded with its own handler
        private sealed class PageLoadedWaiter
        {
            public RoutedEventHandler loaded;
            public TaskCompletionSource ready;
            public ReleaseFeatureTipState owner;

            internal void OnLoaded(object a, RoutedEventArgs b)
            {
                // Unsubscribes on first fire so the wait completes once and the handler does not
                // keep the page referenced.
                owner.page.Loaded -= loaded;
                ready.TrySetResult();
            }
        }
#endif

#if false // second copy: OnPickReplacementScope (.ReplacementScope) builds the replacement-scope check boxes and their rules
        private sealed class CheckBoxGroupState
        {
            public TextBox otherText;
            public bool syncing;
            public CheckBox[] specificBoxes;
            public CheckBox auto;
            public CheckBox[] all;
            public CheckBox full;

            internal void OnOtherChecked(object a, RoutedEventArgs b)
            {
                otherText.IsEnabled = true;
            }

            internal void OnOtherUnchecked(object a, RoutedEventArgs b)
            {
                otherText.IsEnabled = false;
            }

            internal void Sync(CheckBox changed)
            {
                // Setting IsChecked inside Sync raises Checked/Unchecked again; the flag stops
                // that re-entry from recursing.
                if (syncing) return;
                syncing = true;
                try
                {
                    bool specific = specificBoxes.Contains(changed);
                    // Checking auto clears every other box; checking full or any specific box
                    // clears auto.
                    if (changed == auto && auto.IsChecked == true)
                    {
                        foreach (var box in all.Where(IsNotAuto)) box.IsChecked = false;
                    }
                    else if (changed == full && full.IsChecked == true) auto.IsChecked = false;
                    else if (specific && changed.IsChecked == true) auto.IsChecked = false;
                    // When every box in the group is checked, auto is forced back on, which also
                    // covers auto itself being in the group.
                    if (all.All(delegate(CheckBox box) { return box.IsChecked == true; })) auto.IsChecked = true;
                }
                finally { syncing = false; }
            }

            internal bool IsNotAuto(CheckBox box)
            {
                return box != auto;
            }
        }

        private sealed class CheckBoxCheckedRelay
        {
            public CheckBox box;
            public CheckBoxGroupState group;

            internal void OnChecked(object a, RoutedEventArgs b)
            {
                group.Sync(box);
            }
        }

        private sealed class CheckBoxUncheckedRelay
        {
            public CheckBox box;
            public CheckBoxGroupState group;

            internal void OnUnchecked(object a, RoutedEventArgs b)
            {
                group.Sync(box);
            }
        }
#endif

        private sealed partial class SceneOptionsSession
        {
            public string accountToken;
            public Border backgroundPlaceholder;
            public Image backgroundPreview;
            public bool reopenForVideo;
            public ContentDialog dialog;
            public ComposerPage page;
            public string backgroundPath;
            public bool closed;
            public Button pickVideo;
            public ComboBox mode;
            public Border backgroundPanel;
            public TextBlock backgroundText;
            public TextBlock backgroundButtonText;
            public Button backgroundButton;
            public bool busy;
            public Button clearBackgroundButton;
            public TextBlock help;
            public TextBlock materialText;
            public string previewPath;
            public MediaPlayer player;
            public Button analyze;
            public int? price;
            public AnalysisOption option;
            public Button apply;
            public VideoSceneEdit selected;
            public TextBox theme;
            public Button clear;
            public List<VideoSceneEdit> sceneChoices;
            public StackPanel choices;
            public TextBlock injection;
            public CancellationTokenSource lifetime;
            public string sourceSignature;
            public TextBlock status;
            public VideoAnalysisProgress analysisProgress;
            public StackPanel content;

            internal bool AccountMatchesSettings()
            {
                // The token is the subaccount and account tokens joined by "|", in that order; any
                // change to either setting makes OnApply refuse.
                return accountToken == Settings.CloudSubaccountToken + "|" + Settings.CloudAccountToken;
            }

            internal void OnPreviewSourceChanged(DependencyObject a, DependencyProperty b)
            {
                backgroundPlaceholder.Visibility = backgroundPreview.Source == null ? Visibility.Visible : Visibility.Collapsed;
            }

            internal void OnReopenForVideo(object a, RoutedEventArgs b)
            {
                reopenForVideo = true;
                dialog.Hide();
            }

            internal string SceneSignature()
            {
                int window = page.ViewModel.VideoWorkflowSeconds;
                var imageSources = page.ViewModel.AllImagePaths
                    .Concat(page.ViewModel.ProductImagePaths)
                    .Concat(new[] { page.ViewModel.Video.Path ?? "", page.ViewModel.AppearanceImage.Path ?? "" })
                    .Select(delegate(string p)
                    {
                        // Missing files contribute length 0 and ticks 0, so a file appearing,
                        // disappearing, being resized or rewritten all change the signature.
                        return new { Path = p, Length = File.Exists(p) ? new FileInfo(p).Length : 0, Ticks = File.Exists(p) ? File.GetLastWriteTimeUtc(p).Ticks : 0 };
                    });
                var backgroundSource = string.IsNullOrWhiteSpace(backgroundPath) || !File.Exists(backgroundPath)
                    ? null
                    : new
                    {
                        Background = backgroundPath,
                        Length = new FileInfo(backgroundPath).Length,
                        Ticks = File.GetLastWriteTimeUtc(backgroundPath).Ticks
                    };
                // The signature covers the workflow seconds, every image and video path with size
                // and write time, the background image and the specified-model flag; OnApply
                // compares it with sourceSignature to reject choices analysed against different
                // material.
                return JsonSerializer.Serialize(new
                {
                    Seconds = window,
                    Images = imageSources,
                    Background = backgroundSource,
                    SpecifiedModel = page.ViewModel.VideoUsesSpecifiedModel
                });
            }

            internal void UpdateScene()
            {
                if (closed) return;
                // Mode indices 0 and 1 are the scene modes; 2 and above have no video picker,
                // background, theme or apply.
                pickVideo.Visibility = !page.ViewModel.Video.IsValid && mode.SelectedIndex < 2 ? Visibility.Visible : Visibility.Collapsed;
                bool hasBackground = !string.IsNullOrWhiteSpace(backgroundPath) && File.Exists(backgroundPath);
                backgroundPanel.Visibility = mode.SelectedIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
                backgroundText.Text = hasBackground
                    ? "已指定背景图：本次只生成 1 套锁定方案；原片动作、镜头和接触关系保留。"
                    : "可选：上传一张背景图，整条片子的环境锁定这张图；不上传时推荐 3 个场景。";
                backgroundButtonText.Text = hasBackground ? "更换背景图" : "选择背景图";
                AutomationProperties.SetName(backgroundButton, hasBackground ? "更换背景图" : "选择背景图");
                backgroundButton.IsEnabled = !busy;
                backgroundPreview.Visibility = hasBackground ? Visibility.Visible : Visibility.Collapsed;
                // The placeholder stays visible until a background exists and its preview has
                // loaded.
                backgroundPlaceholder.Visibility = hasBackground && backgroundPreview.Source != null ? Visibility.Collapsed : Visibility.Visible;
                clearBackgroundButton.Visibility = hasBackground ? Visibility.Visible : Visibility.Collapsed;
                clearBackgroundButton.IsEnabled = !busy;
                help.Text = mode.SelectedIndex == 0
                    ? (hasBackground ? "只分析你指定的背景图与原片的接触关系。动作、节奏、运镜沿用参考视频。" : "只分析环境和必要的空间接触关系。动作、节奏、运镜沿用参考视频。")
                    : (mode.SelectedIndex == 1
                        ? "为参考动作推荐可迁移的新场景。原动作顺序与节奏由主生成流程保留，允许按新地面适配脚步、支撑和镜头高度。"
                        : (mode.SelectedIndex == 2
                            ? "一次分析推荐三套简洁口播方案，不做模型复核。选择文案和音色后引用到视频，再从主窗口生成带口型的人物口播。"
                            : "续写承接原片末段，在续写设置中配置新增内容。"));
                materialText.Text = $"沿用主窗口：{page.ViewModel.AllImagePaths.Count} 张穿搭参考、{page.ViewModel.ProductImages.Count} 张商品参考。场景分析只读取参考视频{(hasBackground ? "和你选择的背景图" : "")}。";
                // The player source is rebuilt only when the video path changes, so repeated
                // refreshes do not restart playback.
                if (page.ViewModel.Video.Path is { } p && File.Exists(p) && previewPath != p)
                {
                    previewPath = p;
                    player.Source = MediaSource.CreateFromUri(ComposerPage.FileUri(p));
                }
                string verb = mode.SelectedIndex == 1 ? "推荐动作迁移场景" : (mode.SelectedIndex == 0 && hasBackground ? "按背景图生成 1 套方案" : "分析背景并推荐");
                // Price is in cents; 1999 shows as ¥19.99. Without a price the count of schemes is
                // shown instead.
                analyze.Content = mode.SelectedIndex < 2 ? (price is { } value ? $"{verb} · ¥{value / 100m:0.00}" : $"{verb} · {(mode.SelectedIndex == 0 && hasBackground ? "1 套方案" : "3 个场景")}") : (mode.SelectedIndex == 2 ? "配置口播方案" : "配置续写方案");
                // Analysis in the scene modes needs an option, a known price, a valid video and no
                // pending timestamp repair decision.
                analyze.IsEnabled = !busy && (mode.SelectedIndex >= 2 || option != null && price is { } && page.ViewModel.Video.IsValid && !page.ViewModel.VideoTimestampRepairDecisionPending);
                apply.IsEnabled = !busy && selected != null && mode.SelectedIndex < 2;
                mode.IsEnabled = !busy;
                theme.IsEnabled = !busy && mode.SelectedIndex < 2;
                theme.Visibility = mode.SelectedIndex < 2 ? Visibility.Visible : Visibility.Collapsed;
                clear.IsEnabled = !busy;
            }

            internal void InvalidateChoices()
            {
                selected = null;
                sceneChoices.Clear();
                choices.Children.Clear();
                injection.Text = "";
                UpdateScene();
            }

            internal void RenderChoices()
            {
                choices.Children.Clear();
                // Iterates a copy so handlers that change sceneChoices during rendering do not
                // break the loop.
                foreach (var scene in sceneChoices.ToArray())
                {
                    StackPanel text = new StackPanel { Spacing = 4 };
                    text.Children.Add(SceneText(scene.Title));
                    text.Children.Add(SceneText(scene.CreateRecommendationEdit().Summary));
                    text.Children.Add(SceneText(scene.TargetScene));
                    // The radio starts checked only for the scene matching the current selection's
                    // recommendation id.
                    RadioButton radio = new RadioButton { GroupName = "SceneDeltaChoices", Content = text, IsChecked = selected?.RecommendationId == scene.RecommendationId, HorizontalAlignment = HorizontalAlignment.Stretch };
                    radio.Checked += delegate { selected = scene; injection.Text = VideoSceneEdit.Injection(scene); page.ViewModel.StatusBar = "已引用一套场景推荐。"; };
                    choices.Children.Add(radio);
                    Button editScene = new Button { Content = "编辑方案", HorizontalAlignment = HorizontalAlignment.Left };
                    choices.Children.Add(editScene);
                    var sceneActions = new SceneChoiceActions { scene = scene, session = this };
                    editScene.Click += sceneActions.OnEditClick;
                    // The chosen plan is kept as a snapshot and the buttons follow it (OnChoiceChecked).
                    radio.Checked += sceneActions.OnChoiceChecked;
                }
                // Re-renders the injection text for a selection that survived the rebuild, since
                // no Checked event fires for the initial state.
                if (selected != null)
                {
                    injection.Text = VideoSceneEdit.Injection(selected);
                }
            }

            internal void OnModeChanged(object a, SelectionChangedEventArgs b)
            {
                // Only mode 0 uses a background image, so leaving it drops the chosen image.
                if (mode.SelectedIndex != 0)
                {
                    backgroundPath = null;
                    backgroundPreview.Source = null;
                }
                InvalidateChoices();
            }

            internal void OnThemeChanged(object a, TextChangedEventArgs b)
            {
                InvalidateChoices();
                status.Text = mode.SelectedIndex == 0 && backgroundPath != null
                    ? "背景图或主题已更新，请重新分析生成 1 套方案。"
                    : "主题已更新，请重新分析三套方案。";
            }

            /// <summary>
            /// Unlike OnClearBackground, this also runs while busy and hides the clear button.
            /// </summary>
            internal void OnClear(object a, RoutedEventArgs b)
            {
                backgroundPath = null;
                backgroundPreview.Source = null;
                page.ViewModel.ClearSceneEdit();
                InvalidateChoices();
                clear.Visibility = Visibility.Collapsed;
                UpdateScene();
            }

            internal void OnClearBackground(object a, RoutedEventArgs b)
            {
                if (busy) return;
                backgroundPath = null;
                backgroundPreview.Source = null;
                page.ViewModel.ClearSceneEdit();
                InvalidateChoices();
                status.Text = "已清除背景图；不上传时推荐 3 个场景。";
            }

            internal async Task<bool> ConfirmBackgroundHasFacesAsync(int faces)
            {
                // Continuations run asynchronously so completing the decision from a click or
                // Closed handler does not resume this method inside that handler.
                TaskCompletionSource<bool> decision = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                StackPanel panel = new StackPanel { Spacing = 10, MaxWidth = 360 };
                panel.Children.Add(new TextBlock { Text = $"背景图里检测到 {faces} 张人脸。背景图只提供环境，不能有主角；请换一张没有人的背景图。", TextWrapping = TextWrapping.Wrap });
                StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
                Button change = new Button { Content = "重新选择" };
                Button keep = new Button { Content = "仍然使用" };
                buttons.Children.Add(change);
                buttons.Children.Add(keep);
                panel.Children.Add(buttons);
                Flyout flyout = new Flyout { Content = panel, Placement = FlyoutPlacementMode.Bottom };
                change.Click += (_, _) => { decision.TrySetResult(false); flyout.Hide(); };
                keep.Click += (_, _) => { decision.TrySetResult(true); flyout.Hide(); };
                // Closing the flyout any other way counts as choosing another image; TrySetResult
                // keeps an earlier button choice from being overwritten.
                flyout.Closed += (_, _) => decision.TrySetResult(false);
                // Attach to the compact source command rather than the tall preview.
                flyout.ShowAt(backgroundButton);
                return await decision.Task;
            }

            internal async void OnPickBackground(object a, RoutedEventArgs b)
            {
                if (busy) return;
                var picked = await FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, true);
                if (picked.Paths.Count == 0)
                {
                    status.Text = picked.Problems.Count > 0
                        ? string.Join(" ", picked.Problems)
                        : "没有选中背景图。";
                    return;
                }
                var source = picked.Paths[0];
                // The picked file is persisted first, and the face check and preview both read the
                // persisted copy.
                string persisted = await Task.Run(delegate { return ComposerPage.PersistBackgroundImage(source); });
                IReadOnlyList<FaceBox> backgroundFaces = Array.Empty<FaceBox>();
                try
                {
                    // A failed face check is only logged and leaves the list empty, so the image
                    // is accepted as if it had no faces.
                    backgroundFaces = await Task.Run(delegate { return new WinRtFaceLocator().Locate(persisted); });
                }
                catch (Exception ex) { Logger.Write("背景图人脸检查失败：" + ex.Message); }
                // Faces alone do not reject the image; the user may still keep it.
                if (backgroundFaces.Count > 0 && !await ConfirmBackgroundHasFacesAsync(backgroundFaces.Count))
                {
                    status.Text = "请重新选择一张没有人物/人脸的背景图；背景图只提供环境，不能有主角。";
                    return;
                }
                backgroundPath = persisted;
                // The old thumbnail is cleared before loading so a failed load never leaves the
                // previous image showing.
                backgroundPreview.Source = null;
                backgroundPreview.Visibility = Visibility.Visible;
                bool previewFailed = false;
                try
                {
                    ImagePreview preview = await ImagePreviewFactory.LoadAsync(backgroundPath, 320, lifetime.Token);
                    if (preview.Succeeded) backgroundPreview.Source = PathToImageConverter.ThumbnailSource(preview);
                    else previewFailed = true;
                }
                catch (OperationCanceledException) { return; }
                catch (Exception ex) { Logger.Write("背景图预览加载失败：" + ex.Message); previewFailed = true; }
                // A new background makes existing scene choices stale, so they are discarded even
                // when the preview failed.
                InvalidateChoices();
                status.Text = previewFailed
                    ? "背景图已保存，但预览加载失败；仍可继续分析，建议换一张 jpg/png。"
                    : (backgroundFaces.Count > 0
                        ? "已选择背景图（背景里的人物不会带进成片）；点击分析生成 1 套锁定方案。"
                        : "已选择背景图，点击分析生成 1 套锁定方案。");
            }

            internal void OnApply(object a, RoutedEventArgs b)
            {
                var saved = selected;
                try
                {
                    page.ViewModel.EnsureSingleVideoConfigurationAllowed();
                    if (!AccountMatchesSettings()) throw new InvalidOperationException("账号已变化，请重新打开设置。");
                    if (saved == null) return;   // defensive only; button is disabled
                    // Re-checks that the main window material, duration and background still match
                    // what the choices were analysed against.
                    if (SceneSignature() != sourceSignature)
                        throw new InvalidOperationException("主窗口素材或时长已变化，请重新分析场景。");
                    if (!string.IsNullOrWhiteSpace(saved.BackgroundImagePath))
                    {
                        if (!File.Exists(saved.BackgroundImagePath))
                            throw new InvalidOperationException("背景图不存在或已失效，请重新选择。");
                        // An empty stored hash skips the content check; only the file's existence
                        // is required then.
                        if (!string.IsNullOrWhiteSpace(saved.BackgroundImageHash) &&
                            saved.BackgroundImageHash != VideoSceneEdit.Hash(saved.BackgroundImagePath))
                            throw new InvalidOperationException("背景图已变化，请重新选择后分析。");
                    }
                    // Applying happens only after every check above passes; any failure is shown
                    // in the status text and leaves the dialog open.
                    page.ViewModel.ApplySceneEdit(saved);
                    dialog.Hide();
                }
                catch (Exception ex)
                {
                    status.Text = ex.Message;
                }
            }
        }
    }
}
