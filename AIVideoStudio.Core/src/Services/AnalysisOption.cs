namespace AIVideoStudio.Core.Services;

/// <summary>
/// One analysis route the cloud offers: a provider's model behind <see cref="BaseUrl"/>, whether the account
/// holds a key for it, the purposes it is meant for, and extra request fields it needs.
/// </summary>
public sealed record AnalysisOption(
    string OptionId,
    string ProviderId,
    string ModelId,
    string? BaseUrl,
    bool HasApiKey,
    IReadOnlyList<string>? Purposes = null,
    IReadOnlyDictionary<string, object>? ExtraBody = null)
{
    public bool HasPurpose(string purpose) => Purposes?.Contains(purpose, StringComparer.OrdinalIgnoreCase) == true;
}
