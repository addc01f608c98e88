/*
 * Covers the print artwork side of the print center page. It decides which designs are usable and
 * how their names are shown. It moves designs into and out of the recycle bin, and when trashing
 * it prunes every local draft, face and undo/redo entry that still points at the trashed ids. It
 * hooks environment-gated QA probes that talk to an external harness through files in an output
 * folder. It also builds the read-only confirmation screen for a saved style. ChangeDesignTrash
 * calls the backend, then ForgetTrashedDesigns, then Reload, in that order.
 */
using System.Text.Json;
using AIVideoStudio.App.Platform;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
namespace AIVideoStudio.App.Pages;
public sealed partial class PrintCenterPage
{
    /// <summary>
    /// A design counts only when it is a JSON object with a non-empty id and a status of exactly
    /// "active"; an undefined element or any other status fails.
    /// </summary>
    static bool UsableDesign(JsonElement design) =>
        design.ValueKind == JsonValueKind.Object && S(design, "id").Length > 0 && S(design, "status") == "active";
    /// <summary>
    /// A name that is empty after trimming falls back to a fixed placeholder, so callers never get
    /// an empty string.
    /// </summary>
    static string DesignName(JsonElement design)
    {
        string name = S(P(design), "name").Trim();
        return name.Length != 0 ? name : "未命名印花";
    }
    static string ShortDesignName(JsonElement design)
    {
        string name = DesignName(design);
        // Names longer than 30 characters keep their first 29 plus an ellipsis, so the result is
        // at most 30 characters; a 40-character name becomes 29 characters plus "…".
        return name.Length > 30 ? name.Substring(0, 29) + "…" : name;
    }
    /// <summary>
    /// Ids are matched ordinally, so ids that differ only in case are not pruned. Only clearing the
    /// current design or a face draft sets changed; removing rows from the cached list alone raises
    /// no notice.
    /// </summary>
    void ForgetTrashedDesigns(IEnumerable<string> values)
    {
        var ids = values.ToHashSet(StringComparer.Ordinal);
        bool changed = false;
        if (ids.Contains(S(_design, "id"))) { _design = default; changed = true; }
        // The keys are copied to an array first because removing entries while the dictionary is
        // still being enumerated would throw.
        foreach (string key in _faces.Where(x => ids.Contains(S(x.Value.Design, "id"))).Select(x => x.Key).ToArray())
        { _faces.Remove(key); changed = true; }
        _designs.RemoveAll(x => ids.Contains(S(x, "id")));
        // The checkpoints are the Same recovery path; pruning only one side could restore a dead id.
        if (_editUndo.Concat(_editRedo).Any(x => ids.Contains(S(x.Design, "id")) || x.Faces.Values.Any(f => ids.Contains(S(f.Design, "id")))))
            { _editUndo.Clear(); _editRedo.Clear(); }
        // When the selection was affected, both counters are bumped and the style is cleared
        // except on the confirm and export screens. The user is then told to pick artwork again.
        if (changed)
        {
            // A saved style is a frozen design snapshot. Reviewing or exporting it must
            // never be interrupted merely because the selected artwork entered recovery.
            _editVersion++; _workbenchEpoch++;
            if (_screen is not ("confirm" or "export")) _style = default;
            _notice.Message = "所用印花已移入回收站，本次编辑请重新选图；已保存款式保持不变。";
            _notice.Severity = InfoBarSeverity.Informational; _notice.IsOpen = true;
        }
    }
    /// <summary>
    /// Ids are deduplicated before the 1 to 100 check, so 150 ids with 60 distinct values pass. The
    /// method returns the items from the backend response, not the reloaded list.
    /// </summary>
    async Task<JsonElement[]> ChangeDesignTrash(IEnumerable<string> ids, bool restore)
    {
        if (!_canDesignTrash) throw new InvalidOperationException("当前后台尚未启用印花回收站，请更新配套后台后使用。");
        string[] chosen = ids.Distinct(StringComparer.Ordinal).ToArray();
        if (chosen.Length is < 1 or > 100) throw new InvalidOperationException("每次请选择1至100个印花。");
        // The endpoints return the authoritative post-mutation rows.
        JsonElement changed = await Api(restore ? "designs/restore" : "designs/trash",
            new { ids = chosen });
        JsonElement[] items = A(changed, "items");
        // Only trashing prunes local state; a restore adds nothing back locally and relies on the
        // Reload that follows.
        if (!restore) ForgetTrashedDesigns(chosen);
        await Reload();
        return items;
    }
    /// <summary>
    /// Does nothing unless the design-trash QA flag is set. Without the confirm flag it just
    /// captures the plain dialog. With it, the probe also needs an output folder, a data root, and
    /// an endpoint whose host is exactly 127.0.0.1.
    /// </summary>
    void CaptureDesignLibraryProbe(ContentDialog dialog,
        Func<JsonElement[]> pageItems, Action<JsonElement[]> openConfirm, Action closeConfirm)
    {
        if (Environment.GetEnvironmentVariable("AIVIDEO_PRINT_DESIGN_TRASH_QA") != "1") return;
        if (Environment.GetEnvironmentVariable("AIVIDEO_PRINT_CONFIRM_QA") != "1")
        { CaptureProbeDialog(dialog, "design-library"); return; }
        string? output = Environment.GetEnvironmentVariable("AIVIDEO_PRINT_CENTER_PROBE");
        if (string.IsNullOrWhiteSpace(output)
            || string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AIVIDEO_DATA_ROOT"))
            || !Uri.TryCreate(Endpoint, UriKind.Absolute, out Uri? endpoint)
            || endpoint.Host != "127.0.0.1") return;
        // On open, the probe waits up to 50×100 ms for items and opens the confirm view on at most
        // two of them. It signals ready.txt, then waits up to 100×100 ms for a matching .continue
        // file. It closes and hides the dialog even if that file never appears.
        dialog.Opened += async (_, _) =>
        {
            try
            {
                for (int attempt = 0; attempt < 50 && pageItems().Length == 0; attempt++) await Task.Delay(100);
                JsonElement[] selected = pageItems().Take(2).ToArray();
                if (selected.Length == 0) throw new Exception("No design items for confirmation probe");
                openConfirm(selected);
                await Task.Delay(700);
                dialog.UpdateLayout();
                // The window width is part of the name, so runs at several sizes write distinct
                // files, for example design-library-confirm-1366.
                string name = "design-library-confirm-" + App.Window.AppWindow.Size.Width;
                if (Environment.GetEnvironmentVariable("AIVIDEO_PRINT_VISUAL_QA") == "1")
                    await SaveVisualProbeImageAsync(dialog, output, name);
                await File.WriteAllTextAsync(Path.Combine(output, "ready.txt"), name);
                for (int attempt = 0; attempt < 100 &&
                     !File.Exists(Path.Combine(output, name + ".continue")); attempt++)
                    await Task.Delay(100);
                closeConfirm();
                await Task.Delay(150);
                dialog.Hide();
            }
            catch (Exception error)
            {
                // The handler is an async lambda on an event, so a thrown exception would reach no
                // caller; writing it to a file is how the harness learns of failure.
                await File.WriteAllTextAsync(Path.Combine(output,
                    "design-library-confirm-error.txt"), error.ToString());
            }
        };
    }
    /// <summary>
    /// This is an end-to-end recycle trial that needs at least two existing designs. It builds a
    /// two-face draft, trashes both designs, checks the local and server state, then restores them
    /// one at a time. It also checks that a saved style survives a recycle, and shows the library
    /// at three sizes. If any step fails, only the error file is written and the checks gathered so
    /// far are discarded.
    /// </summary>
    async Task ProbeDesignTrashAsync(string output)
    {
        var checks = new List<object>();
        try
        {
            if (!_canDesignTrash) throw new Exception("Missing design-trash capability");
            JsonElement[] fixtures = A(await Api("designs?limit=100"), "items");
            if (fixtures.Length < 2) throw new Exception("Disposable trial needs uploaded and AI-labelled fixtures");
            _blank = _blanks.First(); _screen = "develop"; _side = "front"; _design = fixtures[0];
            _colors.Clear(); _colors.Add(ColorOptions(P(_blank)).First().Color); _faces.Clear(); SaveFace();
            // RememberEdit puts an undo checkpoint that references both fixtures, so the trash
            // step below must also empty the undo and redo stacks.
            _faces["back"] = new FaceDraft(fixtures[1], 12, 8, 0, "light"); RememberEdit();
            string[] ids = fixtures.Take(2).Select(x => S(x, "id")).ToArray();
            await ChangeDesignTrash(ids, false);
            if (_design.ValueKind == JsonValueKind.Object || _faces.Count != 0
                || _editUndo.Count != 0 || _editRedo.Count != 0)
                throw new Exception("Draft or undo still references recycled artwork");
            var active = A(await Api("designs?limit=100"), "items");
            if (active.Any(x => ids.Contains(S(x, "id"))))
                throw new Exception("Recycled artwork still visible");
            var trash = A(await Api("designs?trash_only=true&limit=100"), "items");
            // Exactly two matches are required, so a recycle bin that holds only one of the pair
            // fails the check.
            if (trash.Count(x => ids.Contains(S(x, "id"))) != 2)
                throw new Exception("Recycle bin missing artwork");
            checks.Add(new { design_trash = "batch-trash-clears-draft-undo-and-active-list", ok = true });
            await ChangeDesignTrash([ids[0]], true);
            if (!UsableDesign(await Api("designs/" + ids[0])))
                throw new Exception("Single restore failed");
            checks.Add(new { design_trash = "single-restore", ok = true });
            await ChangeDesignTrash([ids[1]], true);
            _design = await Api("designs/" + ids[0]); _side = "front"; SaveFace();
            _style = JsonSerializer.SerializeToElement(new
            {
                id = "saved-style-fixture",
                status = "confirmed",
                design_snapshot = new { name = "frozen" }
            });
            // On the confirm screen, trashing the current design still counts as a change, but the
            // style must be kept; the id check below proves it.
            _screen = "confirm";
            await ChangeDesignTrash([ids[0]], false);
            if (S(_style, "id") != "saved-style-fixture") throw new Exception("Saved style view invalidated by artwork recycle");
            await ChangeDesignTrash([ids[0]], true);
            checks.Add(new { design_trash = "saved-style-view-preserved", ok = true });
            _style = default; _screen = "develop"; _design = await Api("designs/" + ids[0]); SaveFace();
            // Each library pass follows a resize, a render and a 700 ms pause, at 1366×768,
            // 860×800 and 1920×1080.
            Size(1366, 768); Render(); await Task.Delay(700);
            await ShowDesignLibrary();
            Size(860, 800); Render(); await Task.Delay(700);
            await ShowDesignLibrary();
            Size(1920, 1080); Render(); await Task.Delay(700);
            await ShowDesignLibrary();
            string resultPath = Path.Combine(output, "design-trash-qa.json");
            string serialized = JsonSerializer.Serialize(checks, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(resultPath, serialized);
            await File.WriteAllTextAsync(Path.Combine(output, "ready.txt"), "done");
        }
        catch (Exception error)
        {
            await File.WriteAllTextAsync(Path.Combine(output, "design-trash-qa-error.txt"), error.ToString());
        }
    }
    /// <summary>
    /// The large image starts on the first preview, or an empty file id if there are none. Height
    /// NaN with a 180 minimum lets layout size the image. Each thumbnail button reloads the large
    /// image at 900.
    /// </summary>
    Grid StyleSummary()
    {
        JsonElement style = P(_style);
        JsonElement[] previews = A(style, "previews");
        Image image = Photo(S(previews.FirstOrDefault(), "file_id"), 600, 900);
        image.Height = double.NaN;
        image.MinHeight = 180;
        var views = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        foreach (JsonElement view in previews)
        {
            Button button = Action("", () =>
            {
                // The load task is discarded and the handler returns at once, so a click never
                // waits for the image.
                _ = LoadThumbAsync(S(view, "file_id"), image, 900);
                return Task.CompletedTask;
            }, false);
            button.Content = Stack([Photo(S(view, "file_id"), 58),
                Quiet(S(view, "color") + " · " + (S(view, "side") == "front" ? "正面" : "背面"), 11)]);
            button.Width = 94;
            button.Padding = new Thickness(5);
            views.Children.Add(button);
        }
        var stage = new Border
        {
            Child = image, Background = Ink(232, 232, 234),
            CornerRadius = new CornerRadius(8), Padding = new Thickness(16)
        };
        return Vertical(
            Row(new (FrameworkElement, double)[] { (Label("款式效果", 16), 1d), (Quiet("正面 / 背面 · 点击下方切换", 12), -1d) }),
            stage,
            Stack([
                new ScrollViewer
                {
                    Content = views,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Disabled
                },
                Label(S(style, "name"), 18),
                Quiet("款号：" + S(style, "code") + " · 设计效果图", 12)]));
    }
    void ConfirmView()
    {
        // With no style object there is nothing to confirm, so the page falls back to develop and
        // re-renders before building anything.
        if (_style.ValueKind != JsonValueKind.Object) { _screen = "develop"; Render(); return; }
        JsonElement style = P(_style);
        TextBox name = Field("款式名称", S(style, "name"));
        name.IsReadOnly = true;
        TextBox code = Field("成品款号", S(style, "code"));
        code.IsReadOnly = true;
        StackPanel details = Stack([
            Label("款式信息", 19), name, code, Label("来源资料", 16),
            Row(new (FrameworkElement, double)[]
            {
                (Thumb(FirstFile(_blank), "胚衫 · " + S(PrintJsonExtensions.TryField(style, "blank_snapshot"), "code"), 66), 1d),
                (Thumb(S(PrintJsonExtensions.TryField(style, "design_snapshot"), "file_id"), "印花原稿", 66), 1d)
            }),
            Label("印花配置", 16)]);
        JsonElement faces = PrintJsonExtensions.TryField(style, "faces");
        // A faces object produces one card per property, and any name other than "front" is
        // labelled as the back. Without it, the width and offsets are read from the style itself.
        if (faces.ValueKind == JsonValueKind.Object)
        {
            foreach (JsonProperty face in faces.EnumerateObject())
                details.Children.Add(SurfaceCard(Stack([
                    Label(face.Name == "front" ? "正面印花" : "背面印花", 14),
                    Property("印花名称", S(PrintJsonExtensions.TryField(face.Value, "design_snapshot"), "name")),
                    Property("宽度", S(face.Value, "width_cm") + " cm"),
                    Property("距领口", S(face.Value, "offset_cm") + " cm"),
                    Property("水平偏移", S(face.Value, "center_offset_cm") + " cm"),
                    Property("工艺", S(face.Value, "process") == "dark" ? "深色白墨打底" : "浅色直喷")]), 12));
        }
        else
            details.Children.Add(SurfaceCard(Stack([
                Property("宽度", S(style, "width_cm") + " cm"),
                Property("距领口", S(style, "offset_cm") + " cm"),
                Property("水平偏移", S(style, "center_offset_cm") + " cm")]), 16));
        details.Children.Add(Property("颜色", string.Join("、", A(style, "colors").Select(v => v.ToString()))));
        details.Children.Add(Property("尺码", S(PrintJsonExtensions.TryField(style, "blank_snapshot"), "sizes")));
        details.Children.Add(Quiet("确认后保留此版本。需修改信息或位置，请返回调整。", 12));
        // Cancelling the folder picker ends the download. Check() runs after the await and before
        // the file is written. A random 6-hex-digit suffix plus FileMode.CreateNew means an
        // existing file is never overwritten; a name clash throws instead.
        details.Children.Add(Action("下载印花 PNG 与参数单", async () =>
        {
            string? folder = await FilePickerHelpers.PickFolderAsync(App.MainWindowHandle);
            if (folder == null) return;
            byte[] package = await _client.ProductionPackageAsync(S(_style, "id"), _life.Token);
            Check();
            string fileName = "print-production-" + S(_style, "id") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".zip";
            string path = Path.Combine(folder, fileName);
            await using (var output = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                await output.WriteAsync(package, _life.Token);
            _notice.Message = "生产PNG与参数单已保存到所选文件夹。原稿有效像素、300DPI输出与放大情况见parameters.json。";
            _notice.Severity = InfoBarSeverity.Success;
            _notice.IsOpen = true;
        }, false));
        _body.Children.Add(Columns(new (FrameworkElement, double)[] { (StyleSummary(), 1.7), (Scroll(details), 1d) }));
        // Confirming replaces _style with the server's reply before moving to export. Going back
        // clears the style first, so the develop screen starts without it.
        Footer("确认并继续 →", async () =>
        {
            _style = await Api("styles/" + S(_style, "id") + "/confirm", new { });
            await Show("export");
        }, _canDevelop, "返回调整", () =>
        {
            _style = default;
            return Show("develop");
        });
        FooterSummary("胚衫 → 印花开发 → ③ 确认款式 → 存入商品中心");
    }
}
