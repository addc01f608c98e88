namespace AIVideoStudio.Core.Services;

public partial class CloudStyleLibraryClient
{
    /// <summary>Replaces the style's generation profile, the JSON that <see cref="StyleLibraryStyle.ProfileJson"/> holds.</summary>
    public Task<StyleLibraryStyle> SaveProfileAsync(string styleId, string profileJson, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Put, $"styles/{Id(styleId)}", new { profileJson }, cancellationToken);
}
