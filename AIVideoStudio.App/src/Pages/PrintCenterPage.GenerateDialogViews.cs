using System;
using System.Linq;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage;

namespace AIVideoStudio.App.Pages;

/// <summary>打印中心：
/// 选图 → 后端 AI 分析（花型·风格·配色）→ 品牌选几款 → 生成印花图。
/// 每个品牌各生成 1 张。</summary>
public sealed partial class PrintCenterPage : Page
{
    private sealed partial class GenerateDialogState
    {
        internal void RenderAnalysis(JsonElement analysis, bool cached)
        {
            analysisBody.Children.Clear();
            var print = analysis.TryField("print");
            var motif = analysis.TryField("motif");
            var extract = analysis.TryField("extractability");
            string suggestion = S(analysis, "mode_recommendation") == "innovate" ? "创新模式" : "复刻模式";
            analysisBody.Children.Add(Row((Label("参考图分析", 14), 1.0), (Chip(cached ? "复用缓存" : "本次分析"), -1.0)));
            // The field is compared as the string "False", so a missing or non-boolean "present"
            // value is reported as a detected print.
            analysisBody.Children.Add(Quiet($"系统建议：{suggestion}" + (S(print, "present") == "False" ? " · 未稳定检测到印花" : " · 已检测到印花"), 11));
            if (S(motif, "description").Length > 0) analysisBody.Children.Add(Quiet("花型：" + S(motif, "description"), 11));
            if (S(motif, "repeat").Length > 0) analysisBody.Children.Add(Quiet($"重复/密度：{S(motif, "repeat")} · {S(motif, "density")}", 11));
            string[] styles = A(analysis, "style").Select(x => x.ToString()).Where(x => x.Length > 0).ToArray();
            if (styles.Length > 0) analysisBody.Children.Add(Quiet("风格：" + string.Join("、", styles), 11));
            // At most 6 colours are shown; palette entries without a hex value are skipped before
            // the cap is applied, so up to 6 non-empty values appear.
            string[] palette = A(analysis, "palette").Select(x => S(x, "hex")).Where(x => x.Length > 0).Take(6).ToArray();
            if (palette.Length > 0) analysisBody.Children.Add(Quiet("配色：" + string.Join(" ", palette), 11));
            if (S(extract, "level").Length > 0)
                analysisBody.Children.Add(Quiet("可提取性：" + S(extract, "level")
                    + (A(extract, "reasons").Length > 0 ? " · " + string.Join("；", A(extract, "reasons").Select(x => x.ToString())) : ""), 11));
            // 模式推荐
            if (S(analysis, "mode_recommendation").Length > 0)
            {
                // Index 1 is the innovate mode and 0 the replicate mode; the hint only appears
                // when the current selection differs from the recommendation.
                int recommended = S(analysis, "mode_recommendation") == "innovate" ? 1 : 0;
                if (mode.SelectedIndex != recommended) analysisBody.Children.Add(Quiet("可切换上方模式；分析结果在两种模式间共用。", 11));
            }
            analysisCard.Visibility = Visibility.Visible;
            _ = ScrollIntoView(analysisCard);
            Sync();
        }
        internal void RenderBrands()
        {
            brandsPanel.Children.Clear();
            if (!page._canPrintBrands)
            {
                brandHint.Text = "当前后台尚未启用品牌库。";
                Sync();
                return;
            }
            if (brands.Count == 0)
            {
                brandHint.Text = "还没有品牌。请先在开发页「品牌管理」添加（最多 3 个）。";
                Sync();
                return;
            }
            // 默认预选「默认品牌」或第 1 个
            if (selectedBrands.Count == 0)
            {
                var def = brands.FirstOrDefault(b => S(b, "is_default") == "True");
                // FirstOrDefault on JsonElement yields a default element whose ValueKind is
                // Undefined, so the Object check is what tells "no default brand" apart from a
                // match.
                var preselected = def.ValueKind == JsonValueKind.Object ? def : brands[0];
                if (S(preselected, "id").Length > 0) selectedBrands.Add(S(preselected, "id"));
            }
            foreach (var b in brands)
            {
                string id = S(b, "id");
                var label = Row(
                    (page.Photo(S(b, "logo_file_id"), 28), -1.0),
                    (Stack(Label(S(b, "name"), 13), Quiet(S(b, "brand_text"), 10)), 1.0));
                var check = new CheckBox
                {
                    IsChecked = selectedBrands.Contains(id),
                    MinWidth = 0,
                    MinHeight = 34,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Content = label,
                };
                check.Checked += (_, _2) =>
                {
                    // The limit of 3 is enforced here rather than by disabling boxes; the Contains
                    // check lets a re-raised Checked for an already-selected id pass instead of
                    // being bounced.
                    if (selectedBrands.Count >= 3 && !selectedBrands.Contains(id))
                    {
                        // Setting IsChecked to false raises Unchecked, whose Remove is a no-op
                        // because the id was never added, so the count stays correct.
                        check.IsChecked = false;
                        SetStatus("最多选择 3 个品牌。", InfoBarSeverity.Warning);
                        return;
                    }
                    selectedBrands.Add(id);
                    brandHint.Text = $"已选 {selectedBrands.Count} / 3 个品牌，每个品牌生成 1 张。";
                    UpdatePrice();
                    Sync();
                };
                check.Unchecked += (_, _2) =>
                {
                    selectedBrands.Remove(id);
                    brandHint.Text = $"已选 {selectedBrands.Count} / 3 个品牌，每个品牌生成 1 张。";
                    UpdatePrice();
                    Sync();
                };
                brandsPanel.Children.Add(check);
            }
            brandHint.Text = $"已选 {selectedBrands.Count} / 3 个品牌，每个品牌生成 1 张。";
            UpdatePrice();
            Sync();
        }
        // A second copy of the pending-job check that RefreshRecentAsync (PrintCenterPage.WorkspaceSteps.cs) makes inline.
#if false
        /// <summary>
        /// A job counts as finished only when it is the pending job and has reached a terminal
        /// status; pending and running jobs do not match.
        /// </summary>
        internal bool IsPendingJobFinished(JsonElement j) => S(j, "id") == page._pendingJob && S(j, "status") is "succeeded" or "failed";
#endif
        internal void OnInstructionChanged(object a, Microsoft.UI.Xaml.Controls.TextChangedEventArgs b) => Sync();
        internal void RenderPrintJobs(JsonElement[] jobs)
        {
            recentList.Children.Clear();
            bool any = false;
            // Only the 5 newest entries in the given order are shown; an empty array leaves the
            // "no records" text below.
            foreach (var job in jobs.Take(5))
            {
                any = true;
                string status = S(job, "status");
                JsonElement request = job.TryField("request");
                JsonElement result = job.TryField("result");
                string resultId = S(P(result), "file_id");
                bool trashed = S(result, "status") == "trashed";
                string recentName = S(request, "name");
                if (recentName.Length == 0) recentName = "未命名生成";
                // A trashed result overrides the job status, and unknown statuses are shown as raw
                // text.
                string recentState = trashed ? "已移入回收站" : status switch
                {
                    "succeeded" => "已完成", "failed" => "失败", "pending" => "排队中",
                    "running" => "生成中", _ => status,
                };
                if (!trashed && status == "failed" && S(job, "error").Length > 0) recentState += " · " + S(job, "error");
                var body = new StackPanel { Spacing = 2, Children = { Label(recentName, 13) } };
                var stateText = Quiet(recentState, 11);
                stateText.MaxLines = 1;
                stateText.TextTrimming = Microsoft.UI.Xaml.TextTrimming.CharacterEllipsis;
                body.Children.Add(stateText);
                FrameworkElement thumb = resultId.Length > 0
                    ? page.Photo(resultId, 52)
                    : new Microsoft.UI.Xaml.Controls.Border { Width = 52, Height = 52, Background = Ink(28, 28, 32), CornerRadius = new Microsoft.UI.Xaml.CornerRadius(6) };
                var open = new Button { Content = trashed ? "已移入回收站" : (status == "succeeded" ? "使用" : "查看"), MinHeight = 30, FontSize = 12 };
                // The button is active only for a succeeded, non-trashed job whose result carries
                // an id; otherwise the click handler is never reached.
                open.IsEnabled = status == "succeeded" && !trashed && S(result, "id").Length > 0;
                open.Click += async (_, _2) => await OpenJobAsync(job);
                recentList.Children.Add(SurfaceCard(Row((thumb, -1.0), (body, 1.0), (open, -1.0)), 8));
            }
            if (!any) recentList.Children.Add(Quiet("还没有生成记录。", 11));
        }
        internal async void OnAddReferencesClick(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            // The busy flag guards against a second picker opening while uploads run; the cap of 6
            // references is checked again below because one pick can return several files.
            if (busy || references.Count >= 6) return;
            busy = true;
            addRef.IsEnabled = false;
            Sync();
            SetStatus("正在选择参考图…", InfoBarSeverity.Informational);
            try
            {
                string[] raw = (await AIVideoStudio.App.Platform.FilePickerHelpers.PickImagesAsync(App.MainWindowHandle))
                    .Where(path => !string.IsNullOrWhiteSpace(path)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
                if (raw.Length == 0) { SetStatus("", InfoBarSeverity.Informational); return; }
                // Example: with 4 references already present and 5 files picked, capacity is 2,
                // two are uploaded and tooMany is 3.
                int capacity = 6 - references.Count;
                var paths = raw.Take(capacity).ToArray();
                int tooMany = raw.Length - paths.Length;
                SetStatus(tooMany > 0 ? $"正在上传 {paths.Length} 张参考图（另有 {tooMany} 张超出上限，已忽略）…" : $"正在上传 {paths.Length} 张参考图…", InfoBarSeverity.Informational);
                int added = 0, failed = 0;
                foreach (var path in paths)
                {
                    try
                    {
                        var uploaded = await page._client.UploadAsync(path, page._life.Token);
                        // Check runs after every upload so a closed page stops the loop instead of
                        // adding ids to a dead view.
                        page.Check();
                        string id = S(uploaded, "id");
                        // An id already in the list is not added again, so re-uploading the same
                        // image does not duplicate a reference.
                        if (id.Length > 0 && !references.Contains(id)) { references.Add(id); added++; }
                    }
                    catch (OperationCanceledException) { throw; }
                    catch { failed++; }
                }
                if (added > 0) RenderReferences();
                ResetAnalysis();
                string text = added > 0 ? $"已添加 {added} 张参考图" : "没有新增参考图";
                if (tooMany > 0) text += $"；最多 6 张，自动忽略 {tooMany} 张";
                if (failed > 0) text += $"；{failed} 张上传失败";
                SetStatus(added > 0 ? text + (legacy ? "，可直接点「生成（兼容模式）」。" : "，请点「分析参考图」。") : text,
                    failed > 0 ? InfoBarSeverity.Warning : InfoBarSeverity.Success);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { SetStatus(ex.Message, InfoBarSeverity.Error); }
            finally { busy = false; addRef.IsEnabled = references.Count < 6; Sync(); }
        }
        // A second copy of OnGenerateClick, the generate button's handler that WireBridgeApi hooks.
#if false
        internal async void OnGenerateBrandsClick(object a, Microsoft.UI.Xaml.RoutedEventArgs b) => await Generate();
#endif
        internal async void OnAnalyzeClick(object a, Microsoft.UI.Xaml.RoutedEventArgs b) => await Analyze();
        internal async void OnGenerateClick(object a, Microsoft.UI.Xaml.RoutedEventArgs b) => await Generate();
        internal async void OnRefreshRecentClick(object a, Microsoft.UI.Xaml.RoutedEventArgs b) => await RefreshRecentAsync();
        // A second copy of the dialog's own close button (CloseButtonText, PrintCenterPage.AiWorkspace.cs), which closes it.
#if false
        internal void OnCloseClick(object a, Microsoft.UI.Xaml.RoutedEventArgs b) => dialog.Hide();
#endif
        internal void SizeContent()
        {
            double windowWidth = page.XamlRoot?.Size.Width ?? 1200;
            double windowHeight = page.XamlRoot?.Size.Height ?? 800;
            // Content is kept between 280 and 1040 wide with 64 pixels of margin; a missing
            // XamlRoot falls back to a 1200 by 800 window, giving 1040 by 630.
            content.Width = Math.Max(280, Math.Min(1040, windowWidth - 64));
            content.Height = Math.Max(260, Math.Min(690, windowHeight - 170));
        }
        internal void SizeDialog()
        {
            SizeContent();
            // The dialog's max width adds the same 64 pixels back so the sized content is not
            // clipped by the dialog's default limit.
            dialog.Resources["ContentDialogMaxWidth"] = content.Width + 64;
            dialog.Resources["ContentDialogMaxHeight"] = Math.Max(320, (page.XamlRoot?.Size.Height ?? 800) - 40);
        }
        internal void OnXamlRootChanged(Microsoft.UI.Xaml.XamlRoot sender, Microsoft.UI.Xaml.XamlRootChangedEventArgs args) => SizeDialog();
        internal void OnDialogClosed(Microsoft.UI.Xaml.Controls.ContentDialog a, Microsoft.UI.Xaml.Controls.ContentDialogClosedEventArgs b)
        {
            // Unsubscribing from XamlRoot changes stops resize callbacks reaching a dialog that
            // has already closed.
            page.XamlRoot.Changed -= new Windows.Foundation.TypedEventHandler<Microsoft.UI.Xaml.XamlRoot, Microsoft.UI.Xaml.XamlRootChangedEventArgs>(OnXamlRootChanged);
            closed = true;
        }
    }
}
