using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace AIVideoStudio.App.Pages;

// What the talking-replica dialog (GenerateTalkingReplica, .TalkingReplicaDialog) reads from the page: its template, the quote it
// confirms, the request parts built from the composer's inputs, and its audio and text helpers.
public sealed partial class ComposerPage
{
    private sealed record TalkingTemplate(string Id);

    /// <summary>The workflow template the talking replica is analysed, priced and saved under.</summary>
    private static new readonly TalkingTemplate Template = new(ProductFlowKind.Speech + "-replica");

    /// <summary>The talking replica's quote the user confirmed last.</summary>
    private WorkflowQuote? SelectedQuote { get; set; }

    /// <summary>Which people and products replace the video's own, and by which service.</summary>
    private string WorkflowMaterialPolicyJson() => JsonSerializer.Serialize(new
    {
        model = ViewModel.SelectedExecutionBackend?.Value,
        persons = ViewModel.Persons.Select(Path.GetFileName),
        images = ViewModel.Images.Select(Path.GetFileName),
        manual = ViewModel.ManualMaterialOptimization,
    });

    private string WorkflowScriptJson() => JsonSerializer.Serialize(new { theme = ViewModel.WorkflowThemeInput.Trim() });

    /// <summary>The service a saved material policy named, or the one chosen now when it is no longer offered.</summary>
    private ExecutionModelOption MaterialPolicyFromJson(string json) =>
        (JsonNode.Parse(json) as JsonObject)?.JsonString("model") is { } model
        && ViewModel.ApplicableExecutionModels.FirstOrDefault(option => option.Value == model) is { } saved
            ? saved
            : ViewModel.SelectedExecutionBackend ?? ViewModel.ApplicableExecutionModels[0];

    private static string CloudWorkflowSignature(object inputs) => Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(inputs)));

    private static string TalkingQuoteInputDigest(CloudVideoWorkflowClient workflow, ComposedSpeech speech, string materialPolicy,
        string audioSource, string executionBackend, string script) =>
        CloudWorkflowSignature(new { workflow.BaseUrl, speech.Script, speech.SpeakerId, speech.AudioPath, materialPolicy, audioSource, executionBackend, script });

    private string TalkingMaterialInputName(CloudVideoWorkflowClient _, string? material) =>
        string.Equals(material, ViewModel.Driver.Path, StringComparison.OrdinalIgnoreCase) ? ViewModel.Driver.Name : Path.GetFileName(material) ?? "";

    private static string TalkingTranscriptText(string transcript, bool unreadable, string reason) =>
        unreadable ? "未能识别原片讲话：" + (reason.Length > 0 ? reason : "请自行填写口播文案。") : transcript;

    /// <summary>Letters and digits only, with the platform wording rules applied, so layout and punctuation edits don't count as changes.</summary>
    private static string NormalizedTalkingTextForComparison(string? text) =>
        new(TalkingTextRules.ReplaceWeChat(text).Where(char.IsLetterOrDigit).ToArray());

    private static string? UserFacingFailure(Exception error) => error.UserFacingFailureReason();

    /// <summary>Loads the speech (and its second part, when there is one) into the player; an empty path unloads it.</summary>
    private static async Task LoadAudio(MediaPlayer player, string audio, string secondary)
    {
        player.Pause();
        player.Source = null;
        if (audio.Length == 0) return;
        var list = new MediaPlaybackList();
        foreach (var path in new[] { audio, secondary }.Where(File.Exists))
        {
            var media = MediaSource.CreateFromUri(FileUri(path));
            await media.OpenAsync();
            list.Items.Add(new MediaPlaybackItem(media));
        }
        player.Source = list;
    }

    /// <summary>Plays the loaded speech; null stops it.</summary>
    private static void Play(MediaPlayer player, string? path)
    {
        if (path is null) player.Pause();
        else if (File.Exists(path)) player.Play();
    }

    /// <summary>The speech the listen button plays (null discards it), and why its task failed when it did.</summary>
    private static void SetDisposableResult(Button listen, string? audio, WorkflowTaskInfo? failedTask = null)
    {
        listen.Tag = audio;
        ToolTipService.SetToolTip(listen, failedTask is null ? null : $"任务 {failedTask.TaskId} 未完成：{failedTask.Message}");
    }

    /// <summary>Lets go of the source video the page plays, so it reloads with the confirmed materials.</summary>
    private Task DetachMedia()
    {
        VideoReferencePlayer.MediaPlayer?.Pause();
        VideoReferencePlayer.Source = null;
        _playingReferencePath = null;
        return Task.CompletedTask;
    }

    /// <summary>The person the confirmed replica was priced with becomes the composer's speaking person.</summary>
    private void PromotePendingOptionalInputs(string audio, string? material, string script)
    {
        if (!string.IsNullOrEmpty(material) && !string.Equals(material, ViewModel.Driver.Path, StringComparison.OrdinalIgnoreCase))
            ViewModel.Driver.SetPath(material);
        LogManager.LogInfo($"复刻讲解采用口播音频 {Path.GetFileName(audio)}（文案 {script.Length} 字）", origin: nameof(ComposerPage));
    }
}
