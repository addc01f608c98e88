namespace AIVideoStudio.Core.Services;

/// <summary>
/// Makes a new buyer-show scene plate, the empty location a shoot then places the model in: one
/// image on the image line from the scene prompt alone, charged only once it is delivered. Each call
/// is a new generation.
/// </summary>
public sealed class BuyerShowScenePlateGenerator(HttpClient http, CloudBillingClient billing, Action<string>? log)
{
    public sealed record Plate(string Path, int ChargedCent);

    public async Task<Plate> GenerateAsync(string prompt, string aspect, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        var generator = new FirstFrameGenerator(http, billing, log);
        var id = Guid.NewGuid().ToString("N");
        progress?.Report("正在生成新的场景…");
        var path = await generator.GenerateAsync(prompt, [], System.IO.Path.Combine(AppPaths.TempDir, "buyer-show-scenes", id + ".png"),
            string.IsNullOrWhiteSpace(aspect) ? "3:4" : aspect, "buyer-show-scene-" + id, cancellationToken);
        progress?.Report("新场景已生成。");
        return new Plate(path, generator.ChargedCent);
    }
}
