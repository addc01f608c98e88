/*
 * Opens Windows file, folder and save dialogs for images, videos, audio, ZIP archives and material
 * documents, and turns what the user chose into local paths plus per-file problem messages wrapped
 * in PickedFiles. Each method ending in CheckedAsync builds two pickers with the same filter and
 * hands both, with a logging callback, to PickerRecovery.RunAsync. One picker comes from
 * Windows.Storage.Pickers and is bound to the owner window through InitializeWithWindow. The other
 * comes from Microsoft.Windows.Storage.Pickers and takes a WindowId. Windows.Storage results go
 * through ResolveAsync, which keeps a path only if the file exists there and otherwise copies its
 * stream into the app's store; Microsoft.Windows results are kept only if File.OpenRead succeeds
 * on a worker thread.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using WinRT.Interop;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Platform;

public static class FilePickerHelpers
{
    /// <summary>
    /// Shared by the thumbnail picker from CreateImagePicker and the desktop image picker, so both
    /// dialogs offer the same five types.
    /// </summary>
    private static readonly string[] ImageExtensions =
    {
        ".jpg", ".jpeg", ".png", ".bmp", ".webp"
    };

    private static readonly string[] VideoExtensions =
    {
        ".mp4", ".mov", ".avi", ".m4v"
    };

    /// <summary>
    /// Holds the same array instance as LocalVoiceSample.Extensions, so both audio dialogs offer
    /// whatever that list contains.
    /// </summary>
    private static readonly string[] AudioExtensions = Core.Services.LocalVoiceSample.Extensions;

    /// <summary>
    /// Mixes images with text and office documents; both CreateDetailMaterialPicker and the desktop
    /// detail-material picker use it.
    /// </summary>
    private static readonly string[] DetailMaterialExtensions =
    {
        ".jpg", ".jpeg", ".png", ".bmp", ".webp", ".txt", ".md", ".csv",
        ".docx", ".xlsx", ".pdf"
    };

    private static readonly string[] ProductVideoMaterialExtensions =
    {
        ".pdf", ".pptx", ".xlsx", ".xlsm", ".jpg", ".jpeg", ".png", ".webp", ".bmp"
    };

    /// <summary>
    /// MultiFolderPicker.Pick runs synchronously on the caller's thread before Task.FromResult
    /// wraps its list, so the returned task is already complete.
    /// </summary>
    public static Task<IReadOnlyList<string>> PickMultipleProductFoldersAsync(nint windowHandle) =>
        Task.FromResult(MultiFolderPicker.Pick(windowHandle));

    /// <summary>
    /// ConfigureAwait(true) keeps the continuation on the caller's UI context, where the result is
    /// normally consumed.
    /// </summary>
    public static async Task<PickedFiles> PickDetailMaterialsCheckedAsync(nint windowHandle) =>
        await PickerRecovery.RunAsync(
            () => PickLegacyDetailMaterialsAsync(windowHandle),
            () => PickDesktopDetailMaterialsAsync(windowHandle),
            LogPickerFailure).ConfigureAwait(true);

    /// <summary>
    /// The label "资料" appears both in the desktop picker's problem messages and as the prefix of
    /// the log line that the failure callback writes.
    /// </summary>
    public static async Task<PickedFiles> PickProductVideoMaterialsCheckedAsync(nint windowHandle) =>
        await PickerRecovery.RunAsync(
            () => PickLegacyMultiAsync(windowHandle, ProductVideoMaterialExtensions,
                PickerLocationId.DocumentsLibrary),
            () => PickDesktopMultiAsync(windowHandle, ProductVideoMaterialExtensions,
                Microsoft.Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary, "资料"),
            error => LogPickerFailure("资料", error)).ConfigureAwait(true);

    /// <summary>
    /// A multi-file Windows.Storage picker with a filter and start folder chosen by the caller. A
    /// cancelled dialog, giving null or an empty list, returns PickedFiles.Empty without calling
    /// ResolveAsync.
    /// </summary>
    private static async Task<PickedFiles> PickLegacyMultiAsync(
        nint windowHandle, IReadOnlyList<string> extensions, PickerLocationId location)
    {
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = location,
            ViewMode = PickerViewMode.List
        };

        foreach (var extension in extensions)
            picker.FileTypeFilter.Add(extension);
        // A Windows.Storage picker shown from a desktop process needs an owner window first;
        // without this call showing the dialog fails.
        InitializeWithWindow.Initialize(picker, windowHandle);

        var files = await picker.PickMultipleFilesAsync();
        return files is { Count: > 0 }
            ? await ResolveAsync(files).ConfigureAwait(true)
            : PickedFiles.Empty;
    }

    /// <summary>
    /// The desktop-API counterpart of PickLegacyMultiAsync. Each returned path is probed with
    /// File.OpenRead, and any file that cannot be opened is logged and reported as a problem.
    /// Nothing is copied here.
    /// </summary>
    private static async Task<PickedFiles> PickDesktopMultiAsync(
        nint windowHandle, IReadOnlyList<string> extensions,
        Microsoft.Windows.Storage.Pickers.PickerLocationId location, string kind)
    {
        var picker = new Microsoft.Windows.Storage.Pickers.FileOpenPicker(Win32Interop.GetWindowIdFromWindow(windowHandle))
        {
            SuggestedStartLocation = location,
            ViewMode = Microsoft.Windows.Storage.Pickers.PickerViewMode.List
        };

        foreach (var extension in extensions)
            picker.FileTypeFilter.Add(extension);

        var result = await picker.PickMultipleFilesAsync();
        // A null result means the dialog was dismissed.
        if (result is null)
            return PickedFiles.Empty;

        var paths = new List<string>();
        var problems = new List<string>();
        foreach (var file in result)
        {
            bool accepted;
            try
            {
                // The open runs on the thread pool so a slow or remote file does not block the UI
                // thread. The stream is disposed at once because only whether it can be opened
                // matters.
                await Task.Run(() =>
                {
                    using var stream = File.OpenRead(Core.Services.ImagePreviewFactory.NativePath(file.Path));
                });

                // This line is reached only if the probe did not throw, so paths keeps just the
                // openable files, in picker order.
                paths.Add(file.Path);
                accepted = true;
            }
            catch (Exception error) { accepted = false; LogPickerFailure(kind, error); }
            if (!accepted)
            {
                // Example with kind "资料": an unreadable a.pdf yields a message starting
                // "a.pdf：无法读取资料".
                problems.Add($"{Path.GetFileName(file.Path)}：无法读取{kind}，请先保存到本地文件夹再选择。");
            }
        }

        return new PickedFiles(paths, problems);
    }

    /// <summary>
    /// Returns the chosen StorageFile, or null on cancel. Nothing is written here; the caller
    /// writes the video.
    /// </summary>
    public static async Task<StorageFile?> PickSaveVideoAsync(nint windowHandle, string suggestedName)
    {
        // A null, empty or whitespace name falls back to "product-video".
        var picker = new FileSavePicker
        {
            SuggestedStartLocation = PickerLocationId.VideosLibrary,
            SuggestedFileName = string.IsNullOrWhiteSpace(suggestedName)
                ? "product-video" : suggestedName
        };

        // Only .mp4 is offered as a save type.
        picker.FileTypeChoices.Add("Video", new List<string> { ".mp4" });
        InitializeWithWindow.Initialize(picker, windowHandle);
        return await picker.PickSaveFileAsync();
    }

    public static async Task<string?> PickImageAsync(nint windowHandle)
    {
        // Problems from the checked call are dropped, so a cancel and an unreadable file both come
        // back as null.
        var result = await PickImagesCheckedAsync(windowHandle, single: true).ConfigureAwait(true);
        return result.Paths.Count > 0 ? result.Paths[0] : null;
    }

    public static async Task<string?> PickZipAsync(nint windowHandle)
    {
        var result = await PickZipCheckedAsync(windowHandle).ConfigureAwait(true);
        // FirstOrDefault gives null for an empty path list, matching PickImageAsync.
        return result.Paths.FirstOrDefault();
    }

    /// <summary>
    /// Both pickers open in Documents with a .zip-only filter, and failures are logged under the
    /// ZIP label.
    /// </summary>
    public static async Task<PickedFiles> PickZipCheckedAsync(nint windowHandle) =>
        await PickerRecovery.RunAsync(
            () => PickLegacySingleAsync(windowHandle, new[] { ".zip" }, PickerLocationId.DocumentsLibrary, PickerViewMode.List),
            () => PickDesktopSingleAsync(
                windowHandle, new[] { ".zip" },
                Microsoft.Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary, "ZIP"),
            LogZipPickerFailure).ConfigureAwait(true);

    public static async Task<IReadOnlyList<string>> PickImagesAsync(nint windowHandle)
    {
        var result = await PickImagesCheckedAsync(windowHandle, single: false).ConfigureAwait(true);
        // Only accepted paths are returned and problem messages are discarded; callers that need
        // the messages should use PickImagesCheckedAsync.
        return result.Paths;
    }

    public static async Task<StorageFile?> PickSaveImageAsync(
        nint windowHandle, string suggestedName, string extension)
    {
        // Normalizes the extension: null or blank becomes ".jpg", "png" becomes ".png", and
        // ".webp" passes through unchanged.
        if (string.IsNullOrWhiteSpace(extension))
            extension = ".jpg";
        if (!extension.StartsWith('.'))
            extension = "." + extension;

        var picker = new FileSavePicker
        {
            SuggestedStartLocation = PickerLocationId.PicturesLibrary,
            SuggestedFileName = string.IsNullOrWhiteSpace(suggestedName)
                ? "image" : suggestedName
        };

        // Offering one choice makes the dialog save with the normalized extension.
        picker.FileTypeChoices.Add("Image", new List<string> { extension });
        InitializeWithWindow.Initialize(picker, windowHandle);
        return await picker.PickSaveFileAsync();
    }

    /// <summary>
    /// The single flag chooses between the one-file and multi-file dialogs in both pickers.
    /// </summary>
    public static async Task<PickedFiles> PickImagesCheckedAsync(nint windowHandle, bool single = false) =>
        await PickerRecovery.RunAsync(
            () => PickLegacyImagesAsync(windowHandle, single),
            () => PickDesktopImagesAsync(windowHandle, single),
            LogPickerFailure).ConfigureAwait(true);

    /// <summary>
    /// A thumbnail image picker from the Windows.Storage API. Every chosen file goes through
    /// ResolveAsync, so a file in a virtual location can still yield a local copy.
    /// </summary>
    private static async Task<PickedFiles> PickLegacyImagesAsync(nint windowHandle, bool single)
    {
        var picker = CreateImagePicker();
        InitializeWithWindow.Initialize(picker, windowHandle);

        if (single)
        {
            var file = await picker.PickSingleFileAsync();
            // The single file is wrapped in an array so the list overload of ResolveAsync handles
            // both modes the same way.
            return file is null
                ? PickedFiles.Empty
                : await ResolveAsync(new[] { file }).ConfigureAwait(true);
        }

        var files = await picker.PickMultipleFilesAsync();
        return files is { Count: > 0 }
            ? await ResolveAsync(files).ConfigureAwait(true)
            : PickedFiles.Empty;
    }

    /// <summary>
    /// 微软桌面选择器仅作为备线。
    /// </summary>
    private static async Task<PickedFiles> PickDesktopImagesAsync(nint windowHandle, bool single)
    {
        // The desktop image picker starts in Pictures. Unlike the legacy path it never copies, so
        // a file that cannot be opened in place is rejected.
        var picker = new Microsoft.Windows.Storage.Pickers.FileOpenPicker(Win32Interop.GetWindowIdFromWindow(windowHandle))
        {
            SuggestedStartLocation = Microsoft.Windows.Storage.Pickers.PickerLocationId.PicturesLibrary,
            ViewMode = Microsoft.Windows.Storage.Pickers.PickerViewMode.Thumbnail
        };
        foreach (var extension in ImageExtensions)
            picker.FileTypeFilter.Add(extension);

        // Both branches produce an array. In single mode a cancelled dialog gives null, which
        // Where drops, leaving zero items. In multi mode a null result becomes an empty array.
        var results = single
            ? new[] { await picker.PickSingleFileAsync() }.Where(file => file is not null)
              .Select(file => file!).ToArray()
            : (await picker.PickMultipleFilesAsync())?.ToArray()
              ?? Array.Empty<Microsoft.Windows.Storage.Pickers.PickFileResult>();

        var paths = new List<string>();
        var problems = new List<string>();
        foreach (var file in results)
        {
            // 图片入口必须证明这个本机路径能被打开；否则就拒收并告知原因。
            bool accepted;
            try { await Task.Run(() => { using var stream = File.OpenRead(Core.Services.ImagePreviewFactory.NativePath(file.Path)); }); accepted = true; }
            catch (Exception error) { accepted = false; LogPickerFailure(error); }
            // Example: an unreadable cat.png yields "cat.png：无法读取图片，请先保存到本地文件夹再选择。".
            if (accepted) paths.Add(file.Path);
            else problems.Add($"{Path.GetFileName(file.Path)}：无法读取图片，请先保存到本地文件夹再选择。");
        }
        return new PickedFiles(paths, problems);
    }

    /// <summary>
    /// A multi-file detail-material picker on the Windows.Storage API; an empty or cancelled pick
    /// returns PickedFiles.Empty.
    /// </summary>
    private static async Task<PickedFiles> PickLegacyDetailMaterialsAsync(nint windowHandle)
    {
        var picker = CreateDetailMaterialPicker();
        InitializeWithWindow.Initialize(picker, windowHandle);

        var files = await picker.PickMultipleFilesAsync();
        // An await without ConfigureAwait resumes on the captured context, the same as
        // ConfigureAwait(true) used elsewhere.
        return files is { Count: > 0 } ? await ResolveAsync(files) : PickedFiles.Empty;
    }

    /// <summary>
    /// Probes each chosen file like the other desktop pickers. Its problem text asks the user to
    /// save the file locally and add the material again.
    /// </summary>
    private static async Task<PickedFiles> PickDesktopDetailMaterialsAsync(nint windowHandle)
    {
        var picker = new Microsoft.Windows.Storage.Pickers.FileOpenPicker(
            Win32Interop.GetWindowIdFromWindow(windowHandle))
        {
            SuggestedStartLocation = Microsoft.Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
            ViewMode = Microsoft.Windows.Storage.Pickers.PickerViewMode.List
        };
        foreach (var extension in DetailMaterialExtensions)
            picker.FileTypeFilter.Add(extension);

        var files = await picker.PickMultipleFilesAsync();

        var paths = new List<string>();
        var problems = new List<string>();
        // On cancel it returns before the loop, and the two lists above are discarded.
        if (files is null)
            return PickedFiles.Empty;
        foreach (var file in files)
        {
            bool accepted;
            try
            {
                await Task.Run(() =>
                {
                    using var stream = File.OpenRead(Core.Services.ImagePreviewFactory.NativePath(file.Path));
                });
                paths.Add(file.Path);
                accepted = true;
            }
            catch (Exception error) { accepted = false; LogPickerFailure(error); }
            if (!accepted)
            {
                problems.Add(Path.GetFileName(file.Path) + "：无法读取，请先保存到本地后再补充。");
            }
        }
        return new PickedFiles(paths, problems);
    }

    /// <summary>
    /// Shared setup for the legacy detail-material picker; the caller must still bind it to a
    /// window before showing it.
    /// </summary>
    private static FileOpenPicker CreateDetailMaterialPicker()
    {
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            ViewMode = PickerViewMode.List
        };
        foreach (var extension in DetailMaterialExtensions)
            picker.FileTypeFilter.Add(extension);
        return picker;
    }

    /// <summary>
    /// Uses the image-picker wording in the log line. The HResult prints as eight upper-case hex
    /// digits; for example, -1 becomes 0xFFFFFFFF.
    /// </summary>
    private static void LogPickerFailure(Exception error)
    {
        // The empty catch keeps a logging failure from surfacing inside the picker flow. A null
        // Logger means nothing is written.
        try
        {
            Services.Logger?.Write($"图片选择器失败：{error.GetType().FullName}，错误码=0x{error.HResult:X8}\n{error}");
        }
        catch { }
    }

    public static async Task<string?> PickVideoAsync(nint windowHandle)
    {
        var result = await PickVideoCheckedAsync(windowHandle).ConfigureAwait(true);
        return result.Paths.Count > 0 ? result.Paths[0] : null;
    }

    /// <summary>
    /// A single-video pair; both pickers start in Videos with thumbnails.
    /// </summary>
    public static async Task<PickedFiles> PickVideoCheckedAsync(nint windowHandle) =>
        await PickerRecovery.RunAsync(
            () => PickLegacyVideoAsync(windowHandle),
            () => PickDesktopVideoAsync(windowHandle),
            LogVideoPickerFailure).ConfigureAwait(true);

    /// <summary>
    /// A multi-video pair; on the desktop side each unopenable file is rejected separately.
    /// </summary>
    public static async Task<PickedFiles> PickVideosCheckedAsync(nint windowHandle) =>
        await PickerRecovery.RunAsync(
            () => PickLegacyVideosAsync(windowHandle),
            () => PickDesktopVideosAsync(windowHandle),
            LogVideoPickerFailure).ConfigureAwait(true);

    /// <summary>
    /// Both audio pickers are single-file and start in Music. The label "音频/视频" goes into problem
    /// messages, while the failure callback logs under "音频".
    /// </summary>
    public static async Task<PickedFiles> PickAudioCheckedAsync(nint windowHandle) =>
        await PickerRecovery.RunAsync(
            () => PickLegacySingleAsync(windowHandle, AudioExtensions, PickerLocationId.MusicLibrary, PickerViewMode.List),
            () => PickDesktopSingleAsync(
                windowHandle, AudioExtensions,
                Microsoft.Windows.Storage.Pickers.PickerLocationId.MusicLibrary, "音频/视频"),
            LogAudioPickerFailure).ConfigureAwait(true);

    /// <summary>
    /// A generic single-file Windows.Storage picker. The view mode is a parameter; both the ZIP and
    /// audio callers pass List.
    /// </summary>
    private static async Task<PickedFiles> PickLegacySingleAsync(
        nint windowHandle, IReadOnlyList<string> extensions, PickerLocationId location,
        PickerViewMode viewMode)
    {
        var picker = new FileOpenPicker
        { SuggestedStartLocation = location, ViewMode = viewMode };
        foreach (var extension in extensions)
            picker.FileTypeFilter.Add(extension);
        InitializeWithWindow.Initialize(picker, windowHandle);
        var file = await picker.PickSingleFileAsync();
        return file is null
            ? PickedFiles.Empty
            : await ResolveAsync(new[] { file }).ConfigureAwait(true);
    }

    /// <summary>
    /// A generic single-file desktop picker. It returns either one path with no problems, or no
    /// path with one problem message, never both.
    /// </summary>
    private static async Task<PickedFiles> PickDesktopSingleAsync(
        nint windowHandle, IReadOnlyList<string> extensions,
        Microsoft.Windows.Storage.Pickers.PickerLocationId location, string kind)
    {
        var picker = new Microsoft.Windows.Storage.Pickers.FileOpenPicker(
            Win32Interop.GetWindowIdFromWindow(windowHandle))
            { SuggestedStartLocation = location, ViewMode = Microsoft.Windows.Storage.Pickers.PickerViewMode.List };
        foreach (var extension in extensions) picker.FileTypeFilter.Add(extension);

        var file = await picker.PickSingleFileAsync();
        if (file is null)
            return PickedFiles.Empty;

        try
        {
            // Probes on the thread pool, the same way as the multi-file desktop pickers.
            await Task.Run(() => { using var probe = File.OpenRead(Core.Services.ImagePreviewFactory.NativePath(file.Path)); });
            return new PickedFiles(new[] { file.Path }, Array.Empty<string>());
        }
        catch (Exception error)
        {
            LogPickerFailure(kind, error);
            return new PickedFiles(
                Array.Empty<string>(),
                new[] { Path.GetFileName(file.Path) + $"：无法读取{kind}，请先保存到本地文件夹再选择。" });
        }
    }

    /// <summary>
    /// A single-video Windows.Storage picker; the chosen file goes through ResolveAsync like the
    /// other legacy pickers.
    /// </summary>
    private static async Task<PickedFiles> PickLegacyVideoAsync(nint windowHandle)
    {
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.VideosLibrary,
            ViewMode = PickerViewMode.Thumbnail
        };
        foreach (var extension in VideoExtensions)
            picker.FileTypeFilter.Add(extension);
        InitializeWithWindow.Initialize(picker, windowHandle);

        var file = await picker.PickSingleFileAsync();
        return file is null
            ? PickedFiles.Empty
            : await ResolveAsync(new[] { file }).ConfigureAwait(true);
    }

    /// <summary>
    /// A single-video desktop picker; a file that cannot be opened is logged under the video label
    /// and reported, never copied.
    /// </summary>
    private static async Task<PickedFiles> PickDesktopVideoAsync(nint windowHandle)
    {
        var picker = new Microsoft.Windows.Storage.Pickers.FileOpenPicker(Win32Interop.GetWindowIdFromWindow(windowHandle))
        {
            SuggestedStartLocation = Microsoft.Windows.Storage.Pickers.PickerLocationId.VideosLibrary,
            ViewMode = Microsoft.Windows.Storage.Pickers.PickerViewMode.Thumbnail
        };
        foreach (var extension in VideoExtensions)
            picker.FileTypeFilter.Add(extension);

        var file = await picker.PickSingleFileAsync();
        if (file is null)
            return PickedFiles.Empty;

        try
        {
            await Task.Run(() =>
            {
                using var stream = File.OpenRead(Core.Services.ImagePreviewFactory.NativePath(file.Path));
            });
            return new PickedFiles(new[] { file.Path }, Array.Empty<string>());
        }
        catch (Exception error)
        {
            LogVideoPickerFailure(error);
            return new PickedFiles(
                Array.Empty<string>(),
                new[]
                {
                    Path.GetFileName(file.Path) + "：无法读取视频，请先保存到本地文件夹再选择。"
                });
        }
    }

    /// <summary>
    /// A multi-video Windows.Storage picker; null or empty selections return PickedFiles.Empty.
    /// </summary>
    private static async Task<PickedFiles> PickLegacyVideosAsync(nint windowHandle)
    {
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.VideosLibrary,
            ViewMode = PickerViewMode.Thumbnail
        };
        foreach (var extension in VideoExtensions)
            picker.FileTypeFilter.Add(extension);
        InitializeWithWindow.Initialize(picker, windowHandle);

        var files = await picker.PickMultipleFilesAsync();
        return files is { Count: > 0 }
            ? await ResolveAsync(files).ConfigureAwait(true)
            : PickedFiles.Empty;
    }

    private static async Task<PickedFiles> PickDesktopVideosAsync(nint windowHandle)
    {
        var picker = new Microsoft.Windows.Storage.Pickers.FileOpenPicker(Win32Interop.GetWindowIdFromWindow(windowHandle))
        {
            SuggestedStartLocation = Microsoft.Windows.Storage.Pickers.PickerLocationId.VideosLibrary,
            ViewMode = Microsoft.Windows.Storage.Pickers.PickerViewMode.Thumbnail
        };
        foreach (var extension in VideoExtensions)
            picker.FileTypeFilter.Add(extension);

        var files = await picker.PickMultipleFilesAsync();
        // Unlike PickDesktopMultiAsync, an empty list also returns early here; both cases give
        // PickedFiles.Empty.
        if (files is null || files.Count == 0)
            return PickedFiles.Empty;
        var paths = new List<string>();
        var problems = new List<string>();
        foreach (var file in files)
        {
            try
            {
                await Task.Run(() =>
                {
                    using var stream = File.OpenRead(Core.Services.ImagePreviewFactory.NativePath(file.Path));
                });
                // Skipped when the probe throws, so paths grows only for openable files.
                paths.Add(file.Path);
            }
            catch (Exception error)
            {
                LogVideoPickerFailure(error);
                problems.Add(Path.GetFileName(file.Path) + "：无法读取视频，请先保存到本地文件夹再选择。");
            }
        }
        return new PickedFiles(paths, problems);
    }

    /// <summary>
    /// These wrappers fix the label so each matches the one-argument failure callback passed to
    /// PickerRecovery.RunAsync.
    /// </summary>
    private static void LogVideoPickerFailure(Exception error) =>
        LogPickerFailure("视频", error);

    private static void LogAudioPickerFailure(Exception error) =>
        LogPickerFailure("音频", error);

    private static void LogZipPickerFailure(Exception error) =>
        LogPickerFailure("ZIP", error);

    /// <summary>
    /// The labelled variant; kind prefixes the message, so "ZIP" gives "ZIP选择器失败：…". It also
    /// swallows its own exceptions.
    /// </summary>
    private static void LogPickerFailure(string kind, Exception error)
    {
        try
        {
            Services.Logger?.Write(
                $"{kind}选择器失败：{error.GetType().FullName}，错误码=0x{error.HResult:X8}\n{error}");
        }
        catch { }
    }

    /// <summary>
    /// Null when the user cancels, through the null-conditional on the folder.
    /// </summary>
    public static async Task<string?> PickFolderAsync(nint windowHandle) =>
        (await PickStorageFolderAsync(windowHandle))?.Path;

    public static async Task<StorageFolder?> PickStorageFolderAsync(nint windowHandle)
    {
        // FolderPicker needs at least one FileTypeFilter entry; "*" satisfies that and shows every
        // file while browsing.
        var picker = new FolderPicker
        {
            SuggestedStartLocation = PickerLocationId.VideosLibrary,
            FileTypeFilter = { "*" }
        };
        InitializeWithWindow.Initialize(picker, windowHandle);

        return await picker.PickSingleFolderAsync();
    }

    /// <summary>
    /// The caller binds the returned picker to a window before showing it.
    /// </summary>
    private static FileOpenPicker CreateImagePicker()
    {
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.PicturesLibrary,
            ViewMode = PickerViewMode.Thumbnail
        };

        foreach (var extension in ImageExtensions)
            picker.FileTypeFilter.Add(extension);

        return picker;
    }

    /// <summary>
    /// Resolves files one after another, in order. Each file adds either a path or a problem, and a
    /// result holding neither is dropped.
    /// </summary>
    private static async Task<PickedFiles> ResolveAsync(IReadOnlyList<StorageFile> files)
    {
        var paths = new List<string>();
        var problems = new List<string>();
        foreach (var file in files)
        {
            var (path, problem) = await ResolveAsync(file).ConfigureAwait(true);
            if (path is not null) paths.Add(path);
            else if (problem is not null) problems.Add(problem);
        }
        return new PickedFiles(paths, problems);
    }

    /// <summary>
    /// Each return pairs a path with a null problem, or a null path with a user-facing message.
    /// </summary>
    private static async Task<(string? Path, string? Problem)> ResolveAsync(StorageFile file)
    {
        // 优先采信原始路径，但先验证文件确实存在：虚拟位置（云盘占位 / 照片图库 /
        // 媒体设备）可能给出一个无效路径，若不验就继续用它，
        // 后续（预览/裁剪/合成）都读不到文件。
        var path = file.Path;
        if (!string.IsNullOrWhiteSpace(path))
        {
            try
            {
                // NativePath adapts the path only for the existence check; the unadapted file.Path
                // is what gets returned.
                if (File.Exists(Core.Services.ImagePreviewFactory.NativePath(path)))
                {
                    LogPick(file, "原始路径");
                    return (path, null);
                }
                LogPick(file, "给了路径但文件不在，改走回退拷贝");
            }
            catch
            {
                // Any exception from path handling or the existence check lands here, and the
                // method moves on to the copy fallback instead of failing.
                LogPick(file, "路径非法，改走回退拷贝");
            }
        }
        else
        {
            LogPick(file, "系统没有给出路径（虚拟位置），改走回退拷贝");
        }

        // 回退：从 StorageFile 读取字节流，导入到本地缓存。
        try
        {
            // Reads through the StorageFile object itself, which can work where the Path string
            // does not; await using disposes the stream after the import.
            await using var stream = await file.OpenStreamForReadAsync().ConfigureAwait(true);
            // file.FileType, the file's extension, is passed to the import. On success, provided
            // holds the local path that is returned; otherwise failure holds the reason text.
            if (Core.Services.PickedFileStore.TryImportStream(Core.Services.AppPaths.RootDirectory, stream, file.FileType,
                    out var provided, out var failure))
            {
                LogPick(file, $"回退拷贝成功 → {System.IO.Path.GetFileName(provided)}");
                return (provided, null);
            }
            LogPick(file, $"回退拷贝失败：{failure}");
            // The reason from the store is embedded between the file name and the advice to copy
            // the file to a local folder.
            return (null, $"{file.Name}：{failure} 请先把它复制到本地文件夹（例如桌面）再选。");
        }
        catch (Exception error)
        {
            // Any exception while opening or importing becomes a problem message instead of
            // propagating, so one bad file does not abort a multi-file pick.
            LogPick(file, $"回退拷贝异常：{error.GetType().Name}: {error.Message}");
            return (null, $"{file.Name}：读不到这个位置的文件（{error.Message}）。它可能在网盘上还没下载完、在手机/相机里、或者在压缩包里面 —— 请先把它复制到本地文件夹（例如桌面）再选。");
        }
    }

    /// <summary>
    /// 记录选图走到了哪条路，以及文件的路径长度、可用性与来源，便于复盘读取失败。
    /// </summary>
    private static void LogPick(Windows.Storage.StorageFile file, string outcome)
    {
        try
        {
            // Gathers name, path length, availability and provider into one log line. Each part
            // that may throw is wrapped, and the outer catch swallows anything left, so logging
            // never stops the pick.
            var path = file.Path;
            // A null path counts as length 0 and is logged as "**空**"; a 40-character path logs
            // 长度=40（非空）.
            var length = path?.Length ?? 0;
            // Provider 是附带信息：取不到就如实写空，绝不因为日志去抛异常挡住选图本身。
            var provider = "(取不到)";
            var providerName = "(取不到)";
            try
            {
                var storageProvider = file.Provider;
                // A provider whose Id is null or blank logs as "(空)". This is distinct from
                // "(取不到)", which stays only if reading Provider threw.
                provider = string.IsNullOrWhiteSpace(storageProvider?.Id) ? "(空)" : storageProvider.Id;
                providerName = string.IsNullOrWhiteSpace(storageProvider?.DisplayName) ? "(空)" : storageProvider.DisplayName;
            }
            catch (Exception) { }
            var available = "未知";
            // If IsAvailable throws, "未知" is kept.
            try { available = file.IsAvailable ? "是" : "否"; } catch (Exception) { }

            Services.Logger?.Write(
                $"选图：{file.Name}；Path 长度={length}（{(length == 0 ? "**空**" : "非空")}）；" +
                $"可用={available}；来源={providerName}/{provider}；采用={outcome}");
        }
        catch (Exception) { }
    }
}
