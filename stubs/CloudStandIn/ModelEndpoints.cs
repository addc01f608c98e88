// Stand-in for the cloud model library (模特库: the account's and the shared models, their grooming assets
// and grooming looks) and its AI portrait jobs (AI 模特). Data is kept in memory per account, named by the
// bearer token's "sub"; a portrait job is taken from the balance (50, refused when short) and finishes
// when it is refreshed, with blank images as results.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CloudStandIn;

internal static partial class ModelEndpoints
{
    private const int PortraitPrice = 50;

    private sealed record Image(byte[] Bytes, string Mime)
    {
        public string Sha256 { get; } = Convert.ToHexString(SHA256.HashData(Bytes));
    }

    private sealed class Model
    {
        public required string Id, Scope;
        public string Name = "", Gender = "FEMALE";
        public required Image Photo;
        public Image? Avatar;
        public long CreatedAt;
        public Dictionary<string, Grooming> Grooming = [];
        public Dictionary<string, Look> Looks = [];
        public string? Profile;
        public Image? Head, Source;
        public JsonElement? Spec;

        public object Json(bool canEdit) => new
        {
            modelId = Id, name = Name, gender = Gender, sha256 = Photo.Sha256, mime = Photo.Mime, canEdit,
            scope = Scope.ToUpperInvariant(), avatarSha256 = Avatar?.Sha256, avatarMime = Avatar?.Mime, createdAt = CreatedAt,
            groomingCount = Grooming.Count, looksCount = Looks.Count,
            profile = Profile, headSha256 = Head?.Sha256, headMime = Head?.Mime, digitalHuman = Spec,
        };
    }

    private sealed record Grooming(string AssetId, string ModelId, string StyleId, string StyleName, Image Board, string Description,
        bool IsDefault, long CreatedAt, long UpdatedAt)
    {
        public object Json() => new
        {
            assetId = AssetId, modelStableId = ModelId, styleId = StyleId, styleName = StyleName, boardSha256 = Board.Sha256,
            boardMime = Board.Mime, description = Description, isDefault = IsDefault, createdAt = CreatedAt, updatedAt = UpdatedAt,
        };
    }

    private sealed record Look(string PreviewId, string ModelId, string AssetId, string StyleId, string StyleName, Image Image,
        string Description, long CreatedAt)
    {
        public object Json() => new
        {
            previewId = PreviewId, modelId = ModelId, assetId = AssetId, styleId = StyleId, styleName = StyleName,
            imageSha256 = Image.Sha256, imageMime = Image.Mime, description = Description, createdAt = CreatedAt,
        };
    }

    private sealed class Portrait
    {
        public required string Id, Owner, IdentityMode, AppearancePrompt;
        public bool PortraitAuthorized, Saved;
        public string Status = "QUEUED", Gender = "FEMALE";
        public string? Name;
        public long CreatedAt;
        public Image? Result, Head, Face;
        public bool IsDigitalHuman, BodyOnly, CompleteInOneGo;
        public string? Stage, Error;
        public JsonElement? Spec;

        public object Json() => new
        {
            jobId = Id, status = Status, identityMode = IdentityMode, portraitAuthorized = PortraitAuthorized,
            appearancePrompt = AppearancePrompt, createdAt = CreatedAt, saved = Saved, name = Name, gender = Gender,
            result = Result is null ? null : new { sha256 = Result.Sha256, mime = Result.Mime },
            headResult = Head is null ? null : new { sha256 = Head.Sha256, mime = Head.Mime },
            isDigitalHuman = IsDigitalHuman, bodyOnly = BodyOnly, stage = Stage, error = Error, digitalHuman = Spec,
        };
    }

    public static void Map(WebApplication app)
    {
        var gate = new object();
        var shared = new Dictionary<string, Model>();
        var owned = new Dictionary<string, Dictionary<string, Model>>();
        var portraits = new Dictionary<string, Portrait>();

        // The models a request may see in a scope: the shared library, or the caller's own.
        Dictionary<string, Model> Library(string owner, string scope) =>
            scope == "public" ? shared : owned.TryGetValue(owner, out var mine) ? mine : owned[owner] = [];

        // Runs one request under the lock with the caller's account, its library and, when named, the model.
        IResult Call(HttpRequest request, string scope, string? id, Func<string, Dictionary<string, Model>, Model?, IResult> handle)
        {
            if (Owner(request) is not { } owner) return Results.Json(new { message = "请先登录。" }, statusCode: 401);
            if (scope is not ("public" or "private")) return Results.NotFound();
            if (scope == "public" && !HttpMethods.IsGet(request.Method) && !IsAdmin(request))
                return Results.Json(new { message = "只有管理员可以修改公用模特。" }, statusCode: 403);
            lock (gate)
            {
                var library = Library(owner, scope);
                Model? model = null;
                if (id is not null && !library.TryGetValue(id, out model) && !HttpMethods.IsPut(request.Method))
                    return Results.Json(new { message = "模特不存在。" }, statusCode: 404);
                return handle(owner, library, model);
            }
        }

        const string Models = "/api/model-library/{scope}/models";
        app.MapGet(Models, (HttpRequest request, string scope) => Call(request, scope, null, (_, library, _) =>
            Results.Json(library.Values.OrderByDescending(model => model.CreatedAt).Select(model => model.Json(scope == "private")))));
        app.MapGet(Models + "/{id}", (HttpRequest request, string scope, string id) =>
            Call(request, scope, id, (_, _, model) => Results.Json(model!.Json(scope == "private"))));
        app.MapPut(Models + "/{id}", async (HttpRequest request, string scope, string id) =>
        {
            var form = await request.ReadFormAsync();
            var photo = await Read(form.Files["photo"]);
            return Call(request, scope, id, (_, library, model) =>
            {
                if (model is null && form["create"] != "true") return Results.Json(new { message = "模特不存在。" }, statusCode: 404);
                if (model is null && photo is null) return Results.Json(new { message = "新建模特需要一张模特照。" }, statusCode: 400);
                model ??= library[id] = new Model { Id = id, Scope = scope, Photo = photo!, CreatedAt = Now() };
                model.Name = form["name"].ToString();
                model.Gender = form["gender"] == "MALE" ? "MALE" : "FEMALE";
                if (photo is not null) model.Photo = photo;
                return Results.Json(model.Json(scope == "private"));
            });
        });
        app.MapDelete(Models + "/{id}", (HttpRequest request, string scope, string id) =>
            Call(request, scope, id, (_, library, _) => { library.Remove(id); return Results.NoContent(); }));
        app.MapGet(Models + "/{id}/{kind}", (HttpRequest request, string scope, string id, string kind) =>
            Call(request, scope, id, (_, _, model) => kind switch
            {
                "photo" or "thumbnail" => File(model!.Photo),
                "head" => File(model!.Head ?? model.Photo),
                "source" when model!.Source is { } source => File(source),
                "avatar" or "avatar-photo" when model!.Avatar is { } avatar => File(avatar),
                _ => Results.NotFound(),
            }));

        app.MapGet(Models + "/{id}/grooming", (HttpRequest request, string scope, string id) =>
            Call(request, scope, id, (_, _, model) => Results.Json(model!.Grooming.Values.Select(item => item.Json()))));
        app.MapPost(Models + "/{id}/grooming", async (HttpRequest request, string scope, string id) =>
        {
            var form = await request.ReadFormAsync();
            var board = await Read(form.Files["board"]);
            return Call(request, scope, id, (_, _, model) =>
            {
                if (board is null) return Results.Json(new { message = "缺少妆发色板。" }, statusCode: 400);
                var assetId = form["assetId"].ToString() is { Length: > 0 } given ? given : Guid.NewGuid().ToString("N");
                var isDefault = form["isDefault"] == "true";
                if (isDefault) ClearDefault(model!);
                var created = model!.Grooming.TryGetValue(assetId, out var old) ? old.CreatedAt : Now();
                var asset = model.Grooming[assetId] = new Grooming(assetId, id, form["styleId"].ToString(), form["styleName"].ToString(),
                    board, form["description"].ToString(), isDefault, created, Now());
                return Results.Json(asset.Json());
            });
        });
        app.MapPost(Models + "/{id}/grooming/{assetId}/default", (HttpRequest request, string scope, string id, string assetId) =>
            Call(request, scope, id, (_, _, model) =>
            {
                if (!model!.Grooming.TryGetValue(assetId, out var asset)) return Results.NotFound();
                ClearDefault(model);
                model.Grooming[assetId] = asset with { IsDefault = true, UpdatedAt = Now() };
                return Results.NoContent();
            }));
        app.MapDelete(Models + "/{id}/grooming/{assetId}", (HttpRequest request, string scope, string id, string assetId) =>
            Call(request, scope, id, (_, _, model) => model!.Grooming.Remove(assetId) ? Results.NoContent() : Results.NotFound()));
        app.MapGet(Models + "/{id}/grooming/{assetId}/board", (HttpRequest request, string scope, string id, string assetId) =>
            Call(request, scope, id, (_, _, model) =>
                model!.Grooming.TryGetValue(assetId, out var asset) ? File(asset.Board) : Results.NotFound()));

        app.MapGet(Models + "/{id}/looks", (HttpRequest request, string scope, string id) =>
            Call(request, scope, id, (_, _, model) => Results.Json(model!.Looks.Values.Select(item => item.Json()))));
        app.MapPost(Models + "/{id}/looks", async (HttpRequest request, string scope, string id) =>
        {
            var form = await request.ReadFormAsync();
            var image = await Read(form.Files["image"]);
            return Call(request, scope, id, (_, _, model) =>
            {
                if (image is null) return Results.Json(new { message = "缺少妆发图。" }, statusCode: 400);
                var look = new Look(Guid.NewGuid().ToString("N"), id, form["assetId"].ToString(), form["styleId"].ToString(),
                    form["styleName"].ToString(), image, form["description"].ToString(), Now());
                model!.Looks[look.PreviewId] = look;
                return Results.Json(look.Json());
            });
        });
        app.MapDelete(Models + "/{id}/looks/{previewId}", (HttpRequest request, string scope, string id, string previewId) =>
            Call(request, scope, id, (_, _, model) => model!.Looks.Remove(previewId) ? Results.NoContent() : Results.NotFound()));
        app.MapGet(Models + "/{id}/looks/{previewId}/{kind}", (HttpRequest request, string scope, string id, string previewId, string kind) =>
            Call(request, scope, id, (_, _, model) =>
                kind is "image" or "thumbnail" && model!.Looks.TryGetValue(previewId, out var look) ? File(look.Image) : Results.NotFound()));

        // AI portraits: one job of an account runs at a time; "preserve" keeps the uploaded face and needs the
        // portrait authorization.
        IResult Job(HttpRequest request, string id, Func<Portrait, IResult> handle)
        {
            if (Owner(request) is not { } owner) return Results.Json(new { message = "请先登录。" }, statusCode: 401);
            lock (gate)
                return portraits.TryGetValue(id, out var job) && job.Owner == owner
                    ? handle(job)
                    : Results.Json(new { message = "AI 模特任务不存在。" }, statusCode: 404);
        }

        app.MapPost("/api/model-portraits", async (HttpRequest request) =>
        {
            if (Owner(request) is not { } owner) return Results.Json(new { message = "请先登录。" }, statusCode: 401);
            var form = await request.ReadFormAsync();
            var photo = await Read(form.Files["photo"]);
            var mode = form["identityMode"] == "new" ? "new" : "preserve";
            if (photo is null) return Results.Json(new { message = "请上传一张模特照。" }, statusCode: 400);
            if (mode == "preserve" && form["portraitAuthorized"] != "true")
                return Results.Json(new { message = "保留原脸需要先确认肖像授权。" }, statusCode: 400);
            lock (gate)
            {
                if (portraits.Values.Any(job => job.Owner == owner && job.Status is "QUEUED" or "GENERATING"))
                    return Results.Json(new { message = "已有进行中的 AI 模特任务。" }, statusCode: 409);
                if (BillingEndpoints.Charge(request, PortraitPrice) is { } refused) return refused;
                var job = new Portrait
                {
                    Id = "portrait-" + Guid.NewGuid().ToString("N"), Owner = owner, IdentityMode = mode,
                    AppearancePrompt = form["appearancePrompt"].ToString(), PortraitAuthorized = form["portraitAuthorized"] == "true",
                    CreatedAt = Now(),
                };
                portraits[job.Id] = job;
                return Results.Json(job.Json());
            }
        });
        app.MapGet("/api/model-portraits/{id}", (HttpRequest request, string id) => Job(request, id, job => Results.Json(job.Json())));
        app.MapPost("/api/model-portraits/{id}/refresh", (HttpRequest request, string id) => Job(request, id, job =>
        {
            if (job.IsDigitalHuman) Advance(job);
            else if (job.Status is "QUEUED" or "GENERATING")
            {
                job.Status = "SUCCEEDED";
                job.Result = new Image(BlankPng(1536, 1024), "image/png");
                job.Head = new Image(BlankPng(512, 512), "image/png");
            }
            return Results.Json(job.Json());
        }));
        app.MapPost("/api/model-portraits/{id}/saved", (HttpRequest request, string id) => Job(request, id, job =>
        {
            if (job.Status != "SUCCEEDED") return Results.Json(new { message = "AI 模特还没有制作完成。" }, statusCode: 409);
            job.Saved = true;
            if (job.IsDigitalHuman && owned.TryGetValue(job.Owner, out var mine) && mine.TryGetValue(job.Id, out var model))
                Adopt(model, job, "digital-human-v1");
            return Results.Json(job.Json());
        }));
        app.MapGet("/api/model-portraits/{id}/{kind}", (HttpRequest request, string id, string kind) => Job(request, id, job =>
            (kind is "result" or "preview" ? job.Result : kind == "head" ? job.Head : null) is { } image ? File(image) : Results.NotFound()));
        MapDigitalHuman(app, gate, portraits, owner => owned.TryGetValue(owner, out var mine) ? mine : owned[owner] = [], Job);
    }

    private static void ClearDefault(Model model)
    {
        foreach (var (key, asset) in model.Grooming.Where(pair => pair.Value.IsDefault).ToList())
            model.Grooming[key] = asset with { IsDefault = false };
    }

    private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    private static IResult File(Image image) => Results.Bytes(image.Bytes, image.Mime);

    private static async Task<Image?> Read(IFormFile? file)
    {
        if (file is null) return null;
        using var copy = new MemoryStream();
        await file.CopyToAsync(copy);
        return new Image(copy.ToArray(), file.ContentType is { Length: > 0 } mime ? mime : "image/jpeg");
    }

    /// <summary>The "sub" of a JWT-shaped bearer token, else the token itself; null without one.</summary>
    private static string? Owner(HttpRequest request) => Claims(request) is { } claims
        ? claims.TryGetProperty("sub", out var sub) ? sub.ToString() : Token(request)
        : Token(request);

    private static bool IsAdmin(HttpRequest request) =>
        Claims(request) is { } claims && claims.TryGetProperty("roles", out var roles) && roles.ValueKind == JsonValueKind.Array
        && roles.EnumerateArray().Any(role => role.GetString() == "admin");

    private static string? Token(HttpRequest request) =>
        request.Headers.Authorization.ToString() is { } header && header.StartsWith("Bearer ", StringComparison.Ordinal)
            && header.Length > 7 ? header[7..] : null;

    private static JsonElement? Claims(HttpRequest request)
    {
        var parts = Token(request)?.Split('.');
        if (parts is not { Length: 3 }) return null;
        try
        {
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            return JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload))).RootElement;
        }
        catch (Exception error) when (error is FormatException or JsonException)
        {
            return null;
        }
    }

    /// <summary>A white greyscale PNG of the given size.</summary>
    private static byte[] BlankPng(int width, int height)
    {
        using var png = new MemoryStream();
        png.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8;
        Chunk(png, "IHDR", header);
        using (var pixels = new MemoryStream())
        {
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, leaveOpen: true))
            {
                var row = new byte[width + 1];
                Array.Fill(row, (byte)255, 1, width);
                for (var y = 0; y < height; y++) zlib.Write(row);
            }
            Chunk(png, "IDAT", pixels.ToArray());
        }
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        var length = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
        png.Write(length);
        var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        png.Write(body);
        var crc = new byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(crc, Crc32(body));
        png.Write(crc);
    }

    private static uint Crc32(byte[] bytes)
    {
        var crc = 0xFFFFFFFFu;
        foreach (var b in bytes)
        {
            crc ^= b;
            for (var bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        }
        return ~crc;
    }
}
