using AIVideoStudio.App;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.Platform.StyleShootV2;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;
using SkiaSharp;

namespace AIVideoStudio.Tests.Shoot;

/// <summary>The studio's V2 shoot: the workspace's settings and the product photos prepared for one style.</summary>
[Collection("DataFolder")]
public sealed class StyleShootV2AppPreparerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-v2-app-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private string Picture(string name, SKColor color) => Pictures.Png(_folder, name + ".png", color);

    [Fact]
    public async Task ProductPhotosAndAStyleArePreparedIntoTheShotsTheTargetPlanAsksFor()
    {
        var composer = new ComposerViewModel(_ => { }) { IsImageMode = true, ImageGenerationCount = 3, ImageAspectRatioIndex = 1 };
        composer.SetFramingWeights([0, 100, 0, 0, 0, 0]);
        var products = new[] { Picture("tee-front", SKColors.White), Picture("tee-back", SKColors.WhiteSmoke) };
        // The back view is another photo of the same tee: the plan shoots the front, the shots may use both.
        var plan = StyleShootV2TargetPlanBuilder.Build([products[0]], false, null, "TOP", "T恤", "white cotton tee");
        var style = new StyleLibraryStyle { StyleId = "city-walk", Name = "City Walk" };
        var plates = new[] { Picture("plate-a", SKColors.Beige), Picture("plate-b", SKColors.Tan) };
        var reference = new StyleShootReference(new PhotoStyleReference(style.StyleId, style.Name, false),
            Picture("reference", SKColors.Gray), Picture("preview", SKColors.Gray), BackgroundPaths: plates);
        StyleShootV2Companion Piece(string id, string name, string category, string english) =>
            new(id, name, category, Picture(id, SKColors.SkyBlue), StyleShootV2CompanionSource.User, english);

        var prepared = await StyleShootV2AppPreparer.PrepareAsync(
            // The style has no pieces of its own and the user's fill the outfit, so nothing is fetched from the cloud.
            new CloudStyleLibraryClient(Services.HttpClient, "http://127.0.0.1:9/", null, Path.Combine(_folder, "styles")),
            composer, StyleShootSelection.Of(style), reference, Picture("identity", SKColors.Pink), plan.ProductPath,
            plan.Role, plan.Category, plan.Description, "job-v2", "风格拍摄V2", Path.Combine(_folder, "out"),
            Path.Combine(_folder, "work"), userCompanions: [Piece("u-jeans", "牛仔裤", "BOTTOM", "blue jeans"),
                Piece("u-shoes", "白色运动鞋", "SHOES", "white sneakers")], productPaths: products);

        Assert.True(prepared.Job is not null, string.Join(",", prepared.Readiness.BlockingReasons));
        var spec = prepared.Job.ClientShoot!;
        Assert.Equal(3, spec.Shots.Count);
        Assert.Equal("3:4", prepared.Job.AspectRatioOverride);
        // The workspace's count, aspect and framing split reach every shot.
        Assert.All(spec.Shots, shot => Assert.Contains(plan.ProductPath, shot.ReferencePaths));
        Assert.All(spec.Shots, shot => Assert.Contains("FRAMING — full body", shot.Prompt, StringComparison.OrdinalIgnoreCase));
        Assert.Equal(["plate-a", "plate-b", "plate-a"], spec.Shots.Select(shot => Path.GetFileNameWithoutExtension(shot.ReferencePaths[^1])));
        Assert.Contains("blue jeans (lower); white sneakers (footwear)", spec.Shots[0].Prompt);
    }
}
