namespace AIVideoStudio.Core.Services;

/// <summary>Writes the English hair and makeup description of a style's fixed grooming from its head crop.</summary>
public static class StyleGroomingAuthor
{
    const string Instructions = """
        You describe the hair and makeup in one head photo for a fashion shoot. Return one compact JSON object: {"hair_makeup": "..."}.
        hair_makeup: 2–3 English sentences: hair colour, length, texture and styling; base, brows, eyes, cheeks and lips with their colours and finish.
        Describe only what is visible; never identify the person or describe the face's features.
        """;

    /// <summary>The description; null when the answer holds none or is not English.</summary>
    public static async Task<string?> DescribeAsync(HttpClient http, CloudBillingClient billing, string imagePath,
        Action<string> log, CancellationToken cancellationToken)
    {
        var options = await billing.GetAnalysisOptionsAsync(cancellationToken);
        var option = options.ResolveForUsage(false, null) ?? throw new InvalidOperationException("云端没有可用的分析模型。");
        var text = await ShootAnalysisCall.AskAsync(http, billing, option, "grooming-author-" + FileFingerprint.Sha256(imagePath)[..32],
            Instructions, new { task = "style-grooming" }, [imagePath], json => ShootAnalysisCall.Text(json, "hair_makeup"), log,
            cancellationToken);
        return text.Length == 0 || StyleCompanionBinding.HasCjk(text) ? null : text;
    }
}
