/*
 * Buys a model's reading of a product folder and keeps a file-based ledger of each purchase.
 * AnalyzeAsync checks the account, plan and quote, writes a journal record, asks the billing
 * session for a hold, sends the images and documents to the model, stores and parses the reply,
 * then settles; a failure after the hold voids it instead. Each step rewrites the record's JSON
 * file under the scope's journal folder, and replies go to a sibling responses folder. This lets
 * PaidResponse hand back an answer already paid for, and lets the Resume and Reconcile methods
 * finish a record that a crash or network error left open.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Paid model analysis of product material. Every analysis is journalled under the account's
/// folder before money moves (AUTHORIZING → AUTHORIZED → RESPONSE_SAVED → SETTLED, or VOIDED), so
/// a run cut short leaves a record that can be settled, voided or checked against the cloud later,
/// and a paid answer is reused for the same material instead of being bought twice.
/// </summary>
public sealed class DetailProductionAnalysisService(
    Func<AppSettings> settings,
    string directory,
    Func<AppSettings, IDetailProductionBillingSession> billing,
    IDetailProductionModelCaller model,
    Action<string> log,
    string skillPath,
    string templateDirectory,
    Func<string?, DetailProductionTemplate?> findTemplate)
{
    public const int MaxImages = 24;
    private const string Authorizing = "AUTHORIZING", Unknown = "AUTHORIZATION_UNKNOWN", Refused = "REFUSED", Authorized = "AUTHORIZED",
        ResponseSaved = "RESPONSE_SAVED", SettlementPending = "SETTLEMENT_PENDING", Settled = "SETTLED", VoidPending = "VOID_PENDING", Voided = "VOIDED";
    /// <summary>
    /// Records in these statuses are finished, so ListPendingSettlement leaves them out.
    /// </summary>
    private static readonly string[] Closed = [Refused, Settled, Voided];
    /// <summary>
    /// Any role the model returns outside this set is rewritten to "other" by Parse.
    /// </summary>
    private static readonly HashSet<string> Roles = ["hero", "color", "look", "detail", "model", "fabric", "hood", "zipper", "edge", "size_chart", "hangtag", "other"];

    /// <summary>
    /// One file per analysis; UsageId stays null until the hold is granted, and AmountCent is the
    /// quote's TotalCent.
    /// </summary>
    private sealed record Journal(string JournalId, string PlanKey, string Status, long? UsageId, int AmountCent, string Error, DateTimeOffset UpdatedAt);

    /// <summary>
    /// Every member is nullable because the model may omit any section; Parse turns missing lists
    /// into empty ones.
    /// </summary>
    private sealed record Reply(
        Dictionary<string, DetailProductionValue>? Fields, List<DetailProductionSizeRow>? SizeTable, List<DetailProductionColor>? Colors,
        List<DetailProductionImageRole>? ImageRoles, List<string>? Missing, List<DetailProductionConflict>? Conflicts,
        Dictionary<string, string>? Attributes, List<string>? SaleSizes);

    /// <summary>The outcome of checking a record whose authorization never answered.</summary>
    public sealed record ReconcileResult(string Status, string Message);

    /// <summary>Which signed-in identity analysis is billed to ("account-12", "subaccount-5"); empty when signed out.</summary>
    public static string GetAccountScope(AppSettings settings)
    {
        // Signed out, or a token without a subject, yields the empty scope that RequireScope
        // rejects.
        if (!CloudIdentity.IsSignedIn(settings) || CloudTokenClaims.Read(CloudIdentity.ActiveToken(settings)) is not { Subject.Length: > 0 } claim)
            return string.Empty;
        // Characters other than letters, digits, '-' and '_' become '_' so the scope can serve as
        // a folder name; for example, kind "account" and subject "a.b" give "account-a_b".
        return new string($"{claim.Kind}-{claim.Subject}".Select(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_' ? ch : '_').ToArray());
    }

    /// <summary>The material one analysis sends; at most <see cref="MaxImages"/> images.</summary>
    public static DetailProductionAnalysisPlan PlanFor(DetailProductionFolderInput input, string templateId)
    {
        // Only the first 24 images, in input order, are sent; with 30 images, WarningsFor reports
        // that only the first 24 of 30 are analysed.
        var images = input.Images.Take(MaxImages).Select(image => image.ImageId).ToArray();
        // The key is the first 24 hex characters of SHA-256 over "template|fingerprint|ids", so
        // the same images in a different order give a different key.
        var key = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes($"{templateId}|{input.Fingerprint}|{string.Join(',', images)}")))[..24];
        return new DetailProductionAnalysisPlan(templateId, input.Fingerprint, images, input.Documents.Select(document => document.FileId).ToArray(), key);
    }

    internal static IReadOnlyList<string> WarningsFor(DetailProductionFolderInput input, DetailProductionAnalysisPlan plan) =>
        input.Images.Count > plan.ImageIds.Count ? [$"共 {input.Images.Count} 张图，只分析前 {plan.ImageIds.Count} 张。"] : [];

    /// <summary>
    /// The lookup callback goes first; the built-in Yep template is used only when its id is asked
    /// for, pointed at this service's template directory.
    /// </summary>
    internal DetailProductionTemplate TemplateFor(string? templateId) =>
        findTemplate(templateId)
        ?? (templateId == DetailProductionTemplateCatalog.Yep.Id ? DetailProductionTemplateCatalog.Yep with { TemplateDirectory = templateDirectory } : null)
        ?? throw new InvalidOperationException($"找不到详情模板：{templateId}");

    /// <summary>
    /// The facts of <paramref name="item"/>'s input from the model, paid at its quote. With
    /// <paramref name="reuse"/>, an answer already paid for the same plan is used again at no charge.
    /// </summary>
    public async Task<DetailProductionFacts> AnalyzeAsync(DetailProductionAutomaticWorkItem item, bool reuse, CancellationToken token)
    {
        var current = settings();
        var scope = RequireScope(current);
        // An item quoted under another signed-in identity is refused; an item with no recorded
        // scope skips this check.
        if (item.AnalysisAccountScope.Length > 0 && item.AnalysisAccountScope != scope)
            throw new InvalidOperationException("分析报价绑定的账号已变化，请重新获取分析报价。");
        var input = item.Input ?? throw new InvalidOperationException("商品资料已丢失。");
        var plan = item.Plan ?? PlanFor(input, item.TemplateId);
        // A plan built at quote time no longer matches once the material's fingerprint changes.
        if (plan.InputFingerprint != input.Fingerprint) throw new InvalidOperationException("资料在报价后有变化，请重新获取分析报价。");
        // Reuse is tried before the quote is required, so a paid answer can be returned even for
        // an item without a quote.
        if (reuse && PaidResponse(scope, plan.Key) is { } paid)
        {
            log($"详情分析：复用已付费的分析结果（{item.TaskName}），不再扣费。");
            return Parse(paid, input);
        }
        var quote = item.Quote ?? throw new InvalidOperationException("分析报价尚未就绪。");
        var template = item.Template ?? TemplateFor(item.TemplateId);
        // The instructions are read before any journal or hold exists, so a missing file costs
        // nothing.
        var instructions = File.Exists(skillPath) ? await File.ReadAllTextAsync(skillPath, token)
            : throw new FileNotFoundException("缺少详情分析说明文件。", skillPath);
        var session = billing(current);
        // The record is written before asking for money, so a crash during authorization still
        // leaves an AUTHORIZING record for ReconcileUnknownAsync; the journal id is passed as the
        // hold's key.
        var journal = Save(scope, new Journal(Guid.NewGuid().ToString("N"), plan.Key, Authorizing, null, quote.TotalCent, "", DateTimeOffset.UtcNow));
        long usage;
        try { usage = await session.AuthorizeAsync(journal.JournalId, token); }
        catch (HttpRequestException error) when (error.StatusCode is not null)
        {
            Save(scope, journal with { Status = Refused, Error = error.Message });
            throw;
        }
        catch (Exception error)
        {
            Save(scope, journal with { Status = Unknown, Error = error.Message });
            throw;
        }
        // Reassigning keeps UsageId on every later save, which VoidAsync and the Resume methods
        // read.
        journal = Save(scope, journal with { Status = Authorized, UsageId = usage });
        DetailProductionFacts facts;
        try
        {
            var request = new DetailProductionAnalysisRequest(usage, template.Id, instructions, Path.GetFileName(input.Folder),
                template.RequiredImageSlots, template.RequiresSellingPoints,
                plan.ImageIds.Select(id => input.Images.First(image => image.ImageId == id))
                    .Select(image => new DetailProductionAnalysisRequest.Image(image.ImageId, Path.GetFileName(image.SourcePath), DataUri(image.AnalysisPath))).ToArray(),
                input.Documents.Select(document => new DetailProductionAnalysisRequest.Document(document.FileId, document.RelativePath, document.Text)).ToArray());
            var reply = await model.AnalyzeAsync(current, request, token);
            var responsePath = ResponsePath(scope, journal.JournalId);
            Directory.CreateDirectory(Path.GetDirectoryName(responsePath)!);
            // The reply is written without the caller's token: once the model has answered,
            // cancelling must not lose it.
            await File.WriteAllTextAsync(responsePath, reply, CancellationToken.None);
            journal = Save(scope, journal with { Status = ResponseSaved });
            // A reply that fails to parse is caught below and voided, so an unusable answer is not
            // settled.
            facts = Parse(reply, input);
        }
        catch (Exception error)
        {
            // The hold is released before the original error is rethrown to the caller.
            await VoidAsync(scope, session, journal, error.Message);
            throw;
        }
        try
        {
            // Settling also ignores cancellation; only network errors and cancellations are
            // caught, so any other failure leaves the record at RESPONSE_SAVED, which
            // ResumeSettlementAsync accepts.
            await session.SettleAsync(usage, CancellationToken.None);
            Save(scope, journal with { Status = Settled });
        }
        catch (Exception error) when (error is HttpRequestException or TaskCanceledException)
        {
            // The answer is paid for on the cloud's side; the settlement is retried from the pending list.
            Save(scope, journal with { Status = SettlementPending, Error = error.Message });
            log($"详情分析：结算未完成（usage={usage}），已记为待结算：{error.Message}");
        }
        return facts;
    }

    /// <summary>The account's records that are not settled, voided or refused, oldest first.</summary>
    public IReadOnlyList<DetailProductionJournalSummary> ListPendingSettlement(string scope) =>
        Journals(scope).Where(journal => !Closed.Contains(journal.Status)).OrderBy(journal => journal.UpdatedAt)
            .Select(journal => new DetailProductionJournalSummary(journal.JournalId, journal.Status, journal.Error)).ToArray();

    public async Task ResumeSettlementAsync(string scope, string journalId, CancellationToken token)
    {
        // Both statuses already carry a UsageId, set at the AUTHORIZED step; if settling throws,
        // the record stays as it was.
        var journal = Find(scope, journalId, SettlementPending, ResponseSaved);
        await billing(settings()).SettleAsync(journal.UsageId!.Value, token);
        Save(scope, journal with { Status = Settled, Error = "" });
    }

    public async Task ResumeVoidAsync(string scope, string journalId, CancellationToken token)
    {
        // AUTHORIZED here means a run stopped after the hold but before its reply was saved.
        var journal = Find(scope, journalId, VoidPending, Authorized);
        await billing(settings()).VoidAsync(journal.UsageId!.Value, token);
        Save(scope, journal with { Status = Voided, Error = "" });
    }

    /// <summary>
    /// Asks the cloud again with the record's key, which returns the hold if one was made, and
    /// voids it: the model was never asked, so nothing is owed.
    /// </summary>
    public async Task<ReconcileResult> ReconcileUnknownAsync(string scope, string journalId, CancellationToken token)
    {
        // Only records whose authorization outcome was never learnt can be reconciled.
        var journal = Find(scope, journalId, Authorizing, Unknown);
        var session = billing(settings());
        long usage;
        try { usage = await session.AuthorizeAsync(journal.JournalId, token); }
        catch (HttpRequestException error) when (error.StatusCode == HttpStatusCode.PaymentRequired)
        {
            Save(scope, journal with { Status = Refused, Error = error.Message });
            return new ReconcileResult(Refused, "云端没有这笔预扣，未扣费。");
        }
        await session.VoidAsync(usage, token);
        Save(scope, journal with { Status = Voided, UsageId = usage, Error = "" });
        return new ReconcileResult(Voided, "预扣已作废，未扣费。");
    }

    private static string RequireScope(AppSettings current) =>
        GetAccountScope(current) is { Length: > 0 } scope ? scope : throw new InvalidOperationException("请先登录云端账号，再识别商品资料。");

    private async Task VoidAsync(string scope, IDetailProductionBillingSession session, Journal journal, string reason)
    {
        try
        {
            // UsageId is set because this is called only after the AUTHORIZED save; the void
            // ignores the caller's token.
            await session.VoidAsync(journal.UsageId!.Value, CancellationToken.None);
            Save(scope, journal with { Status = Voided, Error = reason });
        }
        catch (Exception error) when (error is HttpRequestException or TaskCanceledException)
        {
            // A network failure keeps both reasons, and VOID_PENDING lets ResumeVoidAsync retry
            // later; other exceptions propagate.
            Save(scope, journal with { Status = VoidPending, Error = reason + "；作废失败：" + error.Message });
        }
    }

    /// <summary>
    /// Only settled or settlement-pending answers whose response file still exists are reused;
    /// RESPONSE_SAVED ones are not.
    /// </summary>
    private string? PaidResponse(string scope, string planKey) =>
        Journals(scope).Where(journal => journal.PlanKey == planKey && journal.Status is Settled or SettlementPending)
            .Select(journal => ResponsePath(scope, journal.JournalId)).Where(File.Exists)
            .Select(File.ReadAllText).FirstOrDefault();

    private Journal Find(string scope, string journalId, params string[] statuses) =>
        Journals(scope).FirstOrDefault(journal => journal.JournalId == journalId && statuses.Contains(journal.Status))
        ?? throw new InvalidOperationException($"没有可处理的计费记录：{journalId}");

    /// <summary>
    /// Files that DetailProductionJson.Read returns null for are dropped by OfType, and ToArray
    /// reads the whole folder at once.
    /// </summary>
    private IEnumerable<Journal> Journals(string scope)
    {
        var folder = Path.Combine(directory, scope, "journal");
        return Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder, "*.json").Select(DetailProductionJson.Read<Journal>).OfType<Journal>().ToArray()
            : [];
    }

    private Journal Save(string scope, Journal journal)
    {
        // The timestamp is restamped on every save; ListPendingSettlement orders by it, and each
        // save overwrites the same file.
        journal = journal with { UpdatedAt = DateTimeOffset.UtcNow };
        DetailProductionJson.Write(Path.Combine(directory, scope, "journal", journal.JournalId + ".json"), journal);
        return journal;
    }

    private string ResponsePath(string scope, string journalId) => Path.Combine(directory, scope, "responses", journalId + ".json");

    /// <summary>
    /// The extension is lowered before matching, so ".PNG" gives image/png, while ".jpg" or any
    /// unlisted extension falls back to image/jpeg.
    /// </summary>
    private static string DataUri(string path) =>
        $"data:{(Path.GetExtension(path).ToLowerInvariant() switch { ".png" => "image/png", ".webp" => "image/webp", ".bmp" => "image/bmp", _ => "image/jpeg" })};base64,"
        + Convert.ToBase64String(File.ReadAllBytes(path));

    /// <summary>The model's answer as facts of <paramref name="input"/>; roles must name its images.</summary>
    private static DetailProductionFacts Parse(string reply, DetailProductionFolderInput input)
    {
        Reply answer;
        // A literal JSON null becomes an InvalidDataException, and a JsonException is rewrapped as
        // one, so callers see a single exception type.
        try { answer = JsonSerializer.Deserialize<Reply>(reply, DetailProductionJson.Options) ?? throw new InvalidDataException("分析结果为空。"); }
        catch (JsonException error) { throw new InvalidDataException("分析结果不是有效的 JSON：" + error.Message, error); }
        // Roles are checked against every input image, not only the planned ones.
        var known = input.Images.Select(image => image.ImageId).ToHashSet(StringComparer.Ordinal);
        var roles = (answer.ImageRoles ?? []).Where(role => role is not null).ToArray();
        if (roles.FirstOrDefault(role => !known.Contains(role.ImageId)) is { } stray)
            throw new InvalidDataException($"分析结果引用了不存在的图片：{stray.ImageId}");
        // Image and document ids come from the input, not from the reply; an unknown role such as
        // "collar" is stored as "other".
        return new DetailProductionFacts(
            answer.Fields ?? [], answer.SizeTable ?? [], answer.Colors ?? [],
            roles.Select(role => Roles.Contains(role.Role) ? role : role with { Role = "other" }).ToArray(),
            answer.Missing ?? [], answer.Conflicts ?? [],
            input.Documents.Select(document => document.FileId).ToArray(), input.Images.Select(image => image.ImageId).ToArray(),
            answer.Attributes, answer.SaleSizes, null);
    }
}
