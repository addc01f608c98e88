using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Quick looks at one photo by the cloud's economy analysis route (one paid call each). An answer is
/// kept in the work folder under the question and the photo's content, so the same look is paid once.
/// </summary>
public sealed class FastPhotoAuthor
{
    private readonly HttpClient _http;
    private readonly Func<AppSettings> _settings;
    private readonly Action<string> _log;
    private readonly string _workDirectory;

    private FastPhotoAuthor(HttpClient http, Func<AppSettings> settings, Action<string> log, string workDirectory) =>
        (_http, _settings, _log, _workDirectory) = (http, settings, log, workDirectory);

    public static FastPhotoAuthor Create(HttpClient http, Func<AppSettings> settings, Action<string> log, string workDirectory) =>
        new(http, settings, log, workDirectory);

    /// <summary>The model's JSON answer to <paramref name="instructions"/> about the photo at <paramref name="imagePath"/>.</summary>
    public async Task<JsonObject> AskAsync(string question, string instructions, string imagePath, CancellationToken cancellationToken)
    {
        var key = question + "-" + FileFingerprint.Sha256(imagePath)[..16];
        var cachePath = Path.Combine(_workDirectory, key + ".json");
        if (File.Exists(cachePath)) return ShootAnalysisCall.ObjectOf(await File.ReadAllTextAsync(cachePath, cancellationToken));
        var billing = new CloudBillingClient(_http, _settings, _log);
        var option = (await billing.GetAnalysisOptionsAsync(cancellationToken)).ResolveForUsage(true, _settings().AnalysisOptionId)
            ?? throw new InvalidOperationException("云端没有可用的分析模型。");
        // A voided attempt cannot be settled again, so every attempt has its own billing key.
        var answer = await ShootAnalysisCall.AskAsync(_http, billing, option, $"photo-{key}-{Guid.NewGuid():N}", instructions,
            new { question }, [imagePath], json => json, _log, cancellationToken);
        Directory.CreateDirectory(_workDirectory);
        await File.WriteAllTextAsync(cachePath, answer.ToJsonString(), cancellationToken);
        return answer;
    }
}
