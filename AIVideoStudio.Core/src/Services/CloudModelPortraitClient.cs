using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// AI portrait jobs (AI 模特, 50 points a job) of the model library. The job this device submitted is
/// kept in <c>cacheDirectory</c> per account, so a restart re-attaches to it instead of submitting again;
/// giving up the wait only forgets it here, the cloud job runs on.
/// </summary>
public sealed partial class CloudModelPortraitClient
{
    private readonly HttpClient _http;
    private readonly string _baseUrl;
    private readonly string _token;
    private readonly string _cacheDirectory;
    private readonly Action<string> _log;

    public CloudModelPortraitClient(HttpClient http, string baseUrl, string token, string cacheDirectory, Action<string> log)
    {
        _http = http;
        _baseUrl = baseUrl;
        _token = token;
        _cacheDirectory = cacheDirectory;
        _log = log;
    }

    private string RecordPath => Path.Combine(_cacheDirectory,
        "current-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(_baseUrl + "\n" + _token)))[..16] + ".json");

    /// <summary>
    /// Submits a portrait from <paramref name="photoPath"/>; <paramref name="remake"/> tells the cloud that a
    /// finished job is being made again, which is charged again.
    /// </summary>
    public async Task<ModelPortraitJob> BeginAsync(string photoPath, string identityMode, bool portraitAuthorized, bool remake,
        CancellationToken cancellationToken, string? appearancePrompt = null)
    {
        using var form = new MultipartFormDataContent
        {
            { new StringContent(identityMode), "identityMode" },
            { new StringContent(portraitAuthorized ? "true" : "false"), "portraitAuthorized" },
            { new StringContent(remake ? "true" : "false"), "remake" },
            { new StringContent(appearancePrompt?.Trim() ?? ""), "appearancePrompt" },
        };
        var photo = new ByteArrayContent(await File.ReadAllBytesAsync(photoPath, cancellationToken));
        photo.Headers.ContentType = new MediaTypeHeaderValue(Path.GetExtension(photoPath).ToLowerInvariant() switch
        {
            ".png" => "image/png",
            ".webp" => "image/webp",
            _ => "image/jpeg",
        });
        form.Add(photo, "photo", Path.GetFileName(photoPath));
        using var response = await CloudHttp.SendRawAsync(_http, HttpMethod.Post, _baseUrl, "api/model-portraits", _token, form, cancellationToken);
        var job = await Read(response, cancellationToken);
        _log($"AI 模特已提交：job={job.JobId}，模式={identityMode}。");
        return job;
    }

    /// <summary>The cloud state of the job this device submitted, or null when there is none.</summary>
    public async Task<ModelPortraitJob?> ReadAsync(CancellationToken cancellationToken) =>
        Local() is { } local ? await Call(HttpMethod.Get, local.JobId, "", cancellationToken) : null;

    /// <summary>Asks the cloud to check on the job's generation and returns its new state.</summary>
    public Task<ModelPortraitJob> RefreshAsync(CancellationToken cancellationToken) =>
        Call(HttpMethod.Post, Current().JobId, "/refresh", cancellationToken);

    /// <summary>Stops waiting for the job on this device; the cloud job is not cancelled.</summary>
    public Task<ModelPortraitJob> AbandonAsync(CancellationToken cancellationToken = default)
    {
        var job = Current();
        File.Delete(RecordPath);
        _log($"AI 模特：已停止等待 job={job.JobId}（云端任务不受影响）。");
        return Task.FromResult(job with { Status = "ABANDONED" });
    }

    /// <summary>Puts the finished portrait into the model library under the job's id and marks the job saved.</summary>
    public async Task<ModelPortraitJob> SaveAsync(CloudModelLibraryClient library, string name, string gender, CancellationToken cancellationToken)
    {
        var job = Current();
        if (job.Status != "SUCCEEDED") throw new InvalidOperationException("AI 模特还没有制作完成。");
        if (string.IsNullOrWhiteSpace(name)) throw new InvalidOperationException("请填写模特名字。");
        var photo = await PhotoAsync(job, cancellationToken);
        // The job id names the model, so saving again after a failure updates it instead of adding a second one.
        await library.SaveAsync(job.JobId, name.Trim(), gender, photo, true, cancellationToken);
        return await Call(HttpMethod.Post, job.JobId, "/saved", cancellationToken);
    }

    public Task<string> PhotoAsync(ModelPortraitJob job, CancellationToken cancellationToken) =>
        Download(job, "result", job.Result, cancellationToken);

    /// <summary>The single-head avatar cut from the result.</summary>
    public Task<string> AvatarAsync(ModelPortraitJob job, CancellationToken cancellationToken) =>
        Download(job, "head", job.HeadResult, cancellationToken);

    private ModelPortraitJob? Local() =>
        File.Exists(RecordPath) ? JsonSerializer.Deserialize<ModelPortraitJob>(File.ReadAllText(RecordPath), CloudHttp.Json) : null;

    private ModelPortraitJob Current() => Local() ?? throw new InvalidOperationException("没有进行中的 AI 模特任务。");

    private async Task<ModelPortraitJob> Call(HttpMethod method, string jobId, string suffix, CancellationToken cancellationToken)
    {
        using var response = await CloudHttp.SendRawAsync(_http, method, _baseUrl,
            $"api/model-portraits/{Uri.EscapeDataString(jobId)}{suffix}", _token, null, cancellationToken);
        return await Read(response, cancellationToken);
    }

    private async Task<ModelPortraitJob> Read(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        var job = JsonSerializer.Deserialize<ModelPortraitJob>(text, CloudHttp.Json)
                  ?? throw new InvalidOperationException("云端没有返回 AI 模特任务。");
        SettingsStore.WriteAtomic(RecordPath, stream => JsonSerializer.Serialize(stream, job, CloudHttp.Json));
        return job;
    }

    private async Task<string> Download(ModelPortraitJob job, string kind, ModelPortraitJob.PortraitImage? image, CancellationToken cancellationToken)
    {
        if (image is null) throw new InvalidOperationException("AI 模特还没有这张结果图。");
        var target = Path.Combine(_cacheDirectory, $"{job.JobId}-{kind}-{image.Sha256[..Math.Min(12, image.Sha256.Length)]}"
            + (image.Mime.Contains("png", StringComparison.OrdinalIgnoreCase) ? ".png" : ".jpg"));
        if (File.Exists(target)) return target;
        using var response = await CloudHttp.SendRawAsync(_http, HttpMethod.Get, _baseUrl,
            $"api/model-portraits/{Uri.EscapeDataString(job.JobId)}/{kind}", _token, null, cancellationToken);
        Directory.CreateDirectory(_cacheDirectory);
        var temp = target + ".tmp-" + Guid.NewGuid().ToString("N");
        await using (var file = File.Create(temp))
            await response.Content.CopyToAsync(file, cancellationToken);
        File.Move(temp, target, true);
        return target;
    }
}
