using System.IO.Compression;
using System.Net.Http.Json;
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

    /// <summary>
    /// Writes a PNG that is transparent except for one opaque rectangle, under a unique name in the
    /// system temp folder, and returns its path; callers use the rectangle as the artwork's visible
    /// shape or as the garment's outline.
    /// </summary>
    internal static string Png(int width, int height, SKRectI opaque, SKColor? color = null)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.Transparent);
        using (var canvas = new SKCanvas(bitmap)) canvas.DrawRect(opaque, new SKPaint { Color = color ?? SKColors.Black });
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
        // A 600 px chest ruler against 50 cm gives 12 px/cm across.
        state.MeasureChest(300, 500, 900, 500);
        // An 840 px length ruler against 70 cm gives 12 px/cm down.
        state.MeasureLength(600, 200, 600, 1040);
        // Sets the printable box to 360..840 across and 300..1100 down, 100 px below the neck at y
        // 200; that gap later decides the fitted offset.
        state.Change(value => value with { CenterX = 600, NeckY = 200, Left = 360, Top = 300, Right = 840, Bottom = 1100 }, true);
        state.SetImageConfirmed(true);
        // Confirm needs the rulers drawn first; without the chest ruler it throws, as the approval
        // test shows.
        state.Confirm();
        return state;
    }

    /// <summary>A blank in one colour (黑色) whose front photo, black all over, is calibrated as <see cref="Calibrated"/> says.</summary>
    private static async Task<(JsonElement Blank, LPrintCalibrationState State)> BlankAsync(CloudPrintCenterClient client)
    {
        var photo = await client.UploadAsync(Png(1200, 1600, new SKRectI(0, 0, 1200, 1600)), CancellationToken.None);
        var state = Calibrated(photo.GetProperty("id").GetString()!);
        var value = state.Value;
        // The front face carries the calibration as plain numbers the server keeps: centre, neck,
        // printable box, both scales and the approval flag.
        var front = new JsonObject
        {
            ["file_id"] = state.AssetHash, ["source_file_id"] = state.AssetHash, ["center_x"] = value.CenterX, ["neck_y"] = value.NeckY,
            ["printable_box"] = new JsonArray(value.Left, value.Top, value.Right, value.Bottom), ["px_per_cm_x"] = state.PixelsPerCm,
            ["px_per_cm_y"] = state.PixelsPerCmY, ["approved"] = value.Approved, ["calibration_version"] = 3, ["reference_size"] = "L",
        };
        // The service returns the blank with its id and payload, and the calibration state is
        // returned as well so tests can reuse its box and scales.
        return (await client.SendAsync("blanks/l-size", HttpMethod.Post, new JsonObject
        {
            ["name"] = "重磅短袖", ["code"] = "T-01", ["target_scope"] = "UPPER", ["variants"] = new JsonArray(new JsonObject { ["color"] = "黑色", ["front"] = front }),
        }, CancellationToken.None), state);
    }

    /// <summary>A style saved as SaveCurrentStyle saves it: the print file 30 cm wide on a new blank's front, 8.33 cm below the neck (as fitted below).</summary>
    internal static async Task<JsonElement> StyleAsync(CloudPrintCenterClient client, string printFileId)
    {
        // Each call creates a fresh blank, so every style gets its own blank at revision 1.
        var (blank, _) = await BlankAsync(client);
        // The print file becomes a design first, and the style then points at that design on its
        // front face.
        var design = await client.SendAsync("designs", HttpMethod.Post, new { name = "logo", source_file_id = printFileId }, CancellationToken.None);
        return await client.SendAsync("styles/l-size", HttpMethod.Post, new
        {
            name = "黑色印花短袖", code = "P-01", blank_id = blank.GetProperty("id").GetString(), blank_revision = 1, selected_colors = new[] { "黑色" },
            faces = new { front = new { design_id = design.GetProperty("id").GetString(), width_cm = 30, offset_cm = 8.33, center_x_cm = 0, process = "dark" } },
        }, CancellationToken.None);
    }

    [Fact]
    public async Task ACalibratedPlacementComesBackInItsProductionPackage()
    {
        await using var standIn = await StandIn.StartAsync();
        var signIn = await AccountTests.RegisterAsync(standIn, "printer@example.com");
        var client = new CloudPrintCenterClient(Http, standIn.BaseUrl, signIn.Token);
        var (blank, state) = await BlankAsync(client);
        var value = state.Value;
        // The front face has its photo and calibration, so checking black on the front reports
        // nothing.
        Assert.Empty(PrintLayoutRules.CheckL(blank.GetProperty("payload"), ["黑色"], ["front"]));
        // No back face was sent, so checking the back gives a single issue for the missing base
        // image.
        Assert.Equal("缺少底图", PrintLayoutRules.CheckL(blank.GetProperty("payload"), ["黑色"], ["back"]).Single().Reason);

        // 30 cm wide and 15 cm high at 8 cm below the neck would start above the printable box, so it is moved down to its top edge.
        var fit = PrintLayoutRules.FitAxes(30, 8, 0, 0.5, state.PixelsPerCm, state.PixelsPerCmY, value.CenterX, value.NeckY,
            new PrintPlacement.Bounds(value.Left, value.Top, value.Right, value.Bottom));
        // At 12 px/cm, 8 cm below the neck at y 200 is y 296, above the box top at 300; moving
        // down to 300 makes the offset 100/12 ≈ 8.33 cm, while the width and centre stay the same.
        Assert.Equal(new PrintLayoutRules.Fit(30, 8.33, 0), fit);
        var artwork = await client.UploadAsync(Png(400, 300, new SKRectI(100, 50, 300, 150)), CancellationToken.None);
        var style = await StyleAsync(client, artwork.GetProperty("id").GetString()!);

        var package = await client.ProductionPackageAsync(style.GetProperty("id").GetString()!, CancellationToken.None);
        using var zip = new ZipArchive(new MemoryStream(package));
        var parameters = JsonNode.Parse(zip.GetEntry("parameters.json")!.Open())!["faces"]![0]!;
        // A height of 15 cm matches the artwork's 200×100 opaque part; its full 400×300 canvas
        // would give 22.5 cm.
        Assert.Equal((30.0, 8.33, 15.0, 300.0), ((double)parameters["width_cm"]!, (double)parameters["offset_cm"]!, (double)parameters["height_cm"]!, (double)parameters["dpi"]!));
        // At 300 dpi, 30 cm is 30/2.54×300 ≈ 3543.3 px and 15 cm ≈ 1771.7 px, which become 3543
        // and 1772.
        Assert.Equal((3543, 1772), ((int)parameters["output_width_px"]!, (int)parameters["output_height_px"]!));
        // On the 12 px/cm photo the print starts 15 cm (180 px) left of centre 600, at 420, lies
        // 100 px below the neck at 300, and spans 30 × 12 = 360 px.
        Assert.Equal((420.0, 300.0, 360.0), ((double)parameters["placements"]![0]!["left_px"]!, (double)parameters["placements"]![0]!["top_px"]!, (double)parameters["placements"]![0]!["width_px"]!));
        using (var png = zip.GetEntry("front.png")!.Open())
        using (var copy = new MemoryStream())
        {
            png.CopyTo(copy);
            // The front image in the package is rendered at the output width.
            Assert.Equal(3543, SKBitmap.Decode(copy.ToArray()).Width);
        }
        // An unknown style id surfaces as a CloudPrintRequestException that carries the HTTP
        // status.
        var missing = await Assert.ThrowsAsync<CloudPrintRequestException>(() => client.ProductionPackageAsync("style-404", CancellationToken.None));
        Assert.Equal(404, missing.StatusCode);
    }

    /// <summary>Every print card loads its image as LoadThumbAsync does: the print service's thumbnail at the decode width.</summary>
    [Fact]
    public async Task APrintFileShowsAsAThumbnailAtTheDecodeWidth()
    {
        await using var standIn = await StandIn.StartAsync();
        var client = new CloudPrintCenterClient(Http, standIn.BaseUrl, (await AccountTests.RegisterAsync(standIn, "thumbs@example.com")).Token);
        var file = (await client.UploadAsync(Png(1200, 1600, new SKRectI(0, 0, 1200, 1600)), CancellationToken.None)).GetProperty("id").GetString()!;
        using var thumbnail = SKBitmap.Decode(await client.ThumbnailAsync(file, 400, CancellationToken.None));
        // Scaling 1200×1600 to width 400 keeps the aspect ratio: 1600×400/1200 ≈ 533.3, so the
        // height is 533.
        Assert.Equal((400, 533), (thumbnail.Width, thumbnail.Height));
    }

    /// <summary>AI 识别 as the calibration dialog's DetectAsync runs it: bank, profile and detection, drawn into the face's state.</summary>
    [Fact]
    public async Task AiDetectionDraftsTheGarmentsRulersAndPrintableBoxOncePaid()
    {
        await using var standIn = await StandIn.StartAsync();
        var client = new CloudPrintCenterClient(Http, standIn.BaseUrl, (await AccountTests.RegisterAsync(standIn, "detect@example.com")).Token);
        var (blank, _) = await BlankAsync(client);
        var file = (await client.UploadAsync(Png(1200, 1600, new SKRectI(300, 200, 900, 1400), SKColors.Red), CancellationToken.None)).GetProperty("id").GetString()!;
        // The preset is looked up in the loaded banks by the blank's front file id.
        var preset = PrintAiCore.PresetFor(await PrintAiCore.LoadBanksAsync(client, CancellationToken.None), blank.GetProperty("payload").GetProperty("variants")[0].GetProperty("front").GetProperty("file_id").GetString()!);
        var profile = await PrintAiCore.LoadProfileAsync(client, preset, CancellationToken.None);
        // The profile loaded for this preset is UPPER, the same scope the blank was created with.
        Assert.Equal("UPPER", profile!.Id);
        // Wrapped in a local function so the same detection can be tried before and after funding.
        Task<PrintAiResult> Detect() => PrintAiCore.DetectAsync(client, file, "L", preset, profile, CancellationToken.None);

        // The new account has no balance yet, so detection is refused with 402 and nothing is
        // drafted.
        Assert.Equal(402, (await Assert.ThrowsAsync<CloudPrintRequestException>(Detect)).StatusCode);
        (await Http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "detect@example.com", balanceCent = 100 })).EnsureSuccessStatusCode();
        var state = new LPrintCalibrationState(1200, 1600, 70, 50);
        // The detected candidate is loaded the same way a saved face is, then anchored before its
        // values are read.
        state.Load(JsonObject.Create((await Detect()).CandidateJson!.Value)!);
        state.EnsureAnchored();
        // These follow the red area's pixel columns 300..899 and rows 200..1399: centre
        // (300+899)/2 = 599.5, chest 899−300 = 599, length 1399−200 = 1199, neck at its top row.
        Assert.Equal((599.5, 200.0, 599.0, 1199.0), (state.Value.CenterX, state.Value.NeckY, state.ChestReference.Length, state.LengthReference.Length));
        // Rounded to two places because the drafted printable box is fractional.
        Assert.Equal([431.78, 343.88, 767.22, 1039.3], new[] { state.Value.Left, state.Value.Top, state.Value.Right, state.Value.Bottom }.Select(x => Math.Round(x, 2)));
    }

    /// <summary>AI 抠图 as the calibration dialog's SegmentAsync runs it: the mask over the anchored box, scaled to the photo.</summary>
    [Fact]
    public async Task AiCutOutMasksTheAnchoredBoxAtThePhotosSize()
    {
        await using var standIn = await StandIn.StartAsync();
        var client = new CloudPrintCenterClient(Http, standIn.BaseUrl, (await AccountTests.RegisterAsync(standIn, "segment@example.com")).Token);
        (await Http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "segment@example.com", balanceCent = 100 })).EnsureSuccessStatusCode();
        // The account is funded first. The anchors come from the photo size and a box around its
        // middle; the point (600, 800) lies inside that box and (100, 100) outside it.
        var response = await PrintPhotoCore.SegmentAsync(client, PrintPhotoCore.DecodeAnchors(1200, 1600, 300, 400, 900, 1200), "portrait", CancellationToken.None);
        // The mask arrives as base64 in the response and is then scaled to the photo's 1200×1600
        // size.
        var png = await PrintAiCore.FixedMaskPngAsync(client, 1200, 1600, PrintPhotoCore.Decode(response.Root.GetProperty("mask_png_base64").GetString()!), CancellationToken.None);
        using var mask = SKBitmap.Decode(png);
        // Fully opaque inside the anchored box and fully transparent outside it.
        Assert.Equal((1200, 1600, (byte)255, (byte)0), (mask.Width, mask.Height, mask.GetPixel(600, 800).Alpha, mask.GetPixel(100, 100).Alpha));
    }

    /// <summary>A saved style's 款式效果: its print drawn on each chosen colour's photo where the calibration places it.</summary>
    [Fact]
    public async Task ASavedStyleIsPreviewedOnEachColoursPhoto()
    {
        await using var standIn = await StandIn.StartAsync();
        var client = new CloudPrintCenterClient(Http, standIn.BaseUrl, (await AccountTests.RegisterAsync(standIn, "previews@example.com")).Token);
        var art = (await client.UploadAsync(Png(400, 400, new SKRectI(100, 100, 300, 300), SKColors.Red), CancellationToken.None)).GetProperty("id").GetString()!;
        var payload = (await StyleAsync(client, art)).GetProperty("payload");
        // The style keeps a snapshot of its design that still points at the uploaded art file.
        Assert.Equal(art, payload.GetProperty("design_snapshot").GetProperty("file_id").GetString());
        // One colour and one face were chosen, so exactly one preview exists.
        var preview = Assert.Single(payload.GetProperty("previews").EnumerateArray());
        Assert.Equal(("黑色", "front"), (preview.GetProperty("color").GetString(), preview.GetProperty("side").GetString()));
        // 30 cm at 12 px/cm from x 420, 8.33 cm below the neck at y 200: red over 420..780 × 300..660, the black photo around it.
        using var shot = SKBitmap.Decode(await client.FileAsync(preview.GetProperty("file_id").GetString()!, CancellationToken.None));
        // Only the art's opaque 200×200 square is drawn, so the 30 cm print is also 30 cm high;
        // (600, 480) lies inside it and (600, 700) below it.
        Assert.Equal((SKColors.Red, SKColors.Black), (shot.GetPixel(600, 480), shot.GetPixel(600, 700)));
    }

    /// <summary>确认并继续, then 确认存入商品中心 into a new group: the style becomes a product of the garment library with its previews.</summary>
    [Fact]
    public async Task AConfirmedStyleIsExportedAsAGarmentLibraryProduct()
    {
        await using var standIn = await StandIn.StartAsync();
        var token = (await AccountTests.RegisterAsync(standIn, "export@example.com")).Token;
        var client = new CloudPrintCenterClient(Http, standIn.BaseUrl, token);
        var garments = new CloudGarmentClient(Http, standIn.BaseUrl, token);
        var art = (await client.UploadAsync(Png(400, 400, new SKRectI(100, 100, 300, 300), SKColors.Red), CancellationToken.None)).GetProperty("id").GetString()!;
        var style = (await StyleAsync(client, art)).GetProperty("id").GetString();
        // Exports the style into the given garment-library group under a product name.
        Task<JsonElement> Export(string group) => client.SendAsync($"styles/{style}/catalog-export", HttpMethod.Post, new { name = "红标短袖", group_id = group }, CancellationToken.None);
        var group = (await garments.CreateGroupAsync("印花新款", CancellationToken.None)).GetProperty("group_id").GetString()!;

        // Exporting before the style is confirmed is rejected with 409.
        Assert.Equal(409, (await Assert.ThrowsAsync<CloudPrintRequestException>(() => Export(group))).StatusCode);
        await client.SendAsync($"styles/{style}/confirm", HttpMethod.Post, new { }, CancellationToken.None);
        Assert.Equal("红标短袖", (await Export(group)).GetProperty("name").GetString());
        var product = Assert.Single(await garments.ListAsync("garments", CancellationToken.None));
        // The product lands in the chosen group and takes the UPPER scope from the style's blank.
        Assert.Equal((group, "UPPER"), (product.GetProperty("group_id").GetString(), product.GetProperty("target_scope").GetString()));
        Assert.NotEmpty(await garments.DownloadThumbnailAsync(product.GetProperty("garment_id").GetString()!));
    }

    /// <summary>开发款式's 移入回收站, then 恢复款式 (RestoreOrOpenStyleAsync): the style leaves the recycle bin as a draft.</summary>
    [Fact]
    public async Task ATrashedStyleIsRestoredAsADraft()
    {
        await using var standIn = await StandIn.StartAsync();
        var client = new CloudPrintCenterClient(Http, standIn.BaseUrl, (await AccountTests.RegisterAsync(standIn, "restore@example.com")).Token);
        var art = (await client.UploadAsync(Png(400, 400, new SKRectI(100, 100, 300, 300)), CancellationToken.None)).GetProperty("id").GetString()!;
        var style = (await StyleAsync(client, art)).GetProperty("id").GetString();
        // include_trashed=true keeps trashed styles in the list, so the status can be read both
        // before and after the restore.
        async Task<string?> Status() => (await client.SendAsync("styles?include_trashed=true", HttpMethod.Get, null, CancellationToken.None))
            .GetProperty("items").EnumerateArray().Single(row => row.GetProperty("id").GetString() == style).GetProperty("status").GetString();

        await client.SendAsync("styles/" + style + "/trash", HttpMethod.Post, null, CancellationToken.None);
        Assert.Equal("trashed", await Status());
        await client.SendAsync("styles/" + style + "/restore", HttpMethod.Post, null, CancellationToken.None);
        Assert.Equal("draft", await Status());
    }

    [Fact]
    public void ACalibrationIsApprovedOnlyWhenCompleteAndEditsWithdrawIt()
    {
        var state = new LPrintCalibrationState(1200, 1600, 70, 50);
        state.SetImageConfirmed(true);
        // With the image confirmed but no rulers drawn, Confirm throws, and the problem it reports
        // is the missing chest-width ruler.
        Assert.Equal("请绘制胸宽尺线。", Assert.Throws<InvalidOperationException>(state.Confirm).Message);

        state = Calibrated("file-1");
        Assert.True(state.Value.Approved);
        // Moving the left edge by 20 px clears the approval.
        state.Change(value => value with { Left = value.Left - 20 }, true);
        Assert.False(state.Value.Approved);
        // Undo brings back the approved value.
        state.Undo();
        Assert.True(state.Value.Approved);
        // Changing the reference length to 72 cm also clears the approval, since the rulers were
        // measured against 70 cm.
        state.SetDimensions(72, 50);
        Assert.False(state.Value.Approved);
    }

    [Fact]
    public void APrintIsMovedAndResizedOnlyWithinThePrintableArea()
    {
        var bounds = new PrintPlacement.Bounds(100, 100, 500, 600);
        // Rects are x, y, width, height. Moving by (400, −400) would put x at 600 and y at −250,
        // so the rect is clamped until its right edge meets 500 and its top meets 100.
        Assert.Equal(new PrintPlacement.Rect(300, 100, 200, 100), PrintPlacement.Move(new(200, 150, 200, 100), 400, -400, bounds));
        // A requested width of 900 from x 200 is limited to 300, the room left before 500, and the
        // height keeps the 2:1 ratio at 150.
        Assert.Equal(new PrintPlacement.Rect(200, 150, 300, 150), PrintPlacement.Resize(new(200, 150, 200, 100), 900, bounds));
    }
}
