// Stand-in for the cloud's billing and payment services: prices, the authorize → settle / void
// ledger of paid generations with the provider tasks recorded on each usage, direct deductions and
// refunds, top-up orders with their QR code, and upload tickets for reference files (put, or posted
// and mirrored). An authorization points to the image line this stand-in serves (relay/, see
// VideoEndpoints). Every account
// starts with no balance, so paid work is refused as insufficient until a test's own call sets a
// balance (POST api/test/balance) or marks a top-up paid (POST api/test/pay/orders/{id}/paid).
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using QRCoder;
using static CloudStandIn.AccountEndpoints;

namespace CloudStandIn;

internal static class BillingEndpoints
{
    public const int PerCallCent = 10;
    public const int PerSecondCent = 20;

    private sealed record AuthorizeBody(string ProviderId, string ModelId, int Count, string IdempotencyKey, string Mode,
        string? Resolution, int Seconds, string? TaskKind);
    private sealed record TaskBody(string ProviderId, string? Resolution, string TaskId);
    private sealed record Settlement(int Units);
    private sealed record Amount(int AmountCent, string? Kind, string? Title);
    private sealed record Balance(string Email, int BalanceCent);

    public static void Map(WebApplication app)
    {
        var book = AccountBook.Of(app);
        var ledger = Ledger.Of(app);
        app.MapGet("/api/billing/unit-price", (string providerId, string modelId) =>
            Results.Json(new { providerId, modelId, isPerCall = true, pricePerCallCent = PerCallCent, pricePerSecondCent = PerSecondCent }));
        app.MapPost("/api/billing/authorize", (HttpRequest request, AuthorizeBody body) => book.Locked(() =>
        {
            if (book.Principal(request) is not { } who) return Fail(401, "请先登录。");
            if (ledger.Usages.FirstOrDefault(u => u.Key == body.IdempotencyKey && u.Who.Identity == who.Identity) is { } known)
                return Results.Json(Authorization(known, request));
            var amount = body.Seconds > 0 ? body.Seconds * PerSecondCent : Math.Max(1, body.Count) * DetailEndpoints.CallCent(body.TaskKind);
            if (Refusal(ledger, who, amount) is { } refused) return refused;
            var usage = new Usage(ledger.Usages.Count + 1, who, body.IdempotencyKey, body.ProviderId, body.ModelId,
                body.TaskKind ?? (body.Seconds > 0 ? "video" : "image"), body.Seconds, amount);
            ledger.Usages.Add(usage);
            if (who.Sub is { } sub) sub.ReservedCent += amount;
            return Results.Json(Authorization(usage, request));
        }));
        app.MapPost("/api/billing/usages/{id:long}/settle", (HttpRequest request, long id, Settlement body) => book.Locked(() =>
        {
            if (Held(book, ledger, request, id, out var usage) is { } problem) return problem;
            usage!.ChargedCent = Math.Min(usage.AmountCent, body.Units * (usage.Seconds > 0 ? PerSecondCent : DetailEndpoints.CallCent(usage.TaskKind)));
            usage.Who.Account.BalanceCent -= usage.ChargedCent;
            Close(usage, "completed");
            if (usage.Who.Sub is { } sub) sub.SpentCent += usage.ChargedCent;
            return Results.NoContent();
        }));
        app.MapPost("/api/billing/usages/{id:long}/void", (HttpRequest request, long id) => book.Locked(() =>
        {
            if (Held(book, ledger, request, id, out var usage) is { } problem) return problem;
            Close(usage!, "failed");
            return Results.NoContent();
        }));
        app.MapPost("/api/billing/usages/{id:long}/tasks", (HttpRequest request, long id, TaskBody body) => book.Locked(() =>
        {
            if (Find(book, ledger, request, id, out var usage) is { } problem) return problem;
            usage!.Tasks.Add(new { body.ProviderId, body.TaskId });
            return Results.NoContent();
        }));
        app.MapGet("/api/billing/usages/{id:long}/tasks", (HttpRequest request, long id) => book.Locked(() =>
            Find(book, ledger, request, id, out var usage) ?? Results.Json(usage!.Tasks)));
        app.MapGet("/api/billing/image-tasks", (HttpRequest request, string jobId) => book.Locked(() =>
            book.Principal(request) is not { } who ? Fail(401, "请先登录。")
            : Results.Json(ledger.Usages.Where(u => u.Key == jobId && u.Who.Account == who.Account).SelectMany(u => u.Tasks))));

        app.MapPost("/api/pay/deductions", (HttpRequest request, Amount body) => book.Locked(() =>
        {
            if (book.Principal(request) is not { } who) return Fail(401, "请先登录。");
            if (body.AmountCent <= 0) return Fail(400, "金额不对。");
            if (Refusal(ledger, who, body.AmountCent) is { } refused) return refused;
            var deduction = new Deduction(Guid.NewGuid().ToString("N"), who, body.AmountCent);
            ledger.Deductions.Add(deduction);
            Move(who, -body.AmountCent);
            return Results.Json(new { reservationId = deduction.Id });
        }));
        app.MapPost("/api/pay/deductions/{id}/refund", (HttpRequest request, string id) => book.Locked(() =>
        {
            if (book.Principal(request) is not { } who) return Fail(401, "请先登录。");
            if (ledger.Deductions.FirstOrDefault(d => d.Id == id && d.Who.Account == who.Account) is not { } deduction) return Fail(404, "没有这笔扣费。");
            if (!deduction.Refunded) Move(deduction.Who, deduction.AmountCent);
            deduction.Refunded = true;
            return Results.NoContent();
        }));

        app.MapPost("/api/pay/orders", (HttpRequest request, Amount body) => book.Locked(() =>
        {
            if (book.Principal(request) is not { } who) return Fail(401, "请先登录后再充值。");
            if (body.AmountCent < 100) return Fail(400, "充值至少 1 元。");
            var order = new Order(ledger.Orders.Count + 1, who.Account, body.AmountCent);
            ledger.Orders.Add(order);
            return Results.Json(new
            {
                order = OrderInfo(order),
                payUrl = $"{BaseUrl(request)}pay/{order.Id}",
                timeoutExpress = "15 分钟",
                sandbox = true,
                channel = "precreate",
            });
        }));
        app.MapGet("/api/pay/orders/{id:long}", (HttpRequest request, long id) => book.Locked(() => PayStatus(book, ledger, request, id)));
        app.MapPost("/api/pay/orders/{id:long}/sync", (HttpRequest request, long id) => book.Locked(() => PayStatus(book, ledger, request, id)));
        app.MapGet("/api/pay/orders/{id:long}/qr.png", (HttpRequest request, long id) => book.Locked(() =>
            OrderOf(book, ledger, request, id) is not { } order ? Fail(404, "没有这笔订单。")
            : Results.File(PngByteQRCodeHelper.GetQRCode($"{BaseUrl(request)}pay/{order.Id}", QRCodeGenerator.ECCLevel.M, 8), "image/png")));

        app.MapGet("/api/billing/upload-config", (HttpRequest request) =>
        {
            var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            var url = $"{BaseUrl(request)}api/billing/uploads/{id}";
            return Results.Json(new { isOss = false, uploadEndpoint = url, downloadUrl = url, fileName = id, headers = new Dictionary<string, string>() });
        });
        app.MapPut("/api/billing/uploads/{id}", async (HttpRequest request, string id) =>
        {
            using var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            lock (ledger.Uploads) ledger.Uploads[id] = (body.ToArray(), request.ContentType ?? "application/octet-stream");
            return Results.NoContent();
        });
        // The mirroring form of a ticket: the file is posted and its address comes back.
        app.MapPost("/api/billing/uploads/{id}", async (HttpRequest request, string id) =>
        {
            using var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            lock (ledger.Uploads) ledger.Uploads[id] = (body.ToArray(), request.ContentType ?? "application/octet-stream");
            return Results.Json(new { url = $"{BaseUrl(request)}api/billing/uploads/{id}" });
        });
        app.MapGet("/api/billing/uploads/{id}", (string id) => Upload(ledger, upload => upload.Key == id));
        app.MapGet("/api/files/public/{sha}", (string sha) =>
            Upload(ledger, upload => Convert.ToHexString(SHA256.HashData(upload.Value.Bytes)).Equals(sha, StringComparison.OrdinalIgnoreCase)));

        // A test's own calls: the balance a test gives an account, and a top-up that a test marks paid.
        app.MapPost("/api/test/balance", (Balance body) => book.Locked(() =>
        {
            if (book.FindAccount(body.Email) is not { } account) return Fail(404, "没有这个账号。");
            account.BalanceCent = body.BalanceCent;
            return Results.NoContent();
        }));
        app.MapPost("/api/test/pay/orders/{id:long}/paid", (long id) => book.Locked(() =>
        {
            if (ledger.Orders.FirstOrDefault(o => o.Id == id) is not { } order) return Fail(404, "没有这笔订单。");
            if (!order.Paid) order.Owner.BalanceCent += order.AmountCent;
            order.Paid = true;
            return Results.NoContent();
        }));
    }

    /// <summary>Takes <paramref name="amount"/> for a step the cloud runs itself; null when taken, else the refusal.</summary>
    internal static IResult? Deduct(Ledger ledger, AccountBook.Who who, int amount)
    {
        if (Refusal(ledger, who, amount) is { } refused) return refused;
        ledger.Deductions.Add(new Deduction(Guid.NewGuid().ToString("N"), who, amount));
        Move(who, -amount);
        return null;
    }

    /// <summary>
    /// Takes <paramref name="amount"/> from the request's account for a paid route: null when taken, else 401 without a session or the refusal.
    /// With <paramref name="jobId"/> the charge is kept on that job's completed usage (of <paramref name="taskKind"/>), which the job list shows.
    /// </summary>
    internal static IResult? Charge(HttpRequest request, int amount, string? jobId = null, string taskKind = "")
    {
        var state = request.HttpContext.RequestServices.GetRequiredService<StandInState>();
        var book = AccountBook.Of(state);
        var ledger = Ledger.Of(state);
        return book.Locked(() => book.Principal(request) is not { } who ? Fail(401, "请先登录。")
            : Deduct(ledger, who, amount) ?? (jobId is null ? null : Completed(ledger, who, jobId, taskKind, amount)));
    }

    /// <summary>Adds <paramref name="amount"/> to the job's completed usage, made at its first charge.</summary>
    private static IResult? Completed(Ledger ledger, AccountBook.Who who, string jobId, string taskKind, int amount)
    {
        if (ledger.Usages.FirstOrDefault(u => u.Key == jobId && u.Who.Identity == who.Identity && u.Status == "completed") is not { } usage)
        {
            usage = new Usage(ledger.Usages.Count + 1, who, jobId, "generation", taskKind, taskKind, 0, amount)
                { Status = "completed", CompletedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
            ledger.Usages.Add(usage);
        }
        usage.ChargedCent += amount;
        return null;
    }

    /// <summary>Why <paramref name="amount"/> cannot be held: a subaccount's cap, or the main balance less what is already held.</summary>
    internal static IResult? Refusal(Ledger ledger, AccountBook.Who who, int amount)
    {
        if (who.Sub is { QuotaCent: > 0 } sub && sub.SpentCent + sub.ReservedCent + amount > sub.QuotaCent)
            return Fail(402, "子账号额度不足。");
        var held = ledger.Usages.Where(u => u.Who.Account == who.Account && u.Status == "running").Sum(u => u.AmountCent);
        return who.Account.BalanceCent - held < amount ? Fail(402, "余额不足，请先充值。") : null;
    }

    private static void Move(AccountBook.Who who, int cents)
    {
        who.Account.BalanceCent += cents;
        if (who.Sub is { } sub) sub.SpentCent -= cents;
    }

    private static void Close(Usage usage, string status)
    {
        usage.Status = status;
        usage.CompletedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (usage.Who.Sub is { } sub) sub.ReservedCent -= usage.AmountCent;
    }

    private static IResult? Find(AccountBook book, Ledger ledger, HttpRequest request, long id, out Usage? usage)
    {
        var who = book.Principal(request);
        usage = ledger.Usages.FirstOrDefault(u => u.Id == id && u.Who.Account == who?.Account);
        return who is null ? Fail(401, "请先登录。") : usage is null ? Fail(404, "没有这笔计费。") : null;
    }

    private static IResult? Held(AccountBook book, Ledger ledger, HttpRequest request, long id, out Usage? usage) =>
        Find(book, ledger, request, id, out usage) ?? (usage!.Status == "running" ? null : Fail(409, "这笔计费已经结算或撤销。"));

    private static object Authorization(Usage usage, HttpRequest request) =>
        new { usageId = usage.Id, amountCent = usage.AmountCent, providerApiKey = (string?)null, relayBaseUrl = BaseUrl(request) + "relay" };

    private static Order? OrderOf(AccountBook book, Ledger ledger, HttpRequest request, long id) =>
        book.Principal(request) is { } who ? ledger.Orders.FirstOrDefault(o => o.Id == id && o.Owner == who.Account) : null;

    private static IResult PayStatus(AccountBook book, Ledger ledger, HttpRequest request, long id) =>
        OrderOf(book, ledger, request, id) is not { } order ? Fail(404, "没有这笔订单。")
        : Results.Json(new { order = OrderInfo(order), balanceDisplay = order.Paid ? Yuan(order.Owner.BalanceCent) : null });

    private static object OrderInfo(Order order) => new
    {
        orderId = order.Id, status = order.Paid ? "TRADE_SUCCESS" : "WAIT_BUYER_PAY", isPaid = order.Paid, amountDisplay = Yuan(order.AmountCent),
    };

    private static IResult Upload(Ledger ledger, Func<KeyValuePair<string, (byte[] Bytes, string Type)>, bool> match)
    {
        lock (ledger.Uploads)
            return ledger.Uploads.FirstOrDefault(match) is { Key: not null } found
                ? Results.File(found.Value.Bytes, found.Value.Type) : Fail(404, "没有这个文件。");
    }

    private static string Yuan(int cents) => $"¥{cents / 100m:0.00}";

    private static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}/";

    /// <summary>A held charge: "running" until settled ("completed") or voided ("failed").</summary>
    internal sealed class Usage(long id, AccountBook.Who who, string key, string providerId, string modelId, string taskKind, int seconds, int amountCent)
    {
        public long Id { get; } = id;
        public AccountBook.Who Who { get; } = who;
        public string Key { get; } = key;
        public string Title { get; } = $"{providerId}/{modelId}";
        public string TaskKind { get; } = taskKind;
        public int Seconds { get; } = seconds;
        public int AmountCent { get; } = amountCent;
        public int ChargedCent { get; set; }
        public string Status { get; set; } = "running";
        public long CreatedAt { get; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        public long? CompletedAt { get; set; }
        public List<object> Tasks { get; } = [];
    }

    internal sealed class Deduction(string id, AccountBook.Who who, int amountCent)
    {
        public string Id { get; } = id;
        public AccountBook.Who Who { get; } = who;
        public int AmountCent { get; } = amountCent;
        public bool Refunded { get; set; }
    }

    internal sealed class Order(long id, AccountBook.Account owner, int amountCent)
    {
        public long Id { get; } = id;
        public AccountBook.Account Owner { get; } = owner;
        public int AmountCent { get; } = amountCent;
        public bool Paid { get; set; }
    }

    /// <summary>The billing state of one running stand-in; read under the account book's lock (uploads under their own).</summary>
    internal sealed class Ledger
    {
        private static readonly ConditionalWeakTable<StandInState, Ledger> Ledgers = new();
        public List<Usage> Usages { get; } = [];
        public List<Deduction> Deductions { get; } = [];
        public List<Order> Orders { get; } = [];
        public Dictionary<string, (byte[] Bytes, string Type)> Uploads { get; } = [];

        public static Ledger Of(WebApplication app) => Of(app.Services.GetRequiredService<StandInState>());

        public static Ledger Of(StandInState state) => Ledgers.GetValue(state, _ => new());
    }
}
