// Stand-in for the cloud's digital humans (数字人): AI portrait jobs in two stages, head-shoulder six views
// then full-body three views, kept in the model stand-in's portrait store. A stage finishes when the job is
// refreshed, with blank images as results; prices are checked against what the client says it confirmed
// and taken from the balance when a stage starts (refused when it is short).
using System.Text.Json;

namespace CloudStandIn;

internal static partial class ModelEndpoints
{
    private const int HeadPrice = 50, BodyPrice = 150;

    private static void MapDigitalHuman(WebApplication app, object gate, Dictionary<string, Portrait> portraits,
        Func<string, Dictionary<string, Model>> library, Func<HttpRequest, string, Func<Portrait, IResult>, IResult> job)
    {
        const string Root = "/api/model-portraits/digital-human";
        app.MapGet(Root + "/capabilities", () => Results.Json(new
        {
            available = true, profile = "digital-human-v1", priceCent = HeadPrice + BodyPrice, headPriceCent = HeadPrice,
            bodyPriceCent = BodyPrice, bodyRetryPriceCent = BodyPrice, maxImages = 4, supportsWithoutReference = true,
        }));

        // Both submissions share the checks: a signed-in caller, a spec, the price the client confirmed, one running job.
        async Task<IResult> Submit(HttpRequest request, bool bodyOnly)
        {
            if (Owner(request) is not { } owner) return Results.Json(new { message = "请先登录。" }, statusCode: 401);
            var form = await request.ReadFormAsync();
            JsonElement spec;
            try { spec = JsonDocument.Parse(form["spec"].ToString()).RootElement.Clone(); }
            catch (JsonException) { return Results.Json(new { message = "缺少数字人方案。" }, statusCode: 400); }
            var face = await Read(form.Files["face"]);
            var head = await Read(form.Files["head"]);
            var oneGo = form["completeInOneGo"] == "true";
            var mode = bodyOnly || form["identityMode"] != "new" ? "preserve" : "new";
            var authorized = form["portraitAuthorized"] == "true";
            if (bodyOnly ? head is null : mode == "preserve" && face is null)
                return Results.Json(new { message = bodyOnly ? "只做全身需要现有头肩图。" : "保留原脸需要一张正脸照。" }, statusCode: 400);
            if (mode == "preserve" && !authorized) return Results.Json(new { message = "保留原脸需要先确认肖像授权。" }, statusCode: 400);
            var price = bodyOnly ? BodyPrice : oneGo ? HeadPrice + BodyPrice : HeadPrice;
            if (form["quotedPriceCent"] != price.ToString()) return Results.Json(new { message = "报价已变化，请重新获取报价。" }, statusCode: 409);
            lock (gate)
            {
                if (portraits.Values.Any(other => other.Owner == owner && other.Status is "QUEUED" or "GENERATING"))
                    return Results.Json(new { message = "已有进行中的 AI 模特任务。" }, statusCode: 409);
                if (BillingEndpoints.Charge(request, price) is { } refused) return refused;
                var created = new Portrait
                {
                    Id = "portrait-" + Guid.NewGuid().ToString("N"), Owner = owner, IdentityMode = mode, AppearancePrompt = "",
                    PortraitAuthorized = authorized, CreatedAt = Now(), IsDigitalHuman = true, BodyOnly = bodyOnly,
                    CompleteInOneGo = oneGo, Spec = spec, Face = face, Head = head, Stage = bodyOnly ? "body" : "head",
                    Gender = spec.TryGetProperty("gender", out var gender) && gender.GetString() == "MALE" ? "MALE" : "FEMALE",
                };
                portraits[created.Id] = created;
                return Results.Json(created.Json());
            }
        }
        app.MapPost(Root, (HttpRequest request) => Submit(request, false));
        app.MapPost(Root + "/body-only", (HttpRequest request) => Submit(request, true));

        app.MapPost("/api/model-portraits/{id}/body", async (HttpRequest request, string id) =>
        {
            var body = await request.ReadFromJsonAsync<JsonElement>();
            return job(request, id, portrait =>
            {
                if (!body.TryGetProperty("confirmCharge", out var confirm) || !confirm.GetBoolean())
                    return Results.Json(new { message = "请先确认全身阶段的费用。" }, statusCode: 400);
                if (!portrait.IsDigitalHuman || portrait.Head is null || portrait.Status is not ("AWAITING_BODY" or "FAILED"))
                    return Results.Json(new { message = "这个任务现在不能制作全身。" }, statusCode: 409);
                if (BillingEndpoints.Charge(request, BodyPrice) is { } refused) return refused;
                portrait.Status = "GENERATING"; portrait.Stage = "body"; portrait.Error = null;
                return Results.Json(portrait.Json());
            });
        });
        app.MapPost("/api/model-portraits/{id}/save-head", async (HttpRequest request, string id) =>
        {
            var body = await request.ReadFromJsonAsync<JsonElement>();
            return job(request, id, portrait =>
            {
                if (!portrait.IsDigitalHuman || portrait.Head is null) return Results.Json(new { message = "头肩还没有制作完成。" }, statusCode: 409);
                var models = library(portrait.Owner);
                if (!models.TryGetValue(portrait.Id, out var model))
                    models[portrait.Id] = model = new Model { Id = portrait.Id, Scope = "private", Photo = portrait.Head, CreatedAt = Now() };
                model.Name = body.GetProperty("name").GetString() ?? "";
                model.Gender = body.GetProperty("gender").GetString() == "MALE" ? "MALE" : "FEMALE";
                model.Photo = portrait.Head;
                Adopt(model, portrait, "digital-human-head-v1");
                return Results.Json(portrait.Json());
            });
        });
        app.MapPost("/api/model-portraits/{id}/replace", async (HttpRequest request, string id) =>
        {
            var body = await request.ReadFromJsonAsync<JsonElement>();
            return job(request, id, portrait =>
            {
                if (portrait.Status != "SUCCEEDED" || portrait.Result is null)
                    return Results.Json(new { message = "数字人还没有制作完成。" }, statusCode: 409);
                if (!library(portrait.Owner).TryGetValue(body.GetProperty("modelId").GetString() ?? "", out var model))
                    return Results.Json(new { message = "模特不存在。" }, statusCode: 404);
                model.Name = body.GetProperty("name").GetString() ?? "";
                model.Photo = portrait.Result;
                Adopt(model, portrait, "digital-human-v1");
                portrait.Saved = true; portrait.Name = model.Name;
                return Results.Json(model.Json(true));
            });
        });
    }

    /// <summary>Runs the job's current stage: the head stage stops at AWAITING_BODY unless both were asked for in one go.</summary>
    private static void Advance(Portrait job)
    {
        if (job.Status is not ("QUEUED" or "GENERATING")) return;
        if (job.Stage == "head")
        {
            job.Head = new Image(BlankPng(1536, 1024), "image/png");
            if (!job.CompleteInOneGo) { job.Status = "AWAITING_BODY"; return; }
            job.Stage = "body";
        }
        job.Result = new Image(BlankPng(1536, 1024), "image/png");
        job.Status = "SUCCEEDED";
    }

    /// <summary>Links a library model to the digital human it was saved from.</summary>
    private static void Adopt(Model model, Portrait job, string profile)
    {
        model.Profile = profile;
        model.Head = job.Head;
        model.Source = job.Face ?? model.Source;
        model.Spec = job.Spec;
    }
}
