// Stand-in for the cloud's job management service: the jobs an identity ran are its billing
// usages (running until settled or voided; a generation job's charges completed), newest first, 50 a page. The stand-in keeps no job
// files, so jobs have no assets and an archive request has nothing to fetch.
using static CloudStandIn.AccountEndpoints;

namespace CloudStandIn;

internal static class ManagementEndpoints
{
    public static void Map(WebApplication app)
    {
        var book = AccountBook.Of(app);
        var ledger = BillingEndpoints.Ledger.Of(app);
        app.MapGet("/api/management/jobs", (HttpRequest request, int? subaccountId, int? page, string? search, string? kind,
            string? status, long? after) => book.Locked(() =>
        {
            if (book.Principal(request) is not { } who) return Fail(401, "请先登录。");
            var jobs = Jobs(ledger, who, subaccountId)
                .Where(u => string.IsNullOrEmpty(search) || u.Title.Contains(search, StringComparison.OrdinalIgnoreCase) || u.Key.Contains(search))
                .Where(u => string.IsNullOrEmpty(kind) || u.TaskKind == kind)
                .Where(u => string.IsNullOrEmpty(status) || u.Status == status)
                .Where(u => after is null || u.CreatedAt >= after)
                .OrderByDescending(u => u.Id).ToList();
            return Results.Json(new { total = jobs.Count, items = jobs.Skip((Math.Max(1, page ?? 1) - 1) * 50).Take(50).Select(Job) });
        }));
        app.MapGet("/api/management/jobs/{jobId}", (HttpRequest request, string jobId, int? subaccountId) => book.Locked(() =>
            book.Principal(request) is not { } who ? Fail(401, "请先登录。")
            : Jobs(ledger, who, subaccountId).LastOrDefault(u => u.Key == jobId) is { } usage ? Results.Json(Job(usage))
            : Fail(404, "没有这个任务。")));
        app.MapPost("/api/management/jobs/{jobId}/archive", (HttpRequest request, string jobId, int? subaccountId) => book.Locked(() =>
            book.Principal(request) is not { } who ? Fail(401, "请先登录。")
            : Jobs(ledger, who, subaccountId).Any(u => u.Key == jobId) ? Results.NoContent() : Fail(404, "没有这个任务。")));
    }

    /// <summary>A subaccount sees its own jobs; a main account its own, or those of the subaccount it names.</summary>
    private static IEnumerable<BillingEndpoints.Usage> Jobs(BillingEndpoints.Ledger ledger, AccountBook.Who who, int? subaccountId) =>
        ledger.Usages.Where(u => u.Who.Account == who.Account
                                 && u.Who.Sub?.Id == (who.Sub is { } sub ? sub.Id : subaccountId));

    private static object Job(BillingEndpoints.Usage usage) => new
    {
        jobId = usage.Key, title = usage.Title, taskKind = usage.TaskKind, status = usage.Status,
        error = usage.Status == "failed" ? "已撤销，未扣费。" : null,
        createdAt = usage.CreatedAt, completedAt = usage.CompletedAt, billedCent = usage.ChargedCent,
        accountId = usage.Who.Account.Id, accountEmail = usage.Who.Account.Email,
        subaccountId = usage.Who.Sub?.Id, subaccountName = usage.Who.Sub?.Name, isMainIdentity = usage.Who.Sub is null,
        assets = Array.Empty<object>(), upstreamPrompts = Array.Empty<object>(),
    };
}
