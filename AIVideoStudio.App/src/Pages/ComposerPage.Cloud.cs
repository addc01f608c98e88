/*
 * Nested helpers for the composer's cloud dialogs. NarrationRequest carries the script, voice,
 * label and speed gathered for narration. It fetches a quote for the long-video narration model
 * and, only on a positive cent amount, asks its dialog to confirm before the synthesize callback
 * runs. AccessorySession snapshots the account token, shooting settings and cloud base URL when a
 * picker opens, so EnsureCurrent can abort late async work once any of them changes.
 */
using System;
using System.Text.Json;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

// Cloud account checks and narration pricing.
public partial class ComposerPage
{
    private sealed class NarrationRequest
    {
        public string text = "";
        public string voiceId = "";
        public string label = "";
        public double speechSpeed;
        public DialogState dialog = null!;

        internal async Task ConfirmQuoteAsync()
        {
            JsonElement quote = await dialog.client.GetNarrationQuoteAsync(LongVideoNarrationModel, dialog.lifetime.Token);
            JsonElement audioCent = WorkflowField(quote, "audioCent");
            // A missing or non-numeric audioCent becomes 0, so it lands in the error below instead
            // of being shown as a free price.
            int cent = audioCent.ValueKind == JsonValueKind.Number ? audioCent.GetInt32() : 0;
            if (cent <= 0)
            {
                throw new InvalidOperationException("云端没有返回配音报价，请稍后重试。");
            }
            // Cents are shown as yuan by decimal division, e.g. 250 becomes 2.50; synthesis runs
            // only once the user confirms, and the quoted cent amount is passed along.
            dialog.confirm(
                $"整条口播一次合成（高自然度 Qwen Plus），按 Qwen 配音按次计费：¥{cent / 100m:0.00}。" + " 合成后按最终成片时长裁剪；分段改动后需要重新生成。继续？",
                () => dialog.synthesize(text, voiceId, label, speechSpeed, cent));
        }
    }

    private sealed class AccessorySession
    {
        public CancellationTokenSource lifetime = null!;
        public ComposerPage page = null!;
        public string? token;
        public JobTaskKind taskKind;
        public int presentation;
        public int photoMode;
        public string? url;
        public ContentDialog? dialog;

        internal void EnsureCurrent()
        {
            // Cancellation is checked first, so a closed dialog throws before any page state is
            // compared.
            lifetime.Token.ThrowIfCancellationRequested();
            if (!page.IsLoaded
                || page.ViewModel.IsSubmitting
                || token != Services.Settings.CloudAccountToken
                || taskKind != page.ViewModel.TaskKind
                || presentation != page.ViewModel.VideoPresentationIndex
                || photoMode != page.ViewModel.PhotoCaptureModeIndex
                || url != (Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl ?? "https://studio.example:18444/cloud"))
            {
                throw new OperationCanceledException("当前账号或拍摄页面已变化，请重新选择。");
            }
        }

        internal void OnCancelClick(object sender, RoutedEventArgs args)
        {
            lifetime.Cancel();
            dialog?.Hide();
        }
    }
}
