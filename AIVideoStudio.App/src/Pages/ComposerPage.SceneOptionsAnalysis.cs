using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Net.Http;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private sealed partial class SceneOptionsSession
    {
        internal async System.Threading.Tasks.Task LoadAnalysisQuoteAsync()
        {
            try
            {
                var options = await Services.AnalysisOptionsAsync(lifetime.Token);
                // After each await the dialog may have closed or the account may have switched.
                // Returning here keeps a stale quote from landing in the UI.
                if (lifetime.IsCancellationRequested || !AccountMatchesSettings()) return;
                option = options.ResolveWholeVideo();
                if (option is null || !option.HasApiKey)
                    throw new InvalidOperationException("没有可用的视频分析服务。");
                var price = await new CloudBillingClient(Services.HttpClient, () => Services.Settings, Services.Logger.Write)
                    .GetUnitPriceAsync(option.ProviderId, option.ModelId, lifetime.Token, "");
                if (lifetime.IsCancellationRequested || !AccountMatchesSettings()) return;
                this.price = price.PricePerCallCent;
                status.Text = page.ViewModel.Video.IsValid
                    ? "场景建议仅分析一次；人物、商品和素材编号沿用主流程。"
                    : "先选择参考视频，才能获取场景分析报价。";
            }
            catch (OperationCanceledException) when (lifetime.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                option = null;
                status.Text = $"暂时无法获取场景分析报价：{ex.Message}";
            }
            finally
            {
                // Once the lifetime is cancelled, the controls are not refreshed.
                if (!lifetime.IsCancellationRequested) UpdateScene();
            }
        }

        internal async void OnReadOnlyProbeOpened(ContentDialog _, ContentDialogOpenedEventArgs __)
        {
            await page.CaptureSceneReadOnlyProbeAsync(dialog, content);
        }

        internal async void OnInlineWorkflowProbeOpened(ContentDialog _, ContentDialogOpenedEventArgs __)
        {
            object originalContent = dialog.Content;
            mode.SelectedIndex = 2;
            await OpenWorkflowAsync();

            // This block runs only when the probe variable is exactly "1". It records whether the
            // dialog content came back after the workflow, then closes the dialog.
            if (Environment.GetEnvironmentVariable("AIVIDEO_INLINE_RETURN_PROBE") == "1")
            {
                var probe = new
                {
                    ok = true,
                    contentRestored = ReferenceEquals(dialog.Content, originalContent),
                    dialogLoaded = dialog.IsLoaded,
                    returnedToMain = closed
                };
                var dir = Path.Combine(AppPaths.RootDirectory, "original-workflow-probe");
                Directory.CreateDirectory(dir);
                await File.WriteAllTextAsync(
                    Path.Combine(dir, "return.json"), JsonSerializer.Serialize(probe));
                dialog.Hide();
            }
        }

        internal async void AnalyzeScenes()
        {
            // Modes 2 and above only open the workflow, so they need neither a resolved option nor
            // a price.
            if (mode.SelectedIndex >= 2)
            {
                await OpenWorkflowAsync();
                return;
            }
            // Analysis is refused until LoadAnalysisQuoteAsync has set both an option and a price. A failed quote
            // clears option, which keeps this method from running.
            if (busy || option == null || price == null) return;
            busy = true;
            UpdateScene();
            bool fixedBackground = mode.SelectedIndex == 0
                && !string.IsNullOrEmpty(backgroundPath);
            status.Text = mode.SelectedIndex == 1
                ? "正在为参考动作推荐三个可迁移场景；原动作顺序与节奏由主生成流程保留…"
                : fixedBackground
                    ? "正在分析你指定的背景图与原片的空间关系，生成 1 套锁定方案…"
                    : "只分析原背景与空间关系，推荐三个场景…";
            analysisProgress.Start();
            try
            {
                if (!AccountMatchesSettings()) throw new InvalidOperationException("账号已变化，请重新打开设置。");
                page.ViewModel.EnsureSingleVideoConfigurationAllowed();
                var provider = Services.Billing;
                if (provider is null) throw new InvalidOperationException("请先登录可用账号。");
                page.ViewModel.ValidateSelectedReferenceVideo();
                string sourcePath = page.ViewModel.Video.Path!;
                string workflow = mode.SelectedIndex == 0 ? "background" : "remake";
                // The small margin over 15 keeps a clip reported as 15.0000001 seconds from being
                // rejected because of floating-point rounding in the duration.
                if ((page.ViewModel.Video.Info?.DurationSeconds ?? 0) > 15.000001)
                    throw new InvalidOperationException("参考视频超过 15 秒，请重新选择并确认截取前 15 秒后再分析。");
                string signature = SceneSignature();
                string theme = this.theme.Text.Trim();
                var result = await new VideoSceneSuggestions(Services.HttpClient, provider, Services.Logger.Write)
                    .AnalyzeAsync(option, sourcePath,
                    page.ViewModel.VideoWorkflowSeconds, workflow,
                    Path.Combine(AppPaths.RootDirectory, "logs", "scene-options"),
                    Services.Settings.AnalysisVideoContentType, price.Value,
                    lifetime.Token,
                    backgroundReferencePath: fixedBackground ? backgroundPath : null,
                    requestedScenario: theme);
                if (lifetime.IsCancellationRequested) return;
                // The analysis can take a long time, so the account and the material signature are
                // checked again once it returns. A result produced for other inputs is thrown away
                // rather than shown.
                if (!AccountMatchesSettings() || SceneSignature() != signature)
                    throw new InvalidOperationException("账号或素材已变化，请重新分析场景。");
                sourceSignature = signature;
                // The old choices and the selection are cleared before new ones are added, so no
                // selection from an earlier result outlives it.
                choices.Children.Clear(); selected = null; injection.Text = ""; sceneChoices.Clear();
                sceneChoices.AddRange(result.Choices);
                if (fixedBackground)
                {
                    // The hash is computed once and stamped on every choice, so all choices point
                    // at the same background file.
                    string fixedHash = VideoSceneEdit.Hash(backgroundPath!);
                    foreach (var scene in sceneChoices)
                    {
                        scene.BackgroundImagePath = backgroundPath;
                        scene.BackgroundImageHash = fixedHash;
                    }
                    // When only one plan comes back, it is selected automatically and its
                    // injection text is filled in below.
                    if (sceneChoices.Count == 1)
                        this.selected = sceneChoices[0].Snapshot();
                }
                RenderChoices();
                if (selected != null)
                    injection.Text = VideoSceneEdit.Injection(selected);
                status.Text = result.SettlementPending
                    ? "场景方案已保存，分析费用待核对。选好后引用到视频。"
                    : fixedBackground
                        ? "已按背景图生成 1 套方案。确认后引用到视频，再点击主窗口的开始生成。"
                        : "场景建议已完成。选一项引用到视频，再点击主窗口的开始生成。";
            }
            catch (OperationCanceledException) when (lifetime.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                status.Text = $"场景分析未完成：{AnalysisFailureDiagnostics.DescribeMessage(ex)}";
                Services.Logger.Write($"场景配置失败：{ex}");
            }
            finally
            {
                analysisProgress.Stop();
                busy = false;
                UpdateScene();
            }
        }

        internal async System.Threading.Tasks.Task OpenWorkflowAsync()
        {
            if (busy) return;
            busy = true;
            UpdateScene();
            // Playback is paused while the workflow dialog is in front.
            player.Pause();
            try
            {
                // Mode 2 opens the remake workflow, and every other mode opens extend.
                string target = mode.SelectedIndex == 2 ? "remake" : "extend";
                await page.ShowVideoWorkflowAsync(target, dialog);
            }
            catch (Exception ex)
            {
                status.Text = $"配置未完成：{ex.Message}";
                Services.Logger.Write($"原创内页打开失败：{ex}");
            }
            finally
            {
                busy = false;
                UpdateScene();
            }
        }
    }

    private sealed class SceneChoiceActions
    {
        public VideoSceneEdit scene;
        public SceneOptionsSession session;

        internal void OnChoiceChecked(object _, RoutedEventArgs e)
        {
            session.selected = scene.Snapshot();
            session.injection.Text = VideoSceneEdit.Injection(session.selected);
            session.UpdateScene();
        }

        internal async void OnEditClick(object a, RoutedEventArgs b)
        {
            if (session.busy) return;
            session.busy = true; session.UpdateScene();
            try
            {
                var edited = await session.page.CaptureEditedRecommendationAsync(
                    scene.CreateRecommendationEdit(), true, session.dialog,
                    session.lifetime.Token);
                if (edited is null) return;
                // Edits are accepted only if the account and materials still match the ones the
                // choices were analysed against.
                if (!session.AccountMatchesSettings() || session.SceneSignature() != session.sourceSignature)
                    throw new InvalidOperationException("账号或素材已变化，请重新分析。");
                var updated = scene.WithRecommendationEdit(edited);
                // The edited choice replaces the old one at the same index, so the order of the
                // choices stays the same.
                session.sceneChoices[session.sceneChoices.IndexOf(scene)] = updated;
                // The selection is refreshed only when the edited plan is the one selected, so the
                // injection uses the last saved script.
                if (session.selected?.RecommendationId == scene.RecommendationId)
                {
                    session.selected = updated.Snapshot();
                    session.injection.Text = VideoSceneEdit.Injection(session.selected);
                }
                session.RenderChoices();
                session.status.Text = "方案已保存。引用后生成使用最后保存的脚本。";
            }
            catch (OperationCanceledException) when (session.lifetime.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                session.status.Text = ex.Message;
            }
            finally { session.busy = false; session.UpdateScene(); }
        }
    }

#if false // second copy: TrySubmitStyleShootV2Async (.StyleSubmitAndVideo.cs) picks the user's companions itself, leaving out targets and plan companions
    private sealed class CompanionFilter
    {
        public IReadOnlyList<string> selectedAccessoryPaths;
        public IReadOnlyList<string> targets;
        public StyleShootV2Companion[] userCompanions;
        public StyleShootV2TargetPlan plan;

        /// <summary>
        /// Paths are matched without regard to case.
        /// </summary>
        internal bool IsSelectedAccessory(SelectedAccessoryImage item) => selectedAccessoryPaths.Contains(item.Path,
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Both sides are expanded to full paths, so a relative path and an absolute one for the
        /// same file count as a match.
        /// </summary>
        internal bool IsTarget(string path) => targets.Any(target => string.Equals(
            Path.GetFullPath(target), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// This is true only for a path that is not a target and is not already listed among the
        /// user or plan companions.
        /// </summary>
        internal bool IsNewCompanion(string path) =>
            !IsTarget(path)
            && !userCompanions.Any(piece => string.Equals(piece.Path, path,
                    StringComparison.OrdinalIgnoreCase))
            && !plan.Companions.Any(piece => string.Equals(piece.Path, path,
                StringComparison.OrdinalIgnoreCase));
    }
#endif

    private sealed partial class TalkingReplicaDialog
    {
        public string? login;
        public string? endpoint;
        public ComposerPage page;
        public System.Threading.Tasks.TaskCompletionSource returned;
        public ContentDialog dialog;
        public Grid content;
        public bool compact;
        public Grid workspace;
        public StackPanel right;
        public JsonElement current;
        public JsonElement initialQuote;
        public ComboBox voices;
        public string? inputSignature;
        public ComboBox source;
        public TextBox editor;
        public System.Threading.CancellationTokenSource lifetime;
        public string? confirmationKey;
        public CheckBox confirm;
        public bool available;
        public bool busy;
        public bool uncertain;
        public TextBlock sourceHelp;
        public Button analyze;
        public Button measure;
        public TextBlock timing;
        public TextBlock quoteText;
        public Button apply;
        public Button recover;
        public ComboBox history;
        public Button reload;
        public Button back;
        public Button listen;
        public string? loadedAudio;
        public bool rendering;
        public TextBlock transcript;
        public string? displayedTranscriptAnalysis;
        public Expander transcriptPanel;
        public TextBlock status;
        public VideoAnalysisProgress analysisProgress;
        public CloudVideoWorkflowClient client;
        public string? analysisOption;
        public string? draftKey;
        public Windows.Media.Playback.MediaPlayer speechPlayer;
        public Expander materialPreview;
        public MediaPlayerElement referencePreview;
        public Func<System.Threading.Tasks.Task> kmk;
        public Func<System.Threading.Tasks.Task> kml;
        public Func<System.Threading.Tasks.Task> kmm;
        public Func<System.Threading.Tasks.Task> kmn;
        public Func<System.Threading.Tasks.Task> kmo;
        public Func<ComboBoxItem, bool> selectedOwnVoiceFilter;

        internal bool IsSameAccount()
        {
            string? signedIn = string.IsNullOrWhiteSpace(Services.Settings.CloudSubaccountToken)
                ? Services.Settings.CloudAccountToken
                : Services.Settings.CloudSubaccountToken;
            // The subaccount token wins whenever it is not blank. The environment variable
            // overrides the saved base URL, so both sides must use that same rule.
            return login == signedIn &&
                   endpoint == (Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl);
        }

        internal string MaterialSignature()
        {
            var payload = new
            {
                materials = page.ViewModel.AllImagePaths.Concat(page.ViewModel.ProductImagePaths)
                    .Append(page.ViewModel.Video.Path ?? "")
                    .Append(page.ViewModel.AppearanceImage.Path ?? "")
                    .Select(p => new
                    {
                        path = p,
                        length = File.Exists(p) ? new FileInfo(p).Length : 0,
                        modified = File.Exists(p) ? File.GetLastWriteTimeUtc(p).Ticks : 0
                    }),
                videoModel = page.ViewModel.VideoUsesSpecifiedModel
            };
            // This signature changes whenever any path, file length or last-write time changes, or
            // the specified-model flag flips. A missing file gives length 0 and time 0, so a file
            // that is deleted or that appears later also changes it.
            return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                System.Text.Encoding.UTF8.GetBytes(
                    JsonSerializer.Serialize(payload))));
        }

#if false // second copy: the talking replica dialog that is built is GenerateTalkingReplica (ComposerPage.TalkingReplicaDialog.cs)
        internal void OnReturnClick(object a, RoutedEventArgs b)
        {
            // TrySetResult lets repeated clicks through without throwing once the task has
            // completed.
            returned.TrySetResult();
        }

        internal void OnCloseClick(object a, RoutedEventArgs b)
        {
            dialog.Hide();
        }
#endif
    }
}
