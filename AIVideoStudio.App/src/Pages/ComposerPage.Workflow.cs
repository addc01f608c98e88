using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    private sealed partial class TalkingReplicaDialog
    {
#if false // TalkingReplicaDialog's probe snapshot and edit, for its handlers' copy of the talking replica; GenerateTalkingReplica (.TalkingReplicaDialog) is built
        internal object EditorProbeSnapshot()
        {
            return new
            {
                editorEnabled = editor.IsEnabled,
                editorText = editor.Text,
                applyEnabled = apply.IsEnabled,
                rightVisible = right.Visibility == Visibility.Visible,
                sourceIndex = source.SelectedIndex,
                quote = quoteText.Text
            };
        }

        internal void EditNarrationForProbe()
        {
            editor.Text += "改为99元。";
        }
#endif

        internal async Task LoadCapabilitiesAsync()
        {
            status.Text = "正在连接后台，检查口播编辑功能…"; // "Connecting to the backend and checking talking-head edit support..."
            JsonElement capabilities = await client.SendAsync(HttpMethod.Get, "capabilities",
                null, lifetime.Token).ConfigureAwait(continueOnCapturedContext: true);
            // The feature is offered only when the backend reports a talkingReplicaVersion of 1 or
            // higher; a missing or non-numeric field counts as unavailable.
            available = WorkflowJsonNumbers.TryGetInt32Safe(WorkflowField(capabilities, "talkingReplicaVersion"), out var value) &&
                        value >= 1;
            if (!available)
            {
                status.Text = "当前后台尚未加载复刻讲解的两种声音方式，请更新后台后使用。"; // "The backend has not loaded the two voice modes for replica narration; update the backend before using this."
                return;
            }

            status.Text = "后台已连接，正在加载报价…"; // "Backend connected, loading quote..."
            AnalysisOption option = await Services.ResolveAnalysisOptionAsync(
                lifetime.Token).ConfigureAwait(continueOnCapturedContext: true);
            analysisOption = option?.OptionId;
            // The quote uses the same output-length rule as task creation so both requests price
            // the same number of seconds; a missing duration counts as zero.
            int outputSeconds = VideoWorkflowInputs.OutputSeconds("remake",
                page.ViewModel.Video.Info?.DurationSeconds ?? 0.0, 5, 4);
            initialQuote = await client.SendAsync(HttpMethod.Post, "quote",
                    new
                    {
                        outputSeconds = outputSeconds,
                        kind = "remake",
                        sourceVoice = new
                        {
                            version = 1,
                            mode = UsesOriginalAudio() ? "original" : "custom"
                        },
                        analysisOption = analysisOption ?? "",
                        providerId = Services.Settings.ActiveProviderId,
                        resolution = Services.Settings.DefaultVideoResolution
                    }, lifetime.Token)
                .ConfigureAwait(continueOnCapturedContext: true);
            status.Text = "正在读取当前账号的音色…"; // "Reading the current account's voices..."
            JsonElement voiceCatalog =
                await client.SendAsync(HttpMethod.Get, "voices", null, lifetime.Token)
                    .ConfigureAwait(continueOnCapturedContext: true);
            voices.Items.Clear();
            JsonElement field4 = WorkflowField(voiceCatalog, "items");
            if (field4.ValueKind == JsonValueKind.Array)
            {
                // Only voices in the ready state are listed; each keeps a cloned JsonElement so it
                // stays valid after the catalog document is gone.
                foreach (JsonElement voice in field4.EnumerateArray().Where(x => WorkflowText(x, "state") == "ready"))
                {
                    voices.Items.Add(new ComboBoxItem
                    {
                        Content = WorkflowText(voice, "label"),
                        Tag = voice.Clone()
                    });
                }
            }

            // The voice already chosen in the main window is preferred; otherwise the first ready
            // voice is selected, or none when the list is empty.
            voices.SelectedItem = voices.Items.OfType<ComboBoxItem>().FirstOrDefault(MatchesSelectedOwnVoice) ??
                                  voices.Items.OfType<ComboBoxItem>().FirstOrDefault();
            status.Text = ((voices.Items.Count == 0)
                ? "暂无可用音色；原音频可直接使用。自定义音色请先在主窗口保存音色。"
                : "已就绪，选择声音方式后解析原片。"); // "No voice available; the original audio can be used directly. For a custom voice, save one in the main window first."
            // Analysis of the source video starts right after loading, even when no voice is
            // available, because the original audio can still be used.
            await AnalyzeWithProgressAsync();
        }

        internal bool MatchesSelectedOwnVoice(ComboBoxItem x)
        {
            // Every item here was built from a voice entry, so Tag always holds a JsonElement.
            return ComposerPage.WorkflowText((x.Tag as
                JsonElement?)!.Value, "voiceId") == page.ViewModel.SelectedOwnVoiceId;
        }

        internal async void OnReloadClick(object a, RoutedEventArgs b)
        {
            await LoadAsync();
        }

        internal async void OnDialogOpened(ContentDialog a, ContentDialogOpenedEventArgs b)
        {
            await LoadAsync();
        }

        internal async Task AnalyzeSourceAsync()
        {
            MaterialUpload upload = new MaterialUpload { owner = this };
            // The main-window materials must still match what this dialog was opened with, or the
            // uploads below would describe a different video.
            if (!MatchesInput())
            {
                throw new InvalidOperationException("主窗口素材已变化，请重新打开设置。"); // "The main-window material changed; open settings again."
            }

            status.Text = "正在解析原片的讲话、动作和商品展示顺序…"; // "Analyzing what the source video says, the actions and product shots..."
            // When a task already exists, only the analysis step is repeated and no materials are
            // uploaded again.
            if (WorkflowId().Length > 0)
            {
                Render(await SendAsync("analyze", new
                {
                    outputSeconds = Revision(),
                    analysisCent = PriceCent("analysisCent")
                }, null).ConfigureAwait(continueOnCapturedContext: true));
                return;
            }

            // The confirmed analysis price is captured before any upload so the later comparison
            // detects a change made while uploading.
            int analysisCent = PriceCent("analysisCent");
            upload.materials = new List<object>();
            status.Text = "正在准备主窗口素材…"; // "Preparing the main-window materials..."
            // Upload order is identity image first, then outfit images, product images and finally
            // the reference video.
            if (page.ViewModel.VideoUsesSpecifiedModel)
            {
                await upload.AddAsync(page.ViewModel.AppearanceImage.Path, "identity", null)
                    .ConfigureAwait(continueOnCapturedContext: true);
            }

            foreach (string item in page.ViewModel.AllImagePaths)
            {
                await upload.AddAsync(item, "outfit", null).ConfigureAwait(continueOnCapturedContext: true);
            }

            foreach (string item2 in page.ViewModel.ProductImagePaths)
            {
                await upload.AddAsync(item2, "product", null).ConfigureAwait(continueOnCapturedContext: true);
            }

            string path = page.ViewModel.Video.Path;
            double seconds = Services.VideoFrames.GetDurationSeconds(path);
            string tail = null;
            try
            {
                // Videos longer than fifteen seconds (with a small tolerance for rounding) are
                // replaced by a reference prepared from the end of the clip; shorter ones are
                // uploaded as they are.
                if (seconds > 15.000001)
                {
                    tail = await LocalVideoEndFrame.PrepareReferenceAsync(
                            path, Path.Combine(AppPaths.JobsDirectory, "talking-preparation"), lifetime.Token)
                        .ConfigureAwait(continueOnCapturedContext: true);
                }

                await upload.AddAsync(tail ?? path, "reference_video", null)
                    .ConfigureAwait(continueOnCapturedContext: true);

                int num = VideoWorkflowInputs.OutputSeconds("remake", seconds, 5, 4);
                // Set before the create request so that a failure after sending leaves the task
                // state marked as unknown rather than absent.
                uncertain = true;
                Render(await client.SendAsync(HttpMethod.Post, "", new
                {
                    kind = "remake",
                    materials = upload.materials,
                    outputSeconds = num,
                    instruction = "",
                    sourceVoice = new
                    {
                        slot = 2,
                        version = 1,
                        mode = UsesOriginalAudio() ? "original" : "custom",
                        inputSignature = inputSignature,
                        title = page.ViewModel.Title
                    },
                    analysisOption = analysisOption ?? "",
                    providerId = Services.Settings.ActiveProviderId,
                    resolution = Services.Settings.DefaultVideoResolution,
                    aspectRatio = page.ViewModel.SelectedAspectRatio ?? "9:16",
                    draftKey = draftKey
                }, lifetime.Token).ConfigureAwait(continueOnCapturedContext: true));
                // The analysis price is read again after creating the task; if it moved, analysis
                // stops here instead of charging a price the user did not confirm.
                if (PriceCent("analysisCent") != analysisCent)
                {
                    throw new InvalidOperationException("分析报价已变化，请重新确认。"); // "Analysis pricing changed; confirm again."
                }

                status.Text = "正在解析原片的讲话、动作和商品展示顺序…"; // "Analyzing what the source video says, the actions and product shots..."
                Render(await SendAsync("analyze", new
                {
                    outputSeconds = Revision(),
                    analysisCent = analysisCent
                }, null).ConfigureAwait(continueOnCapturedContext: true));
            }
            finally
            {
                // Only the prepared reference is deleted; the user's own source video at path is
                // never removed, even when upload or analysis fails.
                if ((tail) is not null &&
                    File.Exists(tail))
                {
                    File.Delete(tail);
                }
            }
        }

        internal async Task ApplyAsync()
        {
            // Applying requires a finished analysis and a ticked confirmation box.
            if (!ReadyToGenerate() || !confirm.IsChecked.GetValueOrDefault())
            {
                throw new InvalidOperationException("请先完成原片解析；自定义音色需试听测时，再确认最终报价。"); // "Finish analyzing the source video first; a custom voice needs a timed preview before the final quote is confirmed."
            }

            // The price and revision are captured before the fetch so they can be compared against
            // what the backend now reports.
            int videoCent = PriceCent("videoCent");
            int revision = Revision();
            JsonElement json = await client.SendAsync(HttpMethod.Get,
                    Uri.EscapeDataString(WorkflowId()), null, lifetime.Token)
                .ConfigureAwait(continueOnCapturedContext: true);
            lifetime.Token.ThrowIfCancellationRequested();
            // The backend copy must carry the same revision and the same video price the user
            // confirmed; on a mismatch the fresh copy is shown and the confirm box is cleared so
            // the user has to review and tick it again.
            if (WorkflowField(json, "revision").GetInt32() != revision ||
                WorkflowText(WorkflowField(json, "quote"), "videoCent") !=
                videoCent.ToString())
            {
                Render(json);
                confirm.IsChecked = false;
                throw new InvalidOperationException("任务或报价已更新，请查看并重新确认。"); // "The task or quote changed; review it again before confirming."
            }

            current = json;
            // The checks are rerun against the refreshed task, since voice settings or analysis
            // may differ from the earlier copy.
            if (!ReadyToGenerate())
            {
                throw new InvalidOperationException("声音设置或解析结果已变化，请重新核对。"); // "The voice settings or analysis result changed; review them again."
            }

            if (!IsSameAccount() || !MatchesInput())
            {
                throw new InvalidOperationException("账号或主窗口素材已变化，请重新打开设置。"); // "The account or the main-window material changed; open settings again."
            }

            // Cancellation is checked once more right before the view model is changed, so a
            // closed dialog never applies a workflow.
            lifetime.Token.ThrowIfCancellationRequested();
            page.ViewModel.ApplyVideoWorkflow(current, UsesOriginalAudio() ? "original" : "native", 0, null);
            dialog.Hide();
        }
    }
}
