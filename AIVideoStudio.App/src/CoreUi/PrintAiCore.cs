using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.App.Pages;
using SkiaSharp;
using Windows.Graphics;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// AI help for calibrating blanks through the print center: the artwork banks and their presets,
/// detection of a garment's body, rulers and printable box on a photo, and masks made to fit.
/// </summary>
public static class PrintAiCore
{
    /// <summary>The account's artwork banks; null when the service keeps none.</summary>
    public static async Task<PrintOpsModels.ArtworkBankState?> LoadBanksAsync(CloudPrintCenterClient client, CancellationToken token)
    {
        var banks = await client.SendAsync("ai/artwork-banks", HttpMethod.Get, null, token);
        return banks.ValueKind == JsonValueKind.Object ? banks.Deserialize<PrintOpsModels.ArtworkBankState>(CloudHttp.Json) : null;
    }

    /// <summary>The preset of the bank that holds <paramref name="fileId"/>.</summary>
    public static PrintArtworkPreset? PresetFor(PrintOpsModels.ArtworkBankState? banks, string fileId) =>
        banks?.Presets.FirstOrDefault(preset => preset.FileIds.Contains(fileId, StringComparer.Ordinal));

    public static async Task<PrintAiProfile?> LoadProfileAsync(CloudPrintCenterClient client, PrintArtworkPreset? preset, CancellationToken token) =>
        preset is null ? null
        : (await client.SendAsync("ai/profiles/" + Uri.EscapeDataString(preset.ProfileId), HttpMethod.Get, null, token)).Deserialize<PrintAiProfile>(CloudHttp.Json);

    /// <summary>Detects the garment on photo <paramref name="fileId"/>; the size hint names the size the photo shows.</summary>
    public static async Task<PrintAiResult> DetectAsync(CloudPrintCenterClient client, string fileId, string? size, PrintArtworkPreset? preset,
        PrintAiProfile? profile, CancellationToken token)
    {
        var answer = await client.SendAsync("calibration/detect", HttpMethod.Post,
            new { file_id = fileId, size, preset_id = preset?.Id, profile_id = profile?.Id }, token);
        return new PrintAiResult(answer.ValueKind == JsonValueKind.Object ? answer : null);
    }

    /// <summary>The mask scaled to exactly <paramref name="width"/> × <paramref name="height"/>, as PNG.</summary>
    public static Task<byte[]> FixedMaskPngAsync(CloudPrintCenterClient client, double width, double height, byte[] mask, CancellationToken token) =>
        Task.Run(() =>
        {
            using var decoded = SKBitmap.Decode(mask) ?? throw new InvalidDataException("分割蒙版无法解码。");
            using var sized = decoded.Resize(new SKImageInfo((int)Math.Round(width), (int)Math.Round(height)), new SKSamplingOptions(SKFilterMode.Linear))
                ?? throw new InvalidOperationException("分割蒙版缩放失败。");
            using var image = SKImage.FromBitmap(sized);
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }, token);

    /// <summary>A {"width", "height"} object as a size; zero for what is missing.</summary>
    public static SizeInt32 ParseSize(JsonNode? node) =>
        new((int)(node?["width"]?.GetValue<double>() ?? 0), (int)(node?["height"]?.GetValue<double>() ?? 0));
}
