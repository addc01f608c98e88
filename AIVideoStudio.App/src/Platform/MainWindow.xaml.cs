/*
 * Defines the result record for a client look-board generation, plus a helper that resumes
 * archiving a client look-board job. ResumeAsync picks an image file that exists on this machine,
 * resolves the cloud base address and account token, and passes them, with the shared HttpClient
 * and a recovery cache directory, to ClientBoardArchive.ResumeAsync. It throws before any network
 * call if the job is not a client board job, if no file is found or if there is no token.
 */
using System.IO;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

public sealed record ClientLookBoardResult(
    string OutputPath,
    string PromptPath,
    string LookId,
    string AssetId,
    string CaptureLook = "",
    string WearingRole = "",
    string BaseLayer = "");

/// <summary>客户端搭配图归档的补传。</summary>
public static class ClientBoardArchiveRecovery
{
    public static async Task ResumeAsync(JobRecord record, CancellationToken cancellationToken)
    {
        var client = record.ClientBoard ?? throw new InvalidOperationException("这不是客户端搭配图任务。");
        // Prefers the client board's own LocalPath; if that is missing, it uses the first output
        // path that exists on disk.
        var file = !string.IsNullOrWhiteSpace(client.LocalPath) && File.Exists(client.LocalPath)
            ? client.LocalPath
            : record.ImageOutputPaths.FirstOrDefault(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path));
        if (string.IsNullOrWhiteSpace(file))
            throw new InvalidOperationException("本机找不到这张搭配图的生成文件，无法补归档；需要重新生成。");
        var settings = Services.Settings;
        var envBaseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL");
        // A non-empty environment variable overrides the saved setting; with neither, a fixed
        // default address is used.
        var baseUrl = string.IsNullOrEmpty(envBaseUrl) ? settings.CloudBaseUrl ?? "https://cloud.example:18444/cloud" : envBaseUrl;
        var token = settings.CloudAccountToken ?? "";
        if (string.IsNullOrWhiteSpace(token))
            throw new InvalidOperationException("登录已失效，请重新登录后再补归档。");
        await ClientBoardArchive.ResumeAsync(
            record, file, Services.HttpClient,
            baseUrl, token,
            Path.Combine(AppPaths.RootDirectory, "client-board-recovery-cache"),
            cancellationToken);
    }
}
