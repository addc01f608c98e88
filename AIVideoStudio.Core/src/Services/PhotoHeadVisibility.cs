using System.Text.Json.Nodes;
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Whether the person of a reference photo in which no face was found still shows a head that can
/// stand for who they are: the economy analysis route looks, and a visible head is cut out.
/// </summary>
public static class PhotoHeadVisibility
{
    private const string Instructions = """
        Look at the person in the image. Answer one JSON object only:
        {"head_visible": true if the person's head (hair, face or back of the head) is inside the picture,
         "face_covered": true if the face is hidden by a hand, phone, hair, mask or the angle,
         "head_box": [left, top, right, bottom] of the head as fractions 0-1 of the image width and height, or null}
        """;

    /// <param name="Headless">No visible head, or the look failed (<see cref="Decision"/> "visibility-unknown").</param>
    /// <param name="IdentityPath">The head cut out of the identity source; null when it could not be cut.</param>
    public sealed record ResolvedIdentity(bool Headless, string? IdentityPath, bool FaceMayBeCovered, string Decision);

    /// <param name="allowWholeImage">Where the head cannot be cut, the whole identity source stands for it.</param>
    public static async Task<ResolvedIdentity> ResolveAsync(string imagePath, string identitySourcePath, string workDirectory,
        int index, FastPhotoAuthor author, Action<string> log, CancellationToken cancellationToken, bool allowWholeImage)
    {
        JsonObject answer;
        try
        {
            answer = await author.AskAsync("head-visibility", Instructions, imagePath, cancellationToken);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception exception)
        {
            log($"头部判定（第 {index} 张）失败：{exception.Message}");
            return new ResolvedIdentity(true, null, false, "visibility-unknown");
        }
        if (answer["head_visible"]?.GetValueKind() != System.Text.Json.JsonValueKind.True)
            return new ResolvedIdentity(true, null, false, "no-visible-head");
        var covered = answer["face_covered"]?.GetValueKind() == System.Text.Json.JsonValueKind.True;
        var box = answer["head_box"] is JsonArray { Count: 4 } edges ? edges.Select(edge => edge?.GetValue<double>() ?? 0).ToArray() : null;
        var identity = CropHead(identitySourcePath, workDirectory, box, index) ?? (allowWholeImage ? identitySourcePath : null);
        return new ResolvedIdentity(false, identity, covered, covered ? "head-visible-face-covered" : "head-visible");
    }

    /// <summary>
    /// The head of the photo as a JPEG in <paramref name="workDirectory"/>: the <paramref name="headBox"/>
    /// (fractions left, top, right, bottom) when given, else around the face the app's locator finds.
    /// </summary>
    public static string? CropHead(string imagePath, string workDirectory, IReadOnlyList<double>? headBox, int index)
    {
        if (headBox is null) return HeadCrop.Derive(imagePath, workDirectory);
        using var bitmap = SKBitmap.Decode(imagePath);
        if (bitmap is null) return null;
        var area = SKRectI.Round(new SKRect(
            (float)Math.Clamp(headBox[0], 0, 1) * bitmap.Width, (float)Math.Clamp(headBox[1], 0, 1) * bitmap.Height,
            (float)Math.Clamp(headBox[2], 0, 1) * bitmap.Width, (float)Math.Clamp(headBox[3], 0, 1) * bitmap.Height));
        if (area.Width < 8 || area.Height < 8) return null;
        using var image = SKImage.FromBitmap(bitmap);
        using var crop = image.Subset(area);
        using var data = crop?.Encode(SKEncodedImageFormat.Jpeg, 95);
        return data is null ? null : ImageFiles.Save(data, Path.Combine(workDirectory, $"head-{index}.jpg"));
    }
}
