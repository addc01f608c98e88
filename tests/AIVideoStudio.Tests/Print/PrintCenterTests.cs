using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.App.Pages;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Tests.Account;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.Print;

public class PrintCenterTests
{
    private static readonly HttpClient Http = new();

    private static string Png(int width, int height, SKRectI opaque)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.Transparent);
        using (var canvas = new SKCanvas(bitmap)) canvas.DrawRect(opaque, new SKPaint { Color = SKColors.Black });
        var path = Path.Combine(Path.GetTempPath(), "print-tests-" + Guid.NewGuid().ToString("N") + ".png");
        using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    /// <summary>A front photo of 1200×1600 px, calibrated against L (length 70 cm, chest 50 cm) at 12 px/cm both ways.</summary>
    private static LPrintCalibrationState Calibrated(string fileId)
    {
        var state = new LPrintCalibrationState(1200, 1600, 70, 50);
        state.Load(new JsonObject { ["file_id"] = fileId });
        state.Initialize();
        state.MeasureChest(300, 500, 900, 500);
        state.MeasureLength(600, 200, 600, 1040);
        state.Change(value => value with { CenterX = 600, NeckY = 200, Left = 360, Top = 300, Right = 840, Bottom = 1100 }, true);
        state.SetImageConfirmed(true);
        state.Confirm();
        return state;
    }

    [Fact]
    public async Task ACalibratedPlacementComesBackInItsProductionPackage()
    {
        await using var standIn = await StandIn.StartAsync();
        var signIn = await AccountTests.RegisterAsync(standIn, "printer@example.com");
        var client = new CloudPrintCenterClient(Http, standIn.BaseUrl, signIn.Token);
        var photo = await client.UploadAsync(Png(1200, 1600, new SKRectI(0, 0, 1200, 1600)), CancellationToken.None);
        var state = Calibrated(photo.GetProperty("id").GetString()!);
        var value = state.Value;
        var front = new JsonObject
        {
            ["file_id"] = state.AssetHash, ["source_file_id"] = state.AssetHash, ["center_x"] = value.CenterX, ["neck_y"] = value.NeckY,
            ["printable_box"] = new JsonArray(value.Left, value.Top, value.Right, value.Bottom), ["px_per_cm_x"] = state.PixelsPerCm,
            ["px_per_cm_y"] = state.PixelsPerCmY, ["approved"] = value.Approved, ["calibration_version"] = 3, ["reference_size"] = "L",
        };
        var blank = await client.SendAsync("blanks/l-size", HttpMethod.Post, new JsonObject
        {
            ["name"] = "重磅短袖", ["code"] = "T-01", ["variants"] = new JsonArray(new JsonObject { ["color"] = "黑色", ["front"] = front }),
        }, CancellationToken.None);
        Assert.Empty(PrintLayoutRules.CheckL(blank.GetProperty("payload"), ["黑色"], ["front"]));
        Assert.Equal("缺少底图", PrintLayoutRules.CheckL(blank.GetProperty("payload"), ["黑色"], ["back"]).Single().Reason);

        var artwork = await client.UploadAsync(Png(400, 300, new SKRectI(100, 50, 300, 150)), CancellationToken.None);
        var design = await client.SendAsync("designs", HttpMethod.Post, new { name = "logo", source_file_id = artwork.GetProperty("id").GetString() }, CancellationToken.None);
        // 30 cm wide and 15 cm high at 8 cm below the neck would start above the printable box, so it is moved down to its top edge.
        var fit = PrintLayoutRules.FitAxes(30, 8, 0, 0.5, state.PixelsPerCm, state.PixelsPerCmY, value.CenterX, value.NeckY,
            new PrintPlacement.Bounds(value.Left, value.Top, value.Right, value.Bottom));
        Assert.Equal(new PrintLayoutRules.Fit(30, 8.33, 0), fit);
        var style = await client.SendAsync("styles/l-size", HttpMethod.Post, new
        {
            name = "黑色印花短袖", code = "P-01", blank_id = blank.GetProperty("id").GetString(), blank_revision = 1, selected_colors = new[] { "黑色" },
            faces = new { front = new { design_id = design.GetProperty("id").GetString(), width_cm = fit.Width, offset_cm = fit.Offset, center_x_cm = fit.Center, process = "dark" } },
        }, CancellationToken.None);

        var package = await client.ProductionPackageAsync(style.GetProperty("id").GetString()!, CancellationToken.None);
        using var zip = new ZipArchive(new MemoryStream(package));
        var parameters = JsonNode.Parse(zip.GetEntry("parameters.json")!.Open())!["faces"]![0]!;
        Assert.Equal((30.0, 8.33, 15.0, 300.0), ((double)parameters["width_cm"]!, (double)parameters["offset_cm"]!, (double)parameters["height_cm"]!, (double)parameters["dpi"]!));
        Assert.Equal((3543, 1772), ((int)parameters["output_width_px"]!, (int)parameters["output_height_px"]!));
        Assert.Equal((420.0, 300.0, 360.0), ((double)parameters["placements"]![0]!["left_px"]!, (double)parameters["placements"]![0]!["top_px"]!, (double)parameters["placements"]![0]!["width_px"]!));
        using (var png = zip.GetEntry("front.png")!.Open())
        using (var copy = new MemoryStream())
        {
            png.CopyTo(copy);
            Assert.Equal(3543, SKBitmap.Decode(copy.ToArray()).Width);
        }
        var missing = await Assert.ThrowsAsync<CloudPrintRequestException>(() => client.ProductionPackageAsync("style-404", CancellationToken.None));
        Assert.Equal(404, missing.StatusCode);
    }

    [Fact]
    public void ACalibrationIsApprovedOnlyWhenCompleteAndEditsWithdrawIt()
    {
        var state = new LPrintCalibrationState(1200, 1600, 70, 50);
        state.SetImageConfirmed(true);
        Assert.Equal("请绘制胸宽尺线。", Assert.Throws<InvalidOperationException>(state.Confirm).Message);

        state = Calibrated("file-1");
        Assert.True(state.Value.Approved);
        state.Change(value => value with { Left = value.Left - 20 }, true);
        Assert.False(state.Value.Approved);
        state.Undo();
        Assert.True(state.Value.Approved);
        state.SetDimensions(72, 50);
        Assert.False(state.Value.Approved);
    }

    [Fact]
    public void APrintIsMovedAndResizedOnlyWithinThePrintableArea()
    {
        var bounds = new PrintPlacement.Bounds(100, 100, 500, 600);
        Assert.Equal(new PrintPlacement.Rect(300, 100, 200, 100), PrintPlacement.Move(new(200, 150, 200, 100), 400, -400, bounds));
        Assert.Equal(new PrintPlacement.Rect(200, 150, 300, 150), PrintPlacement.Resize(new(200, 150, 200, 100), 900, bounds));
    }
}
