/*
 * Imports a pack folder holding header.png into PrivateDetailTemplateStore under a scope unique to
 * each test, so listings start empty and Assert.Single holds. The first test renames and rebrands
 * the imported template and then deletes it. The second writes a DetailProductionTemplateLayout
 * and a portrait image into the template's directory, and checks that the recipe builder and the
 * renderer follow them.
 */
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Detail;

/// <summary>The detail page's template editor: an imported pack is renamed and rebranded, then deleted.</summary>
public class DetailTemplateEditorTests
{
    [Fact]
    public void EditedTemplateIsListedUnderItsNewNameAndDeleteRemovesIt()
    {
        // A GUID-based scope keeps this test's templates apart from every other run.
        var scope = "editor-" + Guid.NewGuid().ToString("N");
        var pack = Path.Combine(Path.GetTempPath(), "detail-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(pack);
        Pictures.Png(pack, "header.png", SKColors.Gray);
        PrivateDetailTemplateStore.ImportPack(scope, "a@b.c", pack, "hu-original-v1", "Pack", "");

        var listed = Assert.Single(PrivateDetailTemplateStore.List(scope, "a@b.c"));
        // Saving a record copy keeps the Id, so the listing still holds exactly one template, now
        // renamed, with header.png still in its directory.
        PrivateDetailTemplateStore.Save(listed with { Name = "春季款", Brand = "YEP" });
        var edited = Assert.Single(PrivateDetailTemplateStore.List(scope, "a@b.c"));
        Assert.Equal(("春季款", "YEP", listed.Id), (edited.Name, edited.Brand, edited.Id));
        Assert.True(File.Exists(Path.Combine(edited.TemplateDirectory!, "header.png")));

        // After Delete, the scope lists nothing.
        PrivateDetailTemplateStore.Delete(edited);
        Assert.Empty(PrivateDetailTemplateStore.List(scope, "a@b.c"));
    }

    /// <summary>
    /// What the editor saves beside a private template shapes its pages: the limits, the section
    /// order and the model lines make the recipe, and the portrait is drawn as 模特资料.
    /// </summary>
    [Fact]
    public async Task TheEditorsLayoutShapesThePage()
    {
        var scope = "editor-" + Guid.NewGuid().ToString("N");
        var pack = Directory.CreateTempSubdirectory("detail-layout-").FullName;
        Pictures.Png(pack, "header.png", SKColors.Gray);
        var imported = PrivateDetailTemplateStore.ImportPack(scope, "a@b.c", pack, "hu-original-v1", "Pack", "");
        // Limits details and measurements to 1 each and sets the section order to size, hero,
        // details, model_info. It also adds two model lines, the second of them empty.
        new DetailProductionTemplateLayout(1.55, "top", new() { ["details"] = 1, ["measurements"] = 1 }, "cover", "cover",
            ["size", "hero", "details", "model_info"], [["身高", "172cm"], ["", ""]]).Write(imported.TemplateDirectory!);
        Pictures.Png(imported.TemplateDirectory!, DetailProductionTemplateLayout.PortraitFileName, SKColors.Pink);
        var template = Assert.Single(PrivateDetailTemplateStore.List(scope, "a@b.c"));
        string[] roles = ["hero", "detail", "fabric", "zipper", "edge", "model"];
        var images = roles.Select((role, index) => new DetailProductionInputImage($"img{index + 1}", $"f{index + 1}",
            Pictures.Png(pack, $"{index + 1}.png", SKColors.Teal), "")).ToArray();
        var input = new DetailProductionFolderInput(pack, [], images, [], [], "fp");
        static DetailProductionValue Value(string text) => new(text, [], true);
        var facts = new DetailProductionFacts(new Dictionary<string, DetailProductionValue> { ["product_name"] = Value("外套"), ["selling_points"] = Value("保暖") },
            [new(Value("S"), new Dictionary<string, DetailProductionValue> { ["胸围"] = Value("90"), ["衣长"] = Value("60") })], [],
            roles.Select((role, index) => new DetailProductionImageRole($"img{index + 1}", role, index + 1, null, "", true)).ToArray(), [], [], [], [], null, null, null);

        var recipe = DetailProductionAutomaticRecipeBuilder.Build(template, input, facts);
        // The saved order is followed and a gallery section is appended. Of the two measurements,
        // only 胸围 survives the limit of 1, details gets the single image img2, and the empty model
        // line is dropped while the other is joined with "：".
        Assert.Equal(["size", "hero", "details", "model_info", "gallery"], recipe.Sections.Select(section => section.Kind));
        Assert.Equal(["胸围"], recipe.Sections[0].SizeRows.Single().Measurements.Keys);
        Assert.Equal(["img2"], recipe.Sections[2].ImageIds);
        Assert.Equal(["身高：172cm"], recipe.Sections[3].Lines);
        // The template directory and the scope root are passed so the renderer can reach the
        // portrait file. The fifth of six slices is pink at (375, 500), which is the portrait
        // drawn as model info.
        var rendered = await new DetailProductionRenderer().RenderAsync(recipe, images.ToDictionary(image => image.ImageId, image => image.ForLayout()), null,
            pack, CancellationToken.None, null, template.TemplateDirectory, PrivateDetailTemplateStore.RootFor(scope));
        Assert.Equal(6, rendered.Slices.Count);
        using var modelInfo = SKBitmap.Decode(rendered.Slices[4]);
        Assert.Equal(SKColors.Pink, modelInfo.GetPixel(375, 500));
        PrivateDetailTemplateStore.Delete(template);
    }
}
