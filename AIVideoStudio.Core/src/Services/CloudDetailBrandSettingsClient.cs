using System.Security.Cryptography;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The account's detail brand settings in the cloud (api/detail/brand-settings), so every device
/// opens with the same logo, position, slogan and background.
/// </summary>
public sealed class CloudDetailBrandSettingsClient(HttpClient http, string baseUrl, string bearer)
{
    public sealed record BrandLogo(string Sha256, string ContentType);

    public sealed record BrandSettings(double LogoX, double LogoY, int LogoHeight, string? FooterText, string MainBackground, long UpdatedAt, BrandLogo? Logo)
    {
        public bool HasLogo => Logo is not null;
    }

    private sealed record SaveBody(double LogoX, double LogoY, int LogoHeight, string? FooterText, string MainBackground,
        string? LogoBase64, string? LogoContentType, bool RemoveLogo);

    /// <summary>The stored settings; null when the account has none yet.</summary>
    public Task<BrandSettings?> GetAsync(CancellationToken token) =>
        CloudHttp.SendAsync<BrandSettings>(http, HttpMethod.Get, baseUrl, "api/detail/brand-settings", bearer, null, token);

    public async Task<byte[]> DownloadLogoAsync(CancellationToken token)
    {
        using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Get, baseUrl, "api/detail/brand-settings/logo", bearer, null, token);
        return await response.Content.ReadAsByteArrayAsync(token);
    }

    /// <summary>Replaces the stored settings; the logo is replaced when bytes are given and removed when <paramref name="removeLogo"/> is set.</summary>
    public async Task<BrandSettings> SaveAsync(double logoX, double logoY, int logoHeight, string? footerText, string mainBackground,
        byte[]? logo, string contentType, bool removeLogo, CancellationToken token) =>
        await CloudHttp.SendAsync<BrandSettings>(http, HttpMethod.Put, baseUrl, "api/detail/brand-settings", bearer,
            new SaveBody(logoX, logoY, logoHeight, footerText, mainBackground, logo is null ? null : Convert.ToBase64String(logo),
                logo is null ? null : contentType, removeLogo), token)
        ?? throw new InvalidDataException("云端没有返回品牌设置。");

    public static string Sha256(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));
}
