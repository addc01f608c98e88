// Stand-in for the cloud's style-library service (api/style-library/…): each account's styles with
// their photos, cover, backgrounds, grooming and accessories, outfit boards, the public style square,
// analysis and extraction jobs, batches, and the payment of charged requests. Images are kept by
// SHA-256, and a thumbnail is the image itself. Jobs finish when polled (a read of their style or of
// the job moves them one step), with results built from the request. Charged requests need a paid
// order, and orders stay unpaid until a test pays one by POSTing to its payment page, which takes the
// order's amount from the balance and is refused when it is short.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudStandIn;

internal static class StyleEndpoints
{
    private const int MaxBackgrounds = 20;
    private static readonly string[] Policies = ["AUTO", "REQUIRED", "FORBIDDEN"];

    private sealed class State
    {
        public readonly Dictionary<string, (byte[] Bytes, string Mime)> Blobs = new();
        public readonly Dictionary<string, JsonObject> Styles = new(), Items = new(), Boards = new(), Publics = new(),
            Jobs = new(), Payments = new(), Uploads = new(), Tasks = new(), Batches = new(), RecipeBatches = new(), Imports = new();
        public readonly Dictionary<string, string> GenerationImages = new();
    }

    private sealed record Caller(string Id, bool Admin);

    public static void Map(WebApplication app)
    {
        var state = new State();
        var book = AccountBook.Of(app);
        var ledger = BillingEndpoints.Ledger.Of(app);
        var api = app.MapGroup("/api/style-library");

        IResult Run(HttpRequest request, Func<Caller, IResult> handle)
        {
            if (CallerOf(book, request) is not { } caller) return Error(401, "请先登录。");
            lock (state) return handle(caller);
        }

        async Task<IResult> RunForm(HttpRequest request, Func<Caller, JsonObject, IFormFileCollection, IResult> handle)
        {
            var form = await request.ReadFormAsync();
            var fields = form.TryGetValue("fields", out var text) ? JsonNode.Parse(text.ToString())!.AsObject() : new JsonObject();
            var files = form.Files;
            return Run(request, caller => handle(caller, fields, files));
        }

        string Put(IFormFile file)
        {
            using var stream = new MemoryStream();
            file.CopyTo(stream);
            return PutBytes(stream.ToArray(), file.ContentType is { Length: > 0 } mime ? mime : "image/png");
        }

        string PutBytes(byte[] bytes, string mime)
        {
            var sha = Convert.ToHexStringLower(SHA256.HashData(bytes));
            state.Blobs[sha] = (bytes, mime);
            return sha;
        }

        IResult Image(string? sha) =>
            sha is not null && state.Blobs.TryGetValue(sha, out var blob) ? Results.Bytes(blob.Bytes, blob.Mime) : Error(404, "图片不存在。");

        JsonObject? OwnStyle(Caller caller, string id) =>
            state.Styles.TryGetValue(id, out var style) && Str(style, "_owner") == caller.Id ? style : null;

        IResult WithStyle(HttpRequest request, string id, Func<Caller, JsonObject, IResult> handle) => Run(request, caller =>
        {
            if (OwnStyle(caller, id) is not { } style) return Error(404, "风格不存在。");
            Advance(style);
            return handle(caller, style);
        });

        IResult StyleResult(JsonObject style) => Results.Json(Present(style));

        // The style as the client sees it: internal fields (starting with "_") left out, the reused
        // accessories and the active background filled in.
        JsonObject Present(JsonObject style)
        {
            var view = new JsonObject();
            foreach (var (key, value) in style)
                if (!key.StartsWith('_')) view[key] = value?.DeepClone();
            view["linkedItems"] = new JsonArray(Strings(style, "_linked").Where(state.Items.ContainsKey)
                .Select(id => (JsonNode)Public(state.Items[id])).ToArray());
            view["background"] = Array(style, "backgrounds").FirstOrDefault(b => b!["active"]!.GetValue<bool>())?.DeepClone();
            return view;
        }

        JsonObject NewStyle(Caller caller, string id, string name, string summary)
        {
            var style = new JsonObject
            {
                ["styleId"] = id, ["name"] = name, ["summary"] = summary, ["baseSummary"] = summary, ["photos"] = new JsonArray(),
                ["backgrounds"] = new JsonArray(), ["revision"] = 1L, ["analysisPriceCent"] = 100, ["lightweightAnalysisPriceCent"] = 50,
                ["createdAt"] = Now(), ["deletedAt"] = 0L, ["_owner"] = caller.Id, ["_linked"] = new JsonArray(),
                ["_claims"] = new JsonArray(), ["_companions"] = new JsonArray(), ["_gallery"] = new JsonArray(),
            };
            state.Styles[id] = style;
            return style;
        }

        JsonObject AddPhoto(JsonObject style, string sha)
        {
            var photo = new JsonObject
            {
                ["photoId"] = Guid.NewGuid().ToString("N"), ["sha256"] = sha, ["mime"] = state.Blobs[sha].Mime, ["status"] = "PENDING",
                ["summary"] = "", ["referenceScopes"] = new JsonArray("full"), ["referenceRoles"] = new JsonArray(),
            };
            Array(style, "photos").Add(photo);
            Changed(style);
            return photo;
        }

        // A change of the photos: the revision moves on, and an existing analysis no longer covers them.
        void Changed(JsonObject style)
        {
            style["revision"] = style["revision"]!.GetValue<long>() + 1;
            if (style["analysis"] is not null) style["analysisNeedsRefresh"] = true;
            foreach (var photo in Array(style, "photos").Select(p => p!.AsObject()))
            {
                var roles = Strings(photo, "referenceRoles");
                var effective = roles.Length > 0 ? roles.ToList() : ["style_reference"];
                if (Str(photo, "photoId") == Str(style, "heroPhotoId") && !effective.Contains("full_body_hero")) effective.Add("full_body_hero");
                photo["effectiveReferenceRoles"] = new JsonArray(effective.Select(r => (JsonNode)r).ToArray());
            }
        }

        // Moves the style's jobs one step: QUEUED → RUNNING → SUCCEEDED, then applies the result.
        void Advance(JsonObject style)
        {
            foreach (var job in state.Jobs.Values.Where(j => Str(j, "styleId") == Str(style, "styleId")).ToArray())
                Step(job);
        }

        void Step(JsonObject job)
        {
            switch (Str(job, "status"))
            {
                case "QUEUED": job["status"] = "RUNNING"; break;
                case "RUNNING":
                    job["status"] = "SUCCEEDED";
                    Apply(job);
                    break;
            }
        }

        // Saves a finished job's result to its style once.
        void Apply(JsonObject job)
        {
            if (job["applied"]?.GetValue<bool>() == true || !state.Styles.TryGetValue(Str(job, "styleId")!, out var style)) return;
            job["applied"] = true;
            var photoIds = Strings(job, "photoIds");
            var photos = Array(style, "photos").Select(p => p!.AsObject()).Where(p => photoIds.Contains(Str(p, "photoId"))).ToList();
            var name = Str(style, "name");
            switch (Str(job, "kind"))
            {
                case "extraction":
                    foreach (var (photo, index) in photos.Select((p, i) => (p, i + 1)))
                    {
                        photo["status"] = "SUCCEEDED";
                        var id = Guid.NewGuid().ToString("N");
                        state.Items[id] = new JsonObject
                        {
                            ["itemId"] = id, ["name"] = $"{name} · 照片{index} 搭配品", ["category"] = "ACCESSORY", ["styleId"] = Str(style, "styleId"),
                            ["sourceStyleName"] = name, ["photoId"] = Str(photo, "photoId"), ["sha256"] = Str(photo, "sha256"),
                            ["mime"] = Str(photo, "mime"), ["saved"] = false, ["_owner"] = Str(style, "_owner"),
                        };
                        Array(photo, "items").Add(Public(state.Items[id]));
                    }
                    break;
                case "analysis":
                    var traits = photos.Select((p, i) => (JsonNode)$"照片{i + 1}｜{name}").ToArray();
                    style["analysis"] = new JsonObject
                    {
                        ["summary"] = $"{name}：{photos.Count} 张参考图的整组风格", ["traits"] = new JsonArray(traits),
                        ["depthVersion"] = job["depthVersion"]!.DeepClone(), ["photoIds"] = new JsonArray(photoIds.Select(i => (JsonNode)i).ToArray()),
                    };
                    style["analysisTargetDepthVersion"] = job["depthVersion"]!.DeepClone();
                    style["analysisNeedsRefresh"] = false;
                    foreach (var (photo, index) in photos.Select((p, i) => (p, i + 1)))
                    {
                        photo["analysisStatus"] = "SUCCEEDED";
                        photo["summary"] = $"{name} · 照片{index}";
                    }
                    break;
                case "summary":
                    var summary = $"{name}：{Math.Min(job["images"]!.GetValue<int>(), Array(style, "photos").Count)} 张参考图提取的风格描述（深度 {job["depth"]}）"
                        + (Str(job, "note") is { Length: > 0 } note ? "；" + note : "");
                    style["summary"] = summary;
                    if (job["reset"]!.GetValue<bool>() || Str(style, "baseSummary")!.Length == 0) style["baseSummary"] = summary;
                    break;
            }
        }

        JsonObject NewJob(JsonObject style, string kind, JsonObject fields)
        {
            var id = Guid.NewGuid().ToString("N");
            fields["jobId"] = id;
            fields["styleId"] = Str(style, "styleId");
            fields["kind"] = kind;
            fields["status"] = "QUEUED";
            fields["outputCount"] = Array(fields, "outputs").Count;
            state.Jobs[id] = fields;
            return fields;
        }

        JsonObject? PaidOrder(string kind, string styleId, string? batchId) => state.Payments.Values.FirstOrDefault(order =>
            Str(order, "kind") == kind && Str(order, "styleId") == styleId && order["paid"]!.GetValue<bool>()
            && order["used"]?.GetValue<bool>() != true && (batchId is null || Str(order, "batchId") == batchId));

        // Styles

        api.MapGet("/styles", (HttpRequest request) => Run(request, caller =>
        {
            var tiles = request.Query["view"] == "tiles";
            return Results.Json(state.Styles.Values.Where(s => Str(s, "_owner") == caller.Id && s["deletedAt"]!.GetValue<long>() == 0)
                .Select(s =>
                {
                    Advance(s);
                    var view = Present(s);
                    if (tiles) { view.Remove("analysis"); view.Remove("legacyAnalysis"); }
                    return view;
                }).ToArray());
        }));
        api.MapGet("/trash", (HttpRequest request) => Run(request, caller => Results.Json(state.Styles.Values
            .Where(s => Str(s, "_owner") == caller.Id && s["deletedAt"]!.GetValue<long>() > 0).Select(Present).ToArray())));
        api.MapGet("/styles/{id}", (HttpRequest request, string id) => WithStyle(request, id, (_, style) => StyleResult(style)));
        api.MapPost("/styles", (HttpRequest request, JsonObject body) => Run(request, caller =>
            StyleResult(NewStyle(caller, Guid.NewGuid().ToString("N"), Str(body, "name") ?? "", Str(body, "summary") ?? ""))));
        api.MapPatch("/styles/{id}", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (_, style) =>
        {
            if (body["revision"] is { } revision && revision.GetValue<long>() != style["revision"]!.GetValue<long>())
                return Error(409, "风格已在别处修改，请刷新后重试。");
            if (Str(body, "name") is { } name) style["name"] = name;
            if (Str(body, "summary") is { } summary) (style["summary"], style["baseSummary"]) = (summary, summary);
            foreach (var change in Array(body, "photoChanges").Select(c => c!.AsObject()))
                if (Photo(style, Str(change, "photoId")) is { } photo)
                {
                    photo["summary"] = change["summary"]?.DeepClone();
                    photo["referenceRoles"] = change["referenceRoles"]?.DeepClone() ?? new JsonArray();
                    photo["allowedBackgroundIds"] = change["allowedBackgroundIds"]?.DeepClone() ?? new JsonArray();
                }
            Changed(style);
            return StyleResult(style);
        }));
        api.MapPut("/styles/{id}", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (_, style) =>
        {
            // While a job still works on the style, its settings stay as the job read them.
            if (state.Jobs.Values.Any(j => Str(j, "styleId") == id && Str(j, "status") is "QUEUED" or "RUNNING"))
                return Error(409, "风格正在分析，请稍后再改。");
            foreach (var key in new[] { "name", "description", "profileJson", "style", "styleSubcategory", "outfitCount", "uncertainTolerance", "mode",
                "preferNanoBanana", "nanoPreferred", "nanoApproved", "globalReferences", "descriptionMode", "styleSpecificity",
                "garmentExpression", "showSummary", "showPoolOnCard", "cardPreviewPhotoId", "excluded", "textExcluded", "photoOrder",
                "inscriptionExcludedItemIds", "cardBackgroundSource", "selectedBackgroundId" })
                if (body[key] is { } value) style[key] = value.DeepClone();
            if (body["cardPreview"]?.GetValue<bool>() == true) style["cardUploadedAt"] = Now();
            if (Str(body, "halfBodyHeroPhotoId") is { } half) style["halfBodyHeroPhotoId"] = half.Length == 0 ? null : half;
            foreach (var update in Array(body, "photos").Concat(Array(body, "inheritedPhotos")).Select(u => u!.AsObject()))
                if (Photo(style, Str(update, "photoId")) is { } photo)
                {
                    photo["summary"] = update["summary"]?.DeepClone();
                    photo["referenceRoles"] = update["referenceRoles"]?.DeepClone();
                    photo["allowedBackgroundIds"] = update["allowedBackgroundIds"]?.DeepClone();
                }
            var order = Strings(body, "backgroundOrder");
            var backgrounds = Array(style, "backgrounds").Select(b => b!).OrderBy(b => System.Array.IndexOf(order, Str(b, "backgroundId")) is var i && i < 0 ? int.MaxValue : i).ToArray();
            style["backgrounds"] = new JsonArray(backgrounds.Select(b => b.DeepClone()).ToArray());
            Changed(style);
            return StyleResult(style);
        }));
        api.MapDelete("/styles/{id}", (HttpRequest request, string id) => WithStyle(request, id, (_, style) =>
        {
            style["deletedAt"] = Now();
            return Results.NoContent();
        }));
        api.MapPost("/trash/{id}/restore", (HttpRequest request, string id) => WithStyle(request, id, (_, style) =>
        {
            if (style["deletedAt"]!.GetValue<long>() == 0) return Error(409, "风格不在回收站。");
            style["deletedAt"] = 0L;
            return StyleResult(style);
        }));

        // Photos and their upload

        api.MapGet("/styles/{id}/photos/{photoId}/image", (HttpRequest request, string id, string photoId) =>
            WithStyle(request, id, (_, style) => Image(Str(Photo(style, photoId), "sha256"))));
        api.MapDelete("/styles/{id}/photos/{photoId}", (HttpRequest request, string id, string photoId) => WithStyle(request, id, (_, style) =>
        {
            if (Photo(style, photoId) is not { } photo) return Error(404, "照片不存在。");
            Array(style, "photos").Remove(photo);
            foreach (var slot in new[] { "heroPhotoId", "halfBodyHeroPhotoId" })
                if (Str(style, slot) == photoId) style[slot] = null;
            Changed(style);
            return StyleResult(style);
        }));
        api.MapPut("/styles/{id}/hero", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (_, style) =>
        {
            var photoId = Str(body, "photoId") ?? "";
            if (photoId.Length > 0 && Photo(style, photoId) is null) return Error(404, "照片不存在。");
            style[Str(body, "slot") == "half" ? "halfBodyHeroPhotoId" : "heroPhotoId"] = photoId.Length == 0 ? null : photoId;
            Changed(style);
            return StyleResult(style);
        }));
        api.MapPut("/styles/{id}/photos/{photoId}/{field}", (HttpRequest request, string id, string photoId, string field, JsonObject body) =>
            WithStyle(request, id, (_, style) =>
            {
                if (Photo(style, photoId) is not { } photo) return Error(404, "照片不存在。");
                var values = Strings(body, field);
                if (field is not ("roles" or "scopes") || values.Length == 0) return Error(400, "至少保留一种用途。");
                photo[field == "roles" ? "referenceRoles" : "referenceScopes"] = new JsonArray(values.Select(v => (JsonNode)v).ToArray());
                Changed(style);
                return StyleResult(style);
            }));
        api.MapPost("/styles/{id}/uploads", (HttpRequest request, string id, JsonObject body) => Run(request, caller =>
        {
            if (state.Styles.ContainsKey(id) && OwnStyle(caller, id) is null) return Error(404, "风格不存在。");
            var sha = Str(body, "sha256")!.ToLowerInvariant();
            if (state.Blobs.ContainsKey(sha))
            {
                var held = OwnStyle(caller, id) is { } style ? Array(style, "photos").FirstOrDefault(p => Str(p, "sha256") == sha)?.DeepClone() : null;
                return Results.Json(new JsonObject
                {
                    ["session"] = null,
                    ["photo"] = held ?? new JsonObject { ["photoId"] = "", ["sha256"] = sha, ["mime"] = state.Blobs[sha].Mime },
                });
            }
            var session = new JsonObject { ["sessionId"] = Guid.NewGuid().ToString("N"), ["styleId"] = id, ["sha256"] = sha, ["_owner"] = caller.Id };
            state.Uploads[Str(session, "sessionId")!] = session;
            return Results.Json(new JsonObject { ["session"] = Public(session), ["photo"] = null });
        }));
        api.MapPut("/uploads/{sessionId}", (HttpRequest request, string sessionId) => RunForm(request, (caller, _, files) =>
        {
            if (!state.Uploads.TryGetValue(sessionId, out var session) || Str(session, "_owner") != caller.Id) return Error(404, "上传不存在。");
            if (files["source"] is not { } source || files["origin"] is null) return Error(400, "缺少原图。");
            if (Put(source) != Str(session, "sha256")) return Error(400, "原图与初始化时的哈希不一致。");
            session["received"] = true;
            return Results.NoContent();
        }));
        api.MapPost("/uploads/{sessionId}/finalize", (HttpRequest request, string sessionId) => Run(request, caller =>
        {
            if (!state.Uploads.TryGetValue(sessionId, out var session) || Str(session, "_owner") != caller.Id) return Error(404, "上传不存在。");
            if (session["received"] is null) return Error(409, "原图尚未上传。");
            var id = Str(session, "styleId")!;
            var style = OwnStyle(caller, id) ?? NewStyle(caller, id, "", "");
            if (Array(style, "photos").Any(p => Str(p, "sha256") == Str(session, "sha256"))) return Results.NoContent();
            var photo = AddPhoto(style, Str(session, "sha256")!);
            return Results.Json(new JsonObject { ["style"] = Present(style), ["photo"] = photo.DeepClone() });
        }));
        api.MapPost("/styles/{id}/photos", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (_, style) =>
        {
            var shas = Strings(body, "sha256s");
            if (shas.FirstOrDefault(sha => !state.Blobs.ContainsKey(sha)) is { } missing) return Error(409, $"照片 {missing[..8]} 尚未上传。");
            foreach (var photoId in Strings(body, "removedPhotoIds"))
                if (Photo(style, photoId) is { } photo) Array(style, "photos").Remove(photo);
            foreach (var sha in shas.Where(sha => Array(style, "photos").All(p => Str(p, "sha256") != sha)))
                AddPhoto(style, sha);
            if (Str(body, "name") is { Length: > 0 } name) style["name"] = name;
            Changed(style);
            return StyleResult(style);
        }));

        // Cover, backgrounds, grooming

        api.MapGet("/styles/{id}/cover", (HttpRequest request, string id) => WithStyle(request, id, (_, style) => Image(Str(style["cover"], "sha256"))));
        api.MapPut("/styles/{id}/cover", (HttpRequest request, string id) => RunForm(request, (caller, _, files) =>
        {
            if (OwnStyle(caller, id) is not { } style) return Error(404, "风格不存在。");
            if (files["image"] is not { } image) return Error(400, "缺少封面。");
            var sha = Put(image);
            style["cover"] = new JsonObject { ["sha256"] = sha, ["mime"] = state.Blobs[sha].Mime, ["updatedAt"] = Now() };
            return StyleResult(style);
        }));
        api.MapDelete("/styles/{id}/cover", (HttpRequest request, string id) => WithStyle(request, id, (_, style) =>
        {
            style["cover"] = null;
            return StyleResult(style);
        }));
        api.MapGet("/styles/{id}/backgrounds/{backgroundId}/image", (HttpRequest request, string id, string backgroundId) =>
            WithStyle(request, id, (_, style) => Image(Str(Background(style, backgroundId), "sha256"))));
        api.MapPost("/styles/{id}/backgrounds/claims", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (_, style) =>
        {
            var claims = Array(style, "_claims");
            var room = MaxBackgrounds - Array(style, "backgrounds").Count - claims.Count;
            var granted = new List<string>();
            foreach (var item in Array(body, "items").Select(i => i!.AsObject()).Where(i => Photo(style, Str(i, "photoId")) is not null))
                if (granted.Count < room)
                {
                    granted.Add(Str(item, "photoId")!);
                    claims.Add(Str(item, "backgroundId"));
                }
            return Results.Json(new { granted });
        }));
        api.MapPost("/styles/{id}/backgrounds/claims/release", (HttpRequest request, string id, JsonObject body) =>
            WithStyle(request, id, (_, style) =>
            {
                var released = Strings(body, "backgroundIds");
                foreach (var claim in Array(style, "_claims").Where(c => released.Contains(c!.GetValue<string>())).ToArray())
                    Array(style, "_claims").Remove(claim);
                return Results.NoContent();
            }));
        api.MapPut("/styles/{id}/backgrounds/{backgroundId}", (HttpRequest request, string id, string backgroundId) =>
            RunForm(request, (caller, fields, files) =>
            {
                if (OwnStyle(caller, id) is not { } style) return Error(404, "风格不存在。");
                if (Photo(style, Str(fields, "photoId")) is not { } photo || Str(photo, "sha256") != Str(fields, "sourceSha256"))
                    return Error(409, "来源照片已变化，请重新抽取。");
                if (files["image"] is not { } image) return Error(400, "缺少背景图。");
                var backgrounds = Array(style, "backgrounds");
                var claims = Array(style, "_claims");
                if (claims.FirstOrDefault(c => c!.GetValue<string>() == backgroundId) is { } claim) claims.Remove(claim);
                else if (Background(style, backgroundId) is null && backgrounds.Count >= MaxBackgrounds) return Error(409, "背景已满。");
                if (Background(style, backgroundId) is { } old) backgrounds.Remove(old);
                var makeCurrent = fields["makeCurrent"]?.GetValue<bool>() == true;
                if (makeCurrent) foreach (var other in backgrounds) other!["active"] = false;
                var sha = Put(image);
                var (width, height) = PngSize(state.Blobs[sha].Bytes);
                backgrounds.Add(new JsonObject
                {
                    ["backgroundId"] = backgroundId, ["photoId"] = Str(photo, "photoId"), ["sha256"] = sha, ["mime"] = state.Blobs[sha].Mime,
                    ["width"] = width, ["height"] = height, ["active"] = makeCurrent || backgrounds.Count == 0, ["createdAt"] = Now(),
                });
                return StyleResult(style);
            }));
        api.MapDelete("/styles/{id}/backgrounds/{backgroundId}", (HttpRequest request, string id, string backgroundId) =>
            WithStyle(request, id, (_, style) =>
            {
                if (Background(style, backgroundId) is not { } background) return Error(404, "背景不存在。");
                Array(style, "backgrounds").Remove(background);
                return StyleResult(style);
            }));
        api.MapPut("/styles/{id}/backgrounds/active", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (_, style) =>
        {
            if (Background(style, Str(body, "backgroundId")) is null) return Error(404, "背景不存在。");
            foreach (var background in Array(style, "backgrounds")) background!["active"] = Str(background, "backgroundId") == Str(body, "backgroundId");
            return StyleResult(style);
        }));
        api.MapPut("/styles/{id}/grooming", (HttpRequest request, string id) => RunForm(request, (caller, fields, files) =>
        {
            if (OwnStyle(caller, id) is not { } style) return Error(404, "风格不存在。");
            if (Photo(style, Str(fields, "photoId")) is not { } photo || Str(photo, "sha256") != Str(fields, "sourceSha256"))
                return Error(409, "来源照片已变化。");
            if (files["image"] is not { } image) return Error(400, "缺少妆发图。");
            var sha = Put(image);
            style["grooming"] = new JsonObject
            {
                ["sha256"] = sha, ["mime"] = state.Blobs[sha].Mime, ["photoId"] = Str(photo, "photoId"),
                ["description"] = Str(fields, "description") ?? "", ["updatedAt"] = Now(),
            };
            return StyleResult(style);
        }));
        api.MapGet("/styles/{id}/grooming", (HttpRequest request, string id) => WithStyle(request, id, (_, style) => Image(Str(style["grooming"], "sha256"))));
        api.MapDelete("/styles/{id}/grooming", (HttpRequest request, string id) => WithStyle(request, id, (_, style) =>
        {
            style["grooming"] = null;
            return StyleResult(style);
        }));

        // Accessories

        JsonObject NewItem(Caller caller, JsonObject fields, string sha, JsonObject? style)
        {
            var id = Guid.NewGuid().ToString("N");
            var item = new JsonObject
            {
                ["itemId"] = id, ["name"] = Str(fields, "name") ?? "", ["nameEnglish"] = Str(fields, "nameEnglish"),
                ["category"] = Str(fields, "category"), ["styleId"] = Str(style, "styleId") ?? "", ["sourceStyleName"] = Str(style, "name") ?? "",
                ["photoId"] = "", ["sha256"] = sha, ["mime"] = state.Blobs[sha].Mime, ["saved"] = true, ["uploaded"] = true,
                ["thumbnailUrl"] = $"items/{id}/image?thumbnail=true", ["_owner"] = caller.Id,
            };
            state.Items[id] = item;
            // An accessory uploaded or imported for a style is one of the style's own.
            if (style is not null) Array(style, "_linked").Add(id);
            return item;
        }

        JsonObject? OwnItem(Caller caller, string id) => state.Items.TryGetValue(id, out var item) && Str(item, "_owner") == caller.Id ? item : null;

        void DeleteItem(string id)
        {
            state.Items.Remove(id);
            foreach (var style in state.Styles.Values)
                if (Array(style, "_linked").FirstOrDefault(l => l!.GetValue<string>() == id) is { } link) Array(style, "_linked").Remove(link);
        }

        api.MapGet("/items", (HttpRequest request) => Run(request, caller =>
            Results.Json(state.Items.Values.Where(i => Str(i, "_owner") == caller.Id).Select(Public).ToArray())));
        api.MapGet("/items/{id}/image", (HttpRequest request, string id) => Run(request, caller => Image(Str(OwnItem(caller, id), "sha256"))));
        api.MapPost("/items", (HttpRequest request) => RunForm(request, (caller, fields, files) =>
            files["image"] is { } image ? Results.Json(Public(NewItem(caller, fields, Put(image), null))) : Error(400, "缺少图片。")));
        api.MapPost("/styles/{id}/items", (HttpRequest request, string id) => RunForm(request, (caller, fields, files) =>
        {
            if (OwnStyle(caller, id) is not { } style) return Error(404, "风格不存在。");
            if (files["image"] is not { } image) return Error(400, "缺少图片。");
            NewItem(caller, fields, Put(image), style);
            return StyleResult(style);
        }));
        api.MapPatch("/items/{id}", (HttpRequest request, string id, JsonObject body) => Run(request, caller =>
        {
            if (OwnItem(caller, id) is not { } item) return Error(404, "搭配品不存在。");
            foreach (var key in new[] { "name", "nameEnglish", "category", "description" })
                if (body[key] is { } value) item[key] = value.DeepClone();
            if (Str(item, "name") is not { Length: > 0 }) return Error(400, "请输入名称。");
            return Results.Json(Public(item));
        }));
        api.MapDelete("/items/{id}", (HttpRequest request, string id) => Run(request, caller =>
        {
            if (OwnItem(caller, id) is null) return Error(404, "搭配品不存在。");
            DeleteItem(id);
            return Results.NoContent();
        }));
        api.MapDelete("/styles/{id}/items/{itemId}", (HttpRequest request, string id, string itemId) => WithStyle(request, id, (caller, style) =>
        {
            if (OwnItem(caller, itemId) is null) return Error(404, "搭配品不存在。");
            DeleteItem(itemId);
            return StyleResult(style);
        }));
        api.MapPut("/styles/{id}/items/{itemId}", (HttpRequest request, string id, string itemId) => WithStyle(request, id, (caller, style) =>
        {
            if (OwnItem(caller, itemId) is not { } item) return Error(404, "搭配品不存在。");
            if (Str(item, "styleId") != id && !Strings(style, "_linked").Contains(itemId)) Array(style, "_linked").Add(itemId);
            return StyleResult(style);
        }));
        // The board picker's extraction: a photo uploaded under the caller's id, and extracted items kept.
        api.MapPut("/styles/{id}/photos/{photoId}", (HttpRequest request, string id, string photoId) => RunForm(request, (caller, _, files) =>
        {
            if (OwnStyle(caller, id) is not { } style) return Error(404, "风格不存在。");
            if (files["image"] is not { } image) return Error(400, "缺少图片。");
            if (Photo(style, photoId) is null) AddPhoto(style, Put(image))["photoId"] = photoId;
            return StyleResult(style);
        }));
        api.MapPost("/styles/{id}/items/saved", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (caller, _) =>
        {
            foreach (var itemId in Strings(body, "itemIds"))
                if (OwnItem(caller, itemId) is { } item && Str(item, "styleId") == id) item["saved"] = true;
            return Results.NoContent();
        }));
        api.MapPost("/styles/{id}/items/import", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (caller, style) =>
        {
            var companion = state.Publics.TryGetValue(Str(body, "publicId") ?? "", out var snapshot)
                ? Array(snapshot, "companions").FirstOrDefault(c => Str(c, "itemId") == Str(body, "itemId"))?.AsObject() : null;
            if (companion is null) return Error(404, "公共搭配品不存在。");
            NewItem(caller, companion, Str(companion, "sha256")!, style)["uploaded"] = false;
            return StyleResult(style);
        }));
        api.MapPut("/styles/{id}/item-policy", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (_, style) =>
        {
            if (body["policy"] is not JsonObject policy || policy.Any(p => !Policies.Contains(p.Value?.ToString())))
                return Error(400, "每类搭配品的设置须为 AUTO、REQUIRED 或 FORBIDDEN。");
            style["itemPolicy"] = policy.DeepClone();
            return StyleResult(style);
        }));

        // Accessory generation: tasks, uploaded images, generated jobs

        api.MapPost("/styles/{id}/companion-tasks", (HttpRequest request, string id) => WithStyle(request, id, (caller, style) =>
        {
            var task = new JsonObject { ["taskId"] = Guid.NewGuid().ToString("N"), ["styleId"] = id, ["_owner"] = caller.Id };
            state.Tasks[Str(task, "taskId")!] = task;
            return Results.Json(new { taskId = Str(task, "taskId") });
        }));
        api.MapPost("/look-gap-tasks", (HttpRequest request, JsonObject body) => Run(request, caller =>
        {
            if (!state.GenerationImages.ContainsKey(Str(body, "image") ?? "")) return Error(400, "图片未上传。");
            var task = new JsonObject { ["taskId"] = Guid.NewGuid().ToString("N"), ["image"] = Str(body, "image"), ["_owner"] = caller.Id };
            state.Tasks[Str(task, "taskId")!] = task;
            return Results.Json(new { taskId = Str(task, "taskId") });
        }));
        api.MapPost("/generation-images", (HttpRequest request) => RunForm(request, (_, _, files) =>
        {
            if (files["image"] is not { } image) return Error(400, "缺少图片。");
            var key = Guid.NewGuid().ToString("N");
            state.GenerationImages[key] = Put(image);
            return Results.Json(new { key });
        }));
        api.MapGet("/generation-images/{key}", (HttpRequest request, string key) => Run(request, _ => Image(state.GenerationImages.GetValueOrDefault(key))));
        api.MapPost("/styles/{id}/companion-tasks/{taskId}", (HttpRequest request, string id, string taskId, JsonObject body) =>
            WithStyle(request, id, (caller, style) =>
            {
                if (!state.Tasks.TryGetValue(taskId, out var task) || Str(task, "styleId") != id) return Error(404, "任务不存在。");
                if (!state.GenerationImages.ContainsKey(Str(body, "image") ?? "")) return Error(400, "图片未上传。");
                var companions = Array(style, "_companions");
                if (body["replace"]?.GetValue<bool>() == true)
                    foreach (var old in companions.Where(c => Str(c, "taskId") == taskId).ToArray()) companions.Remove(old);
                var slug = Guid.NewGuid().ToString("N")[..12];
                var entry = new JsonObject
                {
                    ["slug"] = slug, ["name"] = $"{Str(style, "name")} 搭配品 {companions.Count + 1}", ["category"] = "ACCESSORY",
                    ["description"] = $"适合「{Str(style, "name")}」的单品", ["imageUrl"] = "generation-images/" + Str(body, "image"),
                    ["kind"] = "attachment", ["taskId"] = taskId,
                };
                companions.Add(entry);
                return Results.Json(entry);
            }));
        api.MapGet("/styles/{id}/companions/{slug}/image", (HttpRequest request, string id, string slug) => WithStyle(request, id, (_, style) =>
            Image(state.GenerationImages.GetValueOrDefault(Str(Array(style, "_companions").FirstOrDefault(c => Str(c, "slug") == slug), "imageUrl")?
                .Split('/')[^1] ?? ""))));
        api.MapGet("/public/boards/{id}/{list}", (HttpRequest request, string id, string list) => Run(request, _ =>
            state.Styles.TryGetValue(id, out var style) && list is "items" or "gallery"
                ? Results.Json(Array(style, list == "items" ? "_companions" : "_gallery")) : Error(404, "公共搭配板不存在。")));
        // A look-gap job is made from the task's image, or again from an earlier job's outputs.
        api.MapPost("/styles/{id}/look-gap-jobs", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (_, style) =>
            state.Tasks.TryGetValue(Str(body, "taskId") ?? "", out var task) && Str(task, "image") is { } image
                ? Results.Json(Public(NewJob(style, "companion", new JsonObject { ["outputs"] = new JsonArray(state.GenerationImages[image]) })))
                : state.Jobs.TryGetValue(Str(body, "jobId") ?? "", out var job)
                    ? Results.Json(Public(NewJob(style, "companion", new JsonObject { ["outputs"] = Array(job, "outputs").DeepClone() })))
                    : Error(404, "任务不存在。")));
        api.MapPost("/styles/{id}/companions/{slug}/jobs", (HttpRequest request, string id, string slug) => WithStyle(request, id, (_, style) =>
            Array(style, "_companions").FirstOrDefault(c => Str(c, "slug") == slug) is { } entry
                ? Results.Json(Public(NewJob(style, "companion", new JsonObject
                {
                    ["outputs"] = new JsonArray(state.GenerationImages[Str(entry, "imageUrl")!.Split('/')[^1]]),
                })))
                : Error(404, "搭配项不存在。")));
        api.MapGet("/jobs/{id}", (HttpRequest request, string id) => Run(request, caller =>
        {
            if (!state.Jobs.TryGetValue(id, out var job) || OwnStyle(caller, Str(job, "styleId")!) is null) return Error(404, "任务不存在。");
            Step(job);
            return Results.Json(Public(job));
        }));
        api.MapGet("/jobs/{id}/outputs/{index:int}", (HttpRequest request, string id, int index) => Run(request, caller =>
            state.Jobs.TryGetValue(id, out var job) && OwnStyle(caller, Str(job, "styleId")!) is not null
                && Strings(job, "outputs") is var outputs && index >= 0 && index < outputs.Length
                ? Image(outputs[index]) : Error(404, "输出不存在。")));
        api.MapPost("/jobs/{id}/complete", (HttpRequest request, string id) => RunForm(request, (caller, fields, files) =>
        {
            if (!state.Jobs.TryGetValue(id, out var job) || OwnStyle(caller, Str(job, "styleId")!) is not { } style) return Error(404, "任务不存在。");
            if (Str(job, "status") != "SUCCEEDED") return Error(409, "任务尚未完成。");
            if (files["image"] is not { } image) return Error(400, "缺少图片。");
            var key = Guid.NewGuid().ToString("N");
            state.GenerationImages[key] = Put(image);
            Array(style, "_gallery").Add(new JsonObject
            {
                ["slug"] = key[..12], ["name"] = Str(fields, "name"), ["kind"] = Str(fields, "kind"), ["imageUrl"] = "generation-images/" + key,
            });
            return Results.NoContent();
        }));

        // Analysis, extraction, recovery

        api.MapPost("/styles/{id}/extractions", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (_, style) =>
        {
            var key = Str(body, "key") ?? "";
            if (state.Jobs.Values.Any(j => Str(j, "key") == key && Str(j, "styleId") == id)) return StyleResult(style);
            var photoIds = Strings(body, "photoIds");
            if (photoIds.Length == 0 || photoIds.Any(p => Photo(style, p) is null)) return Error(400, "请选择风格的照片。");
            var legacy = Str(body, "kind") == "legacy";
            if (PaidOrder(legacy ? "legacy" : "accessories", id, legacy ? null : key) is not { } order) return Error(402, "请先支付提取费用。");
            order["used"] = true;
            var job = NewJob(style, "extraction", new JsonObject { ["key"] = key, ["photoIds"] = body["photoIds"]!.DeepClone() });
            foreach (var photoId in photoIds)
            {
                Photo(style, photoId)!["status"] = "QUEUED";
                Photo(style, photoId)!["jobId"] = Str(job, "jobId");
            }
            return StyleResult(style);
        }));
        api.MapPost("/styles/{id}/summary-jobs", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (_, style) =>
        {
            if (Array(style, "photos").Count == 0) return Error(400, "风格还没有照片。");
            var job = NewJob(style, "summary", new JsonObject
            {
                ["note"] = Str(body, "note") ?? "", ["images"] = body["images"]!.DeepClone(), ["depth"] = body["depth"]!.DeepClone(),
                ["reset"] = body["reset"]!.DeepClone(),
            });
            return Results.Json(Public(job));
        }));
        api.MapPost("/styles/{id}/analyses", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (_, style) =>
        {
            var key = Str(body, "key") ?? "";
            if (state.Jobs.Values.Any(j => Str(j, "key") == key && Str(j, "styleId") == id)) return StyleResult(style);
            var photoIds = Strings(body, "photoIds");
            if (photoIds.Length == 0 || photoIds.Any(p => Photo(style, p) is null)) return Error(400, "请选择风格的照片。");
            var depth = body["depthVersion"]!.GetValue<int>();
            var price = AnalysisPrice(style, depth, photoIds, body["forceRefresh"]?.GetValue<bool>() == true);
            // A request paid at the price it was quoted (a forced refresh included) is taken at that price.
            if (PaidOrder("analysis", id, key)?["amountCent"]?.GetValue<int>() is { } paid && paid == body["expectedPriceCent"]?.GetValue<int>()) price = paid;
            if (body["expectedPriceCent"]?.GetValue<int>() != price) return Error(409, $"费用已变为 {price} 分，请重新确认。");
            if (price > 0)
            {
                if (PaidOrder("analysis", id, key) is not { } order) return Error(402, "请先支付分析费用。");
                order["used"] = true;
            }
            NewJob(style, "analysis", new JsonObject { ["key"] = key, ["photoIds"] = body["photoIds"]!.DeepClone(), ["depthVersion"] = depth });
            foreach (var photoId in photoIds) Photo(style, photoId)!["analysisStatus"] = "QUEUED";
            return StyleResult(style);
        }));
        api.MapPost("/styles/{id}/jobs/{jobId}/recover", (HttpRequest request, string id, string jobId) => WithStyle(request, id, (_, style) =>
        {
            if (!state.Jobs.TryGetValue(jobId, out var job) || Str(job, "styleId") != id) return Error(404, "任务不存在。");
            if (Str(job, "status") == "SUCCEEDED") Apply(job);
            return StyleResult(style);
        }));
        api.MapPost("/jobs/{action}", (HttpRequest request, string action, JsonObject body) => Run(request, caller =>
        {
            var jobs = Strings(body, "jobIds").Select(j => state.Jobs.GetValueOrDefault(j)).ToArray();
            if (action is not ("recover" or "apply") || jobs.Length == 0 || jobs.Any(j => j is null || OwnStyle(caller, Str(j, "styleId")!) is null))
                return Error(404, "任务不存在。");
            if (jobs.Any(j => Str(j, "status") != "SUCCEEDED")) return Error(409, "任务尚未完成。");
            foreach (var job in jobs) Apply(job!);
            return action == "apply" ? Results.NoContent() : Results.Json(new JsonObject
            {
                ["style"] = Present(state.Styles[Str(jobs[0], "styleId")!]), ["jobIds"] = body["jobIds"]!.DeepClone(),
            });
        }));
        api.MapPost("/styles/{id}/analyses/retry-preview", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (_, _) =>
        {
            var photoIds = Strings(body, "photoIds");
            var failed = state.Jobs.Values.LastOrDefault(j => Str(j, "styleId") == id && Str(j, "kind") == "analysis"
                && Str(j, "status") == "FAILED" && Strings(j, "photoIds").SequenceEqual(photoIds));
            return Results.Json(new { factsSaved = failed is not null, remainingCalls = failed is null ? 0 : 1, retryFromJobId = Str(failed, "jobId") });
        }));
        api.MapGet("/analysis-support", (HttpRequest request) => Run(request, _ =>
        {
            var depth = int.Parse(request.Query["depth"].ToString());
            var price = int.Parse(request.Query["priceCent"].ToString());
            if (depth is not (4 or 5) || price is not (0 or 50 or 100)) return Error(409, "服务不支持该分析或费用。");
            return Results.Json(new { isSequentialFlash = depth == 4 && price == 50, isParallel = depth == 4 && price == 100 });
        }));
        api.MapGet("/extraction-support", (HttpRequest request) => Run(request, _ => Results.NoContent()));

        // Payment

        api.MapPost("/payments", (HttpRequest request, JsonObject body) => Run(request, caller =>
        {
            var styleId = Str(body, "styleId") ?? "";
            if (OwnStyle(caller, styleId) is not { } style) return Error(404, "风格不存在。");
            var kind = Str(body, "kind");
            var amount = kind switch
            {
                "analysis" => body["priceCent"]!.GetValue<int>(),
                "legacy" => 50 * Math.Max(1, Array(style, "photos").Count(p => Str(p, "status") == "PENDING")),
                _ => 50,
            };
            var orderId = Guid.NewGuid().ToString("N");
            state.Payments[orderId] = new JsonObject
            {
                ["orderId"] = orderId, ["kind"] = kind, ["styleId"] = styleId, ["batchId"] = Str(body, "batchId") ?? Guid.NewGuid().ToString(),
                ["amountCent"] = amount, ["paid"] = false, ["_owner"] = caller.Id,
            };
            return Results.Json(new { paymentUrl = $"{request.Scheme}://{request.Host}/api/style-library/payments/{orderId}" });
        }));
        // The payment page: what the order costs and whether it is paid; paying it is a POST.
        app.MapGet("/api/style-library/payments/{id}", (string id) =>
        {
            lock (state)
                return state.Payments.TryGetValue(id, out var order)
                    ? Results.Json(new { orderId = id, amountCent = order["amountCent"]!.GetValue<int>(), paid = order["paid"]!.GetValue<bool>() })
                    : Error(404, "订单不存在。");
        });
        app.MapPost("/api/style-library/payments/{id}", (string id) =>
        {
            lock (state)
            {
                if (!state.Payments.TryGetValue(id, out var order)) return Error(404, "订单不存在。");
                if (order["paid"]!.GetValue<bool>()) return Results.NoContent();
                // Paying takes the order's amount from its owner's balance, refused when it is short.
                if (book.Locked(() => BillingEndpoints.Deduct(ledger, new AccountBook.Who(book.Accounts.First(a => a.Id.ToString() == Str(order, "_owner")), null),
                    order["amountCent"]!.GetValue<int>())) is { } refused) return refused;
                order["paid"] = true;
                return Results.NoContent();
            }
        });
        api.MapGet("/entitlement", (HttpRequest request) => Run(request, caller => Results.Json(new
        {
            paidBatchIds = state.Payments.Values.Where(o => Str(o, "_owner") == caller.Id && o["paid"]!.GetValue<bool>() && o["used"] is null)
                .Select(o => Str(o, "batchId")).ToArray(),
        })));
        api.MapPost("/gifts/claim", (HttpRequest request) => Run(request, _ => Results.Json(new { claimed = 0 })));

        // Boards

        JsonObject? Board(Caller caller, string id, bool view) =>
            state.Boards.TryGetValue(id, out var board)
            && (Str(board, "ownerId") == caller.Id || caller.Admin || view && board["public"]!.GetValue<bool>()) ? board : null;

        api.MapGet("/boards", (HttpRequest request) => Run(request, caller =>
            Results.Json(state.Boards.Values.Where(b => Str(b, "ownerId") == caller.Id).Select(Public).ToArray())));
        api.MapGet("/public/boards", (HttpRequest request) => Run(request, _ =>
            Results.Json(state.Boards.Values.Where(b => b["public"]!.GetValue<bool>()).Select(Public).ToArray())));
        api.MapPost("/boards", (HttpRequest request) => RunForm(request, (caller, fields, files) =>
        {
            if (files["image"] is not { } image) return Error(400, "缺少搭配板图。");
            if (Array(fields, "items").Count == 0) return Error(400, "请先选择单品。");
            var id = Guid.NewGuid().ToString("N");
            state.Boards[id] = new JsonObject
            {
                ["boardId"] = id, ["name"] = Str(fields, "name") is { Length: > 0 } name ? name : "搭配板", ["items"] = fields["items"]!.DeepClone(),
                ["public"] = false, ["outputCount"] = 0, ["sha256"] = Put(image), ["ownerId"] = caller.Id, ["createdAt"] = Now(), ["_views"] = 0,
            };
            return Results.Json(Public(state.Boards[id]));
        }));
        api.MapPatch("/boards/{id}", (HttpRequest request, string id, JsonObject body) => Run(request, caller =>
        {
            if (Board(caller, id, false) is not { } board) return Error(404, "搭配板不存在。");
            if (Str(body, "name")?.Trim() is not { Length: > 0 } name) return Error(400, "请输入名称。");
            board["name"] = name;
            return Results.Json(Public(board));
        }));
        api.MapDelete("/boards/{id}", (HttpRequest request, string id) => Run(request, caller =>
        {
            if (Board(caller, id, false) is not { } board) return Error(404, "搭配板不存在。");
            state.Boards.Remove(id);
            return Results.Json(Public(board));
        }));
        api.MapPut("/boards/{id}/public", (HttpRequest request, string id, JsonObject body) => Run(request, caller =>
        {
            if (Board(caller, id, false) is not { } board) return Error(404, "搭配板不存在。");
            board["public"] = body["public"]!.GetValue<bool>();
            return Results.Json(Public(board));
        }));
        api.MapGet("/boards/{id}/image", (HttpRequest request, string id) => Run(request, caller => Image(Str(Board(caller, id, true), "sha256"))));
        api.MapPost("/boards/{id}/access", (HttpRequest request, string id) => Run(request, caller =>
        {
            if (Board(caller, id, true) is not { } board) return Error(404, "搭配板不存在。");
            board["_views"] = board["_views"]!.GetValue<int>() + 1;
            return Results.NoContent();
        }));
        api.MapPost("/boards/{id}/confirm", (HttpRequest request, string id) => Run(request, caller =>
        {
            if (Board(caller, id, false) is not { } board) return Error(404, "搭配板不存在。");
            board["_confirmed"] = true;
            return Results.Json(Public(board));
        }));

        // The public style square

        JsonObject? Snapshot(string publicId) => state.Publics.GetValueOrDefault(publicId);

        api.MapGet("/public/styles", (HttpRequest request) => Run(request, caller =>
        {
            var manage = request.Query["manage"] == "true";
            if (manage && !caller.Admin) return Error(403, "仅管理员可管理公共风格。");
            return Results.Json(state.Publics.Values.Where(p => manage || p["withdrawnAt"]!.GetValue<long>() == 0).ToArray());
        }));
        api.MapPost("/styles/{id}/publish", (HttpRequest request, string id) => WithStyle(request, id, (_, style) =>
        {
            if (Array(style, "photos").Count == 0) return Error(400, "风格还没有照片，不能发布。");
            var earlier = state.Publics.Values.FirstOrDefault(p => Str(p, "sourceStyleId") == id);
            var photos = Array(style, "photos");
            var hero = photos.FirstOrDefault(p => Str(p, "photoId") == Str(style, "heroPhotoId")) ?? photos[0];
            var snapshot = new JsonObject
            {
                ["publicId"] = Str(earlier, "publicId") ?? Guid.NewGuid().ToString("N"), ["name"] = Str(style, "name"),
                ["summary"] = Str(style, "summary"), ["tags"] = new JsonArray(new[] { Str(style, "style") }.OfType<string>().Select(t => (JsonNode)t).ToArray()),
                ["sourceStyleId"] = id, ["sourceCreatedAt"] = style["createdAt"]!.DeepClone(), ["publishedAt"] = Now(), ["withdrawnAt"] = 0L,
                ["companions"] = new JsonArray(state.Items.Values.Where(i => Str(i, "styleId") == id && i["saved"]!.GetValue<bool>())
                    .Select(i => (JsonNode)new JsonObject
                    {
                        ["itemId"] = Str(i, "itemId"), ["name"] = Str(i, "name"), ["nameEnglish"] = Str(i, "nameEnglish"),
                        ["category"] = Str(i, "category"), ["sha256"] = Str(i, "sha256"), ["mime"] = Str(i, "mime"),
                    }).ToArray()),
                ["background"] = Present(style)["background"]?.DeepClone(), ["cover"] = style["cover"]?.DeepClone(),
                ["grooming"] = style["grooming"]?.DeepClone(), ["reference"] = hero!.DeepClone(), ["photos"] = photos.DeepClone(),
            };
            foreach (var companion in Array(snapshot, "companions"))
                companion!["imageUrl"] = $"public/styles/{Str(snapshot, "publicId")}/items/{Str(companion, "itemId")}/image";
            state.Publics[Str(snapshot, "publicId")!] = snapshot;
            return Results.Json(snapshot);
        }));
        api.MapDelete("/styles/{id}/publish", (HttpRequest request, string id) => WithStyle(request, id, (_, _) =>
        {
            if (state.Publics.Values.FirstOrDefault(p => Str(p, "sourceStyleId") == id) is not { } snapshot) return Error(404, "风格未发布。");
            snapshot["withdrawnAt"] = Now();
            return Results.NoContent();
        }));
        api.MapGet("/public/styles/{id}/cover", (HttpRequest request, string id) => Run(request, _ => Image(Str(Snapshot(id)?["cover"], "sha256"))));
        api.MapGet("/public/styles/{id}/backgrounds", (HttpRequest request, string id) => Run(request, _ =>
        {
            if (Snapshot(id) is not { } snapshot) return Error(404, "公共风格不存在。");
            var source = state.Styles.GetValueOrDefault(Str(snapshot, "sourceStyleId") ?? "");
            return Results.Json(source is not null ? Array(source, "backgrounds")
                : new JsonArray(snapshot["background"] is { } background ? [background.DeepClone()] : []));
        }));
        api.MapGet("/public/styles/{id}/backgrounds/{backgroundId}/image", (HttpRequest request, string id, string backgroundId) => Run(request, _ =>
        {
            var snapshot = Snapshot(id);
            var source = state.Styles.GetValueOrDefault(Str(snapshot, "sourceStyleId") ?? "");
            var background = (source is null ? null : Background(source, backgroundId))
                ?? (Str(snapshot?["background"], "backgroundId") == backgroundId ? snapshot!["background"] : null);
            return Image(Str(background, "sha256"));
        }));
        api.MapGet("/public/styles/{id}/photos/{photoId}/image", (HttpRequest request, string id, string photoId) => Run(request, _ =>
            Image(Str(Snapshot(id) is { } snapshot ? Photo(snapshot, photoId) : null, "sha256"))));
        api.MapGet("/public/styles/{id}/grooming/{sha}", (HttpRequest request, string id, string sha) => Run(request, _ =>
        {
            var snapshot = Snapshot(id);
            var source = state.Styles.GetValueOrDefault(Str(snapshot, "sourceStyleId") ?? "");
            return sha == Str(snapshot?["grooming"], "sha256") || sha == Str(source?["grooming"], "sha256") ? Image(sha) : Error(404, "妆发不存在。");
        }));
        api.MapGet("/public/styles/{id}/items/{itemId}/image", (HttpRequest request, string id, string itemId) => Run(request, _ =>
            Image(Str(Snapshot(id) is { } snapshot ? Array(snapshot, "companions").FirstOrDefault(c => Str(c, "itemId") == itemId) : null, "sha256"))));
        api.MapGet("/public/styles/{id}/brief", (HttpRequest request, string id) => Run(request, _ =>
        {
            if (Snapshot(id) is not { } snapshot) return Error(404, "公共风格不存在。");
            var source = state.Styles.GetValueOrDefault(Str(snapshot, "sourceStyleId") ?? "");
            var traits = source?["analysis"]?["traits"]?.DeepClone();
            return Results.Json(new JsonObject
            {
                ["brief"] = string.IsNullOrWhiteSpace(Str(snapshot, "summary")) && traits is null ? null : new JsonObject
                {
                    ["summary"] = Str(snapshot, "summary"), ["traits"] = traits, ["styleKeywords"] = snapshot["tags"]!.DeepClone(),
                    ["referencePhotoCount"] = Array(snapshot, "photos").Count,
                },
            });
        }));

        // Batches and recipe batches (made by the match service), and the records of client batches

        foreach (var (path, batches) in new[] { ("batches", state.Batches), ("recipe-batches", state.RecipeBatches) })
        {
            api.MapGet("/" + path, (HttpRequest request) => Run(request, caller =>
                Results.Json(batches.Values.Where(b => Str(b, "_owner") == caller.Id).Select(Public).ToArray())));
            api.MapGet($"/{path}/{{id}}", (HttpRequest request, string id) => Run(request, caller =>
                batches.TryGetValue(id, out var batch) && Str(batch, "_owner") == caller.Id ? Results.Json(Public(batch)) : Error(404, "批次不存在。")));
            api.MapGet($"/{path}/{{id}}/continuation", (HttpRequest request, string id) => Run(request, caller =>
            {
                if (!batches.TryGetValue(id, out var batch) || Str(batch, "_owner") != caller.Id) return Error(404, "批次不存在。");
                var retry = Array(batch, "items").Where(i => Str(i, "status") == "failed").Select(i => i!.DeepClone()).ToArray();
                return Results.Json(new JsonObject
                {
                    ["batch_id"] = id, ["style_id"] = Str(batch, "style_id"), ["fingerprint"] = Fingerprint(batch["items"]!.ToJsonString()),
                    ["resume_count"] = retry.Length, ["items"] = new JsonArray(retry),
                });
            }));
            api.MapPost($"/{path}/{{id}}/continuation", (HttpRequest request, string id, JsonObject body) => Run(request, caller =>
            {
                if (!batches.TryGetValue(id, out var batch) || Str(batch, "_owner") != caller.Id) return Error(404, "批次不存在。");
                var keys = Array(batch, "_keys");
                if (keys.Any(k => k!.GetValue<string>() == Str(body, "key"))) return Results.NoContent();
                if (Str(body, "fingerprint") != Fingerprint(batch["items"]!.ToJsonString())) return Error(409, "批次已变化，请重新查询。");
                var ids = Strings(body, "itemIds");
                foreach (var item in Array(batch, "items").Where(i => Str(i, "status") == "failed" && ids.Contains(Str(i, "item_id"))))
                    item!["status"] = "running";
                keys.Add(Str(body, "key"));
                return Results.NoContent();
            }));
        }
        // A group-style batch goes on with its items not yet generated, or generates one failed item again.
        api.MapPost("/batches/{id}/resume", (HttpRequest request, string id) => Run(request, caller =>
        {
            if (!state.Batches.TryGetValue(id, out var batch) || Str(batch, "_owner") != caller.Id) return Error(404, "批次不存在。");
            foreach (var item in Array(batch, "items").Where(i => Str(i, "status") is "ready" or "unknown"))
                item!["status"] = "running";
            return Results.Json(Public(batch));
        }));
        api.MapPost("/batches/{id}/items/{itemId}/retry", (HttpRequest request, string id, string itemId) => Run(request, caller =>
        {
            if (!state.Batches.TryGetValue(id, out var batch) || Str(batch, "_owner") != caller.Id) return Error(404, "批次不存在。");
            if (Array(batch, "items").FirstOrDefault(i => Str(i, "item_id") == itemId && Str(i, "status") == "failed") is not { } item)
                return Error(409, "该项不可重试。");
            item["status"] = "running";
            return Results.NoContent();
        }));
        // Each colour of the group's products in the caller's garment library; a colour that already has a
        // look of this style (made from an earlier client batch's record) is skipped unless asked again.
        api.MapPost("/styles/{id}/batch-previews", (HttpRequest request, string id, JsonObject body) => GarmentEndpoints.With(request, library =>
            WithStyle(request, id, (_, _) =>
            {
                var items = new JsonArray();
                foreach (var product in library.Garments.Where(p => Str(p, "group_id") == Str(body, "groupId")))
                    foreach (var (color, sources) in CatalogEndpoints.Colors(library, Str(product, "garment_id")!))
                    {
                        var garment = Str(product, "garment_id");
                        var made = state.Imports.Values.Any(i => Str(i, "style_id") == id && Str(i, "garment_id") == garment && Str(i, "color") == color
                            && library.Records.Any(r => Str(r, "kind") == "LOOK" && Str(r, "style_id") == Str(i, "record_id")));
                        items.Add(new JsonObject
                        {
                            ["item_id"] = garment + ":" + color, ["garment_id"] = garment, ["name"] = Str(product, "name"), ["color"] = color,
                            ["source_ids"] = new JsonArray(sources.Select(source => (JsonNode)source).ToArray()),
                            ["reason"] = product["archived"]?.GetValue<bool>() == true ? "ARCHIVED" : sources.Length == 0 ? "MISSING_DATA"
                                : made && Str(body, "duplicateMode") != "REGENERATE" ? "EXISTING" : "GENERATE",
                        });
                    }
                var count = items.Count(item => Str(item, "reason") == "GENERATE");
                return Results.Json(new JsonObject
                {
                    ["style_id"] = id, ["group_id"] = Str(body, "groupId"), ["duplicate_mode"] = Str(body, "duplicateMode"),
                    ["gender"] = Str(body, "gender"), ["has_model"] = body["model"] is not null, ["generate_count"] = count, ["cost_cent"] = count * 50,
                    ["items"] = items, ["fingerprint"] = Fingerprint(body.ToJsonString() + items.ToJsonString()),
                });
            })));
        api.MapPost("/styles/{id}/imports", (HttpRequest request, string id, JsonObject body) => WithStyle(request, id, (caller, _) =>
        {
            var objectKey = caller.Id + ":" + Str(body, "objectKey");
            if (!state.Imports.TryGetValue(objectKey, out var entry))
                state.Imports[objectKey] = entry = new JsonObject
                {
                    ["record_id"] = Guid.NewGuid().ToString("N"), ["style_id"] = id, ["garment_id"] = Str(body, "garmentId"),
                    ["color"] = Str(body, "color"), ["gender"] = Str(body, "gender"), ["source_ids"] = body["sourceIds"]?.DeepClone(),
                };
            return Results.Json(entry);
        }));
    }

    private static int AnalysisPrice(JsonObject style, int depth, string[] photoIds, bool forceRefresh) =>
        depth == 4 ? 100
        : !forceRefresh && style["analysis"] is JsonObject analysis && style["analysisNeedsRefresh"]?.GetValue<bool>() != true
          && Strings(analysis, "photoIds").Order().SequenceEqual(photoIds.Order()) ? 0 : 50;

    /// <summary>
    /// The main account of a signed-in session (its subaccounts share its library); an administrator
    /// when the token's roles say so.
    /// </summary>
    private static Caller? CallerOf(AccountBook book, HttpRequest request)
    {
        if (book.Locked(() => book.Principal(request)) is not { } who) return null;
        var payload = request.Headers.Authorization.ToString().Split('.')[1].Replace('-', '+').Replace('_', '/');
        var claims = JsonNode.Parse(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=')))!;
        var roles = claims["roles"]?.AsArray().Select(role => role?.ToString()).ToArray() ?? [];
        return new Caller(who.Account.Id.ToString(), roles.Contains("admin") || roles.Contains("owner"));
    }

    private static IResult Error(int status, string message) => Results.Json(new { message }, statusCode: status);

    private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    private static string? Str(JsonNode? node, string key) => node?[key] is JsonValue value ? value.ToString() : null;

    private static JsonArray Array(JsonNode node, string key) => node[key] as JsonArray ?? (JsonArray)(node[key] = new JsonArray());

    private static string[] Strings(JsonNode node, string key) =>
        (node[key] as JsonArray)?.Select(value => value?.ToString() ?? "").ToArray() ?? [];

    private static JsonObject? Photo(JsonNode style, string? photoId) =>
        Array(style, "photos").FirstOrDefault(p => Str(p, "photoId") == photoId)?.AsObject();

    private static JsonObject? Background(JsonNode style, string? backgroundId) =>
        Array(style, "backgrounds").FirstOrDefault(b => Str(b, "backgroundId") == backgroundId)?.AsObject();

    /// <summary>The record without its internal fields (those starting with "_").</summary>
    private static JsonObject Public(JsonObject record)
    {
        var view = new JsonObject();
        foreach (var (key, value) in record)
            if (!key.StartsWith('_')) view[key] = value?.DeepClone();
        return view;
    }

    private static string Fingerprint(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..16];

    private static (int Width, int Height) PngSize(byte[] bytes) =>
        bytes.Length > 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G'
            ? ((bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19], (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23])
            : (0, 0);

    /// <summary>A white PNG of the given size.</summary>
    private static byte[] BlankPng(int width, int height)
    {
        var raw = new byte[height * (width * 3 + 1)];
        for (var y = 0; y < height; y++) System.Array.Fill(raw, (byte)255, y * (width * 3 + 1) + 1, width * 3);
        using var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest)) zlib.Write(raw);
        using var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        void Chunk(string type, byte[] data)
        {
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(BigEndian(data.Length));
            png.Write(typed);
            png.Write(BigEndian((int)Crc32(typed)));
        }
        Chunk("IHDR", [.. BigEndian(width), .. BigEndian(height), 8, 2, 0, 0, 0]);
        Chunk("IDAT", pixels.ToArray());
        Chunk("IEND", []);
        return png.ToArray();
    }

    private static byte[] BigEndian(int value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];

    private static uint Crc32(byte[] data)
    {
        var crc = 0xFFFFFFFFu;
        foreach (var b in data)
        {
            crc ^= b;
            for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        }
        return ~crc;
    }
}
