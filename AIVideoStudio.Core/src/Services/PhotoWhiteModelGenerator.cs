namespace AIVideoStudio.Core.Services;

/// <summary>
/// Turns a photo of a person into a white model (白模) in one of <see cref="PhotoWhiteModelPrompts.All"/>:
/// one paid image on the image line, saved among the user's white models. Each call is a new generation.
/// </summary>
public sealed class PhotoWhiteModelGenerator(HttpClient http, CloudBillingClient billing, Action<string>? log)
{
    public sealed record Result(PhotoWhiteModelEntry Entry);

    public async Task<Result> GenerateAsync(string sourcePath, string styleId, string name, IProgress<string>? progress,
        CancellationToken cancellationToken)
    {
        var style = PhotoWhiteModelPrompts.All.FirstOrDefault(item => item.Id == styleId) ?? PhotoWhiteModelPrompts.All[0];
        progress?.Report("正在生成白模…");
        var path = await new FirstFrameGenerator(http, billing, log).GenerateAsync(
            $"把参考照片中的人物做成{style.Name}：{style.Hint}严格保持原照片的姿态、身体比例和构图，去掉服装细节、面部特征和背景，纯白背景。",
            [sourcePath], PhotoWhiteModelStore.NewImagePath(), "3:4", "white-model-" + Guid.NewGuid().ToString("N"), cancellationToken);
        progress?.Report("正在保存白模…");
        var title = string.IsNullOrWhiteSpace(name) ? Path.GetFileNameWithoutExtension(sourcePath) : name.Trim();
        return new Result(PhotoWhiteModelStore.Add(title, path, Path.GetFileName(sourcePath), style.Name));
    }
}
