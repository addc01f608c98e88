using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Lets a few preview decodes run at once, so a long list does not decode every picture together.
/// Each run is handed the <see cref="Storage"/> of its slot, which its decode reuses for the
/// full-size pixels instead of allocating them per picture.
/// </summary>
public static class PreviewConcurrency
{
    private static readonly SemaphoreSlim Slots = new(Math.Max(2, Environment.ProcessorCount / 2));
    private static readonly ConcurrentBag<Storage> Idle = [];

    /// <summary>A slot's pixel buffer; it grows to the largest picture decoded in it.</summary>
    public sealed class Storage
    {
        private byte[] _pixels = [];

        /// <summary>A bitmap over this buffer; the caller disposes it before the storage is used again.</summary>
        internal SKBitmap Bitmap(SKImageInfo info)
        {
            if (_pixels.Length < info.BytesSize) _pixels = GC.AllocateUninitializedArray<byte>(info.BytesSize, pinned: true);
            var bitmap = new SKBitmap();
            bitmap.InstallPixels(info, Marshal.UnsafeAddrOfPinnedArrayElement(_pixels, 0), info.RowBytes);
            return bitmap;
        }
    }

    /// <summary>
    /// Runs <paramref name="work"/> once <paramref name="gate"/> (when given) and a slot are free; false
    /// when <paramref name="ct"/> was cancelled before it could start.
    /// </summary>
    public static async Task<bool> RunAsync(CancellationToken ct, Func<Storage, Task> work, SemaphoreSlim? gate = null)
    {
        try
        {
            if (gate is not null) await gate.WaitAsync(ct);
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        try
        {
            try
            {
                await Slots.WaitAsync(ct);
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            var storage = Idle.TryTake(out var idle) ? idle : new Storage();
            try
            {
                await work(storage);
                return true;
            }
            finally
            {
                Idle.Add(storage);
                Slots.Release();
            }
        }
        finally
        {
            gate?.Release();
        }
    }
}
