/*
 * Loads the bundled mannequin images on demand and caches one decode task per known key, so
 * callers asking for the same view share one decode. Decodes run one at a time behind a semaphore.
 * Each reads the PNG from the app's asset folder, checks its file size and 2:3 aspect, and
 * downscales it to fit 448×672 as premultiplied BGRA pixels. It then calibrates body anchors from
 * the result. A failed decode is evicted so a later call retries, while a caller cancelling its
 * own wait leaves the shared task running and cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Views;

/// <summary>A decoded bundled mannequin image together with its calibrated body anchors.</summary>
internal sealed record MannequinAsset(MannequinPixels Pixels, MannequinAnchors Anchors);

internal static class MannequinAssetCache
{
    private static readonly object Gate = new();
    private static readonly SemaphoreSlim DecodeGate = new(1, 1);
    private static readonly Dictionary<string, Task<MannequinAsset>> Assets = new();
    /// <summary>
    /// Only these six keys are accepted. Each is a gender, a hyphen, then a view, which
    /// DecodeCoreAsync splits apart.
    /// </summary>
    private static readonly HashSet<string> Keys = new(StringComparer.Ordinal)
        { "female-front", "female-side", "female-back", "male-front", "male-side", "male-back" };

    internal static async Task<MannequinAsset> GetAsync(string key, CancellationToken ct)
    {
        if (!Keys.Contains(key)) throw new ArgumentException("Unknown bundled mannequin.", nameof(key));
        Task<MannequinAsset> task;
        // Lookup-or-create runs under Gate, so two concurrent callers for one key never start two
        // decodes.
        lock (Gate)
            if (!Assets.TryGetValue(key, out task!))
                Assets[key] = task = Task.Run(() => DecodeAsync(key));
        // WaitAsync lets this caller stop waiting on cancellation without cancelling the shared
        // decode that other callers may still await.
        try { return await task.WaitAsync(ct).ConfigureAwait(false); }
        catch when (task.IsFaulted)
        {
            // Removes the entry only if it is still this faulted task, so a newer task stored by
            // another caller is kept.
            lock (Gate) if (Assets.TryGetValue(key, out var current) && ReferenceEquals(current, task)) Assets.Remove(key);
            throw;
        }
    }

    private static async Task<MannequinAsset> DecodeAsync(string key)
    {
        // One semaphore across all keys, so at most one mannequin decodes at a time.
        await DecodeGate.WaitAsync().ConfigureAwait(false);
        try { return await DecodeCoreAsync(key).ConfigureAwait(false); }
        finally { DecodeGate.Release(); }
    }

    private static async Task<MannequinAsset> DecodeCoreAsync(string key)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Assets", "DigitalHuman", $"mannequin-{key}.png");
        var info = new FileInfo(path);
        // Files over 16 MiB are rejected before any decoding starts.
        if (!info.Exists || info.Length > 16 * 1024 * 1024) throw new InvalidDataException("Missing or oversized bundled mannequin.");
        using IRandomAccessStreamWithContentType stream = await (await StorageFile.GetFileFromPathAsync(path)).OpenReadAsync();
        var decoder = await BitmapDecoder.CreateAsync(stream);
        // Rejects zero sizes, more than 8 million pixels, or a width-to-height ratio more than
        // 0.001 away from 2:3.
        if (decoder.PixelWidth == 0 || decoder.PixelHeight == 0 ||
            (ulong)decoder.PixelWidth * decoder.PixelHeight > 8_000_000 ||
            Math.Abs((double)decoder.PixelWidth / decoder.PixelHeight - 2.0 / 3.0) > 0.001)
            throw new InvalidDataException("Invalid mannequin dimensions.");
        // The smaller fit ratio, capped at 1, so images are only ever shrunk. For example,
        // 1200×1800 gives about 0.373 on both axes and decodes at 448×672.
        var scale = Math.Min(1.0, Math.Min(448.0 / decoder.PixelWidth, 672.0 / decoder.PixelHeight));
        // Each side is kept at least 2 pixels.
        var width = (uint)Math.Max(2, Math.Round(decoder.PixelWidth * scale));
        var height = (uint)Math.Max(2, Math.Round(decoder.PixelHeight * scale));
        var pixels = await decoder.GetPixelDataAsync(
            BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
            new BitmapTransform { ScaledWidth = width, ScaledHeight = height, InterpolationMode = BitmapInterpolationMode.Fant },
            ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.ColorManageToSRgb);
        var raster = new MannequinPixels((int)width, (int)height, pixels.DetachPixelData());
        // For example, key "male-side" calibrates as male with view "side".
        return new(raster, MannequinAnchors.Calibrate(raster, key.StartsWith("male-", StringComparison.Ordinal), key.Split('-')[1]));
    }
}
