/*
 * Loads the speech-synthesis capabilities and saved voices from the gateway into the voice
 * selector, and opens downloaded assets through a local cache. The load queries capabilities
 * first, because the set of ready providers built from that response decides which voices the
 * second query may list. After each await it returns early if the shared lifetime token is
 * cancelled or the submission is no longer current. A download streams into a ".download" sibling
 * and is renamed into the cache path only once complete and non-empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using static AIVideoStudio.App.Services;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private sealed partial class VideoWorkflowSession {
    /// <summary>
    /// Refresh the editable voice list from the API gateway's capability and
    /// voice responses. A gateway failure is reported as an unavailable
    /// synthesis path.
    /// </summary>
    private async Task LoadWorkflowAsync()
    {
        // Captures the selected voice id before the list is rebuilt, falling back to the view
        // model's own voice id, so the same voice can be selected again afterwards.
        var previousVoiceId = voiceChoice.SelectedItem is ComboBoxItem { Tag: JsonElement selected }
            ? WorkflowText(selected, "voiceId")
            : ViewModel.SelectedOwnVoiceId;
        // Set before the first await and cleared in finally, so command availability reflects
        // loading for the whole refresh, even when it fails.
        voicesLoading = true;
        UpdatePrimaryCommandAvailability();
        try
        {
            // Refresh capabilities first. A failed query leaves the previous
            // capability state in place.
            var capabilities = await client.SendAsync(HttpMethod.Get, "capabilities", null, lifetime.Token);
            if (lifetime.IsCancellationRequested || !IsCurrentSubmission()) return;
            var schemaVersions = WorkflowField(capabilities, "planSchemaVersions");
            // True only when planSchemaVersions is an array holding the number 2, so [1, 2] gives
            // true and ["2"] gives false.
            workflowV2Available = schemaVersions.ValueKind == JsonValueKind.Array
                && schemaVersions.EnumerateArray().Any(x => x.ValueKind == JsonValueKind.Number && x.GetInt32() == 2);
            recommendationEditingAvailable = WorkflowField(capabilities, "recommendationEditing").ValueKind == JsonValueKind.True;
            if (!workflowV2Available && !working && draftDirty)
                status.Text = "新原创流程需要更新后台，当前可以先选择素材。";
            UpdatePrimaryCommandAvailability();

            // Cleared before parsing, so if audioProviders is not an array the set stays empty and
            // no voice passes the filter below.
            readyProviders.Clear();
            var audioProviders = WorkflowField(capabilities, "audioProviders");
            if (audioProviders.ValueKind == JsonValueKind.Array)
            {
                foreach (var provider in audioProviders.EnumerateArray())
                {
                    if (WorkflowText(WorkflowField(provider, "synthesis"), "state") is "ready" or "available")
                        readyProviders.Add(WorkflowText(provider, "providerId"));
                }
                // Joins the non-empty synthesis reasons of all providers, ready ones included,
                // with a full-width semicolon, so reasons "a", "" and "b" give "a；b".
                audioUnavailable = string.Join("；", audioProviders.EnumerateArray()
                    .Select(x => WorkflowText(WorkflowField(x, "synthesis"), "reason")).Where(x => x.Length > 0));
            }

            var voiceDoc = await client.SendAsync(HttpMethod.Get, "voices", null, lifetime.Token);
            if (lifetime.IsCancellationRequested || !IsCurrentSubmission()) return;
            // The list is cleared only after the voices response has arrived, so a stale or
            // cancelled load leaves the previous items in place.
            voiceChoice.Items.Clear();
            var voiceItems = WorkflowField(voiceDoc, "items");
            if (voiceItems.ValueKind == JsonValueKind.Array)
            {
                // A voice is kept only if its state is "ready", its provider is ready and its
                // voiceId is non-empty. Its whole JSON element is stored in Tag, which is where
                // the selection is read from.
                foreach (var v in voiceItems.EnumerateArray()
                    .Where(x => WorkflowText(x, "state") == "ready" && readyProviders.Contains(WorkflowText(x, "providerId")) && WorkflowText(x, "voiceId").Length > 0))
                    voiceChoice.Items.Add(new ComboBoxItem { Content = WorkflowText(v, "label") is { Length: > 0 } label ? label : "已验证音色", Tag = v });
            }
            if (voiceChoice.Items.Count > 0)
            {
                // Prefers the item whose voiceId matches the earlier selection, otherwise selects
                // the first item.
                voiceChoice.SelectedItem = voiceChoice.Items.OfType<ComboBoxItem>().FirstOrDefault(x =>
                    x.Tag is JsonElement voice && WorkflowText(voice, "voiceId") == previousVoiceId) ?? (ComboBoxItem)voiceChoice.Items[0];
            }
            else if (string.IsNullOrWhiteSpace(audioUnavailable))
            {
                // Used only when no provider reason was collected, so provider reasons take
                // precedence.
                audioUnavailable = "暂无可用音色，请先在主窗口的我的音色中保存音色，再回到这里重新加载。";
            }
        }
        catch (OperationCanceledException) when (lifetime.IsCancellationRequested) { return; }
        catch (Exception exception)
        {
            Logger.Write("原创视频音色加载失败：" + exception.Message);
            // Emptying the list on failure keeps voices from an earlier load from being chosen.
            voiceChoice.Items.Clear();
            audioUnavailable = "音色暂时无法加载，请点重新加载音色。音色确认后才能生成口播。";
        }
        finally { voicesLoading = false; }
        // Only a still-current form may receive its result.
        if (!lifetime.IsCancellationRequested && IsCurrentSubmission()) UpdatePrimaryCommandAvailability();
    }

    /// <summary>
    /// Cache and verify one downloaded presentation asset before handing it to
    /// Windows. Interrupted bytes are discarded, so a later attempt starts the
    /// file over with a new request.
    /// </summary>
    private async Task OpenDownloadedAsync(string id, string stage, Uri uri)
    {
        // A file already in the cache is opened again without a new request.
        var path = CachedDownloadPath(id, stage);
        if (!File.Exists(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            var api = new Uri(endpoint.TrimEnd('/') + "/");
            // The bearer token is sent only to URIs under the gateway endpoint, never to other
            // hosts.
            if (uri.Scheme == api.Scheme && uri.Authority == api.Authority && uri.AbsolutePath.StartsWith(api.AbsolutePath, StringComparison.Ordinal))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // Reading only the headers first lets the body stream into the file instead of being
            // buffered in memory.
            using var response = await Services.HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, lifetime.Token);
            response.EnsureSuccessStatusCode();
            var partialPath = path + ".download";
            try
            {
                await using (var file = File.Create(partialPath))
                    await response.Content.CopyToAsync(file, lifetime.Token);
                if (new FileInfo(partialPath).Length == 0)
                    throw new IOException("下载成片为空，请刷新任务后再试。");
                // The overwrite-move runs only after a full, non-empty copy, so the cache path
                // never holds partial bytes.
                File.Move(partialPath, path, true);
            }
            finally
            {
                // Removes leftover bytes after a failure or cancellation; after a successful move
                // the partial file no longer exists.
                if (File.Exists(partialPath)) File.Delete(partialPath);
            }
        }
        var stored = await StorageFile.GetFileFromPathAsync(path);
        await Windows.System.Launcher.LaunchFileAsync(stored);
    }
    }
}
