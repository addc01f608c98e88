using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Digital humans (数字人) are portrait jobs in two stages: the head-shoulder six views, then the full-body
/// three views. Each submission names the price the page confirmed, so the cloud refuses when it has changed.
/// </summary>
public sealed partial class CloudModelPortraitClient
{
    private const string DigitalHuman = "api/model-portraits/digital-human";

    /// <summary>The cloud's current digital-human offer and prices.</summary>
    public Task<DigitalHumanCapabilities?> GetDigitalHumanCapabilitiesAsync(CancellationToken cancellationToken) =>
        CloudHttp.SendAsync<DigitalHumanCapabilities>(_http, HttpMethod.Get, _baseUrl, DigitalHuman + "/capabilities", _token, null, cancellationToken);

    /// <summary>
    /// Submits a digital human from the face photo (none designs a new person) and optional body, makeup and
    /// hair references; <paramref name="bodyGuidePath"/> is the rendered proportion guide. Without
    /// <paramref name="completeInOneGo"/> the job stops after the head-shoulder stage.
    /// </summary>
    public async Task<ModelPortraitJob> BeginDigitalHumanAsync(string? facePath, DigitalHumanSpec spec, DigitalHumanCapabilities? quote,
        bool portraitAuthorized, string identityMode, bool remake, string? bodyPath, string? makeupPath, string? hairPath,
        CancellationToken cancellationToken, bool completeInOneGo = false, string? bodyGuidePath = null)
    {
        if (quote is null) throw new InvalidOperationException("还没有取得数字人报价。");
        using var form = Form(spec, portraitAuthorized, remake, completeInOneGo ? quote.PriceCent : quote.HeadPriceCent);
        form.Add(new StringContent(identityMode), "identityMode");
        form.Add(new StringContent(completeInOneGo ? "true" : "false"), "completeInOneGo");
        foreach (var (name, path) in new[] { ("face", facePath), ("body", bodyPath), ("makeup", makeupPath), ("hair", hairPath), ("bodyGuide", bodyGuidePath) })
            if (path is not null) await AddPhoto(form, name, path, cancellationToken);
        using var response = await CloudHttp.SendRawAsync(_http, HttpMethod.Post, _baseUrl, DigitalHuman, _token, form, cancellationToken);
        var job = await Read(response, cancellationToken);
        _log($"数字人已提交：job={job.JobId}，模式={identityMode}，一次完成={completeInOneGo}。");
        return job;
    }

    /// <summary>Makes only the full body of a digital human from an existing head-shoulder result.</summary>
    public async Task<ModelPortraitJob> BeginBodyOnlyAsync(string headPath, DigitalHumanSpec spec, DigitalHumanCapabilities quote,
        bool portraitAuthorized, string? facePath, bool remake, CancellationToken cancellationToken)
    {
        using var form = Form(spec, portraitAuthorized, remake, quote.BodyPriceCent);
        await AddPhoto(form, "head", headPath, cancellationToken);
        if (facePath is not null) await AddPhoto(form, "face", facePath, cancellationToken);
        using var response = await CloudHttp.SendRawAsync(_http, HttpMethod.Post, _baseUrl, DigitalHuman + "/body-only", _token, form, cancellationToken);
        var job = await Read(response, cancellationToken);
        _log($"数字人只做全身已提交：job={job.JobId}。");
        return job;
    }

    /// <summary>Starts (or, after a failure, retries) the body stage of this device's digital human; the cloud charges it only when <paramref name="confirmCharge"/>.</summary>
    public async Task<ModelPortraitJob> RetryDigitalHumanBodyAsync(bool confirmCharge, CancellationToken cancellationToken)
    {
        var job = Current();
        if (!job.CanStartDigitalHumanBody && !job.CanRetryDigitalHumanBody) throw new InvalidOperationException("这个任务现在不能制作全身。");
        return await Post(job, "/body", new { confirmCharge }, cancellationToken);
    }

    /// <summary>The head-shoulder six views of a digital human.</summary>
    public Task<string> HeadPhotoAsync(ModelPortraitJob job, CancellationToken cancellationToken) => AvatarAsync(job, cancellationToken);

    /// <summary>Puts the head-shoulder result into the model library as a head-only digital human, without the body.</summary>
    public async Task<ModelPortraitJob> SaveHeadOnlyAsync(string name, string gender, CancellationToken cancellationToken)
    {
        var job = Current();
        if (job.HeadResult is null) throw new InvalidOperationException("头肩还没有制作完成。");
        if (string.IsNullOrWhiteSpace(name)) throw new InvalidOperationException("请填写模特名字。");
        return await Post(job, "/save-head", new { name = name.Trim(), gender }, cancellationToken);
    }

    /// <summary>Gives the existing model <paramref name="modelId"/> the finished result's look, keeping its id.</summary>
    public async Task<LibraryModel> ReplaceModelAsync(string modelId, string name, CancellationToken cancellationToken)
    {
        var job = Current();
        if (job.Status != "SUCCEEDED") throw new InvalidOperationException("数字人还没有制作完成。");
        if (string.IsNullOrWhiteSpace(name)) throw new InvalidOperationException("请填写模特名字。");
        return await CloudHttp.SendAsync<LibraryModel>(_http, HttpMethod.Post, _baseUrl,
                   $"api/model-portraits/{Uri.EscapeDataString(job.JobId)}/replace", _token, new { modelId, name = name.Trim() }, cancellationToken)
               ?? throw new InvalidOperationException("云端没有返回更新后的模特。");
    }

    private static MultipartFormDataContent Form(DigitalHumanSpec spec, bool portraitAuthorized, bool remake, int quotedPriceCent) => new()
    {
        { new StringContent(JsonSerializer.Serialize(spec, CloudHttp.Json)), "spec" },
        { new StringContent(portraitAuthorized ? "true" : "false"), "portraitAuthorized" },
        { new StringContent(remake ? "true" : "false"), "remake" },
        { new StringContent(quotedPriceCent.ToString(CultureInfo.InvariantCulture)), "quotedPriceCent" },
    };

    private static async Task AddPhoto(MultipartFormDataContent form, string name, string path, CancellationToken cancellationToken)
    {
        var photo = new ByteArrayContent(await File.ReadAllBytesAsync(path, cancellationToken));
        photo.Headers.ContentType = new MediaTypeHeaderValue(Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".png" => "image/png",
            ".webp" => "image/webp",
            _ => "image/jpeg",
        });
        form.Add(photo, name, Path.GetFileName(path));
    }

    private async Task<ModelPortraitJob> Post(ModelPortraitJob job, string suffix, object body, CancellationToken cancellationToken)
    {
        using var response = await CloudHttp.SendRawAsync(_http, HttpMethod.Post, _baseUrl,
            $"api/model-portraits/{Uri.EscapeDataString(job.JobId)}{suffix}", _token, JsonContent.Create(body, body.GetType(), options: CloudHttp.Json), cancellationToken);
        return await Read(response, cancellationToken);
    }
}
