/*
 * Drives the original-workflow panel of the composer page from a JSON workflow snapshot held in
 * `current`. LoadWorkflow rebuilds the plan cards, status text, result links and preview from that
 * snapshot, while ResetDraft discards it after the user changes inputs. EditChoiceAsync borrows
 * the shared dialog to edit a plan and then re-renders through LoadWorkflow. RunAsync wraps server
 * operations with a busy gate and account checks. SendAsync sets `needsRecovery` before each
 * request, LoadWorkflow clears it, and RunAsync's cleanup reacts to whatever value remains.
 */
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
namespace AIVideoStudio.App.Pages;
public sealed partial class ComposerPage : Page
{
    private sealed partial class VideoWorkflowSession
    {
        /// <summary>
        /// Returns early while `rendering` is true, so control changes made by LoadWorkflow or
        /// RunAsync during re-rendering do not discard the loaded workflow.
        /// </summary>
        internal void ResetDraft()
        {
            if (rendering) return;
            draftDirty = true;
            // A fresh 32-digit hex GUID without dashes marks this draft as distinct from any
            // earlier one.
            draftKey = Guid.NewGuid().ToString("N");
            // The default JsonElement has ValueKind Undefined, so every later WorkflowField and
            // WorkflowText lookup sees no workflow.
            current = default;
            editedRecommendations.Clear();
            materials.Clear();
            // Rebuilds materials from the user's supplements only, dropping any materials that
            // came from a loaded snapshot.
            materials.AddRange(supplements);
            recommendationEmpty.Visibility = Visibility.Visible;
            choices.Children.Clear();
            suggestionPanel.Visibility = generate.Visibility = audioMode.Visibility = voiceChoice.Visibility = audioHint.Visibility = Visibility.Collapsed;
            resultLinks.Children.Clear();
            status.Text = "素材与玩法已更新，点击分析获取新的建议。";
            resultMedia.Pause();
            resultMedia.Source = null;
            // Clearing the key makes LoadWorkflow treat the next non-empty preview URL as new and
            // reload the player.
            resultPreviewKey = "";
            resultPreview.Visibility = Visibility.Collapsed;
            RefreshQuote();
            RefreshCommands();
        }

        /// <summary>
        /// Overlays a stored user edit onto a plan by its Id. The `with` expression keeps the Id
        /// and all other members and replaces only the five text fields. If there is no edit, or
        /// HasContent is false, the server's plan is returned unchanged.
        /// </summary>
        internal VideoWorkflowChoice ApplyEdit(VideoWorkflowChoice choice)
        {
            if (!editedRecommendations.TryGetValue(choice.Id, out var edit) || !edit.HasContent) return choice;
            return choice with { Title = edit.Title, Summary = edit.Summary, Scene = edit.Scene, Action = edit.Action, Script = edit.Script };
        }

        internal async Task EditChoiceAsync(VideoWorkflowChoice sourceChoice)
        {
            // Refuses to open while an operation runs, an unconfirmed result awaits refresh,
            // another editor is open, or the snapshot does not allow choosing a plan.
            if (working || needsRecovery || editorOpen || !VideoWorkflowPresentation.CanSelect(current)) return;
            // Starts from the edited version, so reopening the editor shows earlier edits. The
            // saved edit is still keyed by the source Id.
            var choice = ApplyEdit(sourceChoice);
            (string Label, string Text, int MaxLength)[] fields =
            [
                ("方案标题", choice.Title, 80),
                ("方案简介", choice.Summary, 600),
                ("拍摄场景", choice.Scene, 3000),
                ("动作与镜头", choice.Action, 3000),
                ("完整脚本", choice.Script, 30000)
            ];
            var boxes = fields.Select(field => new TextBox
            {
                Header = field.Label,
                MaxLength = field.MaxLength,
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = field.Label is "方案简介" or "拍摄场景" or "动作与镜头" or "完整脚本",
                MinHeight = field.Label == "方案标题" ? 40 : 78,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Text = field.Text
            }).ToArray();
            var panel = new StackPanel { Spacing = 10 };
            foreach (var box in boxes) panel.Children.Add(box);
            var saveEdit = new Button { Content = "保存方案", MinHeight = 40, HorizontalAlignment = HorizontalAlignment.Stretch };
            panel.Children.Add(saveEdit);
            // Continuations run asynchronously, so the code after `await completed.Task` does not
            // run inline inside the Click or Closing handler that resolves it.
            var completed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            saveEdit.Click += (_, _) => completed.TrySetResult(true);
            foreach (var box in boxes) box.TextChanged += (_, _) => UpdateSaveState();
            UpdateSaveState();
            // The dialog is shared, so its title, close text and content are captured here and
            // restored in the finally block, whether the edit is saved or cancelled.
            var savedTitle = dialog.Title;
            var savedCloseText = dialog.CloseButtonText;
            var savedContent = dialog.Content;
            editorOpen = true;
            bool saved;
            try
            {
                dialog.Title = "编辑方案：" + choice.Title;
                dialog.CloseButtonText = "取消";
                // While the editor is open, every close attempt on the dialog, including the
                // Cancel button, is cancelled and resolves the edit as not saved.
                dialog.Closing += CancelEdit;
                dialog.Content = new ScrollViewer { Content = panel, MaxHeight = workflowContent.MaxHeight };
                saved = await completed.Task;
            }
            finally
            {
                dialog.Closing -= CancelEdit;
                dialog.Content = savedContent;
                dialog.Title = savedTitle;
                dialog.CloseButtonText = savedCloseText;
                editorOpen = false;
            }
            // Drops the edit if it was cancelled or if the signed-in account changed while the
            // editor was open.
            if (!saved || !IsSameAccount()) return;
            var edit = new VideoWorkflowRecommendationEdit(sourceChoice.Id, boxes[0].Text.Trim(), boxes[1].Text.Trim(), boxes[2].Text.Trim(), boxes[3].Text.Trim(), boxes[4].Text.Trim());
            // When HasContent is false nothing is stored, and any earlier edit for this plan stays
            // in place.
            if (!edit.HasContent) return;
            editedRecommendations[sourceChoice.Id] = edit;
            // Re-renders the unchanged snapshot with the audio choice preserved. Because the
            // workflow id and review hash match, LoadWorkflow keeps the edit that was just stored.
            LoadWorkflow(current, true);
            status.Text = "方案已保存到当前原创任务。";

            void UpdateSaveState() => saveEdit.IsEnabled = boxes.Any(box => box.Text.Trim().Length > 0);

            void CancelEdit(ContentDialog sender, ContentDialogClosingEventArgs args)
            {
                args.Cancel = true;
                completed.TrySetResult(false);
            }
        }

        /// <summary>
        /// Both comparisons run before `current` is replaced. Stored edits survive a reload only
        /// when the workflow id and the review's resultSha256 are both unchanged; for example,
        /// refreshing the same workflow after a new review clears them.
        /// </summary>
        internal void LoadWorkflow(JsonElement value, bool preserveAudioMode = false)
        {
            var workflowChanged = WorkflowId() != WorkflowText(value, "workflowId");
            var reviewChanged = WorkflowText(WorkflowField(current, "review"), "resultSha256") != WorkflowText(WorkflowField(value, "review"), "resultSha256");
            rendering = true;
            current = value;
            draftDirty = false;
            needsRecovery = false;
            if (workflowChanged || reviewChanged) editedRecommendations.Clear();
            // The theme is overwritten only for a different workflow, so text the user typed
            // survives a refresh of the same one.
            if (workflowChanged) theme.Text = WorkflowText(WorkflowField(value, "constraints"), "creationTheme");
            var duration = WorkflowField(value, "durationSeconds");
            if (duration.ValueKind == JsonValueKind.Number && duration.TryGetInt32(out var seconds))
            {
                // Maps 5, 10 and 15 to indexes 0, 1 and 2. Any other length, for example 8, gives
                // -1, which clears the selection and leaves the placeholder showing the stored
                // seconds.
                secondsChoice.SelectedIndex = Array.IndexOf(new[] { 5, 10, 15 }, seconds);
                secondsChoice.PlaceholderText = $"已有任务：{seconds} 秒";
            }
            // An unknown or missing mode yields -1, which Math.Max clamps to the first mode.
            mode.SelectedIndex = Math.Max(0, Array.IndexOf(WorkflowModes, WorkflowText(value, "mode")));
            materials.Clear();
            var savedMaterials = WorkflowField(value, "materials");
            if (savedMaterials.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in savedMaterials.EnumerateArray())
                    materials.Add(new WorkflowMaterial(WorkflowText(item, "role"), WorkflowText(item, "sourceJobId"), WorkflowText(item, "url"), WorkflowText(item, "assetId"), null, null));
            }
            // In background mode, the snapshot's first background material is copied into the
            // supplements once, so a later ResetDraft keeps it.
            if (WorkflowText(value, "mode") == "background" && !supplements.Any(x => x.Role == "background"))
            {
                var background = materials.FirstOrDefault(x => x.Role == "background");
                if (background != null) supplements.Add(background);
            }
            choices.Children.Clear();
            var options = VideoWorkflowPresentation.GetChoices(value);
            suggestionPanel.Visibility = generate.Visibility = options.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            var selectedId = WorkflowText(value, "selectedRecommendationId");
            // Audio indexes used here are 2 native, 1 narration and 0 for anything else. Native
            // audio always forces 2; otherwise, with `preserveAudioMode` set, the user's selection
            // is left alone.
            if (UsesNativeAudio())
            {
                audioMode.SelectedIndex = 2;
            }
            else if (!preserveAudioMode)
            {
                var deliveredAudio = WorkflowText(WorkflowField(value, "delivery"), "audioMode");
                if (!string.IsNullOrEmpty(deliveredAudio))
                {
                    audioMode.SelectedIndex = deliveredAudio == "native" ? 2 : deliveredAudio == "narration" ? 1 : 0;
                }
                else if (SelectedMode() == "remake" || WorkflowField(value, "planSchemaVersion").ValueKind != JsonValueKind.Number || WorkflowField(value, "planSchemaVersion").GetInt32() != 2)
                {
                    audioMode.SelectedIndex = 0;
                }
            }
            recommendationEmpty.Visibility = options.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            // Cards display the edited text, but the handlers capture the original choice, so
            // editing stays keyed by the server Id and ApplyEdit re-applies the overlay.
            foreach (var choice in options)
            {
                var shown = ApplyEdit(choice);
                var card = new StackPanel { Spacing = 4 };
                card.Children.Add(WrappedText(DisplayText(shown.Title)));
                card.Children.Add(WrappedText(DisplayText(shown.Summary)));
                var details = string.Join(" · ", new[] { shown.Scene, shown.Action }.Where(x => x.Length > 0));
                if (details.Length > 0) card.Children.Add(WrappedText(DisplayText(details)));
                var edit = new Button { Content = "编辑方案", HorizontalAlignment = HorizontalAlignment.Left };
                edit.Click += async (_, _) => await EditChoiceAsync(choice);
                card.Children.Add(edit);
                var option = new RadioButton
                {
                    Content = card,
                    Tag = choice.Id,
                    GroupName = "WorkflowRecommendation",
                    IsChecked = choice.Id == selectedId,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    IsEnabled = !working
                };
                option.Checked += async (_, _) => await SelectChoiceAsync(choice);
                choices.Children.Add(option);
            }
            var selected = options.FirstOrDefault(x => x.Id == selectedId);
            var shownSelected = selected == null ? null : ApplyEdit(selected);
            shootingSummary.Text = shownSelected != null ? shownSelected.Script : "选择方案后查看完整拍法。";
            // For version-2 plans with a selection, the summary becomes the non-blank scene,
            // action and script lines. Timeline rows such as "0–5 秒：…" are appended only when the
            // selected plan has no user edit.
            if (selectedId.Length > 0 && WorkflowJsonNumbers.TryGetInt32Safe(WorkflowField(value, "planSchemaVersion"), out var schemaVersion) && schemaVersion == 2)
            {
                var timeline = WorkflowField(value, "timeline");
                shootingSummary.Text = string.Join("\n", new[] { shownSelected?.Scene, shownSelected?.Action, shownSelected?.Script }.Where(x => !string.IsNullOrWhiteSpace(x)));
                if (timeline.ValueKind == JsonValueKind.Array && !editedRecommendations.ContainsKey(selectedId))
                {
                    shootingSummary.Text += "\n" + string.Join("\n", timeline.EnumerateArray().Select(x => $"{WorkflowText(x, "startSeconds")}–{WorkflowText(x, "endSeconds")} 秒：{WorkflowText(x, "description")}"));
                }
            }
            var uncertainties = WorkflowField(value, "uncertainties");
            if (uncertainties.ValueKind == JsonValueKind.Array && uncertainties.GetArrayLength() > 0)
            {
                shootingSummary.Text += "\n需要核对：" + string.Join("；", uncertainties.EnumerateArray().Select(x => x.ToString()));
            }
            // DisplayText is applied once to the fully assembled summary, uncertainties included.
            shootingSummary.Text = DisplayText(shootingSummary.Text);
            var narration = WorkflowField(value, "narration");
            audioHint.Text = voiceChoice.Items.Count > 0
                ? $"建议讲解：{DisplayText(WorkflowText(narration, "text"))}\n沿用已选主播音色 · 语速 1.2\n配音 {PriceText("audioCent")} / 条；口播随视频生成，旁白在成片后添加。"
                : audioUnavailable;
            // Status is built in order: state text, then review issues. An analysis failure
            // replaces everything so far, and later notes are appended after it.
            status.Text = WorkflowState(WorkflowText(value, "state"));
            var issues = WorkflowField(WorkflowField(value, "review"), "issues");
            if (issues.ValueKind == JsonValueKind.Array && issues.GetArrayLength() > 0)
            {
                status.Text += "\n" + string.Join("；", issues.EnumerateArray().Select(x => x.ToString()));
            }
            if (VideoWorkflowPresentation.IsAnalysisFailure(value))
            {
                status.Text = VideoWorkflowPresentation.AnalysisFailureText(value);
            }
            if (!VideoWorkflowPresentation.CanSelect(value) && options.Count > 0 && WorkflowText(WorkflowField(value, "video"), "state") == "not_started")
            {
                status.Text += "\n正在核对费用，请刷新进度后生成。";
            }
            if (options.Count > 0 && selectedId.Length == 0)
            {
                status.Text += "\n在右侧选择一套方案后继续生成。";
            }
            var deliveryMessage = WorkflowText(WorkflowField(value, "delivery"), "message");
            if (!string.IsNullOrEmpty(deliveryMessage)) status.Text += "\n" + deliveryMessage;
            resultLinks.Children.Clear();
            // Each stage with an absolute http or https resultUrl gets a link, and each link
            // captures its own stage and workflow id. Failed, blocked or adjustment-required
            // stages append their reason and message.
            foreach (var stage in new[] { "video", "audio", "composition" })
            {
                var result = WorkflowField(value, stage);
                if (Uri.TryCreate(WorkflowText(result, "resultUrl"), UriKind.Absolute, out var uri) && uri.Scheme is "https" or "http")
                {
                    var resultId = WorkflowText(value, "workflowId");
                    var link = new HyperlinkButton { Content = stage == "video" ? "打开本地生成视频" : stage == "audio" ? "打开本地旁白" : "打开本地完整成片" };
                    link.Click += async (_, _) => await OpenResultAsync(resultId, stage, uri);
                    resultLinks.Children.Add(link);
                }
                if (WorkflowText(result, "state") is "failed" or "blocked" or "adjustment_required")
                {
                    status.Text += "\n" + WorkflowText(result, "reason") + WorkflowText(result, "message");
                }
            }
            var compositionDone = WorkflowText(WorkflowField(value, "composition"), "state") == "succeeded";
            // The preview prefers a succeeded composition, then a succeeded video, otherwise an
            // empty key.
            var previewUrl = compositionDone
                ? WorkflowText(WorkflowField(value, "composition"), "resultUrl")
                : WorkflowText(WorkflowField(value, "video"), "state") == "succeeded" ? WorkflowText(WorkflowField(value, "video"), "resultUrl") : "";
            // The player is reloaded only when the preview URL changes, so re-rendering the same
            // snapshot does not restart playback. It plays the local file for that stage; if the
            // file is absent, Source stays null and the preview is hidden.
            if (previewUrl != resultPreviewKey)
            {
                resultMedia.Pause();
                resultMedia.Source = null;
                resultPreviewKey = previewUrl;
                var previewStage = compositionDone ? "composition" : "video";
                var previewPath = LocalResultPath(WorkflowText(value, "workflowId"), previewStage);
                if (File.Exists(previewPath)) resultMedia.Source = MediaSource.CreateFromUri(FileUri(previewPath));
            }
            resultPreview.Visibility = resultMedia.Source == null ? Visibility.Collapsed : Visibility.Visible;
            rendering = false;
            RefreshQuote();
            RefreshCommands();
        }

        /// <summary>
        /// Runs one operation at a time and checks the account before and after it. Plan options
        /// are disabled for the duration of the operation.
        /// </summary>
        internal async Task RunAsync(Func<Task> operation)
        {
            if (working) return;
            if (!IsSameAccount())
            {
                status.Text = "账号已切换，请重新打开窗口。";
                return;
            }
            working = true;
            RefreshCommands();
            foreach (var option in choices.Children.OfType<RadioButton>()) option.IsEnabled = false;
            try
            {
                await operation();
                if (!IsSameAccount())
                {
                    // After an account switch, the old snapshot and its cards are dropped so
                    // nothing from the previous account stays actionable.
                    current = default;
                    choices.Children.Clear();
                    resultLinks.Children.Clear();
                    status.Text = "账号已切换，请重新打开窗口。";
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation caused by the page's lifetime token is silent. Any other
                // cancellation, such as an HTTP timeout, is reported as a timeout that needs a
                // progress refresh.
                if (!lifetime.IsCancellationRequested) status.Text = "请求超时，请刷新进度核对结果，避免重复生成。";
            }
            catch (Exception error)
            {
                status.Text = error is HttpRequestException ? "连接未完成，请刷新进度核对结果。" : error.Message;
            }
            finally
            {
                // `needsRecovery` is still true here when SendAsync was reached but no
                // LoadWorkflow followed. The radio buttons are reset to the snapshot's selected
                // id, with `rendering` set around the change, so an unconfirmed choice is not left
                // checked.
                if (needsRecovery)
                {
                    status.Text += "\n本次操作结果尚未确认，请先刷新进度。";
                    rendering = true;
                    foreach (var option in choices.Children.OfType<RadioButton>())
                        option.IsChecked = option.Tag as string == WorkflowText(current, "selectedRecommendationId");
                    rendering = false;
                }
                working = false;
                RefreshCommands();
                // Options are re-enabled only when no result is pending confirmation and the
                // snapshot allows selection.
                foreach (var option in choices.Children.OfType<RadioButton>())
                    option.IsEnabled = !needsRecovery && VideoWorkflowPresentation.CanSelect(current);
            }
        }

        /// <summary>
        /// Sets `needsRecovery` before the request, so any failure or cancellation leaves it set
        /// for RunAsync; only LoadWorkflow here clears it. The path is the escaped workflow id,
        /// plus "/stage" when a stage is given: id "a b" with stage "video" gives "a%20b/video".
        /// POST is the default, and the request is cancelled with the page's lifetime token.
        /// </summary>
        internal async Task<JsonElement> SendAsync(string stage, object body, HttpMethod? method = null)
        {
            needsRecovery = true;
            return await client.SendAsync(method ?? HttpMethod.Post, Uri.EscapeDataString(WorkflowId()) + (stage.Length > 0 ? "/" + stage : ""), body, lifetime.Token);
        }

        /// <summary>
        /// Reads an integer price field from the current quote. A missing value, a non-numeric
        /// value, or one outside int range throws InvalidOperationException. Inside RunAsync, that
        /// exception's message becomes the status text.
        /// </summary>
        internal int QuoteValue(string key)
        {
            var field = WorkflowField(CurrentQuote(), key);
            if (field.ValueKind != JsonValueKind.Number || !field.TryGetInt32(out var amount))
                throw new InvalidOperationException("报价尚未准备好，请稍后再试。");
            return amount;
        }
    }
}
