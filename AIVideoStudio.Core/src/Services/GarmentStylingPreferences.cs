using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The gender the garment library styles for, remembered per customer: the signed-in main account
/// at its cloud address (the endpoint given, else the settings' one).
/// </summary>
public static class GarmentStylingPreferences
{
    public static string CustomerScope(AppSettings settings, string? endpoint)
    {
        var address = string.IsNullOrWhiteSpace(endpoint) ? settings.CloudBaseUrl ?? "" : endpoint;
        var account = CloudTokenClaims.Read(settings.CloudAccountToken)?.Subject
                      ?? settings.CloudMainAccountId?.ToString() ?? settings.CloudAccountEmail ?? "";
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(address.TrimEnd('/') + "\n" + account)))[..16];
    }

    /// <summary>
    /// The catalog's own gender when it gives one (MALE or FEMALE), else the customer's remembered
    /// choice, else FEMALE.
    /// </summary>
    public static string GetGender(AppSettings settings, string? endpoint = null, string? catalogInputGender = null)
    {
        if (Normalize(catalogInputGender) is { } catalog) return catalog;
        return settings.StylingGenders.TryGetValue(CustomerScope(settings, endpoint), out var saved) && Normalize(saved) is { } gender
            ? gender : "FEMALE";
    }

    /// <summary>Remembers the customer's choice; false when it was already the remembered one.</summary>
    public static bool SetGender(AppSettings settings, string gender, string? endpoint)
    {
        var value = Normalize(gender) ?? throw new ArgumentException("性别只能是 MALE 或 FEMALE。", nameof(gender));
        var scope = CustomerScope(settings, endpoint);
        if (settings.StylingGenders.TryGetValue(scope, out var saved) && saved == value) return false;
        settings.StylingGenders[scope] = value;
        return true;
    }

    private static string? Normalize(string? gender) => gender?.Trim().ToUpperInvariant() switch
    {
        "MALE" or "男" => "MALE",
        "FEMALE" or "女" => "FEMALE",
        _ => null,
    };
}
