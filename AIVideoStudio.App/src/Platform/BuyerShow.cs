/*
 * Defines the six built-in buyer-show templates in code and publishes a template to a cloud
 * service as a zip pack; it can also change a published pack's visibility or enabled state.
 * Publishing resolves the template's local image files and fills in fallbacks for missing ones. It
 * then re-encodes the images as JPEGs in a throwaway temp folder and zips them in memory with a
 * JSON manifest. Finally it deletes the folder and POSTs the zip as multipart form data with a
 * bearer token. The two PATCH methods share the same base URL rule, login check, timeout pattern
 * and error formatting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

public static class BuyerShowCatalog
{
    /// <summary>
    /// Every built-in template receives this value as the last argument in Female, so all six carry
    /// the same revision string.
    /// </summary>
    public const string Revision = "2026-11-27-buyer-show-v3";

    /// <summary>
    /// Built from the application's base directory, so it follows the install location rather than
    /// the process working directory.
    /// </summary>
    public static string AssetDirectory =>
        Path.Combine(AppContext.BaseDirectory, "Assets", "BuyerShow");

    /// <summary>
    /// Created once when the type initializes. The order arguments run 0 to 5 in listing order.
    /// Only the fitting-room and elevator entries override capture to phone_selfie; the other four
    /// take Female's phone_snapshot default.
    /// </summary>
    public static IReadOnlyList<BuyerShowTemplate> BuiltIn { get; } =
    [
        Female(
            "fitting-school",
            "试衣间 · 学院甜酷",
            "试衣间",
            "fitting.jpg",
            "紫色毛绒开衫 + 白色细吊带 + 黑色短裤 + 浅蓝打底裤 + 白帆布鞋；真实试衣间硬闪，4 个景别。",
            ["试衣间", "针织", "甜酷", "学院"], 0,
            sceneSource: "real narrow fitting room: pale blue walls, dark blue carpet, thin-framed mirror panels, cardboard paper rolls on the left, wooden hangers, harsh overhead flash, slightly worn, not a boutique",
            tonePreset: "sweet",
            toneKey: "cool",
            stylingPrompt:
                "BUYER-SHOW STYLING LOCK — the complete outfit is fixed: a purple mohair crew-neck cardigan with gold buttons and a small chest label, over a thin white camisole; black tailored shorts; pale blue tights; white canvas sneakers. " +
                "PROPORTION — cropped cardigan with shorts and tights, one narrow point at the ankle. " +
                "PALETTE — purple, black and pale blue; at most three colours, repeat one accent in at least two places. " +
                "Keep every companion piece identical in every shot; only pose, framing, camera and expression change.",
            capture: "phone_selfie",
            captureLabel: "手机自拍"),
        Female(
            "bedroom-casual",
            "卧室 · 韩系松弛",
            "卧室",
            "bedroom.jpg",
            "灰色 V 领开衫 + 白色内搭 + 灰色运动短裤 + 白色毛绒袜；日式榻榻米房间，自然柔光。",
            ["居家", "针织", "松弛", "日系"], 1,
            sceneSource: "lived-in Japanese tatami room: shoji doors, low wooden cabinet, window with green plants, soft overcast daylight, tidy but homely",
            tonePreset: "minimal",
            toneKey: "warm",
            stylingPrompt:
                "BUYER-SHOW STYLING LOCK — the complete outfit is fixed: a grey cable-knit V-neck cardigan over a white V-neck vest with small buttons; grey lounge shorts with a pale blue side stripe; white fluffy socks. " +
                "PROPORTION — cardigan and shorts, one narrow point at the socks. " +
                "PALETTE — grey, white and pale blue; at most three colours, repeat one accent in at least two places. " +
                "Keep every companion piece identical in every shot; only pose, framing, camera and expression change."),
        Female(
            "cafe-minimal",
            "咖啡店 · 暖光随拍",
            "咖啡店",
            "cafe.jpg",
            "灰色彩色扣开衫 + 浅灰豹纹阔腿裤 + 棕色皮包；暖光咖啡店，手机随手拍。",
            ["咖啡店", "针织", "豹纹", "暖光"], 2,
            sceneSource: "warm cafe interior: white brick wall, dark wood beams and low tables, warm wall sconces, evening light",
            tonePreset: "casual",
            toneKey: "warm",
            stylingPrompt:
                "BUYER-SHOW STYLING LOCK — the complete outfit is fixed: a grey cable-knit cardigan with multicolour buttons and pale blue blanket stitching; light grey leopard-print wide-leg trousers; a brown leather shoulder bag; dark brown shoes. " +
                "PROPORTION — cropped cardigan with wide trousers, one narrow point at the shoes. " +
                "PALETTE — grey, leopard neutral and brown; at most three colours, repeat one accent in at least two places. " +
                "Keep every companion piece identical in every shot; only pose, framing, camera and expression change."),
        Female(
            "street-cargo",
            "街拍 · 红砖随拍",
            "街拍",
            "street.jpg",
            "青柠绿波浪门襟开衫 + 棕色麂皮短裤 + 麂皮堆堆靴 + 棕色皮包；红砖建筑街拍。",
            ["街拍", "针织", "红砖", "复古"], 3,
            sceneSource: "red-brick historic building facade, city sidewalk, black bollards, overcast soft daylight",
            tonePreset: "street",
            toneKey: "cool",
            stylingPrompt:
                "BUYER-SHOW STYLING LOCK — the complete outfit is fixed: a lime-green crew-neck cardigan with cream wavy side panels and a small chest logo; brown suede shorts; taupe slouch boots; a brown leather shoulder bag. " +
                "PROPORTION — cardigan with shorts and tall boots, one narrow point at the boot shaft. " +
                "PALETTE — lime, brown and cream; at most three colours, repeat one accent in at least two places. " +
                "Keep every companion piece identical in every shot; only pose, framing, camera and expression change."),
        Female(
            "elevator-chic",
            "电梯 · 甜酷通勤",
            "电梯",
            "elevator.jpg",
            "灰色蓝波浪门襟拉链开衫 + 蓝色阔腿牛仔裤 + 酒红腋下包；电梯镜面通勤自拍。",
            ["电梯", "通勤", "拉链", "甜酷"], 4,
            sceneSource: "small elevator interior: brushed stainless steel walls, mirror panel, metal handrail, floor buttons, warm reflected light",
            tonePreset: "commute",
            toneKey: "cool",
            stylingPrompt:
                "BUYER-SHOW STYLING LOCK — the complete outfit is fixed: a grey zip-front cardigan with a blue wavy placket and multicolour buttons; blue wide-leg jeans; dark brown shoes; a burgundy leather shoulder bag. " +
                "PROPORTION — cropped cardigan with wide jeans, one narrow point at the shoes. " +
                "PALETTE — grey, blue and burgundy; at most three colours, repeat one accent in at least two places. " +
                "Keep every companion piece identical in every shot; only pose, framing, camera and expression change.",
            capture: "phone_selfie",
            captureLabel: "手机自拍"),
        Female(
            "mall-commute",
            "商场 · 运动随拍",
            "商场",
            "mall.jpg",
            "红色杜宾提花毛衣 + 白色工装裤 + 白厚底鞋 + 米色托特；蓝白运动商场。",
            ["商场", "运动", "毛衣", "随拍"], 5,
            sceneSource: "sporty mall store interior: blue and white walls, grey tile, red bench, clothing racks, bright retail lighting",
            tonePreset: "casual",
            toneKey: "cool",
            stylingPrompt:
                "BUYER-SHOW STYLING LOCK — the complete outfit is fixed: a red crew-neck sweater with a doberman graphic and plaid cuffs/hem; white cargo trousers; white chunky sneakers; a beige canvas tote. " +
                "PROPORTION — oversized sweater with wide cargo trousers, one narrow point at the sneakers. " +
                "PALETTE — red, white and beige; at most three colours, repeat one accent in at least two places. " +
                "Keep every companion piece identical in every shot; only pose, framing, camera and expression change.")
    ];

    /// <summary>
    /// Fills every field that does not vary between the built-ins: gender "female", aspect "3:4",
    /// the same four framing names, and a cover path under "covers/". It also builds four preview
    /// paths from the cover's file stem, matching the literal 4 passed alongside the cover path.
    /// </summary>
    private static BuyerShowTemplate Female(
        string id, string name, string scene, string cover, string summary, IReadOnlyList<string> tags, int order,
        string sceneSource, string tonePreset, string toneKey, string stylingPrompt,
        string capture = "phone_snapshot", string captureLabel = "手机随手拍")
    {
        // The slug is the text before the first dot, so "fitting.jpg" gives "fitting", previews
        // "previews/fitting/01.jpg" through "04.jpg", and cover "covers/fitting.jpg".
        string slug = cover.Split('.')[0];
        return new BuyerShowTemplate(id, name, scene, cover, "covers/" + cover, 4,
            capture, captureLabel, summary, tags, true, "3:4", order, true,
            ["previews/" + slug + "/01.jpg", "previews/" + slug + "/02.jpg",
             "previews/" + slug + "/03.jpg", "previews/" + slug + "/04.jpg"],
            stylingPrompt,
            ["FullBody", "HalfBody", "ThreeQuarter", "CloseUp"],
            sceneSource,
            tonePreset,
            "", "female", "", null, 0, true, toneKey, "", true, null, null, "",
            Revision);
    }
}

/// <summary>
/// Holds the pack id and version the server reported, or the locally computed values when the
/// response omits them.
/// </summary>
public sealed record BuyerShowPackPublishResult(string PackId, int Version);

public static class BuyerShowCloudPackPublisher
{
    /// <summary>
    /// Only a null CloudBaseUrl setting falls back to this value.
    /// </summary>
    private const string DefaultCloudBaseUrl = "https://cloud-service.example:18444/cloud";

    /// <summary>
    /// Manifest keys come out camelCased, and null-valued template fields are left out of
    /// template.json entirely rather than written as null.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new()
    {
        PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// The order is fixed: check login, resolve and normalize files, build the zip, delete the temp
    /// folder, then send. Missing login, a missing scene plate, or a non-success response each
    /// raise an exception. Nothing is uploaded in those cases. A successful call logs the result
    /// when a log callback is given.
    /// </summary>
    public static async System.Threading.Tasks.Task<BuyerShowPackPublishResult> PublishAsync(
        System.Net.Http.HttpClient http,
        AppSettings settings,
        BuyerShowTemplate template,
        bool publicTemplate,
        bool includeChildren,
        Action<string>? log,
        System.Threading.CancellationToken token)
    {
        // Trimming the trailing slash keeps the joined URL free of a double slash, e.g. "…/cloud/"
        // becomes "…/cloud" before "/buyer-show-template-packs" is appended.
        string root = (settings.CloudBaseUrl ?? DefaultCloudBaseUrl).Trim().TrimEnd('/');
        string? token0 = settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token0)) throw new InvalidOperationException("请用主账号登录后再发布模板。");
        // Reusing an existing CloudPackId keeps republishes on the same cloud pack. Otherwise the
        // local id is sanitized into a pack id.
        string packId = string.IsNullOrWhiteSpace(template.CloudPackId) ? SafePackId(template.Id) : template.CloudPackId!;
        // Negative stored versions are clamped, so CloudVersion 0 or -2 publishes as 1, and
        // CloudVersion 3 publishes as 4.
        int version = Math.Max(0, template.CloudVersion) + 1;

        string scenePath = BuyerShowTemplateStore.Resolve(template.ScenePlateFile);
        string coverPath = BuyerShowTemplateStore.Resolve(template.CoverFile);
        // A missing cover falls back to the scene plate. If both are missing, the scene check
        // below reports the scene path, since the cover now points at it.
        if (!File.Exists(coverPath)) coverPath = scenePath;
        if (!File.Exists(scenePath)) throw new FileNotFoundException("场景样片不存在。", scenePath);
        if (!File.Exists(coverPath)) throw new FileNotFoundException("封面不存在。", coverPath);

        // A null Previews list counts as empty, and preview files that do not exist are dropped
        // silently rather than failing the publish.
        System.Collections.Generic.List<string> previewPaths =
            [.. (template.Previews ?? Array.Empty<string>())
                .Select(BuyerShowTemplateStore.Resolve).Where(File.Exists)];
        // With no usable previews, the cover becomes the single preview, so the pack always has at
        // least one.
        if (previewPaths.Count == 0) previewPaths.Add(coverPath);

        // Eight hex characters of a fresh GUID give each publish its own folder, so concurrent
        // publishes do not overwrite each other's normalized images.
        string workDir = Path.Combine(Path.GetTempPath(), "aivideo-buyer-show-pack-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(workDir);
        byte[] zip;
        try
        {
            // All images go through the same normalizer with the same arguments, writing copies
            // into workDir. The paths are replaced with those copies, which is why zipping must
            // finish before the finally block deletes the folder.
            coverPath = PackImageNormalizer.ToJpeg(coverPath, workDir, "cover", 2560, 90);
            scenePath = PackImageNormalizer.ToJpeg(scenePath, workDir, "scene", 2560, 90);
            // Preview copies are named by one-based position, so the first becomes "preview-01".
            previewPaths = [.. previewPaths.Select((path, index) =>
                PackImageNormalizer.ToJpeg(path, workDir, $"preview-{index + 1:00}", 2560, 90))];
            // 清单里写死了 cover.jpg / scene.jpg 与 previews/NN.jpg，这三个名字必须也是实际发出去的。
            const string coverArchiveName = "cover.jpg";
            const string sceneArchiveName = "scene.jpg";
            // Built from previewPaths, so it has the same length and order; index 0 maps to
            // "previews/01.jpg" and the loop below pairs the two lists by index.
            System.Collections.Generic.List<string> previewArchiveNames =
                [.. previewPaths.Select((_, index) => "previews/" + (index + 1).ToString("00") + ".jpg")];
            // The zip lives only in memory; no archive file is written to disk.
            using var ms = new MemoryStream();
            // The file fields point at names inside the archive, not local paths. The local packId
            // is included so the manifest id matches the pack_id form field.
            var manifest = new
            {
                packId, template.Name, template.Scene, template.ScenePrompt, template.Capture, template.CaptureLabel,
                template.Shots, template.CoverAspect, template.Framings, template.Styling, template.SortOrder,
                template.StylingDirection, template.StylingNotes, template.Gender,
                template.TargetScope, template.Summary, template.Tags,
                template.ToneKey, template.TonePrompt,
                CoverFile = coverArchiveName, Previews = previewArchiveNames, ScenePlateFile = sceneArchiveName
            };
            // leaveOpen is true so the MemoryStream survives the archive's disposal. Disposal
            // writes the zip's central directory, so ToArray must run after this block closes.
            using (var archive = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                AddText(archive, "template.json", System.Text.Json.JsonSerializer.Serialize(manifest, JsonOptions));
                AddFile(archive, coverArchiveName, coverPath);
                AddFile(archive, sceneArchiveName, scenePath);
                for (int i = 0; i < previewPaths.Count; i++)
                    AddFile(archive, previewArchiveNames[i], previewPaths[i]);
            }
            zip = ms.ToArray();
        }
        finally
        {
            // Runs whether zipping succeeded or threw, and swallows delete errors so cleanup never
            // masks the real outcome; the zip bytes are already in memory.
            try { Directory.Delete(workDir, true); } catch { }
        }

        // Booleans are sent as the lowercase strings "true" and "false", and a fresh publish
        // always asks for the pack to be enabled.
        using var form = new System.Net.Http.MultipartFormDataContent();
        form.Add(new System.Net.Http.StringContent(packId, System.Text.Encoding.UTF8), "pack_id");
        form.Add(new System.Net.Http.StringContent(version.ToString()), "version");
        form.Add(new System.Net.Http.StringContent(template.Name ?? "", System.Text.Encoding.UTF8), "name");
        form.Add(new System.Net.Http.StringContent(template.Summary ?? "", System.Text.Encoding.UTF8), "description");
        form.Add(new System.Net.Http.StringContent(includeChildren ? "true" : "false"), "include_children");
        form.Add(new System.Net.Http.StringContent(publicTemplate ? "true" : "false"), "public");
        form.Add(new System.Net.Http.StringContent("true"), "enabled");
        var file = new System.Net.Http.ByteArrayContent(zip);
        file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/zip");
        form.Add(file, "file", "pack.zip");

        // Cancels on the caller's token or after two minutes, whichever comes first. The limit
        // covers both sending and reading the response body.
        using var timeout = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(TimeSpan.FromMinutes(2));
        using var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post,
            root + "/buyer-show-template-packs") { Content = form };
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token0);
        using var response = await http.SendAsync(request, timeout.Token).ConfigureAwait(false);
        string body = await response.Content.ReadAsStringAsync(timeout.Token).ConfigureAwait(false);
        // The error includes the numeric status and at most 300 characters of the response body.
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"发布失败（{(int)response.StatusCode}）：{Short(body)}");
        // A success response whose body is not valid JSON makes Parse throw, even though the
        // upload itself went through.
        using var doc = System.Text.Json.JsonDocument.Parse(body);
        // Falls back to the local values when a property is absent, when packId is JSON null, or
        // when version is not a 32-bit integer. GetString throws if packId holds a number or
        // object.
        string outId = doc.RootElement.TryGetProperty("packId", out var idElement) ? idElement.GetString() ?? packId : packId;
        int outVer = doc.RootElement.TryGetProperty("version", out var v) && v.TryGetInt32(out int n) ? n : version;
        log?.Invoke($"买家秀模板已发布到云端：{outId} v{outVer}");
        return new BuyerShowPackPublishResult(outId, outVer);
    }

    public static async System.Threading.Tasks.Task SetPublicAsync(
        System.Net.Http.HttpClient http, AppSettings settings, string packId, bool publicTemplate,
        System.Threading.CancellationToken token)
    {
        string root = (settings.CloudBaseUrl ?? DefaultCloudBaseUrl).Trim().TrimEnd('/');
        string? token0 = settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token0)) throw new InvalidOperationException("请用主账号登录后再修改模板可见范围。");
        using var request = new System.Net.Http.HttpRequestMessage(
            System.Net.Http.HttpMethod.Patch,
            root + "/buyer-show-template-packs/" + Uri.EscapeDataString(packId));
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token0);
        request.Content = new System.Net.Http.StringContent(
            System.Text.Json.JsonSerializer.Serialize(new { @public = publicTemplate }), System.Text.Encoding.UTF8,
            "application/json");
        using var timeout = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(token);
        // Toggles are small JSON requests, so they get a 30-second limit instead of the upload's
        // two minutes.
        timeout.CancelAfter(TimeSpan.FromSeconds(30));
        using var response = await http.SendAsync(request, timeout.Token).ConfigureAwait(false);
        string body = await response.Content.ReadAsStringAsync(timeout.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"云端可见范围更新失败（{(int)response.StatusCode}）：{Short(body)}");
    }

    /// <summary>
    /// Same shape as SetPublicAsync but sends {"enabled":…}. The response body is read only to
    /// build an error message.
    /// </summary>
    public static async System.Threading.Tasks.Task SetEnabledAsync(
        System.Net.Http.HttpClient http, AppSettings settings, string packId, bool enabled,
        System.Threading.CancellationToken token)
    {
        string root = (settings.CloudBaseUrl ?? DefaultCloudBaseUrl).Trim().TrimEnd('/');
        string? token0 = settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token0)) throw new InvalidOperationException("请用主账号登录后再修改模板状态。");
        using var request = new System.Net.Http.HttpRequestMessage(
            System.Net.Http.HttpMethod.Patch,
            root + "/buyer-show-template-packs/" + Uri.EscapeDataString(packId));
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token0);
        request.Content = new System.Net.Http.StringContent(
            System.Text.Json.JsonSerializer.Serialize(new { enabled }), System.Text.Encoding.UTF8,
            "application/json");
        using var timeout = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(TimeSpan.FromSeconds(30));
        using var response = await http.SendAsync(request, timeout.Token).ConfigureAwait(false);
        string body = await response.Content.ReadAsStringAsync(timeout.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"云端状态更新失败（{(int)response.StatusCode}）：{Short(body)}");
    }

    /// <summary>
    /// Encoding.UTF8.GetBytes emits no byte-order mark, so template.json starts directly with its
    /// JSON text.
    /// </summary>
    private static void AddText(System.IO.Compression.ZipArchive archive, string name, string text)
    {
        var entry = archive.CreateEntry(name, System.IO.Compression.CompressionLevel.Fastest);
        // In Create mode a ZipArchive allows only one open entry at a time, so this stream must be
        // disposed before the next entry is created.
        using var stream = entry.Open();
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Streams the file into the entry rather than loading it whole; the entry stream closes before
    /// the next CreateEntry for the same reason as in AddText.
    /// </summary>
    private static void AddFile(System.IO.Compression.ZipArchive archive, string name, string path)
    {
        var entry = archive.CreateEntry(name, System.IO.Compression.CompressionLevel.Fastest);
        using var target = entry.Open();
        using var file = File.OpenRead(path);
        file.CopyTo(target);
    }

    private static string SafePackId(string value)
    {
        // Any character that is not a letter, digit, '-' or '_' becomes '_'. char.IsLetterOrDigit
        // accepts Unicode letters, so "试衣间" stays intact while "Fitting Room#1" becomes
        // "Fitting_Room_1".
        string safe = new((value ?? "").Select(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_' ? ch : '_').ToArray());
        // Trimming only strips underscores at the ends, so "__abc__" becomes "abc".
        safe = safe.Trim('_');
        // Null, empty, or all-invalid input such as "###" ends up empty after trimming and gets a
        // random "bs-" id instead.
        return safe.Length == 0 ? "bs-" + Guid.NewGuid().ToString("N")[..8] : safe;
    }

    /// <summary>
    /// Keeps exception messages bounded by cutting server bodies to their first 300 characters.
    /// </summary>
    private static string Short(string text) => text.Length <= 300 ? text : text[..300];
}

/// <summary>
/// Pairs a cloud template pack page with an integer count named Changed.
/// </summary>
public sealed record BuyerShowSyncPage(CloudBuyerShowTemplatePackPage Page, int Changed);
