/*
 * Checks supplier import from the folder scan to the cloud: grouping files into styles by style
 * number, analysing a style with phased progress and a save callback, journaling the plan as JSON,
 * importing an analysed style into a group with each picture as its kind, and the policy that
 * decides where each file goes and whether it is analysed.
 */
using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Catalog;

public sealed class SupplierImportTests : CatalogTestSite
{
    [Fact]
    public async Task AScannedFolderIsGroupedIntoStylesAndClassifiedWithProgress()
    {
        // A100 has a front at its root, a back in a subfolder and a text file; C300 and B200 sit
        // loose at the root, and there is a PDF.
        File("A100/A100_正面.png");
        File("A100/细节/A100_背面.jpg");
        File("A100/说明.txt");
        File("C300_1.png");
        File("C300 尺码.png");
        File("B200_1.png");
        File("报价.pdf");
        var scans = new List<SupplierImportScanProgress>();

        var plan = SupplierImportPlan.ScanLight(Folder, scans.Add, None);

        // Three styles are found. The text file and the PDF aren't counted, which leaves five
        // pictures in total.
        Assert.Equal(["A100", "B200", "C300"], plan.Styles.Select(s => s.StyleNo).Order());
        Assert.Equal(5, plan.Total);
        // A100's back is picked up from its subfolder.
        Assert.Equal(["A100_正面.png", "A100_背面.jpg"], plan.Styles.Single(s => s.StyleNo == "A100").Images.Select(i => i.FileName));
        // The scan's last progress report counts all seven files, the ones it skips included.
        Assert.Equal(7, scans.Last().Files);
        // Nothing is classified yet, so every selected file waits for a person.
        Assert.Equal(new SupplierImportPolicy.Counts(0, 0, 5), SupplierImportPolicy.Summarize(plan.Styles));

        var style = plan.Styles.Single(s => s.StyleNo == "C300");
        var steps = new List<SupplierImportProgress>();
        var saved = 0;
        // The progress of C300's two pictures is collected, and the save callback counts how often
        // the plan would be saved.
        await SupplierImportRunner.AnalyzeWithProgressAsync(Client, style, steps.Add, () => saved++, None, 1, 1, false);

        // Each of the two pictures is compressed in turn, then upload, classification and
        // validation follow once each, ending in Completed.
        Assert.Equal([SupplierImportProgressPhase.Compressing, SupplierImportProgressPhase.Compressing, SupplierImportProgressPhase.Uploading,
            SupplierImportProgressPhase.Classifying, SupplierImportProgressPhase.Validating, SupplierImportProgressPhase.Completed], steps.Select(p => p.Phase));
        // Every step reports style 1 of 1 and two pictures in total.
        Assert.All(steps, p => Assert.Equal((1, 1, 2), (p.StyleIndex, p.StyleCount, p.Total)));
        Assert.True(style.Analyzed);
        Assert.Equal(1, saved);
        var chart = style.Images.Single(i => i.FileName == "C300 尺码.png");
        // The size chart is classified as SIZE_CHART, and its id becomes the style's size chart
        // id.
        Assert.Equal(("SIZE_CHART", chart.Id), (chart.Kind, style.SizeChartId));
        var front = style.Images.Single(i => i.FileName == "C300_1.png");
        Assert.Equal(("PRODUCT_SOURCE", "FRONT"), (front.Kind, front.View));
        // Both pictures go to the cloud list and none stays local.
        Assert.Equal("上传清单 2 张 · 本地保留 0 张", SupplierImportPolicy.FormatSummary(SupplierImportPolicy.Summarize([style])));

        // The plan is journaled as JSON and read back as it was.
        var copy = JsonSerializer.Deserialize<SupplierImportPlan>(JsonSerializer.Serialize(plan))!;
        Assert.Equal(style.SizeChartId, copy.Styles.Single(s => s.StyleNo == "C300").SizeChartId);
    }

    [Fact]
    public async Task AnAnalysedStyleIsImportedIntoItsGroupWithEachPictureAsItsKindAndReview()
    {
        File("D400/D400_正面_白色.png");
        File("D400/D400_尺码.png");
        (await AIVideoStudio.App.Services.HttpClient.PostAsJsonAsync(StandIn.BaseUrl + "api/test/balance", new { email = "owner@example.com", balanceCent = 10000 })).EnsureSuccessStatusCode();
        // The only style in the folder is D400, with a front and a size chart.
        var style = Assert.Single(SupplierImportPlan.ScanLight(Folder, null, None).Styles);
        await SupplierImportRunner.AnalyzeWithProgressAsync(Client, style, _ => { }, () => { }, None, 1, 1, false);
        var group = (await Client.CreateGroupAsync("秋季", None)).GetProperty("group_id").GetString()!;
        var saves = 0;

        await SupplierImportRunner.ImportAsync(Client, style, null, group, () => saves++, None);

        // The import saves the plan four times.
        Assert.Equal((true, 4), (style.Completed, saves));
        Assert.Equal(group, (await Client.GetAsync("garments/" + style.ProductId, None)).GetProperty("group_id").GetString());
        var records = await Client.ListAsync($"garments/{style.ProductId}/records", None);
        // Array values are joined with "/", so a colour list reads as one string.
        static string Payload(JsonElement record, string name) => record.GetProperty("payload").GetProperty(name) is var value
            && value.ValueKind == JsonValueKind.Array ? string.Join("/", value.EnumerateArray()) : value.ToString();
        // The size chart has no known view and no colour. The front keeps its view and the colour
        // 白色.
        Assert.Equal([("SIZE_CHART", "UNKNOWN", ""), ("PRODUCT_SOURCE", "FRONT", "白色")],
            records.Select(r => (Payload(r, "asset_type"), Payload(r, "source_view"), Payload(r, "source_color_names"))));
    }

    [Fact]
    public void FilesGoWhereTheirKindAndChoiceSayAndOnlyAnalysableOnesAreAnalysed()
    {
        // PRODUCT_SOURCE goes to the cloud and is analysed, LOCAL_OUTPUT stays local and isn't
        // analysed, and OTHER waits for review. Setting StorageDisposition to CLOUD sends it to
        // the cloud, and unticking the image makes it SKIP whatever else is set.
        var image = new SupplierImportImage { Path = "a.png", Kind = "PRODUCT_SOURCE", View = "FRONT" };
        Assert.Equal(("CLOUD", true), (SupplierImportPolicy.Destination(image), SupplierImportPolicy.IsAnalyzable(image)));
        image.Kind = "LOCAL_OUTPUT";
        Assert.Equal(("LOCAL", false), (SupplierImportPolicy.Destination(image), SupplierImportPolicy.IsAnalyzable(image)));
        image.Kind = "OTHER";
        Assert.Equal("REVIEW", SupplierImportPolicy.Destination(image));
        image.StorageDisposition = "CLOUD";
        Assert.Equal("CLOUD", SupplierImportPolicy.Destination(image));
        image.Selected = false;
        Assert.Equal("SKIP", SupplierImportPolicy.Destination(image));
    }
}
