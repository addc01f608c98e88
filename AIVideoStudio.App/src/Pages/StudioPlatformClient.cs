using System.Net;
using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

/// <summary>The print design library of the signed-in account (api/print/designs): pages of designs and moving them to or from the recycle bin.</summary>
public static class StudioPlatformClient
{
    /// <summary>Moves one design to the recycle bin, or back with <paramref name="restore"/>; the answer holds the changed rows.</summary>
    public static Task<JsonElement?> DeleteLearningDesignAsync(string id, bool restore) =>
        SendAsync(HttpMethod.Post, restore ? "api/print/designs/restore" : "api/print/designs/trash", new { ids = new[] { id } });

    /// <summary>One page of designs ("designs" and "total"): the recycle bin's when <paramref name="trashOnly"/>.</summary>
    public static async Task<JsonElement> ListLearningDesignsPageAsync(bool trashOnly, int offset, int limit) =>
        await SendAsync(HttpMethod.Get, $"api/print/designs?trash_only={(trashOnly ? "true" : "false")}&offset={offset}&limit={limit}", null)
        ?? throw new StudioHttpException(HttpStatusCode.NoContent, "印花素材库没有返回内容。");

    private static async Task<JsonElement?> SendAsync(HttpMethod method, string path, object? body)
    {
        var settings = Services.Settings;
        var token = CloudIdentity.IsUsingMainAccount(settings) ? settings.CloudAccountToken : settings.CloudSubaccountToken;
        try
        {
            var answer = await CloudHttp.SendAsync<JsonElement>(Services.HttpClient, method,
                CloudEndpointConfiguration.RequireConfiguredBaseUrl(settings.CloudBaseUrl), path, token, body, CancellationToken.None);
            return answer.ValueKind == JsonValueKind.Undefined ? null : answer;
        }
        catch (HttpRequestException error) when (error.StatusCode is { } status)
        {
            throw new StudioHttpException(status, error.Message);
        }
    }
}
