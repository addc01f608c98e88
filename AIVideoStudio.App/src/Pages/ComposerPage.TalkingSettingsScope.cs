using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Automation;
using Windows.Graphics;
using Windows.Media.Playback;
using Windows.Storage.Pickers;
using System.Text.Json.Nodes;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private sealed partial class WorkflowDialogScope
    {
        public string login, endpoint;
        public ComposerPage page;
        public TaskCompletionSource returned;
        public ContentDialog dialog;
        public Grid content;
        public bool compact;
        public Grid workspace;
        public StackPanel right, choices;
        public ComboBox choicePicker, voices;
        public Button editSelected;
        public JsonElement current, initialQuote;
        public string inputSignature, confirmationKey;
        public TextBox editor, theme;
        public Dictionary<string, VideoWorkflowRecommendationEdit> recommendationEdits;
        public CancellationTokenSource lifetime;
        public CheckBox confirm;
        public Button analyze;
        public bool available, busy, uncertain, recommendationEditing;
        public List<RadioButton> choiceRadios;
        public List<Button> editButtons;
        public Button measure;
        public TextBlock timing, quoteText, empty, details, status;
        public Button apply, recover;
        public ComboBox history;
        public Button reload, back, listen;
        public string loadedAudio;
        public bool rendering;
        public CloudVideoWorkflowClient client;
        public string draftKey;
        public VideoAnalysisProgress analysisProgress;
        public string analysisOption;
        public MediaPlayer speechPlayer;
        public Func<Task> step1,step2,step3,step4,step5,step6;
        public Func<ComboBoxItem,bool> matchesItem;
        /// <summary>
        /// Compares the identity captured when the dialog opened with the current one: the
        /// subaccount token wins over the account token when it is non-blank, and the
        /// AIVIDEO_CLOUD_BASE_URL environment variable overrides the configured base URL.
        /// </summary>
        public bool SameAccount() => login == (string.IsNullOrWhiteSpace(Services.Settings.CloudSubaccountToken) ? Services.Settings.CloudAccountToken : Services.Settings.CloudSubaccountToken)
                && endpoint == (Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl);
        /// <summary>
        /// Fingerprints the inputs as a SHA-256 hex string over each material path with its size
        /// and last-write time, plus the model choice. A missing file contributes size 0 and time
        /// 0, so deleting or touching any file changes the signature. Null video or appearance
        /// paths count as empty strings.
        /// </summary>
        public string MaterialSignature() => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new
        {
            materials = page.ViewModel.AllImagePaths.Concat(page.ViewModel.ProductImagePaths)
                .Append(page.ViewModel.Video.Path ?? "").Append(page.ViewModel.AppearanceImage.Path ?? "")
                .Select(p => new { path = p, size = File.Exists(p) ? new FileInfo(p).Length : 0L, modified = File.Exists(p) ? File.GetLastWriteTimeUtc(p).Ticks : 0L }),
            modelChoice = page.ViewModel.VideoUsesSpecifiedModel
        }))));
#if false // second copy: the remake settings that are built are the workflow dialog (VideoWorkflowSession) ShowVideoWorkflowAsync opens
        public void OnReturn(object a, RoutedEventArgs b) => returned.TrySetResult();
        public void OnClose(object a, RoutedEventArgs b) => dialog.Hide();
        public void OnXamlRootChanged(XamlRoot sender, XamlRootChangedEventArgs args)
        {
            // Clamps the content to the window: a 1068-wide root gives min(920, 920) = 920. Very
            // small windows never go below 280×240 even if that overflows the dialog.
            content.Width = Math.Max(280, Math.Min(920, sender.Size.Width - 148));
            content.Height = Math.Max(240, Math.Min(640, sender.Size.Height - 220));
            // The layout switches to compact below 760 wide. The early return keeps the grid from
            // being rebuilt on every resize when the mode has not changed.
            bool next = content.Width < 760;
            if (next == compact) return;
            compact = next;
            // Rows and columns are rebuilt from scratch, so the right panel's row and column must
            // be reassigned below after every switch.
            workspace.ColumnDefinitions.Clear(); workspace.RowDefinitions.Clear();
            workspace.ColumnDefinitions.Add(new() { Width = compact ? new(1, GridUnitType.Star) : new(260) });
            if (!compact) workspace.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
            workspace.RowDefinitions.Add(new() { Height = GridLength.Auto }); if (compact) workspace.RowDefinitions.Add(new() { Height = GridLength.Auto });
            Grid.SetColumn(right, compact ? 0 : 1); Grid.SetRow(right, compact ? 1 : 0);
            choices.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
            choicePicker.Visibility = compact ? Visibility.Visible : Visibility.Collapsed;
            editSelected.Visibility = compact ? Visibility.Visible : Visibility.Collapsed;
        }
        public void OnClosed(ContentDialog a, ContentDialogClosedEventArgs __) => returned.TrySetResult();
#endif
        public string WorkflowId() => ComposerPage.WorkflowText(current, "workflowId");
        public int Revision() => ComposerPage.WorkflowField(current, "revision").GetInt32();
        /// <summary>
        /// Falls back to the quote captured at open when the current workflow document carries no
        /// quote object.
        /// </summary>
        public JsonElement Quote() => ComposerPage.WorkflowField(current, "quote").ValueKind == JsonValueKind.Object ? ComposerPage.WorkflowField(current, "quote") : initialQuote;
        /// <summary>
        /// Prices are integer cents: 1999 shows as ¥19.99. A missing or non-integer value shows the
        /// pending-quote text.
        /// </summary>
        public string Price(string key) => WorkflowJsonNumbers.TryGetInt32Safe(ComposerPage.WorkflowField(Quote(), key), out var value)
            ? $"¥{value / 100m:0.00}" : "待报价";
    }

#if false // second copy: the talking replica dialog that is built is GenerateTalkingReplica (ComposerPage.TalkingReplicaDialog.cs)
    private sealed class TargetSwitch
    {
        public string target;
        public ComposerPage.TalkingReplicaDialog owner;
        public async Task ApplyAsync()
        {
            // Pending narration edits are saved before switching target, but only when the
            // workflow does not use the original audio and the text or voice differs from the
            // stored narration. Otherwise they would be lost by the target switch.
            if (!VideoWorkflowSpeech.Original(owner.current) &&
                (owner.editor.Text != WorkflowText(WorkflowField(owner.current, "narration"), "text") ||
                owner.SelectedVoiceId() != WorkflowText(WorkflowField(owner.current, "narration"), "voiceId")))
            {
                var narration = WorkflowField(owner.current, "narration");
                // Starts from every existing narration property, cloned so the values outlive the
                // source document. Only text and, when a voice item is selected, the three voice
                // fields are overwritten.
                var values = narration.EnumerateObject().ToDictionary(property => property.Name, property => (object)property.Value.Clone());
                values["text"] = owner.editor.Text;
                if (owner.voices.SelectedItem is ComboBoxItem { Tag: JsonElement voice })
                {
                    values["voiceId"] = WorkflowText(voice, "voiceId");
                    values["providerId"] = WorkflowText(voice, "providerId");
                    values["voiceKind"] = WorkflowText(voice, "voiceKind");
                }
                owner.current = await owner.SendAsync("", new
                {
                    revision = owner.Revision(),
                    narration = values
                }, HttpMethod.Patch);
                owner.uncertain = false;
            }
            var document = await owner.SendAsync("", new { revision = owner.Revision(), target }, HttpMethod.Patch);
            owner.Render(document);
        }
    }
#endif

    private sealed class MaterialUpload
    {
        public List<object> materials;
        public ComposerPage.TalkingReplicaDialog owner;
        public async Task AddAsync(string path, string role, string sourceId = null)
        {
            // Missing files are skipped silently, so the materials list can be shorter than the
            // paths passed in.
            if (!File.Exists(path)) return;
            var uploaded = await owner.client.UploadAsync(path, role, owner.lifetime.Token, sourceId);
            // Only the role and the returned asset id are kept. The local path is not sent on.
            materials.Add(new { role, assetId = WorkflowText(uploaded, "assetId") });
        }
    }

#if false // second copy: the talking replica dialog that is built is GenerateTalkingReplica (ComposerPage.TalkingReplicaDialog.cs)
    private sealed class WorkflowLoad
    {
        public string id;
        public ComposerPage.TalkingReplicaDialog owner;
        public async Task LoadAsync()
        {
            // The id is escaped because it becomes a path segment relative to the client's base
            // address.
            var document = await owner.client.SendAsync(HttpMethod.Get, Uri.EscapeDataString(id), null, owner.lifetime.Token);
            owner.Render(document);
        }
    }

    private sealed class AnalysisProbe
    {
        public string outcome;
        public bool active;
        public ComposerPage.TalkingReplicaDialog owner;
        public async Task RunAsync()
        {
            owner.status.Text = "离线验证：正在解析原片结构…";
            await Task.Delay(150);
            // Records whether the progress UI was visible and analysis was disabled while the run
            // was in flight. This is sampled after a short delay so the layout has measured the
            // progress control.
            active = owner.AnalysisWaiting() && owner.analysisProgress.ActualWidth > 0 && !owner.analyze.IsEnabled;
            // Failure and cancel outcomes throw after sampling, so the caller's cleanup path is
            // exercised for each of them.
            if (outcome == "failure") throw new IOException("离线模拟解析失败");
            if (outcome == "cancel") throw new OperationCanceledException();
        }
    }
#endif

#if false // second copy: the talking replica dialog that is built is GenerateTalkingReplica (ComposerPage.TalkingReplicaDialog.cs)
    private sealed partial class TalkingReplicaDialog
    {
        private async Task RunTalkingReplicaProbeAsync()
        {
            // The offline self-check runs only when both the probe flag and the environment
            // variable are set. Otherwise the normal load below runs.
            if (OriginalWorkflowProbeEnabled && Environment.GetEnvironmentVariable("AIVIDEO_TALKING_REPLICA_PROBE") == "1")
            {
                string directory = Path.Combine(AppPaths.RootDirectory, "talking-replica-probe");
                Directory.CreateDirectory(directory);
                try
                {
                    if (Environment.GetEnvironmentVariable("AIVIDEO_TALKING_REPLICA_PROGRESS_PROBE") == "1")
                    {
                        var results = new List<object>();
                        // Progress must be in its cleared state before any run, and again after
                        // each outcome, including the failure and cancel ones.
                        if (!AnalysisIdle()) throw new InvalidOperationException("解析前不应显示进度");
                        foreach (var outcome in new[] { "success", "failure", "cancel" })
                        {
                            var probe = new AnalysisProbe { owner = this, outcome = outcome, active = false };
                            await RunAnalysisAsync(probe.RunAsync);
                            results.Add(new
                            {
                                outcome = probe.outcome,
                                active = probe.active,
                                completed = AnalysisIdle()
                            });
                            if (!probe.active || !AnalysisIdle())
                            {
                                throw new InvalidOperationException("复刻解析进度状态异常：" + probe.outcome);
                            }
                        }
                        // The evidence is written only after all three outcomes passed. Any check
                        // that fails throws and lands in error.txt instead.
                        await File.WriteAllTextAsync(Path.Combine(directory, "progress-evidence.json"), JsonSerializer.Serialize(new { progressShown = true, progressCleared = true, outcomes = results }));
                        dialog.Hide();
                        return;
                    }

                    using (var fixture = JsonDocument.Parse(await File.ReadAllTextAsync(Path.Combine(AppPaths.RootDirectory, "workflow-ui-fixture.json"))))
                    {
                        // The fixture is copied into a mutable node so constraints can be
                        // rewritten for the original-audio case and then for the custom case.
                        var node = JsonNode.Parse(fixture.RootElement.GetRawText())!;
                        node["constraints"]["clientInputSignature"] = inputSignature;
                        node["constraints"]["talkingReplicaVersion"] = 1;
                        node["constraints"]["audioSource"] = "original";
                        // The original-audio case has no timing policy. The custom case below adds
                        // it back as reference_limit_v1.
                        node["constraints"].AsObject().Remove("talkingTimingPolicy");
                        node["narration"] = new JsonObject();
                        node["executionPlan"] = new JsonObject();
                        available = true;
                        Render(JsonSerializer.SerializeToElement(node));
                        // Each state is confirmed and refreshed, then given a short delay so
                        // bindings settle before the controls are inspected.
                        confirm.IsChecked = true;
                        Refresh();
                        await Task.Delay(100);
                        if (Environment.GetEnvironmentVariable("AIVIDEO_TALKING_MATERIALS_PROBE") == "1")
                        {
                            materialPreview.IsExpanded = true;
                            await page.CaptureTalkingMaterialsProbeAsync(content, referencePreview);
                        }
                        var originalState = new
                        {
                            applyEnabled = apply.IsEnabled,
                            customVisible = right.Visibility == Visibility.Visible,
                            voiceCount = voices.Items.Count,
                            sourceIndex = source.SelectedIndex,
                            quote = quoteText.Text,
                            transcriptExpanded = transcriptPanel.IsExpanded,
                            transcript = transcript.Text
                        };
                        // With original audio, apply must be possible without the custom panel or
                        // any voices.
                        if (!originalState.applyEnabled || originalState.customVisible || originalState.voiceCount != 0)
                        {
                            throw new InvalidOperationException("原音频不应要求音色或测时");
                        }
                        var voice = JsonSerializer.SerializeToElement(new
                        {
                            providerId = "qwen",
                            voiceKind = "cloned",
                            voiceId = "offline-owned-voice"
                        });
                        // The test voice is added directly to the picker so the custom state has a
                        // selectable voice without any network call.
                        voices.Items.Add(new ComboBoxItem
                        {
                            Content = "已保存的测试音色",
                            Tag = voice
                        });
                        node["constraints"]["audioSource"] = "custom";
                        node["constraints"]["talkingTimingPolicy"] = "reference_limit_v1";
                        node["narration"] = new JsonObject
                        {
                            ["text"] = "客户修改的商品介绍",
                            ["voiceId"] = "offline-owned-voice"
                        };
                        Render(JsonSerializer.SerializeToElement(node));
                        confirm.IsChecked = true;
                        Refresh();
                        await Task.Delay(100);
                        if (!apply.IsEnabled || right.Visibility != Visibility.Visible || !editor.IsEnabled)
                        {
                            throw new InvalidOperationException("自定义文案与音色未正确启用");
                        }
                        // Scans the whole dialog for leftover creative-plan controls, matched by
                        // header or label text.
                        bool choicesRemain = WorkflowElements(content).OfType<Control>().Any(x =>
                            x is TextBox { Header: var header } && (header?.ToString()?.Contains("主题") ?? false) ||
                            x is Button { Content: var label } && (label?.ToString()?.Contains("三套") ?? false));
                        if (choicesRemain)
                        {
                            throw new InvalidOperationException("复刻讲解残留创作方案控件");
                        }
                        await page.CaptureTalkingEditorProbeAsync(dialog, content, EditorProbeSnapshot, EditNarrationForProbe);
                        // The editor probe edits the text, so apply must end up disabled. Stale
                        // timing must not be applied to the changed narration.
                        if (apply.IsEnabled)
                        {
                            throw new InvalidOperationException("修改文案后必须使旧测时失效");
                        }
                        await File.WriteAllTextAsync(Path.Combine(directory, "evidence.json"), JsonSerializer.Serialize(new { analyzed = true, narration = true, original = originalState, editorInvalidated = !apply.IsEnabled, choicesHidden = !choicesRemain }));
                    }
                }
                catch (Exception exception)
                {
                    // Any failure is written out as error.txt and the dialog is closed, so an
                    // unattended run always ends.
                    await File.WriteAllTextAsync(Path.Combine(directory, "error.txt"), exception.ToString());
                    dialog.Hide();
                }
                return;
            }
            await RunAsync(LoadCapabilitiesAsync);
        }
    }
#endif
}
