/*
 * Builds the develop screen in three columns and wires each control to its handler: artwork
 * choices and actions on the left, the placement editor and face comparison in the middle, and
 * size, process, colours and style name on the right. The same file also builds blank cards,
 * archives, restores or deletes a blank, draws cleanup mask strokes, applies a finished generation
 * job and polls jobs. Each call to Develop reassigns the control fields below, so handlers always
 * see the controls of the latest build. Values a handler needs later are copied into a
 * DevelopScope at build time.
 */
using AIVideoStudio.App.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

// The develop screen (印花开发): its controls are the fields the layout handlers in .WorkspaceSteps.cs and the
// closure class DevelopScope (.PlacementChoices.cs) work on.
public sealed partial class PrintCenterPage
{
    long epoch; bool updating; string opposite = "back"; BlankColorOption[] options = [];
    PrintPlacementEditor editor = null!; NumberBox width = null!, offset = null!, center = null!; Slider widthSlider = null!, offsetSlider = null!;
    ComboBox zoom = null!, process = null!; TextBox name = null!, code = null!; TextBlock status = null!; Button? undoButton, redoButton;

    sealed partial class DevelopScope { public PrintCenterPage page = null!; public BlankColorOption[] options = []; public string opposite = ""; public long epoch; }

    Task ShowDevelop() => Show("develop");

    void Develop()
    {
        // Everything below reads the blank, so without a JSON object the page falls back to the
        // blanks screen.
        if (_blank.ValueKind != JsonValueKind.Object) { _screen = "blanks"; Render(); return; }
        ResetDevelopmentHistory();
        // Each build takes a new epoch from the shared counter, e.g. 4 becomes 5, and hands it to
        // LoadPlacement and the scope. The opposite face is "back" only when the side is "front";
        // any other side gives "front".
        epoch = ++_workbenchEpoch; options = ColorOptions(P(_blank)); opposite = _side == "front" ? "back" : "front";
        // When no option matches the preview colour, the first option's colour is used instead, or
        // an empty string when the blank has no colours.
        if (!options.Any(IsPreviewColor)) _previewColor = options.FirstOrDefault()?.Color ?? "";
        var scope = new DevelopScope { page = this, options = options, opposite = opposite, epoch = epoch };
        // Left: the artwork of this face.
        var designs = Stack(Label("印花素材", 16));
        foreach (var design in _designs.Where(UsableDesign))
        {
            // The third argument is true only for the design whose id equals the current design's
            // id.
            var use = Action(ShortDesignName(design), new DesignChoice { design = design, scope = scope }.ApplyAsync, S(design, "id") == S(_design, "id"));
            use.HorizontalAlignment = HorizontalAlignment.Stretch; designs.Children.Add(use);
        }
        var left = Stack(Action("上传印花", UploadDesign, true), Action("AI 生成印花", ShowAiDevelopment), Action("已有生成任务", Hint), Action("品牌管理", AddBrand), Action("透明底处理", Clean), Action("自动配色与胚衫推荐", Recommend),
            Action("清除本面印花", ClearThisFace), Action("清除全部印花", ClearCurrentDesigns), designs);
        // Stage: the placement editor on the previewed colour, and the other face when comparing.
        editor = new PrintPlacementEditor { MinHeight = 420 }; _activePlacement = editor;
        editor.Changed = EditorLayoutChanged; editor.EditStarted = RememberEdit;
        // The load is started but not awaited, so the screen is built while the placement loads;
        // the epoch travels with it.
        _ = LoadPlacement(editor, _side, _design, epoch);
        var preview = new ComboBox { Header = "预览颜色" };
        foreach (var option in options) preview.Items.Add(option.Color);
        // FindIndex gives -1 when no option matches, which leaves the box with no selection.
        preview.SelectedIndex = Array.FindIndex(options, IsPreviewColor);
        var picker = new PreviewColorChoice { preview = preview, scope = scope }; preview.SelectionChanged += picker.OnPreviewChanged;
        zoom = Select("缩放", "适应", "150%", "200%", "300%"); zoom.SelectionChanged += ChangeZoom;
        var compare = new CheckBox { Content = "对比正反面", IsChecked = _compareFaces }; compare.Checked += ShowCompareFaces; compare.Unchecked += HideCompareFaces;
        // The button of the current side carries the "●" prefix.
        var stage = Stack(Row((Action(_side == "front" ? "● 正面" : "正面", RestoreFrontFace), -1), (Action(_side == "back" ? "● 背面" : "背面", RestoreBackFace), -1), (preview, 1), (zoom, -1), (compare, -1)), editor);
        if (_compareFaces)
        {
            // With hit testing off, the second editor takes no pointer input and only shows the
            // other face.
            var other = new PrintPlacementEditor { MinHeight = 260, IsHitTestVisible = false };
            var loader = new OtherFaceLoader { other = other, otherDraft = _faces.GetValueOrDefault(opposite)!, scope = scope };
            other.Loaded += loader.OnLoadOther;
            stage.Children.Add(Label(opposite == "front" ? "正面" : "背面", 13)); stage.Children.Add(other); stage.Children.Add(Action("编辑另一面", RestoreOppositeFace));
        }
        // Right: size and position, process, colours and the style's name.
        width = Number("印花宽度 · cm", _width, 1, 60); offset = Number("距领口 · cm", _offset, 0, 60); center = Number("水平偏移 · cm", _center, -30, 30);
        // Only width and offset get sliders, in half-centimetre steps over the same ranges as
        // their boxes; the horizontal offset has only its box.
        widthSlider = new Slider { Minimum = 1, Maximum = 60, StepFrequency = .5, Value = _width }; offsetSlider = new Slider { Minimum = 0, Maximum = 60, StepFrequency = .5, Value = _offset };
        // All three boxes share one handler, so any of them changing goes through the same layout
        // update.
        foreach (var box in new[] { width, offset, center }) box.ValueChanged += LayoutValueChanged;
        widthSlider.ValueChanged += WidthSliderChanged; offsetSlider.ValueChanged += OffsetSliderChanged;
        // Index 1 appears only for the stored process "dark"; any other value shows index 0.
        process = Select("印花工艺", "浅色直喷", "深色白墨打底"); process.SelectedIndex = _process == "dark" ? 1 : 0; process.SelectionChanged += ChangeProcess;
        var colors = Stack(Label("款式颜色", 16));
        foreach (var option in options)
        {
            var check = new CheckBox { Content = ColorChoice(option.Color), IsChecked = _colors.Contains(option.Color) };
            var toggle = new ColorToggle { color = option.Color, picker = picker }; check.Checked += toggle.AddColor; check.Unchecked += toggle.RemoveColor;
            colors.Children.Add(check);
        }
        // Stored colours that the blank no longer offers appear as plain text rather than
        // checkboxes, so they can't be toggled here.
        foreach (var missing in _colors.Where(IsMissingColor)) colors.Children.Add(Quiet("胚衫已无此颜色：" + missing));
        colors.Children.Add(Row((Action("全选颜色", SelectAllColors), 1), (Action("只留预览色", SelectPreviewColorOnly), 1)));
        name = Field("款式名称", _styleName); name.TextChanged += NameChanged; code = Field("成品款号", _styleCode); code.TextChanged += CodeChanged;
        undoButton = Action("撤销", UndoEdit); redoButton = Action("重做", RedoEdit); status = Quiet("");
        var right = Stack(Label("版式", 16), width, widthSlider, offset, offsetSlider, center, Row((Action("居中", ResetSideView), 1), (Action("恢复默认", ResetLayout), 1)),
            process, colors, name, code, Row((undoButton, 1), (redoButton, 1)), Action("印花区域标定", CalibrateCurrentBlank), status);
        // Runs after the undo, redo and status controls are assigned just above.
        UpdateDevelopmentStatus();
        _body.Children.Add(DevelopWorkspace(Scroll(left), Scroll(stage), Scroll(right)));
        // The main button saves the style and only then moves to the confirm screen; the draft
        // button saves through the scope.
        Footer("保存并确认款式 →", async () => { await SaveCurrentStyle(); await Show("confirm"); }, _canDevelop, "保存草稿", scope.SaveAndRenderAsync);
        // For example, three selected colours give the blank's name followed by "· 3 个颜色".
        FooterSummary(S(P(_blank), "name") + " · " + _colors.Count + " 个颜色");
    }

    // The blank card of the blanks screen; its Tag is the blank the list's ItemClick reads.
    Button BlankCard(JsonElement blank, bool selected, double cardWidth, Func<Task> choose)
    {
        // A selected card gets the accent border at thickness 2, others the line colour at 1.
        // "已归档" is appended whenever the status is not "active".
        var card = new Button { Tag = blank, Width = cardWidth, Padding = new(8), HorizontalContentAlignment = HorizontalAlignment.Stretch, BorderBrush = selected ? Accent : Line, BorderThickness = new(selected ? 2 : 1),
            Content = Stack(Photo(FirstFile(blank), 190), Label(S(P(blank), "name"), 15), Quiet(S(P(blank), "code") + " · " + Catalog(blank) + (S(blank, "status") == "active" ? "" : " · 已归档"), 12)) };
        card.Click += async (_, _) => await Run(choose);
        return card;
    }

    /// <summary>
    /// A missing or unrecognised scope falls through to 上装.
    /// </summary>
    static string Catalog(JsonElement blank) => S(P(blank), "target_scope") switch { "LOWER" => "下装", "FULL_BODY" => "连身服装", "SET" => "套装", _ => "上装" };

    /// <summary>
    /// An active blank is archived and any other status is restored, both by POST.
    /// </summary>
    Task ArchiveBlank() => ChangeBlank(S(_blank, "status") == "active" ? "/archive" : "/restore", HttpMethod.Post);

    async Task DeleteBlank()
    {
        // Cancelling the dialog returns with nothing sent.
        if (!await AppDialogs.ConfirmAsync("删除胚衫？", "删除后胚衫库不再显示这件胚衫；已开发的款式保留各自的胚衫快照。", "删除", "取消", false, null, null)) return;
        await ChangeBlank("", HttpMethod.Delete);
    }

    // Archives, restores or deletes the selected blank; Reload then picks the blank again by id.
    async Task ChangeBlank(string action, HttpMethod method)
    {
        // The id is escaped for the path; DELETE sends no body, while archive and restore send an
        // empty object.
        var changed = await Api("blanks/" + Uri.EscapeDataString(S(_blank, "id")) + action, method == HttpMethod.Delete ? null : new { }, method);
        // After a delete the blank becomes a default element, which Develop treats as no blank.
        // After archive or restore, the server's reply replaces it.
        _blank = method == HttpMethod.Delete ? default : changed;
        await Reload(); Render();
    }

    // One red stroke of the transparent-background cleanup: the area to erase, drawn on its own overlay.
    static void PaintMask(Canvas mark, List<Windows.Foundation.Point> points, double width)
    {
        // Alpha 150 of 255 keeps the red stroke see-through over the image; round caps and joins
        // soften its ends and corners.
        var line = new Microsoft.UI.Xaml.Shapes.Polyline { Stroke = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(150, 255, 48, 48)), StrokeThickness = width,
            StrokeStartLineCap = Microsoft.UI.Xaml.Media.PenLineCap.Round, StrokeEndLineCap = Microsoft.UI.Xaml.Media.PenLineCap.Round, StrokeLineJoin = Microsoft.UI.Xaml.Media.PenLineJoin.Round };
        foreach (var point in points) line.Points.Add(point);
        // A single tap is given a second point 0.01 to the right, so the round caps still draw a
        // dot.
        if (points.Count == 1) line.Points.Add(new(points[0].X + .01, points[0].Y));
        // Clearing first keeps only the latest stroke on the overlay.
        mark.Children.Clear(); mark.Children.Add(line);
    }

    // The prompt texts of the last generation, kept while a job's result is applied.
    readonly string[] _prompts = ["", ""]; readonly TextBox _promptBox = new(); TextBox? _namesPrompt;

    // A finished generation job's design becomes the current face's artwork.
    void ApplyResult(JsonElement job)
    {
        var design = job.TryField("result");
        // The job's own error text is shown when present, otherwise a generic message.
        if (!UsableDesign(design)) throw new InvalidOperationException(S(job, "error").Length > 0 ? S(job, "error") : "任务尚未生成可用印花。");
        // Clearing the pending job and marking the development changed come before SaveFace stores
        // the new face; the screen is switched but not rendered here.
        _design = design; _pendingJob = null; ChangedDevelopment(); SaveFace(); _screen = "develop";
    }

    // Waits for a generation job that is still queued or running.
    async Task<JsonElement> WaitJob(string id)
    {
        // Polls every 2 seconds until the status is "succeeded" or "failed"; any other status
        // keeps looping. The delay uses the page's lifetime token, so cancellation ends the wait
        // with an exception.
        while (true)
        {
            var job = await Api("jobs/" + Uri.EscapeDataString(id));
            if (S(job, "status") is "succeeded" or "failed") return job;
            await Task.Delay(2000, _life.Token);
        }
    }

    static TextBox Search(string placeholder) => new() { PlaceholderText = placeholder, HorizontalAlignment = HorizontalAlignment.Stretch };

    // A captioned control, e.g. the style library's status chips.
    static StackPanel Field(string header, UIElement content, bool chipsLabel) => new() { Spacing = chipsLabel ? 6 : 4, Children = { Quiet(header), content } };

    // The side-by-side columns fill the body's height so each column scrolls on its own.
    void SyncWorkbenchHeight(Grid columns) { if (_body.ActualHeight > 0) columns.Height = _body.ActualHeight; }
}
