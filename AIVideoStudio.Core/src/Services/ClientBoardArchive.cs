/*
 * Finishes a client board whose image already exists: it makes the look record if the spec has
 * none, then searches the garment's records for a board already archived under that look, and
 * uploads the local file only when none is found. Each step writes its result (LookId, AssetId,
 * LocalPath) into the record's ClientBoard spec, so a later resume skips the steps already done.
 */
using System.Text.Json;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Finishes archiving a client look board whose image was generated but whose look or board
/// record was not made: nothing is generated again. A board the look already holds is taken as
/// it is, so a lost answer never archives it twice.
/// </summary>
public static class ClientBoardArchive
{
    public static async Task ResumeAsync(JobRecord record, string file, HttpClient http, string baseUrl, string token,
        string cacheDirectory, CancellationToken cancellationToken)
    {
        var board = record.ClientBoard ?? throw new InvalidOperationException("这不是客户端搭配图任务。");
        var client = new CloudGarmentClient(http, baseUrl, token, cacheDirectory, null);
        if (string.IsNullOrWhiteSpace(board.LookId))
        {
            // The key is built from the job id, so it is the same on every resume.
            var look = await client.CreateLookAsync(board.GarmentId, board.StyleId, "client-look:" + record.Id, board.SourceIds,
                1, 1, cancellationToken);
            board.LookId = Field(look, "record_id") is { Length: > 0 } lookId ? lookId : throw new InvalidOperationException("搭配记录编号缺失。");
        }
        var records = await client.ListAsync($"garments/{Uri.EscapeDataString(board.GarmentId)}/records", cancellationToken);
        // A board counts when its asset_type is LOOK_BOARD either at the record's top level or
        // inside its payload.
        var archived = records.FirstOrDefault(item => Field(item, "kind") == "ASSET" && Field(item, "parent_id") == board.LookId &&
            (Field(item, "asset_type") == "LOOK_BOARD" || item.TryGetProperty("payload", out var payload) && Field(payload, "asset_type") == "LOOK_BOARD"));
        // When nothing matches, FirstOrDefault returns a default element whose ValueKind is
        // Undefined, so this check tells a found board from a missing one.
        var asset = archived.ValueKind == JsonValueKind.Object ? archived
            : await client.UploadClientBoardAsync(board.GarmentId, file, "client-board:" + record.Id, board.LookId, board.SourceIds,
                cancellationToken);
        board.AssetId = Field(asset, "record_id") is { Length: > 0 } assetId ? assetId : throw new InvalidOperationException("搭配图归档编号缺失。");
        board.LocalPath = file;
        // The path is added only when absent, so repeated resumes never list the file twice.
        if (!record.ImageOutputPaths.Contains(file)) record.ImageOutputPaths.Add(file);
        record.Status = JobStatus.Completed;
        record.StatusDetail = "搭配图已归档";
        record.ErrorMessage = null;
    }

    /// <summary>
    /// Missing or non-string fields read as "", which the checks above treat as absent.
    /// </summary>
    private static string Field(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()! : "";
}
