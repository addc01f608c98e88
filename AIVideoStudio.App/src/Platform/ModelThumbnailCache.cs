using System.Security.Cryptography;
using Microsoft.UI.Xaml.Media.Imaging;
using SkiaSharp;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// Small immutable model-library chips. The JPEG must be complete before the
/// UI is allowed to reference it, so scrolling never sees a partial cache file.
/// </summary>
internal static class ModelThumbnailCache
{
    private const int Version = 2;

    /// <summary>
    /// Allows at most three thumbnails to be generated at once, so fast scrolling cannot decode
    /// dozens of full-size photos in parallel.
    /// </summary>
    private static readonly System.Threading.SemaphoreSlim Gate = new(3, 3);

    private static string Root => System.IO.Path.Combine(
        AIVideoStudio.Core.Services.AppPaths.RootDirectory, "model-cache", "thumbnails");

    /// <summary>
    /// Returns a path only if the finished thumbnail already exists. The call never generates one
    /// and never blocks.
    /// </summary>
    public static string? CachedPath(string source, int maxEdge = 512)
    {
        var target = PathFor(source, maxEdge);
        return target is not null && System.IO.File.Exists(target) ? target : null;
    }

    public static async System.Threading.Tasks.Task<string?> EnsureAsync(
        string source, int maxEdge = 512, System.Threading.CancellationToken cancellationToken = default)
    {
        var cached = CachedPath(source, maxEdge);
        if (cached is not null)
        {
            return cached;
        }
        var target = PathFor(source, maxEdge);
        if (target is null)
        {
            return null;
        }

        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Checked again after taking the gate, because another caller may have finished the
            // same thumbnail while this one was waiting.
            if (System.IO.File.Exists(target))
            {
                return target;
            }
            // Cancellation only prevents the work from starting. Once Generate runs, it completes
            // and writes its file.
            return await System.Threading.Tasks.Task.Run(() => Generate(source, target, maxEdge), cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            Gate.Release();
        }
    }

    private static string? PathFor(string source, int maxEdge)
    {
        if (string.IsNullOrWhiteSpace(source) || !System.IO.File.Exists(source))
        {
            return null;
        }
        // Clamped before building the key, so a request for 2000 px and one for 1024 px share the
        // same cached file.
        maxEdge = System.Math.Clamp(maxEdge, 64, 1024);
        var info = new System.IO.FileInfo(source);
        // The key includes the file size and last-write time, so an edited source gets a new name
        // instead of a stale thumbnail. Bumping Version invalidates every existing entry.
        var key = $"v{Version}|{System.IO.Path.GetFullPath(source).ToLowerInvariant()}|{info.Length}|{info.LastWriteTimeUtc.Ticks}|{maxEdge}";
        // Only the first 32 hex characters (128 bits) of the SHA-256 hash are used, which keeps
        // file names short.
        var name = System.Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(key)))[..32].ToLowerInvariant();
        return System.IO.Path.Combine(Root, name + ".jpg");
    }

    private static string? Generate(string source, string target, int maxEdge)
    {
        try
        {
            System.IO.Directory.CreateDirectory(Root);
            using var thumbnail = Orient(DecodeForThumbnail(source, maxEdge), source);
            if (thumbnail is null || thumbnail.Width <= 0 || thumbnail.Height <= 0)
            {
                return null;
            }
            using var image = SKImage.FromBitmap(thumbnail);
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, 84);
            if (data is null)
            {
                return null;
            }
            // The JPEG is written to a uniquely named temporary file and then moved over the
            // target. Readers therefore only ever see either no file or a complete one. Concurrent
            // writers of the same key each use their own temp file.
            var staged = target + "." + System.Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                using (var output = System.IO.File.Create(staged))
                {
                    data.SaveTo(output);
                }
                System.IO.File.Move(staged, target, overwrite: true);
            }
            finally
            {
                // Cleans up the temp file if writing or moving failed. An error during cleanup is
                // ignored so it cannot hide the result.
                try
                {
                    if (System.IO.File.Exists(staged))
                    {
                        System.IO.File.Delete(staged);
                    }
                }
                catch
                {
                }
            }
            return target;
        }
        catch
        {
            return null;
        }
    }

    private static SKBitmap? DecodeForThumbnail(string source, int maxEdge)
    {
        using var codec = SKCodec.Create(source);
        if (codec is not null)
        {
            var original = codec.Info;
            // Scale is capped at 1, so images are never enlarged. For example, 4000×3000 with a
            // max edge of 512 gives a scale of 0.128 and a size of 512×384.
            var scale = System.Math.Min(1d, maxEdge / (double)System.Math.Max(original.Width, original.Height));
            var width = System.Math.Max(1, (int)System.Math.Round(original.Width * scale));
            var height = System.Math.Max(1, (int)System.Math.Round(original.Height * scale));
            var target = new SKImageInfo(width, height, original.ColorType, original.AlphaType);
            var bitmap = new SKBitmap(target);
            try
            {
                // Asks the codec to decode directly at the reduced size. Formats that cannot scale
                // while decoding fail here and fall through to a full decode followed by a resize.
                if (codec.GetPixels(target, bitmap.GetPixels()) == SKCodecResult.Success)
                {
                    return bitmap;
                }
            }
            catch
            {
            }
            bitmap.Dispose();
        }

        var full = SKBitmap.Decode(source);
        if (full is null)
        {
            return null;
        }
        var fallbackScale = System.Math.Min(1d, maxEdge / (double)System.Math.Max(full.Width, full.Height));
        // When the image is already within about 0.1% of the limit, it is returned without
        // resizing.
        if (fallbackScale >= 0.999)
        {
            return full;
        }
        try
        {
            var width = System.Math.Max(1, (int)System.Math.Round(full.Width * fallbackScale));
            var height = System.Math.Max(1, (int)System.Math.Round(full.Height * fallbackScale));
            return full.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKCubicResampler.Mitchell));
        }
        finally
        {
            // The full-size bitmap is always disposed. Resize returns a separate bitmap.
            full.Dispose();
        }
    }

    private static SKBitmap? Orient(SKBitmap? bitmap, string source)
    {
        if (bitmap is null)
        {
            return null;
        }
        SKEncodedOrigin origin;
        using (var codec = SKCodec.Create(source))
        {
            origin = codec?.EncodedOrigin ?? SKEncodedOrigin.TopLeft;
        }
        if (origin == SKEncodedOrigin.TopLeft)
        {
            return bitmap;
        }
        var w = bitmap.Width;
        var h = bitmap.Height;
        var swap = origin is SKEncodedOrigin.LeftTop or SKEncodedOrigin.RightTop
            or SKEncodedOrigin.RightBottom or SKEncodedOrigin.LeftBottom;
        var oriented = new SKBitmap(swap ? h : w, swap ? w : h);
        using (var canvas = new SKCanvas(oriented))
        {
            switch (origin)
            {
                case SKEncodedOrigin.TopRight:
                    canvas.Translate(w, 0);
                    canvas.Scale(-1, 1);
                    break;
                case SKEncodedOrigin.BottomRight:
                    canvas.Translate(w, h);
                    canvas.RotateDegrees(180);
                    break;
                case SKEncodedOrigin.BottomLeft:
                    canvas.Translate(0, h);
                    canvas.Scale(1, -1);
                    break;
                case SKEncodedOrigin.LeftTop:
                    canvas.RotateDegrees(90);
                    canvas.Scale(1, -1);
                    break;
                case SKEncodedOrigin.RightTop:
                    canvas.Translate(h, 0);
                    canvas.RotateDegrees(90);
                    break;
                case SKEncodedOrigin.RightBottom:
                    canvas.Translate(h, w);
                    canvas.RotateDegrees(90);
                    canvas.Scale(-1, 1);
                    break;
                case SKEncodedOrigin.LeftBottom:
                    canvas.Translate(0, w);
                    canvas.RotateDegrees(-90);
                    break;
            }
            canvas.DrawBitmap(bitmap, 0, 0);
        }
        bitmap.Dispose();
        return oriented;
    }
}

internal static class ModelThumbnailUi
{
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Microsoft.UI.Xaml.Controls.Image, string> Pending = new();

    private static bool IsCurrent(Microsoft.UI.Xaml.Controls.Image image, string source) =>
        Pending.TryGetValue(image, out var current) && current == source;

    public static void Load(
        Microsoft.UI.Xaml.Controls.Image image,
        string source,
        int maxEdge,
        Microsoft.UI.Dispatching.DispatcherQueue? queue)
    {
        Pending.AddOrUpdate(image, source ?? string.Empty);
        if (string.IsNullOrWhiteSpace(source))
        {
            return;
        }
        // With no dispatcher, the finished image could not be set on the UI thread, so nothing is
        // loaded.
        queue ??= image.DispatcherQueue;
        if (queue is null)
        {
            return;
        }
        var cached = ModelThumbnailCache.CachedPath(source, maxEdge);
        if (cached is not null)
        {
            Set(image, cached, maxEdge);
            return;
        }
        // The old image is cleared first, so a recycled list item does not show the previous model
        // while this one loads.
        image.Source = null;
        _ = LoadAsync(image, source, maxEdge, queue);
    }

#if false // second copy: model thumbnails are put on their Image through Load/Set
    public static async System.Threading.Tasks.Task<Microsoft.UI.Xaml.Media.Imaging.BitmapImage?> LoadAsync(
        string source, int maxEdge)
    {
        var path = await ModelThumbnailCache.EnsureAsync(source, maxEdge);
        return path is null ? null : new Microsoft.UI.Xaml.Media.Imaging.BitmapImage
        {
            DecodePixelWidth = maxEdge,
            UriSource = new System.Uri(path)
        };
    }
#endif

    private static async System.Threading.Tasks.Task LoadAsync(
        Microsoft.UI.Xaml.Controls.Image image,
        string source,
        int maxEdge,
        Microsoft.UI.Dispatching.DispatcherQueue? queue)
    {
        try
        {
            var path = await ModelThumbnailCache.EnsureAsync(source, maxEdge).ConfigureAwait(false);
            if (path is null)
            {
                return;
            }
            // Only reachable when the public Load path is bypassed. In that case Source is set on
            // whatever thread resumed, since ConfigureAwait(false) was used.
            if (queue is null)
            {
                if (IsCurrent(image, source))
                {
                    Set(image, path, maxEdge);
                }
                return;
            }
            _ = queue.TryEnqueue(() =>
            {
                if (IsCurrent(image, source))
                {
                    Set(image, path, maxEdge);
                }
            });
        }
        catch
        {
        }
    }

    internal static void Set(Microsoft.UI.Xaml.Controls.Image image, string path, int maxEdge)
    {
        try
        {
            image.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new System.Uri(path))
            {
                DecodePixelWidth = maxEdge
            };
        }
        catch
        {
        }
    }
}

internal static class ModelGroomingThumbnailUi
{
    public static void Load(
        Microsoft.UI.Xaml.Controls.Image image,
        AIVideoStudio.Core.Services.LibraryModel model,
        ModelGroomingPreview preview,
        AIVideoStudio.Core.Services.CloudModelLibraryClient client,
        int maxEdge,
        Microsoft.UI.Dispatching.DispatcherQueue? queue)
    {
        // A local preview file goes through the shared cache. Only remote previews are fetched
        // through the client.
        if (System.IO.File.Exists(preview.Path))
        {
            ModelThumbnailUi.Load(image, preview.Path, maxEdge, queue);
            return;
        }
        if (!preview.Remote || client is null || model is null)
        {
            return;
        }
        queue ??= image.DispatcherQueue;
        if (queue is null)
        {
            return;
        }
        image.Source = null;
        _ = LoadAsync(image, model, preview, client, maxEdge, queue);
    }

    private static async System.Threading.Tasks.Task LoadAsync(
        Microsoft.UI.Xaml.Controls.Image image,
        AIVideoStudio.Core.Services.LibraryModel model,
        ModelGroomingPreview preview,
        AIVideoStudio.Core.Services.CloudModelLibraryClient client,
        int maxEdge,
        Microsoft.UI.Dispatching.DispatcherQueue queue)
    {
        try
        {
            var started = System.Environment.TickCount64;
            var path = await ModelGroomingPreviewStore.EnsureThumbnailAsync(
                client,
                model,
                preview,
                maxEdge).ConfigureAwait(false);
            var elapsed = System.Environment.TickCount64 - started;
            // Loads that take 1.2 s or longer are logged, to tell slow cloud generation apart from
            // ordinary cache hits.
            if (elapsed >= 1200)
            {
                Services.Logger?.Write(
                    $"妆发缩略图 {preview.PreviewId} 用时 {elapsed}ms（{model.Name}，云端首次生成或原图较冷）。");
            }
            if (path is not null)
            {
                _ = queue.TryEnqueue(() => ModelThumbnailUi.Set(image, path, maxEdge));
            }
        }
        catch (System.Exception error)
        {
            Services.Logger?.Write("妆发缩略图加载失败：" + error.Message);
        }
    }
}
