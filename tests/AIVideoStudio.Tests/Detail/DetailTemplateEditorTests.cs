using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Detail;

/// <summary>The detail page's template editor: an imported pack is renamed and rebranded, then deleted.</summary>
public class DetailTemplateEditorTests
{
    [Fact]
    public void EditedTemplateIsListedUnderItsNewNameAndDeleteRemovesIt()
    {
        var scope = "editor-" + Guid.NewGuid().ToString("N");
        var pack = Path.Combine(Path.GetTempPath(), "detail-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(pack);
        Pictures.Png(pack, "header.png", SKColors.Gray);
        PrivateDetailTemplateStore.ImportPack(scope, "a@b.c", pack, "hu-original-v1", "Pack", "");

        var listed = Assert.Single(PrivateDetailTemplateStore.List(scope, "a@b.c"));
        PrivateDetailTemplateStore.Save(listed with { Name = "春季款", Brand = "YEP" });
        var edited = Assert.Single(PrivateDetailTemplateStore.List(scope, "a@b.c"));
        Assert.Equal(("春季款", "YEP", listed.Id), (edited.Name, edited.Brand, edited.Id));
        Assert.True(File.Exists(Path.Combine(edited.TemplateDirectory!, "header.png")));

        PrivateDetailTemplateStore.Delete(edited);
        Assert.Empty(PrivateDetailTemplateStore.List(scope, "a@b.c"));
    }
}
