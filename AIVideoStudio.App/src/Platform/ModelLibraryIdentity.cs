/*
 * Chooses the image that stands for a model's face identity by trying sources in a fixed order.
 * The order is a large stored avatar photo from the cloud library, then the local or downloaded
 * model photo used as it is, then a head crop derived from that photo, then the stored avatar even
 * if small, then the avatar chip, then the raw photo. Without a cloud account token, the two
 * app-facing wrappers skip all of this and hand back the path they were given. Cancellation always
 * propagates. Any other failure is logged and the code moves to the next source.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>Resolves the face identity image for a library model.</summary>
public static class ModelLibraryIdentity
{
    /// <summary>
    /// Unlike ResolveAsync, this never throws for a missing image. On any non-cancellation error it
    /// returns the photo path only if that file exists, and otherwise an empty string.
    /// </summary>
    public static async System.Threading.Tasks.Task<string> ResolveForAppAsync(
        LibraryModel model,
        string modelPhotoPath,
        System.Threading.CancellationToken cancellationToken)
    {
        var client = CreateClient();
        if (client is null)
        {
            // The no-token case returns the caller's path without checking that it exists, and
            // turns null into an empty string.
            return modelPhotoPath ?? "";
        }
        try
        {
            return await ResolveAsync(client, model, modelPhotoPath, cancellationToken);
        }
        catch (System.OperationCanceledException)
        {
            // Cancellation is rethrown so the caller can stop. Every other exception becomes a
            // logged fallback instead.
            throw;
        }
        catch (System.Exception error)
        {
            Services.Logger.Write("身份图准备失败，回退模特原图：" + error.Message);
            return !string.IsNullOrWhiteSpace(modelPhotoPath) && System.IO.File.Exists(modelPhotoPath) ? modelPhotoPath : "";
        }
    }

    /// <summary>Small square identity chip for the model library.</summary>
    public static async System.Threading.Tasks.Task<string> ResolveThumbnailForAppAsync(
        LibraryModel model,
        string fallbackPath,
        System.Threading.CancellationToken cancellationToken)
    {
        var client = CreateClient();
        if (client is null)
        {
            return fallbackPath ?? "";
        }
        // The small avatar is tried first only when the model records an avatar hash. If fetching
        // it fails, the method continues into the full resolution chain.
        if (!string.IsNullOrWhiteSpace(model.AvatarSha256))
        {
            try
            {
                return await client.AvatarAsync(model, cancellationToken);
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception error)
            {
                Services.Logger.Write("模特头像缩略图读取失败，回退原图：" + error.Message);
            }
        }
        try
        {
            return await ResolveAsync(client, model, fallbackPath, cancellationToken);
        }
        catch (System.OperationCanceledException)
        {
            throw;
        }
        catch (System.Exception error)
        {
            Services.Logger.Write("模特缩略图裁剪失败，回退原图：" + error.Message);
        }
        // Reached only when ResolveAsync threw, because every successful path returns earlier.
        return fallbackPath ?? "";
    }

    /// <summary>
    /// Returns null when no account token is set, which the callers treat as offline mode. The base
    /// URL comes from the environment variable first, then the saved setting, then the built-in
    /// default.
    /// </summary>
    private static CloudModelLibraryClient? CreateClient()
    {
        var token = Services.Settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token))
        {
            return null;
        }
        var baseUrl = System.Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
                      ?? Services.Settings.CloudBaseUrl
                      ?? "https://studio-cloud.example:18444/cloud";
        var cache = System.IO.Path.Combine(AppPaths.RootDirectory, "model-cache");
        return new CloudModelLibraryClient(Services.HttpClient, baseUrl, token, cache);
    }

    /// <summary>
    /// Public so it can be called with an explicit client. It throws InvalidOperationException when
    /// no source yields an existing file.
    /// </summary>
    public static async System.Threading.Tasks.Task<string> ResolveAsync(
        CloudModelLibraryClient client,
        LibraryModel model,
        string modelPhotoPath,
        System.Threading.CancellationToken cancellationToken)
    {
        // The avatar is kept even when it fails the size check, so the fallback further down can
        // reuse it without downloading again.
        string? storedAvatar = null;
        if (!string.IsNullOrWhiteSpace(model.AvatarSha256))
        {
            try
            {
                storedAvatar = await client.AvatarPhotoAsync(model, cancellationToken);
                // A file counts as high resolution when its longer edge is at least 1000 px. For
                // example, 1200×800 passes and 900×900 does not.
                if (IsLargeEnough(storedAvatar))
                {
                    Services.Logger.Write("身份图：使用模特库已存的高清正脸图 " + System.IO.Path.GetFileName(storedAvatar) + "。");
                    return storedAvatar;
                }
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception error)
            {
                Services.Logger.Write("模特库高清正脸读取失败，尝试六视图正视裁剪：" + error.Message);
            }
        }

        // The photo is downloaded only when the caller's path is empty or missing. If the download
        // fails, the path is left unchanged and the existence checks below skip it.
        if (string.IsNullOrWhiteSpace(modelPhotoPath) || !System.IO.File.Exists(modelPhotoPath))
        {
            try
            {
                modelPhotoPath = await client.PhotoAsync(model, cancellationToken);
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception error)
            {
                Services.Logger.Write("模特照读取失败，尝试单人头像：" + error.Message);
            }
        }

        if (!string.IsNullOrWhiteSpace(modelPhotoPath) && System.IO.File.Exists(modelPhotoPath))
        {
            // The photo is used uncropped only when all three checks hold: it is large enough, it
            // is not a six-view sheet, and it has exactly one sufficiently big face.
            if (IsLargeEnough(modelPhotoPath)
                && !HeadCrop.IsLikelySixViewSheet(modelPhotoPath)
                && IsSingleHeadPortrait(modelPhotoPath))
            {
                Services.Logger.Write("身份图：模特照已是高清头肩照，直接使用，不重复裁头（"
                             + System.IO.Path.GetFileName(modelPhotoPath) + "）。");
                return modelPhotoPath;
            }
            // If cropping throws or yields no file, the code falls through to the avatar options.
            try
            {
                var derived = HeadCrop.DeriveFromStandardSheet(
                    modelPhotoPath,
                    HeadCrop.DirectoryFor(modelPhotoPath),
                    Services.Logger.Write);
                if (!string.IsNullOrWhiteSpace(derived) && System.IO.File.Exists(derived))
                {
                    Services.Logger.Write("身份图：从模特照裁出单人高清头部 "
                                 + System.IO.Path.GetFileName(modelPhotoPath)
                                 + " → " + System.IO.Path.GetFileName(derived) + "。");
                    return derived;
                }
            }
            catch (System.Exception error)
            {
                Services.Logger.Write("身份图：高清头部裁剪失败，回退单人头像：" + error.Message);
            }
        }

        // At this point a stored avatar can only be one that failed the size check. Even so, it is
        // preferred over fetching the chip.
        if (!string.IsNullOrWhiteSpace(storedAvatar) && System.IO.File.Exists(storedAvatar))
        {
            return storedAvatar;
        }
        if (!string.IsNullOrWhiteSpace(model.AvatarSha256))
        {
            try
            {
                return await client.AvatarAsync(model, cancellationToken);
            }
            catch (System.OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception error)
            {
                Services.Logger.Write("模特单人头像读取失败，回退模特照：" + error.Message);
            }
        }

        // This is the last resort. The raw photo is returned even if it is small or a multi-view
        // sheet.
        if (!string.IsNullOrWhiteSpace(modelPhotoPath) && System.IO.File.Exists(modelPhotoPath))
        {
            return modelPhotoPath;
        }
        throw new System.InvalidOperationException("这个模特没有可用的身份图片。");
    }

    /// <summary>
    /// Only the image header is read through the codec. Unreadable or non-image files count as not
    /// large enough rather than raising an error.
    /// </summary>
    private static bool IsLargeEnough(string path)
    {
        try
        {
            using var codec = SkiaSharp.SKCodec.Create(path);
            return codec is not null && System.Math.Max(codec.Info.Width, codec.Info.Height) >= 1000;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Passes only with an available face locator and exactly one face box covering at least 28% of
    /// the image height and 16% of its width. For example, in a 1000×1500 image the box must be at
    /// least 160 px wide and 420 px tall.
    /// </summary>
    private static bool IsSingleHeadPortrait(string path)
    {
        try
        {
            var locator = HeadCrop.Faces;
            if (locator is null)
            {
                return false;
            }
            var boxes = locator.Locate(path);
            if (boxes.Count != 1)
            {
                return false;
            }
            using var codec = SkiaSharp.SKCodec.Create(path);
            if (codec is null)
            {
                return false;
            }
            var box = boxes[0];
            var cropHeight = box.Bottom - box.Top;
            var cropWidth = box.Right - box.Left;
            return cropHeight >= codec.Info.Height * 0.28 && cropWidth >= codec.Info.Width * 0.16;
        }
        catch
        {
            return false;
        }
    }
}
