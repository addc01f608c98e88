namespace AIVideoStudio.Core.Services;

/// <summary>The support contact that the back office publishes (api/client/contact): its texts and QR code.</summary>
public sealed class CloudContactClient(HttpClient http, string baseUrl)
{
    /// <summary>UsingDefault: the QR code is the back office's default rather than one set for this contact.</summary>
    public sealed record Contact(string? Title, string? Subtitle, bool HasQr, string? QrUrl, bool UsingDefault);

    public Task<Contact?> GetAsync(CancellationToken cancellationToken) =>
        CloudHttp.SendAsync<Contact>(http, HttpMethod.Get, baseUrl, "api/client/contact", null, null, cancellationToken);

    /// <summary>The QR image at <paramref name="qrUrl"/> (absolute, or relative to the cloud base URL).</summary>
    public async Task<byte[]?> DownloadQrAsync(string qrUrl, CancellationToken cancellationToken)
    {
        using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Get, baseUrl, qrUrl, null, null, cancellationToken);
        return await response.Content.ReadAsByteArrayAsync(cancellationToken);
    }
}
