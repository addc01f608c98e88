/*
 * Edits a blank in a dialog. EditBlank builds a BlankCalibrationDialog tied to this page and the
 * given blank. ShowAsync copies the blank into a mutable node, pulls out its size chart,
 * calibration defaults and variants, builds every control and wires its handlers, then shows the
 * dialog. The handlers wired here all work on the fields this method sets, so it must run before
 * any of them fire. Only a save result makes the page reload and re-render.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AIVideoStudio.App.Pages;

// The blank's details and print-area calibration dialog: the controls and state that the closure
// class BlankCalibrationDialog (.CalibrationEditor.cs, .PlacementChoices.cs, .CopyAndPrecalibrate.cs) and its field handlers (.SizeChartRows.cs) work on.
public sealed partial class PrintCenterPage
{
    /// <summary>
    /// Turns an element into an editable JsonObject, falling back to an empty object when Create
    /// gives null; the argument must have a value, since Value is read unconditionally.
    /// </summary>
    static JsonObject Obj(JsonElement? element) => JsonObject.Create(element!.Value) ?? [];

    /// <summary>Edits a blank (or, given no blank, creates one); after a save the page shows the saved revision.</summary>
    async Task EditBlank(JsonElement blank)
    {
        // existing is true only when the blank is a JSON object, so any other value opens the
        // dialog for a new blank.
        var calibration = new BlankCalibrationDialog { page = this, original = blank, existing = blank.ValueKind == JsonValueKind.Object };
        // Secondary is the save button, so cancelling leaves the page untouched.
        if (await calibration.ShowAsync() == ContentDialogResult.Secondary) { await Reload(); Render(); }
    }

    sealed partial class BlankCalibrationDialog
    {

        internal Task<ContentDialogResult> ShowAsync()
        {
            // A new blank starts from an empty node, so every lookup below falls back to its
            // default.
            node = existing ? Obj(P(original)) : [];
            variants = [];
            sizeChart = node["size_chart"] as JsonArray ?? [];
            // An L row is inserted first when missing, because ApplyReferenceSize looks it up with
            // First and would throw without it.
            if (!sizeChart.Any(row => row?["size"]?.ToString() == "L")) sizeChart.Insert(0, new JsonObject { ["size"] = "L" });
            calibrationDefaults = node["calibration_defaults"] as JsonObject ?? [];
            scopes = ["UPPER", "LOWER", "FULL_BODY", "SET"];
            states = []; face = "front";
            string Text(string key) => node[key]?.ToString() ?? "";
            name = Field("胚衫名称", Text("name")); code = Field("款号", Text("code")); fabric = Field("面料成分", Text("fabric"));
            weight = Field("面料克重", Text("weight")); sizes = Field("尺码范围", Text("sizes")); supplier = Field("供应商", Text("supplier"));
            // The stored scope is matched by position against scopes, which lines up with the
            // category items. A missing or unknown scope gives -1, which is clamped to the first
            // item.
            category = Select("类别", "上装", "下装", "连身服装", "套装"); category.SelectedIndex = Math.Max(0, Array.IndexOf(scopes, Text("target_scope")));
            color = Field("颜色"); size = Field("标定尺码"); size.IsReadOnly = true;
            color.TextChanged += OnFieldChanged;
            colors = new ComboBox { Header = "颜色", HorizontalAlignment = HorizontalAlignment.Stretch }; colors.SelectionChanged += OnColorSelected;
            side = Select("面", "正面", "背面"); side.SelectionChanged += OnSideSelected;
            tool = Select("工具", "中线", "领口", "可印区", "胸宽尺线", "衣长尺线", "平移"); tool.SelectionChanged += OnToolSelected;
            editor = new PrintCalibrationEditor { MinHeight = 420 }; editor.Changed = Refresh;
            center = Number("中线 x", 0); neck = Number("领口 y", 0); left = Number("可印区 左", 0); top = Number("可印区 上", 0); right = Number("可印区 右", 0); bottom = Number("可印区 下", 0);
            // Each numeric box gets its own CalibrationField, bound to that box and this session.
            foreach (var box in new[] { center, neck, left, top, right, bottom }) box.ValueChanged += new CalibrationField { n = box, session = this }.ValueChanged;
            lConfirmed = new CheckBox { Content = "已核对 L 码实拍图" }; lConfirmed.Checked += OnImageConfirmed; lConfirmed.Unchecked += OnImageUnconfirmed;
            status = Quiet(""); error = Quiet(""); error.Foreground = Ink(255, 120, 120); lSummary = Quiet(""); aiStatus = Quiet("");
            upload = Toolbar("上传底图", () => { }); upload.Click += OnUploadClick;
            // The apply button starts disabled.
            confirm = Toolbar("核对完成", Confirm); applyButton = Toolbar("应用到其他颜色", () => _ = ApplyToOtherColorsAsync()); applyButton.IsEnabled = false;
            aiButtonLabel = new TextBlock { Text = "AI 预标定" }; aiButton = new Button { Content = aiButtonLabel }; aiButton.Click += async (_, _) => await PrecalibrateWithAiAsync();
            // These buttons get empty toolbar actions, so their work runs only through the Click
            // handlers.
            var detect = Toolbar("AI 识别", () => { }); detect.Click += OnDetectClick; var segment = Toolbar("AI 抠图", () => { }); segment.Click += OnSegmentClick;
            aiProgress = new ProgressBar { Maximum = 100 }; aiProgressPanel = Stack(aiProgress, aiStatus); aiProgressPanel.Visibility = Visibility.Collapsed;
            aiTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) }; aiTimer.Tick += OnAiTimerTick;
            chartPanel = new StackPanel { Spacing = 8 };
            var details = Stack(Label("胚衫资料", 16), name, code, category, fabric, weight, sizes, supplier, Label("尺码表", 16), lSummary, chartPanel, Toolbar("添加尺码", AddSize));
            var tools = Stack(colors, Toolbar("添加颜色", AddColor), color, size, side, tool, upload,
                Row((Toolbar("放大", ZoomIn), 1), (Toolbar("缩小", ZoomOut), 1), (Toolbar("撤销", Undo), 1), (Toolbar("重做", Redo), 1)),
                center, neck, left, top, right, bottom, lConfirmed, Row((confirm, 1), (applyButton, 1)), Row((aiButton, 1), (detect, 1), (segment, 1)), aiProgressPanel, status, error);
            var layout = Row((Scroll(details), .8), (editor, 2), (Scroll(tools), 1));
            // The layout follows the window, less margins, with a floor of 720 by 480. With no
            // XamlRoot it uses 1200 by 800, giving 1080 by 580.
            layout.Width = Math.Max(720, (page.XamlRoot?.Size.Width ?? 1200) - 120); layout.Height = Math.Max(480, (page.XamlRoot?.Size.Height ?? 800) - 220);
            dialog = new ContentDialog { Title = "胚衫资料 · 印花区域标定", Content = layout, PrimaryButtonText = "取消", SecondaryButtonText = "保存胚衫", XamlRoot = page.XamlRoot, RequestedTheme = ElementTheme.Dark };
            // The dialog's max-size resources are raised above the layout so the default limits do
            // not clip it.
            dialog.Resources["ContentDialogMaxWidth"] = layout.Width + 48;
            dialog.Resources["ContentDialogMaxHeight"] = layout.Height + 200;
            dialog.SecondaryButtonClick += OnSaveClick; dialog.Opened += OnDialogOpened; dialog.Closed += OnDialogClosed;
            // The L row's sizes are read while no variant is loaded yet, so the stored approvals stay.
            ApplyReferenceSize(); RenderSizeChart();
            variants = node["variants"] as JsonArray ?? [];
            // A blank with no variants gets one placeholder colour at size L, so RenderColors(0)
            // has an entry to select.
            if (variants.Count == 0) variants.Add(new JsonObject { ["color"] = "新颜色", ["size"] = "L" });
            RenderColors(0);
            // The image for the first colour is loaded from the Opened handler, not here.
            return dialog.ShowAsync().AsTask();
        }
    }
}
