using AIVideoStudio.App.Pages;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Segmenting the garment on a blank's photo through the print center.</summary>
public static class PrintPhotoCore
{
    /// <summary>The photo size and a box around the garment, the box in thousandths of the photo.</summary>
    public sealed record Anchors(double Width, double Height, int[] Box);

    public sealed record SegmentResponse(JsonElement Root);

    public static Anchors DecodeAnchors(double width, double height, double left, double top, double right, double bottom) =>
        new(width, height, [Thousandths(left, width), Thousandths(top, height), Thousandths(right, width), Thousandths(bottom, height)]);

    /// <summary>Asks for a mask of the garment inside the anchors; the answer carries "mask_png_base64".</summary>
    public static async Task<SegmentResponse> SegmentAsync(CloudPrintCenterClient client, Anchors anchors, string mode, CancellationToken token) =>
        new(await client.SendAsync("photo/segment", HttpMethod.Post, new { anchors.Width, anchors.Height, anchors.Box, mode }, token));

    public static byte[] Decode(string base64) => Convert.FromBase64String(base64);

    private static int Thousandths(double value, double size) => size > 0 ? (int)Math.Round(Math.Clamp(value / size, 0, 1) * 1000) : 0;
}
