using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Speech made for a talking replica, with the fingerprint of the quote it was measured at.</summary>
public sealed record ComposedSpeech(string Script, string SpeakerId, string VoiceName, string AudioPath, double Seconds,
    string AudioSource, string ExecutionBackend, string QuoteFingerprint)
{
    /// <summary>The same quote always gives the same fingerprint, so a price that moved is seen before it is used.</summary>
    public static string Fingerprint(JsonElement quote) =>
        quote.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null ? "" : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(quote.GetRawText())));
}
