/*
 * Event handlers of the long-video narration dialog's DialogState, plus VoiceListState, which
 * turns a cloud voice list into combo-box items. Every async handler runs its work through jxg.
 * Costly actions are first passed to confirm; OnConfirmClick then takes whatever is in
 * pendingConfirmation, clears it and runs it through jxg. Closing the dialog cancels its lifetime,
 * writes the script, voice and lines back to the project, and invalidates narration audio that no
 * longer matches the script or voice. Opening the dialog loads voices and calls jxl when the
 * project has no voice yet.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Json;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Converters;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Resources;
using Windows.Graphics;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace AIVideoStudio.App.Pages;

// Long-video analysis, narration workspace, music, and production actions.
public partial class ComposerPage
{
    private sealed partial class DialogState
    {
        internal async Task PickLocalBgmAsync()
        {
            PickedFiles picked = await FilePickerHelpers.PickAudioCheckedAsync(App.MainWindowHandle);
            // A pick with problems but no usable file only reports the problems; cancelling with
            // nothing chosen returns silently.
            if (picked.Paths.Count == 0)
            {
                if (picked.Problems.Count > 0)
                {
                    bgmStatus.Text = string.Join(" ", picked.Problems);
                }
                return;
            }
            // Falls back to the shared jobs directory when no analysis directory is set, and the
            // same fixed file name is used for every pick.
            string directory = string.IsNullOrWhiteSpace(analysisDirectory) ? AppPaths.JobsDirectory : analysisDirectory;
            Directory.CreateDirectory(directory);
            string target = Path.Combine(directory, "bgm-user.wav");
            // The target length is the sum of FinalSeconds across narration segments, e.g. 12.5 +
            // 30 = 42.5; a total of zero passes null to jxn instead of a length.
            double totalSeconds = BuildLongVideoNarrationSegments(project).Sum(segment => segment.FinalSeconds);
            await jxn(picked.Paths[0], target, totalSeconds > 0 ? totalSeconds : default(double?));
            // Volume is clamped to 0..1 before it is stored with the new path.
            project.SetBgm(target, Math.Clamp(bgmVolume.Value, 0, 1), "已选择本地 BGM");
            bgmStatus.Text = "已选择本地 BGM，并按成片时长循环/裁剪。";
        }

        internal void OnScriptChanged(object sender, TextChangedEventArgs e)
        {
            jxf();
        }

        internal void OnVoiceChanged(object sender, SelectionChangedEventArgs e)
        {
            jxf();
        }

        internal void OnClearScriptClick(object sender, RoutedEventArgs e)
        {
            script.Text = "";
            // Clearing also drops linesJson, so closing the dialog writes no stale lines back to
            // the project.
            linesJson = null;
            jxf();
        }

        internal void OnWriteScriptClick(object sender, RoutedEventArgs e)
        {
            // Ignored while another action runs; otherwise the message warns about overwriting
            // only when the editor holds non-blank text.
            if (busy)
            {
                return;
            }
            string message = script.Text.Trim().Length > 0
                ? "生成新文案会覆盖编辑器里的内容，并按后台分析线路计费。继续？"
                : "会调用一次分析模型，按原片口播节奏写文案，并按后台分析线路计费。继续？";
            confirm(message, jxk);
        }

        internal async void OnLoadVoicesClick(object sender, RoutedEventArgs e)
        {
            await jxg(async () => await jxj((voices.SelectedItem as ComboBoxItem)?.Tag as string));
        }

        internal async void OnPrepareVoiceClick(object sender, RoutedEventArgs e)
        {
            await jxg(jxl);
        }

        internal async void OnGenerateAudioClick(object sender, RoutedEventArgs e)
        {
            var request = new NarrationRequest { dialog = this };
            if (busy)
            {
                return;
            }
            request.text = script.Text.Trim();
            if (request.text.Length == 0)
            {
                status.Text = "请先写或生成口播文案。";
                return;
            }
            if ((voices.SelectedItem as ComboBoxItem)?.Tag is not string voiceId)
            {
                status.Text = "请先选择音色。";
                return;
            }
            request.voiceId = voiceId;
            request.label = (voices.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
            // Speed is clamped to 0.8..1.6, e.g. 2.0 becomes 1.6, and a NaN or infinite slider
            // value falls back to 1.1.
            request.speechSpeed = double.IsFinite(speed.Value) ? Math.Clamp(speed.Value, 0.8, 1.6) : 1.1;
            // The quote is fetched inside jxg, and synthesis starts only after the user confirms
            // the quoted price.
            await jxg(request.ConfirmQuoteAsync);
        }

        internal async void OnConfirmClick(object sender, RoutedEventArgs e)
        {
            // The pending action is taken and cleared before it runs, so a second click cannot run
            // it twice.
            Func<Task>? action = pendingConfirmation;
            pendingConfirmation = null;
            confirmPanel.Visibility = Visibility.Collapsed;
            jxf();
            if (action != null)
            {
                await jxg(action);
            }
        }

        internal void OnCancelConfirmClick(object sender, RoutedEventArgs e)
        {
            jxi();
            status.Text = "已取消。";
        }

        internal void OnPlayAudioClick(object sender, RoutedEventArgs e)
        {
            // Plays only an audio file that still exists on disk; a missing path does nothing.
            if (localAudio == null || !File.Exists(localAudio))
            {
                return;
            }
            player.Source = MediaSource.CreateFromUri(new Uri(localAudio));
            player.Play();
        }

        internal async void OnGenerateBgmClick(object sender, RoutedEventArgs e)
        {
            await jxg(jxo);
        }

        internal async void OnPickBgmClick(object sender, RoutedEventArgs e)
        {
            await jxg(PickLocalBgmAsync);
        }

        internal void OnClearBgmClick(object sender, RoutedEventArgs e)
        {
            project.ClearBgm();
            bgmStatus.Text = "未设置 BGM";
            jxf();
        }

        internal void OnBgmVolumeChanged(object sender, RangeBaseValueChangedEventArgs args)
        {
            // Changes arriving before bgmVolumeReady is set are ignored; after that only the
            // volume is updated, and the existing path and status are kept.
            if (!bgmVolumeReady)
            {
                return;
            }
            project.SetBgm(project.BgmPath, Math.Clamp(args.NewValue, 0, 1), project.BgmStatus);
        }

        internal void OnDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
        {
            closed = true;
            // Cancelling the lifetime stops any request still running for this dialog.
            lifetime.Cancel();
            if ((voices.SelectedItem as ComboBoxItem)?.Tag is string voiceId)
            {
                project.NarrationVoiceId = voiceId;
                project.NarrationVoiceLabel = (voices.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
            }
            project.NarrationText = script.Text;
            // linesJson is written only when set, so a value already in the project survives a
            // close without new lines.
            if (linesJson != null)
            {
                project.NarrationLinesJson = linesJson;
            }
            string selectedVoice = (voices.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
            // A voice change counts only when a voice is selected and the audio has a recorded
            // voice; e.g. audio made with voice A while B is selected counts as changed.
            bool voiceChanged = selectedVoice.Length > 0 && audioVoiceId != null && selectedVoice != audioVoiceId;
            // Existing audio is invalidated when the trimmed script differs from the text it was
            // made from, or when the voice changed.
            if (project.HasNarration && (audioText != script.Text.Trim() || voiceChanged))
            {
                project.InvalidateNarrationAudio("文案或音色已修改，请重新生成配音");
            }
            project.SaveGenerationState();
            // Errors from tearing down the player are swallowed so they cannot break closing.
            try
            {
                player.Pause();
                player.Source = null;
            }
            catch
            {
            }
        }

        internal async void OnDialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            await jxg(async () =>
            {
                // Voices load with no preferred id, and jxl runs only when the project has no
                // saved voice.
                await jxj(null);
                if (string.IsNullOrWhiteSpace(project.NarrationVoiceId))
                {
                    await jxl();
                }
            });
        }
    }

    private sealed class VoiceListState
    {
        /// <summary>
        /// Ids already added across calls, so merging several voice lists never repeats an id.
        /// </summary>
        public HashSet<string> seen = null!;
        public List<ComboBoxItem> items = null!;
        public string? selected;

        internal void AddVoices(JsonElement document)
        {
            // Anything other than an array under items adds nothing.
            JsonElement list = WorkflowField(document, "items");
            if (list.ValueKind != JsonValueKind.Array)
            {
                return;
            }
            foreach (JsonElement voice in list.EnumerateArray())
            {
                string voiceId = WorkflowText(voice, "voiceId");
                // Entries without an id, or with an id already seen, are skipped.
                if (voiceId.Length == 0 || !seen.Add(voiceId))
                {
                    continue;
                }
                string state = WorkflowText(voice, "state");
                // A missing state counts as usable, and any state other than ready is skipped.
                if (state.Length > 0 && state != "ready")
                {
                    continue;
                }
                string label = WorkflowText(voice, "label");
                if (label.Length == 0)
                {
                    // Without a label, the first 16 characters of the id are shown; an id shorter
                    // than 16 is shown whole.
                    label = voiceId.Substring(0, Math.Min(16, voiceId.Length));
                }
                items.Add(new ComboBoxItem { Content = label, Tag = voiceId });
            }
        }

        internal bool IsSelected(ComboBoxItem item)
        {
            // Only string tags equal to selected match, so a null selected matches no item.
            return item.Tag is string voiceId && voiceId == selected;
        }
    }
}
