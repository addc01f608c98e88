/*
 * Builds and runs the batch blank-import dialog as one method whose local functions share the
 * plan, the current style and the controls. Choosing a folder scans it into a plan, which is
 * listed as style rows. Selecting a row renders that style's images with a checkbox, usage and
 * colour for each. The secondary button starts AI analysis through the shared BlankImportSession;
 * after review it begins the import with the chosen sales channels. Because the session is shared,
 * a run outlives the dialog, and _blankImportDialog tells callbacks whether the dialog is still
 * open. RenderProgress follows session.Changed only while the dialog is shown.
 */
using System; using System.Linq; using System.Collections.Generic; using System.IO; using System.Net; using System.Net.Http; using System.Net.Http.Json; using System.Security.Cryptography; using System.Text; using System.Text.Json; using System.Diagnostics; using System.Collections.ObjectModel; using System.ComponentModel; using System.Collections.Concurrent; using System.Threading; using System.Threading.Tasks;

using Microsoft.UI.Dispatching; using Microsoft.UI.Xaml; using Microsoft.UI.Xaml.Controls; using Microsoft.UI.Xaml.Controls.Primitives; using Microsoft.UI.Xaml.Media; using Microsoft.UI.Xaml.Media.Animation; using Microsoft.UI.Xaml.Media.Imaging; using Microsoft.UI.Xaml.Markup; using Microsoft.UI.Xaml.Data; using Microsoft.UI.Windowing; using Microsoft.UI.Input; using Windows.Foundation; using Windows.Foundation.Collections; using Windows.Graphics; using Windows.Storage; using Windows.Storage.Pickers; using Windows.Storage.Streams; using Windows.UI; using WinRT.Interop; using AIVideoStudio.Core.Services; using AIVideoStudio.App.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    async Task BlankImport()
    {
        // Primary starts as cancel and becomes "run in background" once work starts; secondary
        // drives analysis and saving.
        var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = "批量导入无模特图", PrimaryButtonText = "取消", SecondaryButtonText = "重新分析", DefaultButton = ContentDialogButton.Secondary, Width = 760 };
        // The shared session keeps an import running after the dialog is closed.
        var session = AIVideoStudio.Core.Services.BlankImportSession.Shared;
        // Stays null until a folder scan completes or a running session's plan is reused.
        SupplierImportPlan? plan = null;
        // Marks the dialog as open; completion callbacks check this before touching its controls.
        _blankImportDialog = dialog;
        // An import started from the web is handled elsewhere, so the method only shows a notice
        // and returns. Errors from Hide are ignored.
        if (session.Source == "WEB") { try { dialog.Hide(); } catch { } ShowInfoDialog("Web 手机导入任务", "Web 手机扫码单次导入任务已开始。请在手机端确认开始或重新分析，离开此页面后任务会继续运行。"); _blankImportDialog = null; return; }

        var root = new ScrollViewer { Padding = new Thickness(8) };
        var outer = new StackPanel { Spacing = 12 };
        var toolbar = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var choose = new Button { Content = "选择文件夹", Style = (Style)Application.Current.Resources["DefaultButtonStyle"] };
        var allSelected = new Button { Content = "全选款式+图片", Style = ButtonStyle() }; var clearSelected = new Button { Content = "全部取消勾选", Style = ButtonStyle() }; var stopTask = new Button { Content = "停止任务", Style = ButtonStyle(), Foreground = GetBrush("SemanticNegativeBaseBrush"), Visibility = Visibility.Collapsed };
        var sourceInfo = Tiny("选择供应商发来的文件夹开始。建议一次文件夹内只放一款（和无模特图一样的方式）。\n支持一款多图、图片自动识别正面/背面，以及 Excel(.xlsx/.xls) 中的尺码、面料、产品编号与资料链接。\n可随时离开当前页面并在后台继续；完成后页面会弹出提示。\n可重新导入：只勾选需要修改的款，再次确认时会替换本批导入内容；已开始的 AVIDEO 商品将裁定确认后跳过。");
        toolbar.Children.Add(choose); toolbar.Children.Add(allSelected); toolbar.Children.Add(clearSelected);
        // Heights are capped by the window: a 700-pixel-high window gives 550.
        var styleList = new ListView { Height = Math.Min(720, XamlRoot.Size.Height - 150), MaxHeight = 720 };
        var detail = new StackPanel { Spacing = 10 }; var reviewStatus = new TextBlock { Text = "", Opacity = .7, Margin = new Thickness(8, 2, 8, 0) };
        var imageGrid = new GridView { Height = Math.Min(520, XamlRoot.Size.Height - 150), SelectionMode = ListViewSelectionMode.None };
        var summary = new TextBlock { FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, IsTextSelectionEnabled = true };
        var phaseProgress = new ProgressBar { Visibility = Visibility.Collapsed }; var phaseText = new TextBlock { Opacity = .75, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
        detail.Children.Add(summary); detail.Children.Add(reviewStatus); detail.Children.Add(imageGrid);
        var grid = new Grid { ColumnSpacing = 12, Height = Math.Min(600, XamlRoot.Size.Height - 150), MaxHeight = 600 };
        // The style list takes a fixed 300-pixel column; the image detail fills the rest.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) }); grid.ColumnDefinitions.Add(new ColumnDefinition()); Grid.SetColumn(detail, 1); grid.Children.Add(styleList); grid.Children.Add(detail);
        outer.Children.Add(toolbar); outer.Children.Add(sourceInfo);
        outer.Children.Add(grid); outer.Children.Add(phaseProgress); outer.Children.Add(phaseText); outer.Children.Add(stopTask); root.Content = outer; root.Width = 900; dialog.Content = root;
        // Links each style to its row checkbox and count text.
        var styleChoices = new Dictionary<SupplierImportStyle, (CheckBox Checkbox, TextBlock Count)>();
        // Returns without change when the style has no entry.
        void SyncStyleButton(SupplierImportStyle style) { if (!styleChoices.TryGetValue(style, out var pair)) return; pair.Checkbox.IsChecked = style.Selected; pair.Count.Text = $"{style.Images.Count(image => image.Selected)} / {style.Images.Count} 张待分析"; }
        SupplierImportStyle? currentStyle = null;
        // Rebuilds the image grid for one style and records it as the current style.
        void RenderStyle(SupplierImportStyle style)
        {
            currentStyle = style;
            imageGrid.Items.Clear();
            // Images can be edited only after a scan or once analysis is ready for review.
            bool editable = session.Phase is AIVideoStudio.Core.Services.BlankImportPhase.Scanned or AIVideoStudio.Core.Services.BlankImportPhase.Ready;
            foreach (var image in style.Images)
            {
                bool analyzable = SupplierImportPolicy.IsAnalyzable(image);
                // Rendering writes to the model: an image that cannot be analysed is always
                // unselected.
                if (!analyzable) image.Selected = false;
                var panel = new StackPanel { Spacing = 6, Width = 190, Margin = new Thickness(4) };
                var preview = new Image { Height = 120, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
                preview.Loaded += (_, _) => Block(Thumb.LoadAsync(image.Path, 180, preview));
                panel.Children.Add(preview);
                panel.Children.Add(new TextBlock { Text = Path.GetFileName(image.Path), TextWrapping = TextWrapping.Wrap, MaxLines = 2 });
                var check = new CheckBox { Content = "勾选此文件", IsChecked = image.Selected, IsEnabled = editable && analyzable };
                // Each checkbox writes straight to the image, then refreshes the style row and the
                // counts.
                check.Checked += (_, _) => { image.Selected = true; SyncStyleButton(style); Refresh(); };
                check.Unchecked += (_, _) => { image.Selected = false; SyncStyleButton(style); Refresh(); };
                panel.Children.Add(check);
                // Checked in order: COLOR_COLLECTION, then FRONT view, BACK view, SIZE_CHART and
                // COMPOSITION_LABEL. A COLOR_COLLECTION image whose view is FRONT therefore shows
                // index 5. Usage can be edited only for image files.
                var usage = new ComboBox { ItemsSource = new[] { "按资料用途判断", "正面图", "背面图", "尺码表", "面料/成分", "颜色合集（非单色底图）" }, SelectedIndex = image.Kind == "COLOR_COLLECTION" ? 5 : image.View == "FRONT" ? 1 : image.View == "BACK" ? 2 : image.Kind == "SIZE_CHART" ? 3 : image.Kind == "COMPOSITION_LABEL" ? 4 : 0, HorizontalAlignment = HorizontalAlignment.Stretch, IsEnabled = editable && SupplierImportPolicy.IsImage(image.Path) };
                // Each choice sets View and Kind as a pair. A view choice clears Kind, a kind
                // choice clears View, and index 0 clears both.
                usage.SelectionChanged += (_, _) => { switch (usage.SelectedIndex) { case 1: image.View="FRONT"; image.Kind=""; break; case 2: image.View="BACK"; image.Kind=""; break; case 3: image.View=""; image.Kind="SIZE_CHART"; break; case 4: image.View=""; image.Kind="COMPOSITION_LABEL"; break; case 5: image.View=""; image.Kind="COLOR_COLLECTION"; break; default: image.View=""; image.Kind=""; break; } };
                panel.Children.Add(usage);
                var color = new TextBox { Header = "本图颜色（单色底图只填一种）", PlaceholderText = "例如：白色", Text = image.Color, MaxLength = 30, HorizontalAlignment = HorizontalAlignment.Stretch, IsEnabled = editable && analyzable };
                // A null text box value is stored as an empty string; anything else is trimmed
                // first.
                color.TextChanged += (_, _) => image.Color = color.Text?.Trim() ?? "";
                panel.Children.Add(color);
                imageGrid.Items.Add(panel);
            }
            SyncStyleButton(style);
            Refresh();
        }
        // Reads plan, so it may run only after a scan or after a running session's plan is reused.
        void Refresh()
        {
            var selected = plan.Styles.Where(style => style.Selected).ToArray();
            var selectedImages = selected.SelectMany(style => style.Images).Where(image => image.Selected).ToArray();
            // With a current style, the status shows that style's own counts instead of the
            // totals.
            reviewStatus.Text = currentStyle is null
                ? $"已选择 {selected.Length} 款 · {selectedImages.Length} 张图片"
                : $"当前款式：{currentStyle.StyleNo} · 已勾选 {currentStyle.Images.Count(image => image.Selected)} / {currentStyle.Images.Count} 张";
            summary.Text = $"已选择 {selected.Length} 款 · {selectedImages.Length} 张图片";
        }
        // Runs on every session change and once before the dialog opens, bringing the controls in
        // line with phase, progress and running state.
        void RenderProgress()
        {
            var phase = session.Phase; var running = session.Running; var progress = session.Progress;
            bool editable = phase is AIVideoStudio.Core.Services.BlankImportPhase.Scanned or AIVideoStudio.Core.Services.BlankImportPhase.Ready;
            // Progress is shown for every phase after the scan.
            bool analyzing = phase != AIVideoStudio.Core.Services.BlankImportPhase.Scanned;
            phaseProgress.Visibility = analyzing ? Visibility.Visible : Visibility.Collapsed;
            phaseText.Visibility = analyzing ? Visibility.Visible : Visibility.Collapsed;
            stopTask.Visibility = running ? Visibility.Visible : Visibility.Collapsed;
            phaseProgress.Maximum = Math.Max(1, progress.StyleCount);
            // Overall progress counts whole styles plus the fraction of the current one.
            // StyleIndex 2 with Current 1 of Total 4 gives (2 − 1) + 0.25 = 1.25, clamped to the
            // style count.
            phaseProgress.Value = Math.Clamp((progress.StyleIndex - (progress.Current >= progress.Total && progress.Total>0 ? 0 : 1)) + (progress.Total <= 0 ? 0 : (double)progress.Current / progress.Total), 0, Math.Max(1, progress.StyleCount));
            // The current file is appended only when it is non-empty.
            phaseText.Text = phase switch {
                AIVideoStudio.Core.Services.BlankImportPhase.Analyzing => $"正在分析第 {progress.StyleIndex}/{progress.StyleCount} 款：{progress.StyleNo}\n{progress.Message}{(progress.CurrentFile.Length==0?"":" · "+progress.CurrentFile)}",
                AIVideoStudio.Core.Services.BlankImportPhase.Importing => $"正在保存第 {progress.StyleIndex}/{progress.StyleCount} 款：{progress.StyleNo}\n{progress.Message}",
                AIVideoStudio.Core.Services.BlankImportPhase.Ready => "AI 分类完成，请核对资料后确认保存。",
                AIVideoStudio.Core.Services.BlankImportPhase.Cancelled => "任务已停止，可重新开始分析。",
                AIVideoStudio.Core.Services.BlankImportPhase.Failed => "任务失败：" + session.Error,
                AIVideoStudio.Core.Services.BlankImportPhase.Complete => "导入完成。", _ => ""
            };
            if (phase == AIVideoStudio.Core.Services.BlankImportPhase.Scanned) sourceInfo.Text = $"扫描完成：{plan.Styles.Count} 款 · {plan.Styles.Sum(style => style.Images.Count)} 张图片。勾选款式和图片后再开始 AI 分析。";
            else if (phase == AIVideoStudio.Core.Services.BlankImportPhase.Ready) sourceInfo.Text = $"AI 分类完成：{session.SelectedStyles.Count} 款。请检查正面、背面、面料和尺码信息，然后确认保存。";
            else sourceInfo.Text = "批量导入任务：" + phaseText.Text.Split('\n')[0];
            // The list, grid and select-all buttons lock outside editable phases; stop works only
            // while running.
            styleList.IsEnabled = editable; imageGrid.IsHitTestVisible = editable; allSelected.IsEnabled = editable; clearSelected.IsEnabled = editable; stopTask.IsEnabled = running;
            // Ready offers saving. Failed or cancelled offers a retry of whichever step ran last.
            // Any other phase offers to start analysis.
            if (dialog is not null) { dialog.PrimaryButtonText = running ? "后台运行" : "取消"; dialog.SecondaryButtonText = phase == AIVideoStudio.Core.Services.BlankImportPhase.Ready ? "确认保存" : phase is AIVideoStudio.Core.Services.BlankImportPhase.Failed or AIVideoStudio.Core.Services.BlankImportPhase.Cancelled ? (session.LastRunPhase==AIVideoStudio.Core.Services.BlankImportPhase.Importing?"重试保存":"重新分析") : "开始 AI 分析"; dialog.IsSecondaryButtonEnabled = editable || phase is AIVideoStudio.Core.Services.BlankImportPhase.Ready or AIVideoStudio.Core.Services.BlankImportPhase.Failed or AIVideoStudio.Core.Services.BlankImportPhase.Cancelled; }
        }
        async Task AnalyzeSelected()
        {
            var selected = AIVideoStudio.Core.Services.BlankImportWorkflow.SelectedStyles(plan).ToArray();
            if (selected.Length == 0) throw new InvalidOperationException("请至少勾选一个款式和一张图片。");
            // Unselected images are removed from each selected style's list, not just left
            // unselected.
            foreach (var style in selected) style.Images = AIVideoStudio.Core.Services.BlankImportWorkflow.SelectedImages(style).ToList();
            // The selection is recorded before the run starts, so progress and later saving use
            // it.
            session.SetSelection(selected);
            var client = new CloudGarmentClient(Services.HttpClient, Endpoint, Token);
            // Runs under the Analyzing phase and moves to Ready when every style has been
            // analysed.
            var analysis = session.StartAsync(AIVideoStudio.Core.Services.BlankImportPhase.Analyzing, AIVideoStudio.Core.Services.BlankImportPhase.Ready, async ct =>
            {
                for (int index = 0; index < selected.Length; index++)
                {
                    var style = selected[index];
                    await AIVideoStudio.Core.Services.SupplierImportRunner.AnalyzeWithProgressAsync(client, style, progress => session.Update(new AIVideoStudio.Core.Services.BlankImportProgress(style.StyleNo, index + 1, selected.Length, progress.Current, progress.Total, progress.CurrentFile, progress.Message)), () => { }, ct, index + 1, selected.Length, false);
                    // After analysis, every analysable image marked front or back is selected
                    // again, so it is included in the save.
                    foreach (var existing in style.Images)
                        if (existing.View is "FRONT" or "BACK" && SupplierImportPolicy.IsAnalyzable(existing))
                            existing.Selected = true;
                    // A style with no front image ends the run here, and later styles are not
                    // analysed.
                    if (AIVideoStudio.Core.Services.BlankImportWorkflow.Front(style) is null) throw new InvalidOperationException("款式 " + style.StyleNo + " 未识别到正面图，请回到核对页面选择一张正面图片。");
                }
            });
            // Shows the running state before waiting.
            RenderProgress();
            try { await analysis; }
            catch { if (_blankImportDialog is not null) RenderProgress(); }
            // The current style is re-rendered only after a successful analysis, so its images
            // show their new usage.
            if (_blankImportDialog is not null && session.Phase == AIVideoStudio.Core.Services.BlankImportPhase.Ready && currentStyle is not null)
                RenderStyle(currentStyle);
        }
// Each row's Tag carries its style, and selecting a row renders that style.
styleList.SelectionChanged += (_,_) => { if(styleList.SelectedItem is ListViewItem selectedRow && selectedRow.Tag is SupplierImportStyle selectedStyle) RenderStyle(selectedStyle); };
// Select-all and clear stay off until a scan has produced a plan.
allSelected.IsEnabled=false; clearSelected.IsEnabled=false;
// Stops the shared session's run, whether or not this dialog started it.
stopTask.Click += (_,_) => AIVideoStudio.Core.Services.BlankImportSession.Shared.Stop();
// A run still in progress when the dialog reopens reuses the session's plan and rebuilds the list
// from it; the dialog then opens with the handlers below, so its buttons hand the run to the
// background.
if(session.Plan is not null && session.Running){plan=session.Plan;styleList.Items.Clear();foreach(var style in plan.Styles){var item=new ListViewItem{Tag=style,Padding=new Thickness(0)};var line=new Grid{MinHeight=82,Padding=new Thickness(10),ColumnDefinitions={new ColumnDefinition{Width=new GridLength(34)},new ColumnDefinition(),new ColumnDefinition{Width=new GridLength(44)}}};var check=new CheckBox{IsChecked=style.Selected,Content=""};check.Checked+=(_,_)=>style.Selected=true;check.Unchecked+=(_,_)=>style.Selected=false;Grid.SetColumn(check,0);line.Children.Add(check);var text=new StackPanel{Spacing=5,VerticalAlignment=VerticalAlignment.Center};text.Children.Add(new TextBlock{Text=style.StyleNo,FontSize=16,FontWeight=Microsoft.UI.Text.FontWeights.SemiBold});text.Children.Add(Tiny(style.DisplayName+" · "+style.Category+"\nChinaZone："+style.ChinaZoneType+" · 编号："+style.ProductCode+"\n主题："+(style.ThemeZh.Length==0?"待识别":style.ThemeZh))); Grid.SetColumn(text,1); line.Children.Add(text);var badge=new TextBlock{Text=style.Images.Count(image=>SupplierImportPolicy.IsAnalyzable(image))+"图 · "+Mb(style.Images.Sum(image=>image.Length)),HorizontalAlignment=HorizontalAlignment.Right,VerticalAlignment=VerticalAlignment.Center,Opacity=.62}; Grid.SetColumn(badge,2);line.Children.Add(badge); item.Content=line;styleList.Items.Add(item);}styleList.SelectedIndex=0;}
// Marks the source as the PC and stores the chosen path. The scan is bounded by ApiTimeout, and
// the list is rebuilt with a checkbox, description and badge per style; the badge counts
// analysable images and their total size. Selecting row 0 renders the first style through
// SelectionChanged. A failed scan is reported in sourceInfo.
choose.Click += async (_,_) => { try { var folder=await new FolderPicker { SuggestedStartLocation=PickerLocationId.DocumentsLibrary, ViewMode=PickerViewMode.List }.PickSingleFolderAsync(); if(folder!=null){session.Source="PC";Set("PrintCenterImportPath",folder.Path); sourceInfo.Text="已选择："+folder.Path+"\n正在扫描文件夹……"; dialog.PrimaryButtonText="后台运行";plan=await AIVideoStudio.Core.Services.BlankImportWorkflow.SelectFolderAsync(folder.Path).WaitAsync(ApiTimeout); styleList.Items.Clear(); foreach(var style in plan.Styles) { var item=new ListViewItem { Tag=style, Padding=new Thickness(0) }; var line=new Grid { MinHeight=82,Padding=new Thickness(10), ColumnDefinitions={new ColumnDefinition{Width=new GridLength(34)},new ColumnDefinition(),new ColumnDefinition { Width=new GridLength(44) }} }; var check=new CheckBox { IsChecked=style.Selected, Content="" }; check.Checked+=(_,_)=>style.Selected=true;check.Unchecked+=(_,_)=>style.Selected=false;Grid.SetColumn(check,0);line.Children.Add(check); var text=new StackPanel { Spacing=5, VerticalAlignment=VerticalAlignment.Center }; text.Children.Add(new TextBlock { Text=style.StyleNo, FontSize=16, FontWeight=Microsoft.UI.Text.FontWeights.SemiBold }); text.Children.Add(Tiny(style.DisplayName + " · " + style.Category + "\nChinaZone：" + style.ChinaZoneType + " · 编号：" + style.ProductCode + "\n主题：" + (style.ThemeZh.Length==0 ? "待识别" : style.ThemeZh))); Grid.SetColumn(text,1); line.Children.Add(text); var badge=new TextBlock { Text=$"{style.Images.Count(image=>SupplierImportPolicy.IsAnalyzable(image))}图 · {Mb(style.Images.Sum(image=>image.Length))}", HorizontalAlignment=HorizontalAlignment.Right, VerticalAlignment=VerticalAlignment.Center, Opacity=.62 }; Grid.SetColumn(badge,2);line.Children.Add(badge); item.Content=line;styleList.Items.Add(item);} styleList.SelectedIndex=0; allSelected.IsEnabled=true;clearSelected.IsEnabled=true;Refresh();} }catch(Exception error){sourceInfo.Text="扫描失败："+error.Message;} };
// Select-all checks only analyzable images but marks every style, and redraws the current style
// when a scan has shown one (a scan with no styles shows none).
allSelected.Click += (_,_) => { if(plan==null)return; foreach(var style in plan.Styles){foreach(var image in style.Images)image.Selected=SupplierImportPolicy.IsAnalyzable(image); style.Selected=true;} foreach(ListViewItem row in styleList.Items) if(row.Content is Grid g&&g.Children[0] is CheckBox cb) cb.IsChecked=true; if(currentStyle!=null)RenderStyle(currentStyle); Refresh(); };
// Mirrors select-all but clears everything. The first child of each row grid is the checkbox, and
// setting it also fires its handler, which writes style.Selected.
clearSelected.Click += (_,_) => { if(plan==null)return; foreach(var style in plan.Styles){foreach(var image in style.Images)image.Selected=false; style.Selected=false;} foreach(ListViewItem row in styleList.Items) if(row.Content is Grid g&&g.Children[0] is CheckBox cb) cb.IsChecked=false; if(currentStyle!=null)RenderStyle(currentStyle); Refresh(); };
        // Cancelling the close keeps the dialog open until the handler calls Hide itself. A
        // running task is handed to the background in its current phase; otherwise the session is
        // cleared.
        async void primary(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            args.Cancel = true;
            if (session.Running)
            {
                AIVideoStudio.Core.Services.BlankImportSession.Shared.RunInBackground(session.Phase == AIVideoStudio.Core.Services.BlankImportPhase.Importing
                    ? AIVideoStudio.Core.Services.BlankImportPhase.Importing
                    : AIVideoStudio.Core.Services.BlankImportPhase.Analyzing);
                sender.Hide(); return;
            }
            AIVideoStudio.Core.Services.BlankImportSession.Shared.Clear(); sender.Hide();
        }
        // Also cancels the automatic close. A running task goes to the background; Ready saves; a
        // failed import retries; any other state starts analysis.
        async void secondary(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            args.Cancel = true;
            if (session.Running) { AIVideoStudio.Core.Services.BlankImportSession.Shared.RunInBackground(session.Phase == AIVideoStudio.Core.Services.BlankImportPhase.Importing ? AIVideoStudio.Core.Services.BlankImportPhase.Importing : AIVideoStudio.Core.Services.BlankImportPhase.Analyzing); sender.Hide(); return; }
            // After review, the user picks sales channels, with Amazon preselected, before the
            // import starts.
            if (session.Phase == AIVideoStudio.Core.Services.BlankImportPhase.Ready)
            {
                try
                {
                    var channels = PrintService.MultiComboBoxValue("销售渠道", "留空时，尚未开始的商品吊牌将跳过 Amazon / AliExpress / Otto 渠道。", new[]{"Amazon"}, PrintService.ParseSalesChannels("Amazon,AliExpress,Otto"), PrintService.SalesChannelOptions);
                    // The import runs in the background. The completion message goes to an info
                    // dialog if this dialog has closed, or to sourceInfo if it is still open.
                    _ = Start(() => AIVideoStudio.Core.Services.BlankImportSession.Shared.BeginImportAsync(channels.ToArray(), async ct =>
                    {
                        try { await ImportSelectedAsync(); return "批量导入完成，请进入“无模特图处理”确认剩余渠道并开始 VTON。"; }
                        catch(Exception error) { return "批量导入失败："+error.Message; }
                    }), progress => { }, (message, success) => { if (_blankImportDialog is null) ShowInfoDialog("批量导入", message); else sourceInfo.Text=session.Phase==AIVideoStudio.Core.Services.BlankImportPhase.Ready?("AI 分类完成。"+message):message; _blankImportDialog = null; }, () => _blankImportDialog=null);
                    // The dialog closes and the page changes without waiting for the import.
                    sender.Hide();
                    ShellHost.Current?.NavigateTo(typeof(BeforeAfterPage));
                }
                catch (Exception error) { ShowInfoDialog("保存失败", error.Message); }
                return;
            }
            // Retries an import that failed, keeping the earlier analysis.
            if (session.Phase == AIVideoStudio.Core.Services.BlankImportPhase.Failed && session.LastRunPhase == AIVideoStudio.Core.Services.BlankImportPhase.Importing)
            {
                try
                {
                    // All three channels are preselected for the retry.
                    var channels = PrintService.MultiComboBoxValue("选项", "重试导入", new[]{"Amazon,AliExpress,Otto"}, PrintService.ParseSalesChannels("Amazon,AliExpress,Otto"), PrintService.SalesChannelOptions);
                    _ = Start(() => AIVideoStudio.Core.Services.BlankImportSession.Shared.BeginImportAsync(channels.ToArray(), async ct =>
                    {
                        try { await ImportSelectedAsync(); return "导入完成，请进入“无模特图处理”确认剩余渠道并开始 VTON。"; }
                        catch(Exception error) { return "导入失败："+error.Message; }
                    }), progress => { }, (message, success) => { if (_blankImportDialog is null) ShowInfoDialog("批量导入", message); else sourceInfo.Text=session.Phase==AIVideoStudio.Core.Services.BlankImportPhase.Ready?("AI 分类完成。"+message):message; _blankImportDialog = null; }, () => _blankImportDialog=null);
                    sender.Hide();
                    ShellHost.Current?.NavigateTo(typeof(BeforeAfterPage));
                }
                catch (OperationCanceledException) { args.Cancel = true; }
                return;
            }
            // Any error, such as nothing being selected, is recorded on the session and shown.
            try { await AnalyzeSelected(); }
            catch (Exception error) { session.Fail(error.Message); RenderProgress(); }
        }
        dialog.PrimaryButtonClick += primary;
        dialog.SecondaryButtonClick += secondary;
        // Both handlers are detached when the dialog closes, so a later opening does not run them
        // twice.
        dialog.Closed += (_, _) => dialog.PrimaryButtonClick -= primary;
        dialog.Closed += (_, _) => dialog.SecondaryButtonClick -= secondary;
        // Progress tracking is attached only while the dialog is shown.
        session.Changed += RenderProgress;
        RenderProgress();
        await dialog.ShowAsync();
        session.Changed -= RenderProgress;
        // Clears the open marker, so background callbacks report through info dialogs instead of
        // these controls.
        _blankImportDialog = null;
    }

}
