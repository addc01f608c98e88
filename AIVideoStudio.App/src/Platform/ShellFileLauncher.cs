/*
 * Opens a file with its shell-associated app, or reveals it selected in Explorer. For video
 * extensions, wmplayer.exe is used instead when the per-user UserChoice names a ProgId that is not
 * registered, or when the shell launch throws a Win32Exception. In that second case the original
 * exception is rethrown if the player is absent.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace AIVideoStudio.App.Platform;

internal static class ShellFileLauncher
{
    public static void Open(string path)
    {
        path = Path.GetFullPath(path);
        if (!File.Exists(path)) throw new FileNotFoundException("文件不存在", path);
        var isVideo = Path.GetExtension(path).ToLowerInvariant() is
            ".mp4" or ".mov" or ".webm" or ".mkv" or ".avi";
        // The player is tried before the shell only when the association is dangling; if the
        // player cannot start, the shell launch still runs.
        if (isVideo && HasMissingUserChoice(Path.GetExtension(path)) && TryWindowsPlayer(path)) return;
        try
        {
            Process.Start(new ProcessStartInfo(path)
            {
                UseShellExecute = true
            });
        }
        catch (System.ComponentModel.Win32Exception) when (isVideo)
        {
            if (!TryWindowsPlayer(path)) throw;
        }
    }

    private static bool HasMissingUserChoice(string extension)
    {
        using var choice = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
            $@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\{extension}\UserChoice");
        // A missing UserChoice key or an empty ProgId counts as not missing, so only a named
        // ProgId absent from HKCR returns true.
        if (choice?.GetValue("ProgId") is not string prog || prog.Length == 0) return false;
        using var progId = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(prog);
        return progId is null;
    }

    private static bool TryWindowsPlayer(string path)
    {
        var player = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.ProgramFiles), "Windows Media Player", "wmplayer.exe");
        if (!File.Exists(player)) return false;
        var info = new ProcessStartInfo(player)
        {
            UseShellExecute = false,
            WorkingDirectory = Path.GetDirectoryName(player)!
        };
        // The child gets a copy of this process's environment; removing __COMPAT_LAYER keeps any
        // compatibility-layer setting from being inherited.
        info.Environment.Remove("__COMPAT_LAYER");
        info.ArgumentList.Add(path);
        using var process = Process.Start(info);
        return process is not null;
    }
}

internal static class ShellFileLocation
{
    public static void Open(string path)
    {
        path = Path.GetFullPath(path);
        if (!File.Exists(path)) throw new FileNotFoundException("文件不存在", path);
        var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        var info = new ProcessStartInfo(Path.Combine(windows, "explorer.exe"))
        {
            UseShellExecute = false,
            WorkingDirectory = windows,
            Arguments = $"/select,\"{path}\""
        };
        info.Environment.Remove("__COMPAT_LAYER");
        // A null process becomes an IOException; otherwise the handle is only disposed, not waited
        // on.
        using var process = Process.Start(info) ?? throw new IOException("资源管理器未能启动。");
    }
}
