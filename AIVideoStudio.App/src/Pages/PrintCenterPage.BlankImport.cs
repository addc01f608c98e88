/*
 * Each BlankImportConsole instance holds the shared import session, the owning page and the dialog
 * controls. It renders the session's plan: the chosen style's image cards, the style rows with
 * their counts, and the phase text and progress. Analysis runs through session.StartAsync, which
 * goes style by style. When the run ends, the console re-renders the UI only if
 * page._blankImportDialog still marks the dialog as open.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The blank import console (ShowBlankImportReviewAsync, .BlankImportReview.cs): its closure class BlankImportConsole (.BlankImportHandlers.cs)
// holds the session and the controls; these are its steps that render the chosen style, the rows,
// the progress, and start the AI analysis.
public sealed partial class PrintCenterPage
{
    /// <summary>
    /// With 3 of 5 images selected, this reads "3 / 5 张待分析".
    /// </summary>
    static string StyleCountText(SupplierImportStyle style) => $"{style.Images.Count(image => image.Selected)} / {style.Images.Count} 张待分析";

    sealed partial class BlankImportConsole
    {
        public BlankImportSession session = null!;
        public PrintCenterPage page = null!;
        public SupplierImportStyle? currentStyle;
        /// <summary>
        /// True only while ShowStyle is building the image grid.
        /// </summary>
        public bool rendering;
        public TextBlock sourceInfo = null!, reviewStatus = null!, phaseText = null!, summary = null!;
        public ContentDialog? dialog;
        public GridView imageGrid = null!;
        /// <summary>
        /// Row controls for each listed style. Styles without an entry are skipped by
        /// RefreshStyleRow.
        /// </summary>
        public Dictionary<SupplierImportStyle, (CheckBox Check, TextBlock Status)> styleChoices = [];
        public ProgressBar phaseProgress = null!;
        public Button stopTask = null!;

        /// <summary>
        /// Order matters: each index here matches the usage index chosen in ShowStyle.
        /// </summary>
        static readonly string[] Usages = ["其他", "正面", "背面", "尺码表", "成分标", "色卡"];

        /// <summary>
        /// Editing is allowed only when no run is active and the phase is idle, under review,
        /// failed or stopped.
        /// </summary>
        bool Editable => !session.Running && session.Phase is BlankImportPhase.Idle or BlankImportPhase.ReviewingPrint or BlankImportPhase.PrintFailed or BlankImportPhase.Stopped;

        /// <summary>Shows the images of a style: preview, usage, colour and whether it is analysed and saved.</summary>
        internal void ShowStyle(SupplierImportStyle style)
        {
            // The try/finally clears rendering even if building the grid throws.
            currentStyle = style; rendering = true;
            try
            {
                imageGrid.Items.Clear();
                // All image entries share one StyleEntry, whose editable flag is fixed at render
                // time. After a phase change, ShowStyle has to run again to unlock or lock the
                // controls.
                var card = new StyleEntry { style = style, editable = Editable, owner = this };
                foreach (var image in style.Images)
                {
                    var entry = new ImageEntry { image = image, card = card };
                    var controls = new ImageControls
                    {
                        entry = entry, preview = new Image { Width = 160, Height = 160, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform },
                        usage = new ComboBox { ItemsSource = Usages, IsEnabled = card.editable, HorizontalAlignment = HorizontalAlignment.Stretch },
                        check = new CheckBox { Content = "分析并保存", IsChecked = image.Selected, IsEnabled = card.editable && SupplierImportPolicy.IsAnalyzable(image) },
                        color = new TextBox { PlaceholderText = "颜色", Text = image.Color, IsEnabled = card.editable },
                    };
                    // Kind picks the index; PRODUCT_SOURCE splits by view into back (2) or front
                    // (1). Any other kind falls back to 0, "其他".
                    controls.usage.SelectedIndex = image.Kind switch { "SIZE_CHART" => 3, "COMPOSITION_LABEL" => 4, "COLOR_COLLECTION" => 5, "PRODUCT_SOURCE" => image.View == "BACK" ? 2 : 1, _ => 0 };
                    // The preview loads only once its Image control is in the visual tree.
                    controls.preview.Loaded += controls.LoadPreview; controls.usage.SelectionChanged += controls.UsageChanged; controls.color.TextChanged += controls.ColorChanged;
                    controls.check.Checked += entry.Select; controls.check.Unchecked += entry.Deselect;
                    imageGrid.Items.Add(new StackPanel { Spacing = 6, Width = 180, Children = { controls.preview, Quiet(Path.GetFileName(image.Path), 11), controls.usage, controls.color, controls.check } });
                }
            }
            finally { rendering = false; }
        }

        /// <summary>Brings a style's row in the list in line with its choices.</summary>
        internal void RefreshStyleRow(SupplierImportStyle style)
        {
            // Styles that have no row are ignored.
            if (!styleChoices.TryGetValue(style, out var row)) return;
            row.Check.IsChecked = style.Selected; row.Status.Text = StyleCountText(style);
        }

        /// <summary>Refreshes every row and the totals after a choice changed.</summary>
        internal void RefreshRows()
        {
            // Without a plan there are no styles, and the totals read zero.
            var styles = session.Plan?.Styles ?? [];
            foreach (var style in styles) RefreshStyleRow(style);
            // Only selected images inside selected styles count. A style with 4 selected images
            // that is itself unticked adds nothing.
            summary.Text = $"已选 {styles.Count(style => style.Selected)} / {styles.Count} 款 · {styles.Where(style => style.Selected).Sum(style => style.Images.Count(image => image.Selected))} 张图片";
        }

        /// <summary>Shows the session's phase and progress, and offers the step that comes next.</summary>
        internal void ShowPhase()
        {
            var progress = session.Progress;
            // The bar and the stop button show only while a run is active.
            phaseProgress.Visibility = stopTask.Visibility = session.Running ? Visibility.Visible : Visibility.Collapsed;
            // Current 3 of Total 4 gives 0.75. A Total of 0 shows 0 and avoids dividing by zero.
            phaseProgress.Value = progress.Total > 0 ? (double)progress.Current / progress.Total : 0;
            phaseText.Text = session.Phase switch
            {
                BlankImportPhase.Analyzing => $"AI 分析中 · 第 {progress.StyleIndex}/{progress.StyleCount} 款 {progress.StyleNo} · {progress.Message}",
                BlankImportPhase.Uploading => $"保存中 · 第 {progress.StyleIndex}/{progress.StyleCount} 款 {progress.StyleNo} · {progress.Message}",
                BlankImportPhase.ReviewingPrint => "AI 分析完成：请核对每张图的用途和颜色，再保存胚衫。",
                BlankImportPhase.PrintFailed => "未完成：" + session.Error,
                BlankImportPhase.Stopped => "已停止，可以重新开始。",
                BlankImportPhase.Completed => "胚衫已保存。",
                _ => "勾选要分析的款式和图片，然后开始 AI 分析。",
            };
            // Without a dialog only the text is updated.
            if (dialog is null) return;
            // Saving is offered after analysis review, or after a failed or stopped run whose last
            // phase was uploading. Any other state offers a fresh analysis.
            var save = session.Phase == BlankImportPhase.ReviewingPrint || (session.Phase is BlankImportPhase.PrintFailed or BlankImportPhase.Stopped && session.LastRunPhase == BlankImportPhase.Uploading);
            dialog.SecondaryButtonText = save ? "保存胚衫" : "开始 AI 分析";
            dialog.IsSecondaryButtonEnabled = !session.Running;
            dialog.PrimaryButtonText = session.Running ? "后台运行" : "取消";
        }

        /// <summary>Analyses the chosen images of the chosen styles; every style needs a front image.</summary>
        internal async Task AnalyzeAsync()
        {
            // Only styles that are selected and have at least one selected image take part.
            var styles = (session.Plan?.Styles ?? []).Where(style => style.Selected && style.Images.Any(image => image.Selected)).ToArray();
            if (styles.Length == 0) throw new InvalidOperationException("请至少勾选一个款式和一张图片。");
            // The selection is recorded on the session before the run starts.
            session.SetSelection(styles);
            var client = new CloudGarmentClient(Services.HttpClient, Endpoint, Token);
            // The session runs the body under the Analyzing phase and moves to ReviewingPrint when
            // it completes.
            var run = session.StartAsync(BlankImportPhase.Analyzing, BlankImportPhase.ReviewingPrint, async ct =>
            {
                for (var index = 0; index < styles.Length; index++)
                {
                    var style = styles[index];
                    // Per-image progress is relabelled with this style's 1-based position among
                    // the chosen styles.
                    await SupplierImportRunner.AnalyzeWithProgressAsync(client, style, progress => session.Update(new BlankImportProgress(style.StyleNo, index + 1, styles.Length, progress.Current, progress.Total, progress.CurrentFile, progress.Message)), () => { }, ct, index + 1, styles.Length, false);
                    // Throwing here ends the run, so any later styles are not analysed.
                    if (BlankImportWorkflow.Front(style) is null) throw new InvalidOperationException("款式 " + style.StyleNo + " 未识别到正面图，请选择一张图片作为正面。");
                }
            });
            // Called right after starting, so the running state shows before the await.
            ShowPhase();
            try { await run; }
            catch { if (page._blankImportDialog != null) ShowPhase(); return; }
            if (page._blankImportDialog == null) return;
            // Redraws the current style so its cards show the analysis results and the new
            // editable state.
            if (currentStyle is not null) ShowStyle(currentStyle);
            RefreshRows(); ShowPhase();
        }
    }
}
