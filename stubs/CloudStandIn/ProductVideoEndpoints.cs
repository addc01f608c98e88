// Stand-in for the cloud's product video service (api/product-video/projects): a project made from
// the uploaded product images gets three script drafts built from its theme, scene and length (free);
// choosing a script, every storyboard frame and the video are charged to the account's balance
// (BillingEndpoints.Deduct), so they are refused until a test's own call gives it one. Storyboard
// frames (white PNGs) and the video (a white MP4 as long as the project, by ffmpeg) are made when
// the project is next read, as a poll would find them. All in memory.
using System.Text.Json;

namespace CloudStandIn;

internal static class ProductVideoEndpoints
{
    private const string Root = "/api/product-video/projects";
    private const int ScriptChooseCent = 100;
    private const int ImageCent = 50;
    private const int VideoPerSecondCent = 50;
    private const int ShotSeconds = 5;

    private sealed record Inputs(string? Theme, string? Scene, int ScriptStyleIndex, int DurationSeconds, int IdentityModeIndex, string? VideoResolution);
    private sealed record Shot(int Index, int Seconds, string VisualCn, string ActionCn, string CameraCn, string ProductFocusCn,
        string? DialogueCn, string? SpeakerCn);
    private sealed record Script(string ScriptId, string Title, string Angle, string VideoSummaryCn, string SceneCn, List<Shot> Shots);
    private sealed record Edit(string Title, string Angle, string Summary, string Scene, List<Shot> Shots);
    private sealed record Frames(bool MissingOnly);
    private sealed record Frame(int Index, string ImageId, string CaptionCn);

    private sealed class Project(string id, AccountBook.Who who, Inputs inputs, int productImages, bool identityPhoto)
    {
        public string Id { get; } = id;
        public AccountBook.Who Who { get; } = who;
        public Inputs Inputs { get; } = inputs;
        public int ProductImages { get; } = productImages;
        public bool IdentityPhoto { get; } = identityPhoto;
        public DateTimeOffset CreatedAt { get; } = DateTimeOffset.UtcNow;
        public int Drafts { get; set; }
        public List<Script> Scripts { get; set; } = [];
        public string? Selected { get; set; }
        public HashSet<string> Paid { get; } = [];
        public string Board { get; set; } = "";
        public string? IdentityImage { get; set; }
        public bool Outdated { get; set; }
        public List<Frame> Frames { get; } = [];
        public HashSet<int> Pending { get; } = [];
        public HashSet<int> Failed { get; } = [];
        public string Video { get; set; } = "";
        public string? VideoFile { get; set; }
        public Script? Chosen => Scripts.FirstOrDefault(script => script.ScriptId == Selected);
    }

    public static void Map(WebApplication app)
    {
        var book = AccountBook.Of(app);
        var ledger = BillingEndpoints.Ledger.Of(app);
        var projects = new List<Project>();
        var files = new Dictionary<string, (byte[] Bytes, string Type)>();

        // Each handler runs under the account book's lock: charges and project state change together.
        IResult Owned(HttpRequest request, string id, Func<Project, IResult> action) => book.Locked(() =>
            book.Principal(request) is not { } who ? Error(401, "请先登录。")
            : projects.FirstOrDefault(p => p.Id == id && p.Who.Identity == who.Identity) is not { } project ? Error(404, "没有这个项目。")
            : action(project));

        app.MapPost(Root, async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var inputs = JsonSerializer.Deserialize<Inputs>(form["inputs"].ToString(), JsonSerializerOptions.Web);
            var images = form.Files.GetFiles("productImages").Count;
            if (inputs is null || images == 0) return Error(400, "项目至少要有一张产品图。");
            return book.Locked(() =>
            {
                if (book.Principal(request) is not { } who) return Error(401, "请先登录。");
                var project = new Project(Guid.NewGuid().ToString("N")[..12], who, inputs, images, form.Files.GetFile("identity") is not null);
                Draft(project);
                projects.Add(project);
                return View(request, project);
            });
        });
        app.MapGet(Root, (HttpRequest request) => book.Locked(() =>
            book.Principal(request) is not { } who ? Error(401, "请先登录。")
            : Results.Json(projects.Where(p => p.Who.Identity == who.Identity).Select(p => Describe(request, p)))));
        app.MapGet(Root + "/{id}", async (HttpRequest request, string id) =>
        {
            var found = book.Locked(() => book.Principal(request) is { } who
                ? projects.FirstOrDefault(p => p.Id == id && p.Who.Identity == who.Identity) : null);
            if (found is null) return Error(404, "没有这个项目。");
            await MakeAsync(found, book, ledger, files);
            return book.Locked(() => View(request, found));
        });
        app.MapDelete(Root + "/{id}", (HttpRequest request, string id) => Owned(request, id, project =>
        {
            if (project.Board == "RUNNING" || project.Video == "RUNNING") return Error(409, "视频还在生成中的项目不能删除。");
            projects.Remove(project);
            return Results.NoContent();
        }));

        app.MapPost(Root + "/{id}/scripts", (HttpRequest request, string id) => Owned(request, id, project =>
        {
            Draft(project);
            return View(request, project);
        }));
        app.MapPost(Root + "/{id}/scripts/{scriptId}/choose", (HttpRequest request, string id, string scriptId) => Owned(request, id, project =>
        {
            if (project.Scripts.All(script => script.ScriptId != scriptId)) return Error(404, "没有这个剧本。");
            if (!project.Paid.Contains(scriptId) && BillingEndpoints.Deduct(ledger, project.Who, ScriptChooseCent) is { } refused) return refused;
            project.Paid.Add(scriptId);
            project.Outdated |= project.Frames.Count > 0 && project.Selected != scriptId;
            project.Selected = scriptId;
            return View(request, project);
        }));
        app.MapPut(Root + "/{id}/scripts/{scriptId}", (HttpRequest request, string id, string scriptId, Edit edit) => Owned(request, id, project =>
        {
            var index = project.Scripts.FindIndex(script => script.ScriptId == scriptId);
            if (index < 0 || scriptId != project.Selected) return Error(409, "只能修改选中的剧本。");
            if (edit.Shots.Sum(shot => shot.Seconds) != project.Inputs.DurationSeconds) return Error(400, "镜头秒数之和要等于视频时长。");
            project.Scripts[index] = new Script(scriptId, edit.Title, edit.Angle, edit.Summary, edit.Scene, edit.Shots);
            project.Outdated |= project.Frames.Count > 0;
            return View(request, project);
        }));

        app.MapPost(Root + "/{id}/storyboard/plan", (HttpRequest request, string id) => Owned(request, id, project =>
        {
            if (project.Board == "") project.Board = "PLANNED";
            return View(request, project);
        }));
        app.MapPost(Root + "/{id}/storyboard", (HttpRequest request, string id, Frames body) => Owned(request, id, project =>
        {
            if (project.Chosen is not { } script) return Error(409, "先选一个剧本。");
            if (project.Board == "RUNNING") return Error(409, "分镜正在生成。");
            if (!body.MissingOnly)
            {
                project.Frames.Clear();
                project.Outdated = false;
            }
            var missing = Enumerable.Range(0, script.Shots.Count).Where(index => project.Frames.All(frame => frame.Index != index)).ToList();
            var cost = (missing.Count + (IdentityNeeded(project) ? 1 : 0)) * ImageCent;
            // The frames are charged one by one as they are made; the whole set must be affordable to start.
            if (BillingEndpoints.Refusal(ledger, project.Who, cost) is { } refused) return refused;
            project.Failed.Clear();
            project.Pending.UnionWith(missing);
            project.Board = "RUNNING";
            return View(request, project);
        }));
        app.MapPost(Root + "/{id}/storyboard/cancel", (HttpRequest request, string id) => Owned(request, id, project =>
        {
            if (project.Board == "RUNNING") project.Board = "CANCELLED";
            project.Pending.Clear();
            return View(request, project);
        }));
        app.MapDelete(Root + "/{id}/storyboard/images/{index:int}", (HttpRequest request, string id, int index) => Owned(request, id, project =>
        {
            project.Frames.RemoveAll(frame => frame.Index == index);
            return View(request, project);
        }));
        app.MapPost(Root + "/{id}/storyboard/images/{index:int}/regenerate", (HttpRequest request, string id, int index) => Owned(request, id, project =>
        {
            if (project.Chosen is not { } script || index < 0 || index >= script.Shots.Count) return Error(404, "没有这一张分镜。");
            if (project.Board == "RUNNING") return Error(409, "分镜正在生成。");
            project.Frames.RemoveAll(frame => frame.Index == index);
            project.Pending.Add(index);
            project.Board = "RUNNING";
            return View(request, project);
        }));

        app.MapPost(Root + "/{id}/video", (HttpRequest request, string id) => Owned(request, id, project =>
        {
            if (project.Board == "RUNNING" || project.Frames.Count == 0) return Error(409, "分镜还没有生成好。");
            if (project.Video == "RUNNING") return Error(409, "视频正在生成。");
            if (BillingEndpoints.Deduct(ledger, project.Who, project.Inputs.DurationSeconds * VideoPerSecondCent) is { } refused) return refused;
            project.Video = "RUNNING";
            return View(request, project);
        }));
        app.MapGet("/api/product-video/files/{name}", (string name) => book.Locked(() =>
            files.TryGetValue(name, out var file) ? Results.File(file.Bytes, file.Type) : Error(404, "没有这个文件。")));
    }

    /// <summary>Three new drafts built from the project's theme, scene and length, in shots of five seconds.</summary>
    private static void Draft(Project project)
    {
        var inputs = project.Inputs;
        var theme = string.IsNullOrWhiteSpace(inputs.Theme) ? "新品上身" : inputs.Theme.Trim();
        var scene = string.IsNullOrWhiteSpace(inputs.Scene) ? "简洁的室内" : inputs.Scene.Trim();
        string[] angles = ["面料与细节", "上身效果", "穿搭场景"];
        var shots = Math.Max(1, (int)Math.Ceiling(inputs.DurationSeconds / (double)ShotSeconds));
        project.Scripts = angles.Select((angle, number) =>
        {
            var list = Enumerable.Range(1, shots).Select(index => new Shot(index,
                index < shots ? ShotSeconds : inputs.DurationSeconds - ShotSeconds * (shots - 1),
                $"{scene}，第 {index} 个画面展示{theme}", $"人物展示{angle}", index == 1 ? "中景" : "近景",
                $"产品图 {(index - 1) % project.ProductImages + 1}", null, "出镜人物")).ToList();
            return new Script($"{project.Id}-{project.Drafts + 1}-{number + 1}", $"{theme} · {angle}", $"突出{angle}",
                $"{inputs.DurationSeconds} 秒，{shots} 个镜头讲{theme}的{angle}。", scene, list);
        }).ToList();
        project.Drafts++;
        project.Selected = null;
    }

    private static bool IdentityNeeded(Project project) =>
        project.Inputs.IdentityModeIndex == 0 && !project.IdentityPhoto && project.IdentityImage is null;

    /// <summary>What a poll finds done: the pending frames (each charged, failed when the balance is short) and the video.</summary>
    private static async Task MakeAsync(Project project, AccountBook book, BillingEndpoints.Ledger ledger,
        Dictionary<string, (byte[] Bytes, string Type)> files)
    {
        var (width, height) = project.Inputs.VideoResolution switch { "1080p" => (1080, 1920), "480p" => (480, 852), _ => (720, 1280) };
        var (board, video, pending) = book.Locked(() => (project.Board, project.Video, project.Pending.ToList()));
        if (board == "RUNNING")
        {
            var image = await GenerationEndpoints.BlankAsync(width, height, null);
            book.Locked(() =>
            {
                if (project.Board != "RUNNING") return 0;
                if (IdentityNeeded(project) && BillingEndpoints.Deduct(ledger, project.Who, ImageCent) is null)
                    files[project.IdentityImage = Guid.NewGuid().ToString("N") + ".png"] = (image, "image/png");
                foreach (var index in pending.Where(project.Pending.Contains))
                {
                    project.Pending.Remove(index);
                    if (BillingEndpoints.Deduct(ledger, project.Who, ImageCent) is not null)
                    {
                        project.Failed.Add(index);
                        continue;
                    }
                    var name = Guid.NewGuid().ToString("N") + ".png";
                    files[name] = (image, "image/png");
                    project.Frames.Add(new Frame(index, name, project.Chosen?.Shots.ElementAtOrDefault(index)?.VisualCn ?? ""));
                }
                project.Board = "DONE";
                return 0;
            });
        }
        if (video == "RUNNING")
        {
            var bytes = await GenerationEndpoints.BlankAsync(width, height, project.Inputs.DurationSeconds);
            book.Locked(() =>
            {
                files[project.VideoFile = Guid.NewGuid().ToString("N") + ".mp4"] = (bytes, "video/mp4");
                project.Video = "SUCCEEDED";
                return 0;
            });
        }
    }

    private static IResult View(HttpRequest request, Project project) => Results.Json(Describe(request, project));

    private static object Describe(HttpRequest request, Project project)
    {
        string? Url(string? name) => name is null ? null : $"{request.Scheme}://{request.Host}/api/product-video/files/{name}";
        var planned = project.Chosen?.Shots.Count ?? 0;
        var identity = IdentityNeeded(project);
        return new
        {
            projectId = project.Id,
            title = project.Chosen?.Title ?? project.Inputs.Theme,
            createdAt = project.CreatedAt,
            durationSeconds = project.Inputs.DurationSeconds,
            scripts = project.Scripts,
            selectedScriptId = project.Selected,
            prices = new { scriptChooseCent = ScriptChooseCent, imageCent = ImageCent, videoPerSecondCent = VideoPerSecondCent },
            storyboard = project.Board == "" ? null : new
            {
                state = project.Board,
                plannedCount = planned,
                costCent = (planned + (identity ? 1 : 0)) * ImageCent,
                error = planned == 0 ? "还没有选中剧本。" : null,
                identityNeeded = identity,
                identityProvided = project.IdentityImage is not null,
                identityUrl = Url(project.IdentityImage),
                outdated = project.Outdated,
                captions = project.Chosen?.Shots.Select(shot => shot.VisualCn) ?? [],
                images = project.Frames.OrderBy(frame => frame.Index)
                    .Select(frame => new { index = frame.Index, url = Url(frame.ImageId), imageId = frame.ImageId, captionCn = frame.CaptionCn }),
                failedIndexes = project.Failed,
            },
            video = project.Video == "" ? null : new { state = project.Video, url = Url(project.VideoFile), error = (string?)null, seconds = project.Inputs.DurationSeconds },
        };
    }

    private static IResult Error(int status, string message) => Results.Json(new { message }, statusCode: status);
}
