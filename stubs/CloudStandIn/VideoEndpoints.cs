// Stand-in for the cloud's video workflow service (api/video-workflows): uploaded materials and
// voice samples, the built-in voice catalogue and each account's saved voices (a voice is made
// from its sample when first polled), narration and talking-video speech (a tone as long as the
// text takes to read, made with ffmpeg), narration scripts (lines as long as their segments play,
// made of the segments' looks and prompts), background-music separation (the reference track with
// its centre channel cancelled, by ffmpeg), long-video analysis (a plan built from the uploaded
// video's length and the images' stated roles), long-video segments (a blank video as long as the
// uploaded clip, made with ffmpeg when first polled) and video workflows (recommendations built
// from the request, made when polled); and the image line (relay/v1/images) a billing
// authorization can point to, whose tasks give a white PNG of the requested shape. All in memory.
// Voices (0.1 a MB of sample), previews, narrations and speech, and analyses are taken from the
// balance at the quoted prices and refused when it is short.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CloudStandIn;

internal static partial class VideoEndpoints
{
    private const string Root = "/api/video-workflows";
    private const int AnalysisCent = 20, AudioCent = 100;
    private sealed record StoredFile(byte[] Bytes, string ContentType);
    private sealed class Voice
    {
        public required string Id { get; init; }
        public required string Owner { get; init; }
        public required string SampleId { get; init; }
        public required string RequestKey { get; init; }
        public string Label { get; set; } = "";
        public string State { get; set; } = "processing";
    }

    private static readonly ConcurrentDictionary<string, StoredFile> Files = new();
    private static readonly ConcurrentDictionary<string, Voice> Voices = new();
    private static readonly ConcurrentDictionary<string, JsonObject> Narrations = new();
    private static readonly ConcurrentDictionary<string, string> Previews = new();
    private static readonly ConcurrentDictionary<string, string> Separations = new();
    private static readonly ConcurrentDictionary<string, JsonObject> Speech = new();
    private static readonly ConcurrentDictionary<string, JsonObject> Workflows = new();
    private static readonly ConcurrentDictionary<string, Segment> Segments = new();
    private static readonly string[] Catalogue = ["温柔女声", "沉稳男声"];
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static void Map(WebApplication app)
    {
        app.MapGet(Root + "/files/{id}", (string id) => Files.TryGetValue(id, out var file)
            ? Results.File(file.Bytes, file.ContentType) : Error(404, "文件不存在。"));
        app.MapPost(Root + "/materials", async (HttpRequest request) =>
        {
            var (bytes, name) = await UploadAsync(request);
            var id = Store(bytes, "application/octet-stream");
            return Results.Json(new { assetId = id, url = FileUrl(id), role = (await request.ReadFormAsync())["role"].ToString(), name });
        });
        MapVoices(app);
        MapNarration(app);
        MapSpeech(app);
        MapLongVideo(app);
        MapNarrationScripts(app);
        MapImageRelay(app);
        MapWorkflows(app);
    }

    private static void MapVoices(WebApplication app)
    {
        app.MapPost(Root + "/voice-samples", async (HttpRequest request) =>
        {
            var (bytes, _) = await UploadAsync(request);
            var seconds = await DurationAsync(bytes);
            if (seconds < 5) return Error(400, "声音样本不足 5 秒。");
            return Results.Json(new { sampleId = Store(bytes, "audio/wav"), durationSeconds = seconds });
        });
        // The model's passed upload audit with its whole proof, each value derived from the model id.
        static Dictionary<string, string> UploadAudit(string model) => new[] { "quality_id", "regression_fingerprint", "agent_result_id",
                "audit_responder_id", "evidence_fingerprint", "evidence_manifest_fingerprint", "audited_game_version",
                "audited_snapshot_fingerprint", "audit_content_fingerprint" }
            .ToDictionary(key => key, key => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(model + "/" + key)))[..16])
            .Append(new("status", "passed")).Append(new("audit_responded_at_utc", DateTime.UtcNow.ToString("o"))).ToDictionary();
        app.MapGet(Root + "/models", () => Results.Json(new[]
        {
            new
            {
                id = "volcano-tts",
                voiceReferenceUploadAudit = UploadAudit("volcano-tts"),
                supportedVoiceFeatures = new Dictionary<string, string> { ["volcano_tts_voice_reuse"] = "by_idempotency_key" },
            },
        }));
        app.MapGet(Root + "/voices", () =>
        {
            var items = Catalogue.Select((label, index) => new { id = "builtin-" + (index + 1), voiceId = "builtin-" + (index + 1), name = label, provider = "builtin", label, state = "ready", owned = false }).ToArray();
            return Results.Json(new { voices = items, data = items });
        });
        app.MapGet(Root + "/my-voices", (HttpRequest request) =>
        {
            // The narration list reads "voices", the voice library "items" with whether cloning is set up.
            var owned = Voices.Values.Where(voice => voice.Owner == Owner(request)).OrderBy(voice => voice.Id).Select(Describe).ToArray();
            return Results.Json(new { voices = owned, items = owned, cloneConfigured = true });
        });
        app.MapPost(Root + "/my-voices", (HttpRequest request, JsonElement body) =>
        {
            var key = Text(body, "idempotencyKey");
            var sampleId = Text(body, "sampleId");
            if (Voices.Values.FirstOrDefault(voice => voice.Owner == Owner(request) && key.Length > 0 && voice.RequestKey == key) is { } existing)
                return Results.Json(Describe(existing));
            if (!Files.TryGetValue(sampleId, out var sample)) return Error(400, "声音样本不存在，请重新上传。");
            if (BillingEndpoints.Charge(request, (int)Math.Round(sample.Bytes.Length / 1048576.0 * 10, MidpointRounding.AwayFromZero)) is { } refused)
                return refused;
            var voice = new Voice { Id = Guid.NewGuid().ToString("N")[..12], Owner = Owner(request), SampleId = sampleId, RequestKey = key, Label = Text(body, "label") };
            Voices[voice.Id] = voice;
            return Results.Json(Describe(voice));
        });
        app.MapGet(Root + "/my-voices/{id}", (HttpRequest request, string id) =>
        {
            if (!Voices.TryGetValue(id, out var voice) || voice.Owner != Owner(request)) return Error(404, "音色不存在。");
            if (voice.State == "processing") voice.State = "ready";
            return Results.Json(Describe(voice));
        });
        app.MapPatch(Root + "/my-voices/{id}", (HttpRequest request, string id, JsonElement body) =>
        {
            if (!Voices.TryGetValue(id, out var voice) || voice.Owner != Owner(request)) return Error(404, "音色不存在。");
            var name = Text(body, "name");
            if (name.Length is 0 or > 40) return Error(400, "请输入1–40个字符的音色名称。");
            voice.Label = name;
            return Results.Json(Describe(voice));
        });
        app.MapDelete(Root + "/my-voices/requests/{key}", (HttpRequest request, string key) =>
        {
            foreach (var voice in Voices.Values.Where(voice => voice.Owner == Owner(request) && voice.RequestKey == key && voice.State == "processing"))
                Voices.TryRemove(voice.Id, out _);
            return Results.NoContent();
        });
        app.MapDelete(Root + "/my-voices/{id}", (HttpRequest request, string id) =>
            Voices.TryGetValue(id, out var voice) && voice.Owner == Owner(request) && Voices.TryRemove(id, out _)
                ? Results.NoContent() : Error(404, "音色不存在。"));
        app.MapPost(Root + "/my-voices/{id}/preview", async (HttpRequest request, string id, JsonElement body) =>
        {
            if (!Voices.TryGetValue(id, out var voice) || voice.Owner != Owner(request)) return Error(404, "音色不存在。");
            // The client's request id keeps a repeated preview from being charged twice.
            var key = id + "/" + Text(body, "clientRequestId");
            if (Previews.TryGetValue(key, out var known)) return Results.Json(new { id, previewUrl = known });
            if (BillingEndpoints.Charge(request, BillingEndpoints.PerCallCent) is { } refused) return refused;
            var text = Text(body, "demoText") is { Length: > 0 } demo ? demo : "你好，这是我的专属音色。";
            return Results.Json(new { id, previewUrl = Previews[key] = FileUrl(Store(await SpeakAsync(text, 1, "mp3"), "audio/mpeg")) });
        });
    }

    private static void MapNarration(WebApplication app)
    {
        app.MapGet(Root + "/narrations/quote", (string? model) => Results.Json(new { model, audioCent = AudioCent }));
        app.MapPost(Root + "/narrations", async (HttpRequest request, JsonElement body) =>
        {
            // An idempotency key is the caller's own: another account's narration under the same key is not this one.
            var key = Text(body, "idempotencyKey") is { Length: > 0 } given ? Owner(request) + "\n" + given : "";
            if (key.Length > 0 && Narrations.TryGetValue(key, out var done)) return Results.Json(done);
            var text = Text(body, "text");
            var voiceId = Text(body, "voiceId");
            if (text.Length == 0) return Error(400, "文案为空。");
            if (!voiceId.StartsWith("builtin-", StringComparison.Ordinal)
                && !Voices.Values.Any(voice => voice.Owner == Owner(request) && VoiceId(voice) == voiceId && voice.State == "ready"))
                return Results.Json(new { state = "failed", reason = "音色不存在或尚未就绪。" });
            if (BillingEndpoints.Charge(request, AudioCent) is { } refused) return refused;
            var speed = body.TryGetProperty("speed", out var value) && value.ValueKind == JsonValueKind.Number ? value.GetDouble() : 1;
            var audio = await SpeakAsync(text, speed, "mp3");
            var result = new JsonObject
            {
                ["state"] = "succeeded",
                ["audioUrl"] = FileUrl(Store(audio, "audio/mpeg")),
                ["durationSeconds"] = ReadingSeconds(text, speed),
                ["voiceId"] = voiceId,
            };
            if (key.Length > 0) Narrations[key] = result;
            return Results.Json(result);
        });
        app.MapPost(Root + "/bgm-separations", async (HttpRequest request) =>
        {
            var (bytes, _) = await UploadAsync(request);
            var hash = Convert.ToHexString(SHA256.HashData(bytes));
            if (Separations.TryGetValue(hash, out var cached)) return Results.Json(new { bgmUrl = FileUrl(cached), cached = true });
            var music = await FfmpegAsync(bytes, "wav", ["-af", "pan=stereo|c0=c0-c1|c1=c1-c0", "-ar", "48000", "-c:a", "pcm_s16le"]);
            var id = Separations[hash] = Store(music, "audio/wav");
            return Results.Json(new { bgmUrl = FileUrl(id), cached = false });
        });
    }

    /// <summary>Talking-video speech: the transcript and script are built from the request; audio is a tone of the reading time.</summary>
    private static void MapSpeech(WebApplication app)
    {
        app.MapPost(Root + "/speech/analyses", (HttpRequest request, JsonElement body) =>
        {
            if (BillingEndpoints.Charge(request, AnalysisCent) is { } refused) return refused;
            var seconds = Number(body, "durationSeconds");
            var transcript = $"（{Text(body, "video")}，约 {seconds:0} 秒的讲解）";
            return Results.Json(new
            {
                option = "speech-" + Text(body, "templateId"),
                quote = Quote(seconds),
                voices = Catalogue.Select((label, index) => new { id = "builtin-" + (index + 1), name = label, alreadyCloned = false })
                    .Concat(Voices.Values.Where(voice => voice.Owner == Owner(request) && voice.State == "ready")
                        .Select(voice => new { id = VoiceId(voice), name = voice.Label, alreadyCloned = true })),
                transcript,
                transcriptUnreadable = seconds <= 0,
                transcriptFailure = seconds <= 0 ? "读不到视频时长。" : "",
                initialScript = new { display = transcript },
                estimatedFallback = false,
                fallbackReason = "",
            });
        });
        app.MapPost(Root + "/speech/syntheses", async (HttpRequest request, JsonElement body) =>
        {
            var text = Text(body, "text");
            if (text.Length == 0) return Error(400, "文案为空。");
            if (BillingEndpoints.Charge(request, AudioCent) is { } refused) return refused;
            var taskId = Guid.NewGuid().ToString("N");
            var seconds = ReadingSeconds(text, 1);
            var video = Number(body, "durationSeconds");
            // The audio is the speech laid into the video's embeddable interval (taken as 80% of the video, the
            // range's minimum), cut where it runs past it; `seconds` is the speech's own length.
            var audio = FileUrl(Store(await FfmpegAsync(null, "wav", ["-c:a", "pcm_s16le"],
                ["-f", "lavfi", "-i", "sine=frequency=220:duration=" + (video > 0 ? Math.Min(seconds, video * 0.8) : seconds).ToString(CultureInfo.InvariantCulture)]), "audio/wav"));
            Speech[taskId] = new JsonObject
            {
                ["video"] = Text(body, "video"), ["templateId"] = Text(body, "templateId"), ["updated_at"] = DateTimeOffset.UtcNow.ToString("O"),
                ["payload"] = new JsonObject { ["script_text"] = text, ["task_id"] = taskId, ["audio_path"] = audio, ["state"] = "succeeded" },
            };
            return Results.Json(new { taskId, quote = Quote(video), audioUrl = audio, seconds, minSeconds = video * 0.8, maxSeconds = video });
        });
        app.MapGet(Root + "/speech/syntheses", (string? video, string? templateId) => Results.Json(new
        {
            items = Speech.Values.Where(item => item["video"]?.GetValue<string>() == video && item["templateId"]?.GetValue<string>() == templateId)
                .OrderByDescending(item => item["updated_at"]!.GetValue<string>()).ToArray()
        }));
        app.MapGet(Root + "/speech/syntheses/{id}", (string id) => Speech.TryGetValue(id, out var item)
            ? Results.Json(item["payload"]) : Error(404, "任务不存在。"));
        app.MapPost(Root + "/speech/measure", (JsonElement body) =>
        {
            var script = Text(body, "script");
            return Results.Json(new { configurationVersion = Text(body, "configurationVersion"), char_count = script.Length, estimated_seconds = ReadingSeconds(script, 1) });
        });
    }

    /// <summary>
    /// Long-video analysis: the video is cut into segments of at most 10 s, one look per supplied
    /// reference image taken in turn; the image stated as the identity portrait is the identity.
    /// </summary>
    private static void MapLongVideo(WebApplication app)
    {
        app.MapPost(Root + "/long-video/analyses", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var video = form.Files.GetFile("video");
            if (video is null) return Error(400, "缺少参考视频。");
            using var buffer = new MemoryStream();
            await video.CopyToAsync(buffer);
            var duration = await DurationAsync(buffer.ToArray());
            if (duration <= 0) return Error(400, "读不到参考视频的时长。");
            var roles = form["roles"].Select(role => role ?? "").ToList();
            var identity = roles.FindIndex(role => role.StartsWith("explicit identity", StringComparison.Ordinal)) + 1;
            var pool = roles.Select((role, index) => (role, number: index + 1)).Where(item => item.role.StartsWith("supplied reference", StringComparison.Ordinal)).ToList();
            var count = (int)Math.Ceiling(duration / 10);
            var segments = Enumerable.Range(0, count).Select(index => new
            {
                start = Math.Round(duration * index / count, 3),
                end = Math.Round(duration * (index + 1) / count, 3),
                look = pool.Count == 0 ? "look" : "look" + (index % pool.Count + 1),
                type = "look",
                reason = $"第 {index + 1} 段",
                prompt = $"保持参考视频第 {index + 1} 段的动作与运镜",
            }).ToArray();
            var plan = new
            {
                summary = $"{count} 段 · {duration:0.#} 秒 · {Math.Max(1, pool.Count)} 个 look",
                durationSeconds = duration,
                identity = identity > 0 ? new { image = identity, description = "参考身份" } : null,
                images = pool.Select((item, index) => new { image = item.number, role = "complete_look", look = "look" + (index + 1), position = "full_body" })
                    .Concat(new[] { new { image = identity, role = "identity", look = "", position = "" } }.Where(_ => identity > 0)),
                subjects = roles.Select((role, index) => (role, number: index + 1)).Where(item => item.role.StartsWith("explicit additional subject", StringComparison.Ordinal))
                    .Select((item, index) => new { slot = index + 1, label = Regex.Match(item.role, "\"([^\"]*)\"").Groups[1].Value, images = new[] { item.number }, segments = Enumerable.Range(1, count) }),
                segments,
            };
            return Results.Json(new { plan = JsonSerializer.Serialize(plan, Json), chargedCent = 0 });
        });
        app.MapPost(Root + "/long-video/segments", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (form.Files.GetFile("video") is not { } video || form["prompt"].ToString().Trim().Length == 0) return Error(400, "缺少参考片段或提示词。");
            using var buffer = new MemoryStream();
            await video.CopyToAsync(buffer);
            var chain = form["requestId"].ToString();
            var id = Guid.NewGuid().ToString("N");
            var root = Segments.Values.Where(item => item.Chain == chain).OrderBy(item => item.Created).FirstOrDefault()?.Id ?? id;
            var segment = Segments[id] = new Segment(id, chain, root, buffer.ToArray(), form["referenceAudio"] == "true",
                form.Files.GetFile("referenceImage") is null ? "reference_video" : "reference_video_image", DateTime.UtcNow);
            return Results.Json(Describe(segment));
        });
        app.MapGet(Root + "/long-video/segments/{id}", async (string id) =>
        {
            if (!Segments.TryGetValue(id, out var segment)) return Error(404, "分段任务不存在。");
            if (segment.Output is null)
                segment.Output = Store(await FfmpegAsync(segment.Clip, "mp4",
                    ["-t", "15", "-vf", "drawbox=c=black:t=fill", "-c:v", "libx264", "-pix_fmt", "yuv420p", .. segment.ReferenceAudio ? new[] { "-c:a", "aac" } : ["-an"]]), "video/mp4");
            return Results.Json(Describe(segment));
        });
    }

    /// <summary>One narration line per segment, as many characters as the segment plays at about 4.5 a second, made of its look and prompt.</summary>
    private static void MapNarrationScripts(WebApplication app) =>
        app.MapPost(Root + "/long-video/narration-scripts", (JsonElement body) =>
        {
            if (!body.TryGetProperty("segments", out var segments) || segments.GetArrayLength() == 0) return Error(400, "没有分段。");
            return Results.Json(new
            {
                lines = segments.EnumerateArray().Select(segment =>
                {
                    var source = (Text(segment, "look") + Text(segment, "prompt")).Where(char.IsLetterOrDigit).ToArray();
                    var length = Math.Max(4, (int)Math.Round(Number(segment, "seconds") * 4.5));
                    var text = source.Length == 0 ? new string('好', length) : new string(Enumerable.Range(0, length).Select(i => source[i % source.Length]).ToArray());
                    return new { segment = Number(segment, "index"), start = Number(segment, "start"), end = Number(segment, "end"), text = text + "。" };
                }).ToArray(),
            });
        });

    /// <summary>The image line a billing authorization points to: a task finishes when read, with a white PNG of the requested shape.</summary>
    private static void MapImageRelay(WebApplication app)
    {
        app.MapPost("/relay/v1/images/generations", async (JsonElement body) =>
        {
            var (width, height) = Text(body, "aspect_ratio").Split(':') is [var w, var h] && int.TryParse(w, out var x) && int.TryParse(h, out var y) && x > 0 && y > 0
                ? (1024 * x / Math.Max(x, y), 1024 * y / Math.Max(x, y)) : (1024, 1024);
            var id = Store(await FfmpegAsync(null, "png", ["-frames:v", "1"], ["-f", "lavfi", "-i", $"color=c=white:s={width}x{height}"]), "image/png");
            return Results.Json(new { task_id = id });
        });
        app.MapGet("/relay/v1/images/tasks/{id}", (string id) => Files.ContainsKey(id)
            ? Results.Json(new { status = "succeeded", url = $"files/{id}" }) : Error(404, "任务不存在。"));
        app.MapGet("/relay/files/{id}", (string id) => Files.TryGetValue(id, out var file)
            ? Results.File(file.Bytes, file.ContentType) : Error(404, "文件不存在。"));
    }

    private sealed record Segment(string Id, string Chain, string Root, byte[] Clip, bool ReferenceAudio, string Mode, DateTime Created)
    {
        public string? Output { get; set; }
    }

    private static object Describe(Segment segment) => new
    {
        id = segment.Id, chainId = segment.Chain, rootId = segment.Root, mode = segment.Mode, model = "video-gen-std",
        status = segment.Output is null ? "running" : "succeeded", message = segment.Output is null ? "已提交" : "完成",
        outputUrl = segment.Output is null ? null : FileUrl(segment.Output),
    };

    /// <summary>Video workflows: created analyzing, recommended when next read, with two plans built from the request.</summary>
    private static void MapWorkflows(WebApplication app)
    {
        app.MapGet(Root + "/capabilities", () => Results.Json(new { recommendationEditing = true, workflowV2 = true }));
        app.MapPost(Root + "/quote", (JsonElement body) => Results.Json(Quote(Number(body, "outputSeconds"))));
        app.MapPost(Root, (HttpRequest request, JsonElement body) =>
        {
            var id = Guid.NewGuid().ToString("N");
            var workflow = JsonNode.Parse(body.GetRawText())!.AsObject();
            workflow["workflowId"] = id;
            workflow["owner"] = Owner(request);
            workflow["state"] = "analyzing";
            workflow["revision"] = 1;
            workflow["video"] = new JsonObject { ["state"] = "not_started" };
            Workflows[id] = workflow;
            return Results.Json(workflow);
        });
        app.MapGet(Root, (HttpRequest request) => Results.Json(new { items = Workflows.Values.Where(item => item["owner"]?.GetValue<string>() == Owner(request)).ToArray() }));
        app.MapGet(Root + "/{id}", (string id) =>
        {
            if (!Workflows.TryGetValue(id, out var workflow)) return Error(404, "任务不存在。");
            lock (workflow)
            {
                if (workflow["state"]?.GetValue<string>() == "analyzing")
                {
                    var theme = (workflow["options"]?["theme"]?.GetValue<string>() is { Length: > 0 } text ? text : workflow["idea"]?.GetValue<string>()) ?? "";
                    workflow["recommendations"] = new JsonArray(Enumerable.Range(1, 2).Select(index => (JsonNode)new JsonObject
                    {
                        ["id"] = $"{id}-{index}", ["title"] = $"方案 {index}" + (theme.Length > 0 ? " · " + theme : ""),
                        ["summary"] = $"{workflow["mode"] ?? workflow["kind"]} · {workflow["materials"]?.AsArray().Count ?? 0} 份素材",
                        ["scene"] = theme.Length > 0 ? theme : "保持参考视频场景", ["action"] = "沿用参考视频动作", ["script"] = "",
                    }).ToArray());
                    workflow["state"] = "recommended";
                    workflow["revision"] = workflow["revision"]!.GetValue<int>() + 1;
                }
                return Results.Json(workflow);
            }
        });
        app.MapPatch(Root + "/{id}", (string id, JsonElement body) => Change(id, workflow =>
        {
            if (body.TryGetProperty("narration", out var narration)) workflow["narration"] = JsonNode.Parse(narration.GetRawText());
            return null;
        }));
        app.MapPost(Root + "/{id}/recommendation", (string id, JsonElement body) => Change(id, workflow =>
        {
            var choice = Text(body, "recommendationId");
            if (workflow["recommendations"]?.AsArray().Any(item => item?["id"]?.GetValue<string>() == choice) != true) return "方案不存在。";
            workflow["selectedRecommendationId"] = choice;
            workflow["state"] = "selected";
            return null;
        }));
        app.MapPost(Root + "/{id}/recover", (string id) => Change(id, _ => null));
        app.MapPost(Root + "/{id}/audio", async (string id) =>
        {
            if (!Workflows.TryGetValue(id, out var workflow)) return Error(404, "任务不存在。");
            var text = workflow["narration"]?["text"]?.GetValue<string>() ?? "";
            if (text.Length == 0) return Error(400, "还没有旁白文案。");
            var url = FileUrl(Store(await SpeakAsync(text, 1, "wav"), "audio/wav"));
            return Change(id, current =>
            {
                current["audio"] = new JsonObject { ["state"] = "ready", ["resultUrl"] = url, ["seconds"] = ReadingSeconds(text, 1) };
                return null;
            });
        });
        app.MapPost(Root + "/materials/end-frame", async (JsonElement body) =>
            await FromPrefixAsync(body, "jpg", ["-sseof", "-1"], ["-update", "1", "-q:v", "2"], "image/jpeg"));
        app.MapPost(Root + "/materials/continuation-video", async (JsonElement body) =>
            await FromPrefixAsync(body, "mp4", ["-sseof", "-5"], ["-c:v", "libx264", "-pix_fmt", "yuv420p"], "video/mp4"));
    }

    private static IResult Change(string id, Func<JsonObject, string?> change)
    {
        if (!Workflows.TryGetValue(id, out var workflow)) return Error(404, "任务不存在。");
        lock (workflow)
        {
            if (change(workflow) is { } refusal) return Error(409, refusal);
            workflow["revision"] = workflow["revision"]!.GetValue<int>() + 1;
            return Results.Json(workflow);
        }
    }

    private static async Task<IResult> FromPrefixAsync(JsonElement body, string format, string[] input, string[] output, string type)
    {
        var assetId = body.TryGetProperty("prefixMaterial", out var prefix) ? Text(prefix, "assetId") : "";
        if (!Files.TryGetValue(assetId, out var file)) return Error(400, "成片素材不存在。");
        var id = Store(await FfmpegAsync(file.Bytes, format, output, input), type);
        return Results.Json(new { assetId = id, url = FileUrl(id) });
    }

    private static object Quote(double seconds) => new
    {
        analysisCent = AnalysisCent,
        videoCent = (int)Math.Ceiling(Math.Max(seconds, 1)) * 30,
        audioCent = AudioCent,
    };

    private static object Describe(Voice voice) => new
    {
        id = voice.Id, voiceId = voice.State == "ready" ? VoiceId(voice) : "", label = voice.Label, state = voice.State, owned = true,
    };

    private static string VoiceId(Voice voice) => voice.Id;

    /// <summary>The account a request is made for: its bearer token.</summary>
    private static string Owner(HttpRequest request) => request.Headers.Authorization.ToString();

    /// <summary>About 4.5 characters a second at normal speed.</summary>
    private static double ReadingSeconds(string text, double speed) => Math.Round(Math.Max(1, text.Length / (4.5 * Math.Max(0.5, speed))), 2);

    private static Task<byte[]> SpeakAsync(string text, double speed, string format) =>
        FfmpegAsync(null, format, format == "mp3" ? ["-c:a", "libmp3lame"] : ["-c:a", "pcm_s16le"],
            ["-f", "lavfi", "-i", "sine=frequency=220:duration=" + ReadingSeconds(text, speed).ToString(CultureInfo.InvariantCulture)]);

    private static async Task<(byte[] Bytes, string Name)> UploadAsync(HttpRequest request)
    {
        var form = await request.ReadFormAsync();
        var file = form.Files.GetFile("file") ?? throw new BadHttpRequestException("缺少文件。");
        using var buffer = new MemoryStream();
        await file.CopyToAsync(buffer);
        return (buffer.ToArray(), file.FileName);
    }

    private static string Store(byte[] bytes, string contentType)
    {
        var id = Guid.NewGuid().ToString("N");
        Files[id] = new StoredFile(bytes, contentType);
        return id;
    }

    private static string FileUrl(string id) => $"{Root.TrimStart('/')}/files/{id}";

    private static async Task<double> DurationAsync(byte[] media)
    {
        var (_, log) = await RunAsync(media, null, ["-f", "null", "-"], []);
        var match = Regex.Match(log, @"Duration: (\d+):(\d{2}):(\d{2}(?:\.\d+)?)");
        return match.Success
            ? int.Parse(match.Groups[1].Value) * 3600 + int.Parse(match.Groups[2].Value) * 60 + double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture)
            : 0;
    }

    /// <summary>Runs ffmpeg on <paramref name="media"/> (or on <paramref name="input"/> alone) and returns the output file's bytes.</summary>
    private static async Task<byte[]> FfmpegAsync(byte[]? media, string format, string[] output, string[]? input = null)
    {
        var (bytes, log) = await RunAsync(media, format, output, input ?? []);
        return bytes ?? throw new InvalidOperationException("ffmpeg 失败：" + log);
    }

    private static async Task<(byte[]? Output, string Log)> RunAsync(byte[]? media, string? format, string[] output, string[] input)
    {
        var folder = Directory.CreateTempSubdirectory("standin-video-").FullName;
        try
        {
            var arguments = new List<string> { "-y", "-hide_banner" };
            arguments.AddRange(input);
            if (media is not null)
            {
                var source = Path.Combine(folder, "input");
                await File.WriteAllBytesAsync(source, media);
                arguments.AddRange(["-i", source]);
            }
            arguments.AddRange(output);
            var target = format is null ? null : Path.Combine(folder, "output." + format);
            if (target is not null) arguments.Add(target);
            var info = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true, RedirectStandardOutput = true };
            foreach (var argument in arguments) info.ArgumentList.Add(argument);
            using var process = Process.Start(info)!;
            var log = process.StandardError.ReadToEndAsync();
            await process.StandardOutput.ReadToEndAsync();
            await process.WaitForExitAsync();
            return (target is not null && process.ExitCode == 0 && File.Exists(target) ? await File.ReadAllBytesAsync(target) : null, await log);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var text) && text.ValueKind == JsonValueKind.String ? text.GetString()!.Trim() : "";

    private static double Number(JsonElement value, string name) =>
        value.TryGetProperty(name, out var number) && number.ValueKind == JsonValueKind.Number ? number.GetDouble() : 0;

    private static IResult Error(int status, string message) => Results.Json(new { message }, statusCode: status);
}
