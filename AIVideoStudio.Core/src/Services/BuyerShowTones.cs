namespace AIVideoStudio.Core.Services;

/// <summary>The colour tone of a buyer-show template: its own prompt when it has one, else the one its key names.</summary>
public static class BuyerShowTones
{
    public static string PromptFor(string? toneKey, string? tonePrompt)
    {
        if (!string.IsNullOrWhiteSpace(tonePrompt)) return tonePrompt.Trim();
        return (toneKey ?? "").Trim().ToLowerInvariant() switch
        {
            "warm" => "TONE — warm phone-camera colour: slightly golden highlights, soft amber shadows, natural skin, no orange cast.",
            "cool" => "TONE — cool phone-camera colour: clean neutral-to-blue whites, crisp shadows, natural skin, no teal cast.",
            "neutral" => "TONE — neutral phone-camera colour: true whites, balanced contrast, natural skin.",
            _ => "",
        };
    }
}
