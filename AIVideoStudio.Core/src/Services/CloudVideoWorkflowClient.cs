using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The cloud's video workflow service (api/video-workflows/): workflows and their materials,
/// speech for talking videos, the voice library, long-video narration and background music.
/// Paths given to <see cref="SendAsync"/> are relative to that service.
/// </summary>
public sealed partial class CloudVideoWorkflowClient
{
    /// <summary>The model feature that says a saved voice can be reused without cloning again.</summary>
    public const string VolcanoTtsVoiceReuseCapability = "volcano_tts_voice_reuse";

    private const string ServicePath = "api/video-workflows/";
    private readonly HttpClient _http;
    private readonly Func<AppSettings>? _settings;
    private readonly Action<string>? _log;
    private readonly string _baseUrl = "";
    private readonly string _token = "";

    /// <summary>Calls <paramref name="baseUrl"/> as the account whose <paramref name="token"/> is given.</summary>
    public CloudVideoWorkflowClient(HttpClient http, string baseUrl, string token)
    {
        _http = http;
        _baseUrl = baseUrl;
        _token = token;
    }

    /// <summary>Reads the base URL and the identity in use from the settings at each call; failed calls are logged.</summary>
    public CloudVideoWorkflowClient(HttpClient http, Func<AppSettings> settings, Action<string> log)
    {
        _http = http;
        _settings = settings;
        _log = log;
    }

    public string BaseUrl => _settings is null ? _baseUrl : CloudEndpointConfiguration.RequireConfiguredBaseUrl(_settings().CloudBaseUrl);

    /// <summary>Where speech made for talking videos is kept on this machine.</summary>
    public string GeneratedRoot => Path.Combine(AppPaths.RootDirectory, "generated", "video-workflow");

    private string Token => _settings is null ? _token : CloudIdentity.ActiveToken(_settings()) ?? "";

    public Task<JsonElement> SendAsync(HttpMethod method, string path, object? body, CancellationToken cancellationToken) =>
        JsonAsync(method, path, body, cancellationToken);

    /// <summary>Uploads a material file; the answer holds its assetId and url.</summary>
    public Task<JsonElement> UploadAsync(string path, string role, CancellationToken cancellationToken, string? sourceAssetId = null) =>
        UploadFileAsync("materials", path, new() { ["role"] = role, ["sourceAssetId"] = sourceAssetId ?? "" }, cancellationToken);

    /// <summary>Uploads a short voice sample; the answer holds its sampleId.</summary>
    public Task<JsonElement> UploadVoiceSampleAsync(string path, CancellationToken cancellationToken) =>
        UploadFileAsync("voice-samples", path, [], cancellationToken);

    public Task<JsonElement> GetNarrationQuoteAsync(string model, CancellationToken cancellationToken) =>
        JsonAsync(HttpMethod.Get, "narrations/quote?model=" + Uri.EscapeDataString(model), null, cancellationToken);

    /// <summary>
    /// One whole narration in the voice. The same <paramref name="idempotencyKey"/> asks about the
    /// same request again instead of paying twice; the answer's state is succeeded (with audioUrl),
    /// submitting, result_unknown or failed (with reason).
    /// </summary>
    public Task<JsonElement> SynthesizeNarrationAsync(string text, string voiceId, double speed, int expectedCent,
        string idempotencyKey, string model, string instruction, CancellationToken cancellationToken) =>
        JsonAsync(HttpMethod.Post, "narrations", new { text, voiceId, speed, expectedCent, idempotencyKey, model, instruction }, cancellationToken);

    public Task DownloadNarrationAsync(string url, string target, CancellationToken cancellationToken) =>
        DownloadAsync(url, target, cancellationToken);

    /// <summary>Separates the music from a reference audio track; the answer holds bgmUrl and whether a cached result was reused.</summary>
    public Task<JsonElement> SeparateBgmAsync(string audioPath, CancellationToken cancellationToken) =>
        UploadFileAsync("bgm-separations", audioPath, [], cancellationToken);

    public Task DownloadBgmAsync(string url, string target, CancellationToken cancellationToken) =>
        DownloadAsync(url, target, cancellationToken);

    /// <summary>The voice models the cloud offers; string feature values come as strings.</summary>
    public async Task<IReadOnlyList<CloudOnlineModelInfo>> GetModelsAsync(CancellationToken cancellationToken)
    {
        var root = await JsonAsync(HttpMethod.Get, "models", null, cancellationToken);
        return root.ValueKind != JsonValueKind.Array ? [] : root.EnumerateArray().Select(model => new CloudOnlineModelInfo
        {
            VoiceReferenceUploadAudit = model.TryGetProperty("voiceReferenceUploadAudit", out var audit) && audit.ValueKind == JsonValueKind.Object
                ? audit.EnumerateObject().ToDictionary(item => item.Name, item => item.Value.ValueKind == JsonValueKind.String ? item.Value.GetString() : item.Value.GetRawText())
                : [],
            SupportedVoiceFeatures = model.TryGetProperty("supportedVoiceFeatures", out var features) && features.ValueKind == JsonValueKind.Object
                ? features.EnumerateObject().ToDictionary(item => item.Name, item => item.Value.ValueKind == JsonValueKind.String ? item.Value.GetString() : (object?)item.Value.Clone())
                : null,
        }).ToList();
    }

    /// <summary>The user's saved voices.</summary>
    public Task<ObservableCollection<VoiceLibraryItem>> ListVoicesAsync(CancellationToken cancellationToken) =>
        VoiceCallAsync(async () =>
        {
            var root = await JsonAsync(HttpMethod.Get, "my-voices", null, cancellationToken);
            return new ObservableCollection<VoiceLibraryItem>(root.TryGetProperty("voices", out var voices) && voices.ValueKind == JsonValueKind.Array
                ? voices.EnumerateArray().Select(ToVoice).Where(voice => voice.Id.Length > 0)
                : []);
        }, library: true);

    /// <summary>
    /// Uploads the sample, asks for a voice to be made from it and waits until it is ready. The
    /// <paramref name="idempotencyKey"/> makes a repeated request return the same voice and charge.
    /// </summary>
    public Task<VoiceLibraryItem> CreateVoiceAsync(string idempotencyKey, FileInfo sample, string source, string name,
        int expectedCent, string purpose, CancellationToken cancellationToken) =>
        VoiceCallAsync(async () =>
        {
            var uploaded = await UploadVoiceSampleAsync(sample.FullName, cancellationToken);
            var sampleId = uploaded.TryGetProperty("sampleId", out var value) ? value.GetString() ?? "" : "";
            var created = await JsonAsync(HttpMethod.Post, "my-voices",
                new { sampleId, label = name, idempotencyKey, source, expectedCent, purpose }, cancellationToken);
            var id = created.GetProperty("id").GetString()!;
            while (true)
            {
                var voice = await JsonAsync(HttpMethod.Get, "my-voices/" + Uri.EscapeDataString(id), null, cancellationToken);
                var state = voice.TryGetProperty("state", out var stateValue) ? stateValue.GetString() : "";
                if (state == "ready") return ToVoice(voice);
                if (state == "failed")
                    throw new IntelliTts.FriendlyUserException("音色提炼失败：" + (voice.TryGetProperty("reason", out var reason) ? reason.GetString() : ""));
                await Task.Delay(TimeSpan.FromSeconds(2), cancellationToken);
            }
        });

    /// <summary>Withdraws a voice request whose outcome is unknown, so it is neither made nor charged later.</summary>
    public Task CancelCreateVoiceAsync(string idempotencyKey) =>
        JsonAsync(HttpMethod.Delete, "my-voices/requests/" + Uri.EscapeDataString(idempotencyKey), null, CancellationToken.None);

    public Task DeleteVoiceAsync(string id, CancellationToken cancellationToken) =>
        VoiceCallAsync(() => JsonAsync(HttpMethod.Delete, "my-voices/" + Uri.EscapeDataString(id), null, cancellationToken));

    public Task RenameVoiceAsync(string id, string name, CancellationToken cancellationToken) =>
        VoiceCallAsync(() => JsonAsync(HttpMethod.Patch, "my-voices/" + Uri.EscapeDataString(id), new { name }, cancellationToken));

    /// <summary>A playable preview of the voice; the key keeps a repeated request from being charged twice.</summary>
    public Task<Uri> VoicePreviewUriAsync(string id, string idempotencyKey, CancellationToken cancellationToken) =>
        VoiceCallAsync(async () =>
        {
            var root = await JsonAsync(HttpMethod.Post, "my-voices/" + Uri.EscapeDataString(id) + "/preview", new { clientRequestId = idempotencyKey }, cancellationToken);
            return CloudHttp.Url(BaseUrl, root.GetProperty("previewUrl").GetString()!);
        });

    /// <summary>Speech of the selected recommendation, measured against the video; the answer has estimated_seconds.</summary>
    public async Task<JsonDocument> MeasurePreviewAsync(string videoPath, IEnumerable<string> persons, IEnumerable<string> images,
        string configurationVersion, CancellationToken cancellationToken = default) =>
        JsonDocument.Parse((await JsonAsync(HttpMethod.Post, "speech/measure",
            new { video = Path.GetFileName(videoPath), persons = persons.Select(Path.GetFileName), images = images.Select(Path.GetFileName), configurationVersion },
            cancellationToken)).GetRawText());

    /// <summary>The voices a talking video can use; <paramref name="refresh"/> asks the cloud to reload its catalogue.</summary>
    public async Task<JsonDocument> VoicesAsync(bool refresh = false) =>
        JsonDocument.Parse((await JsonAsync(HttpMethod.Get, refresh ? "voices?refresh=true" : "voices", null, CancellationToken.None)).GetRawText());

    /// <summary>Reads what is said in the video and proposes a script, voices and a quote for a talking video.</summary>
    public async Task<TalkingTranscriptAnalysis> AnalyzeAsync(string videoPath, string templateId, string? materialPath = null,
        string? materialPolicyJson = null, string? materialName = null, string? scriptJson = null, IEnumerable<string>? models = null,
        bool verticalVideo = false, string executionBackend = "", VideoReplacementPlanningMode planningMode = VideoReplacementPlanningMode.Automatic,
        string workflow = ProductFlowKind.Speech, CancellationToken cancellationToken = default)
    {
        var root = await JsonAsync(HttpMethod.Post, "speech/analyses",
            SpeechRequest(videoPath, templateId, materialPath, materialPolicyJson, materialName, scriptJson, models, verticalVideo,
                executionBackend, planningMode, workflow, null, null, null), cancellationToken);
        return root.Deserialize<TalkingTranscriptAnalysis>(CloudHttp.Json)!;
    }

    /// <summary>Speaks <paramref name="text"/> in the voice, keeps the audio under <see cref="GeneratedRoot"/> and measures it against the allowed range.</summary>
    public async Task<SpeechResult> SynthesizeSpeechAsync(string videoPath, string templateId, string text, string voiceId,
        string? materialPath = null, string? materialPolicyJson = null, string? materialName = null, string? scriptJson = null,
        IEnumerable<string>? models = null, bool verticalVideo = false, string selectedAudioSource = "original", string executionBackend = "",
        VideoReplacementPlanningMode planningMode = VideoReplacementPlanningMode.Automatic, CancellationToken cancellationToken = default)
    {
        var root = await JsonAsync(HttpMethod.Post, "speech/syntheses",
            SpeechRequest(videoPath, templateId, materialPath, materialPolicyJson, materialName, scriptJson, models, verticalVideo,
                executionBackend, planningMode, ProductFlowKind.Speech, text, voiceId, selectedAudioSource), cancellationToken);
        var answer = root.Deserialize<SpeechAnswer>(CloudHttp.Json)!;
        var folder = Path.Combine(GeneratedRoot, answer.TaskId);
        var audio = Path.Combine(folder, "speech.wav");
        await DownloadAsync(answer.AudioUrl, audio, cancellationToken);
        var secondary = "";
        if (!string.IsNullOrWhiteSpace(answer.SecondaryAudioUrl))
            await DownloadAsync(answer.SecondaryAudioUrl, secondary = Path.Combine(folder, "speech-2.wav"), cancellationToken);
        return new SpeechResult(answer.Quote, audio, secondary, answer.Seconds,
            answer.Seconds >= answer.MinSeconds && answer.Seconds <= answer.MaxSeconds, answer.Seconds < answer.MinSeconds);
    }

    /// <summary>Speech made earlier for this video and template, newest first, so a closed editor can pick it up again.</summary>
    public async Task<IReadOnlyList<JsonObject>> RecoverSpeechAsync(string videoPath, string templateId, string workflow = ProductFlowKind.Speech)
    {
        var root = await JsonAsync(HttpMethod.Get,
            $"speech/syntheses?video={Uri.EscapeDataString(Path.GetFileName(videoPath))}&templateId={Uri.EscapeDataString(templateId)}&workflow={Uri.EscapeDataString(workflow)}",
            null, CancellationToken.None);
        return root.TryGetProperty("items", out var items) && items.ValueKind == JsonValueKind.Array
            ? items.EnumerateArray().Select(item => JsonNode.Parse(item.GetRawText())).OfType<JsonObject>().ToList()
            : [];
    }

    /// <summary>One earlier speech task as the cloud has it now (script_text, audio_path, state).</summary>
    public async Task<JsonObject> QuerySpeechAsync(string taskId) =>
        (JsonNode.Parse((await JsonAsync(HttpMethod.Get, "speech/syntheses/" + Uri.EscapeDataString(taskId), null, CancellationToken.None)).GetRawText()) as JsonObject)!;

    /// <summary>Talking-video speech: the quote it changes, the audio on this machine and whether its length fits.</summary>
    public sealed record SpeechResult(JsonElement Quote, string AudioPath, string SecondaryAudioPath, double Seconds,
        bool DurationWithinLimit, bool ExceedsMinimumLimit);

    private sealed record SpeechAnswer(string TaskId, JsonElement Quote, string AudioUrl, string? SecondaryAudioUrl,
        double Seconds, double MinSeconds, double MaxSeconds);

    private static object SpeechRequest(string videoPath, string templateId, string? materialPath, string? materialPolicyJson,
        string? materialName, string? scriptJson, IEnumerable<string>? models, bool verticalVideo, string executionBackend,
        VideoReplacementPlanningMode planningMode, string workflow, string? text, string? voiceId, string? audioSource) => new
        {
            video = Path.GetFileName(videoPath),
            durationSeconds = MediaFileProbe.GetDurationSeconds(videoPath) ?? 0,
            templateId,
            material = materialPath is null ? null : Path.GetFileName(materialPath),
            materialPolicy = materialPolicyJson,
            materialName,
            script = scriptJson,
            models = models?.ToArray() ?? [],
            verticalVideo,
            executionBackend,
            planningMode = planningMode.ToString().ToLowerInvariant(),
            workflow,
            text,
            voiceId,
            audioSource,
        };

    private static VoiceLibraryItem ToVoice(JsonElement voice)
    {
        var id = voice.TryGetProperty("id", out var value) ? value.GetString() ?? "" : "";
        var label = voice.TryGetProperty("label", out var text) ? text.GetString() ?? "" : "";
        return new VoiceLibraryItem(id, label.Length > 0 ? label : id);
    }

    /// <summary>Voice-library refusals as the dialogs show them: 503 unavailable, 400/409/422 a message for the user.</summary>
    private static async Task<T> VoiceCallAsync<T>(Func<Task<T>> call, bool library = false)
    {
        try
        {
            return await call();
        }
        catch (HttpRequestException error) when (error.StatusCode == HttpStatusCode.ServiceUnavailable)
        {
            throw library ? new VolcanoTtsVoiceLibraryUnavailableException("音色库暂不可用：" + error.Message) : new CloudVideoUnavailableException(error.Message);
        }
        catch (HttpRequestException error) when (error.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Conflict or HttpStatusCode.UnprocessableEntity)
        {
            throw new IntelliTts.FriendlyUserException(error.Message, error);
        }
    }

    private async Task<JsonElement> JsonAsync(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        try
        {
            return await CloudHttp.SendAsync<JsonElement>(_http, method, BaseUrl, ServicePath + path, Token, body, cancellationToken);
        }
        catch (HttpRequestException error)
        {
            _log?.Invoke($"视频工作流请求失败（{method} {path}）：{error.Message}");
            throw;
        }
    }

    private async Task<HttpResponseMessage> RawAsync(HttpMethod method, string path, HttpContent? content, CancellationToken cancellationToken)
    {
        try
        {
            return await CloudHttp.SendRawAsync(_http, method, BaseUrl, ServicePath + path, Token, content, cancellationToken);
        }
        catch (HttpRequestException error)
        {
            _log?.Invoke($"视频工作流请求失败（{method} {path}）：{error.Message}");
            throw;
        }
    }

    private async Task<JsonElement> UploadFileAsync(string path, string file, Dictionary<string, string> fields, CancellationToken cancellationToken)
    {
        using var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields) form.Add(new StringContent(value), name);
        var bytes = new ByteArrayContent(await File.ReadAllBytesAsync(file, cancellationToken));
        bytes.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        form.Add(bytes, "file", Path.GetFileName(file));
        using var response = await RawAsync(HttpMethod.Post, path, form, cancellationToken);
        return await response.Content.ReadFromJsonAsync<JsonElement>(CloudHttp.Json, cancellationToken);
    }

    /// <summary>Downloads an address the service gave (absolute, or relative to the base URL) to <paramref name="target"/>.</summary>
    private async Task DownloadAsync(string url, string target, CancellationToken cancellationToken)
    {
        using var response = await CloudHttp.SendRawAsync(_http, HttpMethod.Get, BaseUrl, url, Token, null, cancellationToken);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target))!);
        await using var file = File.Create(target);
        await response.Content.CopyToAsync(file, cancellationToken);
    }
}
