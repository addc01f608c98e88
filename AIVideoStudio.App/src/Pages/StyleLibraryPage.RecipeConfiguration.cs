using System.Text.Json;
using AIVideoStudio.App.Controls;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// The style id is hashed with SHA-256 to a hex file name, so any id gives a safe file name of
    /// fixed length, stored under the current session.
    /// </summary>
    private string RecipeDefaultsPath(string styleId) => Path.Combine(AppPaths.RootDirectory, "style-library-cache", _session!, "recipe-defaults", Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(styleId))) + ".json");
    /// <summary>
    /// A file that is missing means there are no earlier defaults. A file that is unreadable, or
    /// that belongs to a different style, throws instead of being ignored.
    /// </summary>
    private StylingBatchRequest? ReadRecipeDefaults(string styleId) { string p = RecipeDefaultsPath(styleId); if (!File.Exists(p)) return null; var r = JsonSerializer.Deserialize<StylingBatchRequest>(File.ReadAllText(p)); if (r is null || r.SourceStyleId != styleId) throw new InvalidOperationException("上次搭配设置不完整，请保留文件联系管理员。"); StylingBatchReview.Validate(r); return r; }
    private void SaveRecipeDefaults(StylingBatchRequest request) { StylingBatchReview.Validate(request); string p = RecipeDefaultsPath(request.SourceStyleId); // Per-operation temp: overlapping saves must not share a file.
        // Writing to a temp file and then moving it over the target means readers see either the
        // old file or the complete new one. The finally block removes the temp file if the move
        // did not happen.
        Directory.CreateDirectory(Path.GetDirectoryName(p)!); string t = p + "." + Guid.NewGuid().ToString("N") + ".tmp"; try { File.WriteAllText(t, JsonSerializer.Serialize(request)); File.Move(t, p, true); } finally { if (File.Exists(t)) File.Delete(t); } }
    private Task<StylingBatchRequest?> ConfigureRecipeBatchAsync(StyleLibraryStyle style, JsonElement report, CancellationToken ct) => ConfigureRecipeSettingsAsync(style, report, ct, null);
    /// <summary>
    /// The phases SAMPLING and RELEASED get a different label when the batch runs the full
    /// workflow. Any phase not listed falls back to "submission result pending confirmation".
    /// </summary>
    private static string RecipePhase(JsonElement batch) => BatchText(batch,"phase") switch { "SAMPLING" when !StylingBatchReview.IsFullWorkflow(batch)=>"样图生成中","SAMPLING"=>"样图规划／生成中","REVIEW"=>"查看样图后待放行","RELEASED" when StylingBatchReview.IsFullWorkflow(batch)=>"余量规划／生成中","RELEASED"=>"余量生成中","COMPLETED"=>"已完成","STOPPING"=>"已停止排队，原请求续查中","STOPPED"=>"已停止",_=>"提交结果待确认" };
    private static string RecipeItemState(JsonElement item)
    {
        string state = BatchText(item, "state"), stage = BatchText(item, "stage");
        // PLAN_UNKNOWN takes priority over every state, including the final ones.
        if (stage == "PLAN_UNKNOWN") return "方案结果待确认 · 续查原请求";
        // The stage labels apply only while the item has not settled. For the states HELD,
        // SUCCEEDED and SKIPPED, the state label is used instead.
        if (state is not ("HELD" or "SUCCEEDED" or "SKIPPED"))
        {
            if (stage == "PLAN_FAILED") return "完整方案规划失败";
            if (stage == "PLANNING") return "十角色完整方案规划中";
            if (stage == "PLAN_READY") return state == "FAILED" ? "图片生成失败 · 原方案已保留" : "方案已完成 · 待生成图片";
            if (stage == "GENERATING") return "图片生成中";
            if (stage == "STOPPED") return "已停止";
        }
        return state switch
        {
            "HELD" => "待放行",
            "SUCCEEDED" => "已完成",
            "FAILED" => "失败",
            "UNKNOWN" => "结果待确认 · 续查原请求",
            "QUEUED" or "READY" => "排队等待",
            "SUBMITTING" => "正在提交",
            "RUNNING" or "PENDING" or "PROCESSING" or "GENERATING" => "生成中",
            "SKIPPED" => BatchText(item, "reason") is "STOPPED" or "USER_STOPPED" ? "已停止" : BatchReason(BatchText(item, "reason")),
            _ => "状态待确认"
        };
    }
    private async Task<StylingBatchRequest?> ConfigureRecipeSettingsAsync(StyleLibraryStyle style, JsonElement report, CancellationToken ct, string? remakeGroup = null)
    {
        var previous = ReadRecipeDefaults(style.StyleId);
        var garments = new CloudGarmentClient(Services.HttpClient, BaseUrl, Services.Settings.CloudAccountToken ?? "", null, null);
        var groups = await garments.ListAsync("garment-groups", ct);
        // The account may change during any await, so the session is checked again after each
        // network or model call.
        CheckSession();
        if (groups.Count == 0) throw new InvalidOperationException("请先在商品库建立分组并添加商品。");
        var client = _client;
        var accessories = await client.AccessoriesAsync(ct);
        var items = accessories.Where(x => x.Saved).DistinctBy(x => x.ItemId).ToArray();
        CheckSession();
        // This linked source lets the view and the person selector stop when the dialog closes,
        // and also when the caller cancels.
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var person = new BatchPersonSelector(previous?.Gender ?? "FEMALE", true, previous?.ModelReference, true);
        var models = new CloudModelLibraryClient(Services.HttpClient, BaseUrl, Services.Settings.CloudAccountToken ?? "", Path.Combine(AppPaths.RootDirectory, "model-cache"));
        await person.RestoreInitialAsync(models, CheckSession, lifetime.Token);
        CheckSession();
        using var view = new RecipeBatchSettingsView(style, groups, items, previous, report, person, client, CheckSession, lifetime.Token, remakeGroup);
        var dialog = MatchConfirmation(remakeGroup == null ? "批量搭配设置" : "重新搭配 · 补齐模特与配方", view.Root, "免费预检商品颜色");
        dialog.Resources["ContentDialogMaxWidth"] = 1320d;
        dialog.Resources["ContentDialogMaxHeight"] = double.PositiveInfinity;
        var xamlRoot = XamlRoot;
        FitRecipeSettingsDialog(dialog, view, xamlRoot);
        TypedEventHandler<XamlRoot, XamlRootChangedEventArgs> rootChanged = (root, args) => OnRecipeSettingsRootChanged(dialog, view, root, args);
        TypedEventHandler<ContentDialog, ContentDialogOpenedEventArgs> opened = (sender, args) => OnRecipeSettingsOpened(dialog, view, sender, args);
        TypedEventHandler<ContentDialog, ContentDialogClosedEventArgs> closed = (sender, args) => OnRecipeSettingsClosed(dialog, view, sender, args);
        TypedEventHandler<ContentDialog, ContentDialogButtonClickEventArgs> secondary = (sender, args) => OnRecipeSettingsSecondaryClick(dialog, view, sender, args);
        xamlRoot.Changed += rootChanged;
        dialog.Opened += opened;
        dialog.Closed += closed;
        dialog.SecondaryButtonClick += secondary;
        try
        {
            // Only the secondary button returns a request; closing, the primary button or any
            // other result gives null and saves nothing.
            if (await person.ShowAsync(dialog, CheckSession, lifetime.Token) != ContentDialogResult.Secondary) return null;
            CheckSession();
            return view.Request(style.StyleId);
        }
        finally
        {
            // The finally block cancels the linked token and detaches every handler on every exit
            // path, so the dialog and its view cannot react after the call returns.
            lifetime.Cancel();
            xamlRoot.Changed -= rootChanged;
            dialog.Opened -= opened;
            dialog.Closed -= closed;
            dialog.SecondaryButtonClick -= secondary;
            // The active dialog is cleared only if it is still this dialog, so a dialog opened
            // later is not reset by mistake.
            if (_activeDialog == dialog) _activeDialog = null;
        }
    }
    private static Style RecipeSecondaryStyle()
    {
        var style = new Style { TargetType = typeof(Button), BasedOn = (Style)Application.Current.Resources["GlassButtonStyle"] };
        style.Setters.Add(new Setter(Control.FontSizeProperty, 14d));
        style.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 40d));
        style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(12, 8, 12, 8)));
        return style;
    }
    private static void RecipeSyncCards(Grid grid, IReadOnlyList<FrameworkElement> cards)
    {
        for (int i = 0; i < cards.Count; i++)
        {
            // Skip a card that is already in its slot, so an unchanged list leaves the grid
            // untouched.
            if (i < grid.Children.Count && grid.Children[i] == cards[i]) continue;
            // A card may be found elsewhere in the grid; it is taken out first so that it is never
            // a child twice.
            int existing = grid.Children.IndexOf(cards[i]);
            if (existing >= 0) grid.Children.RemoveAt(existing);
            // Whatever sits in slot i is then removed, which keeps the child count from growing
            // while cards are moved.
            if (i < grid.Children.Count) grid.Children.RemoveAt(i);
            grid.Children.Insert(i, cards[i]);
        }
        while (grid.Children.Count > cards.Count) grid.Children.RemoveAt(grid.Children.Count - 1);
    }
    private static FrameworkElement RecipeSampleCard(JsonElement item, out Image image, out TextBlock note, out Button enlarge, out TextBlock status, out TextBlock issue)
    {
        var card = new StackPanel { Spacing = 8 };
        var frame = new Grid { Height = 300, Background = ReportBrush("SurfaceInsetBrush") };
        // A finished item shows a loading note until its image is read. Other items show their
        // state text in the frame instead.
        note = Text(BatchText(item, "state") == "SUCCEEDED" ? "正在读取真实样图…" : RecipeItemState(item), 12);
        note.HorizontalAlignment = HorizontalAlignment.Center;
        note.VerticalAlignment = VerticalAlignment.Center;
        note.Margin = new Thickness(18);
        image = new Image { Stretch = Stretch.Uniform };
        AutomationProperties.SetName(image, BatchText(item, "name") + "实际生成样图");
        frame.Children.Add(image);
        frame.Children.Add(note);
        card.Children.Add(frame);
        card.Children.Add(ReportHeading(BatchText(item, "name"), 15));
        status = Text(GroupStyleSelection.Color(item) + " · " + RecipeItemState(item), 12);
        card.Children.Add(status);
        // This button starts disabled and is returned to the caller, which enables it.
        enlarge = new Button { Content = "放大查看原图", IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Stretch, Style = RecipeSecondaryStyle() };
        card.Children.Add(enlarge);
        issue = Text(StylingBatchReview.SourceIssue(item), 12);
        // The issue line is hidden when SourceIssue returns empty text.
        issue.Visibility = issue.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        card.Children.Add(issue);
        return card;
    }
    private StyleExtractionJournal Journal => new(Path.Combine(AppPaths.RootDirectory, "style-library-requests"), _session!, 8);
#if false // second copies of the journal steps: ExtractAsync (StyleLibraryPage.ExtractDialog.cs) and ExtractionSubmitState read, write and clear the journal they pick
    private Task<StyleExtractionSubmission> ReadSubmission(string style, CancellationToken ct) => Journal.ReadAsync(style, ct);
    private Task WriteSubmission(StyleExtractionSubmission submission, CancellationToken ct) => Journal.WriteAsync(submission, ct);
    private Task ClearSubmission(string style, string key, CancellationToken ct) => Journal.ClearAsync(style, key, ct);
#endif
    private StyleExtractionJournal AccessoryJournal => new(Path.Combine(AppPaths.RootDirectory, "style-accessory-extraction-requests-v1"), _session!, PageSize);
    private StyleExtractionJournal AnalysisJournal => new(Path.Combine(AppPaths.RootDirectory, "style-analysis-requests"), _session!, PageSize);
    private async void OnStyleAction(object sender, RoutedEventArgs e) {
            var button = sender as Button;
            if (button?.Tag is not StyleLibraryCard card || card.Style is not { } style) return;
            await ChangeTrash(style);
        }
        private static string BaseUrl { get {
            var env = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL");
            // The environment variable wins when it is set and not empty. Otherwise the stored
            // setting is used, and after that the built-in address.
            return !string.IsNullOrEmpty(env) ? env : Services.Settings.CloudBaseUrl ?? "https://studio-cloud.example:18444/cloud"; } }
        /// <summary>
        /// The session is a hash of the base URL and the account token. Changing either of them
        /// gives a new session, which also changes the cache and journal folders.
        /// </summary>
        private static string Session => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(BaseUrl + "\n" + Services.Settings.CloudAccountToken)));
        /// <summary>
        /// A changed session or a cancelled page lifetime both throw OperationCanceledException, so
        /// any work in progress is abandoned.
        /// </summary>
        private void CheckSession() { if (_session != Session || _lifetime!.IsCancellationRequested) throw new OperationCanceledException("账号已切换，请刷新风格库。"); }
        internal static bool Pending(StyleLibraryPhoto photo) => photo.Status is "QUEUED" or "PREPARING" or "GENERATING" or "PROCESSING" or "RESULT_UNKNOWN" or "PROCESSING_FAILED";
        private static bool AnalysisPending(StyleLibraryPhoto photo) => photo.AnalysisStatus is "QUEUED" or "RUNNING" or "PREPARING" or "GENERATING" or "RESULT_UNKNOWN" or "RESPONSE_RECEIVED";
        private static bool TrackingPending(StyleLibraryPhoto photo) => Pending(photo) || AnalysisPending(photo);
        /// <summary>
        /// A style needs V5 when it has photos, has no current lightweight presentation, and no
        /// photo is still extracting or analysing.
        /// </summary>
        internal static bool NeedsV5(StyleLibraryStyle s) => s.Photos.Count > 0 && StyleLightweightPresentation.Current(s) is null
            && !s.Photos.Any(TrackingPending);
        internal static bool LegacyAnalysis(StyleLibraryStyle s) => NeedsV5(s) && s.Analysis.ValueKind==JsonValueKind.Object && s.Analysis.TryGetProperty("summary", out var campaign) && campaign.ValueKind==JsonValueKind.String && !string.IsNullOrWhiteSpace(campaign.GetString());
        /// <summary>
        /// The order of these checks sets the priority. Interrupted analysis comes first, then any
        /// pending tracking, then a refresh need, then the current analysis. Photo summaries and
        /// extraction counts come last. A style with no photos ends as "待提取".
        /// </summary>
        internal static string StyleStatus(StyleLibraryStyle s) => s.Photos.Any(p=>p.AnalysisStatus=="RESULT_UNKNOWN") ? "分析中断 / 待确认" : s.Photos.Any(TrackingPending) ? "提取中 / 待确认" : s.AnalysisNeedsRefresh ? "参考图变更 / 待更新" : StyleLightweightPresentation.Current(s) is not null ? "已分析" : StyleLightweightPresentation.Applies(s) ? "参考图变更 / 待更新" : LegacyAnalysis(s) ? "旧版提取 / 建议重提" : s.Photos.Count>0 && s.Photos.All(p=>!string.IsNullOrWhiteSpace(p.Summary)) ? "已分析"
            : s.Photos.Any(p=>!string.IsNullOrWhiteSpace(p.Summary)) ? "部分分析"
            : s.Photos.Count>0 && s.Photos.All(p=>p.Status=="SUCCEEDED") ? "已提取"
            : s.Photos.Any(p=>p.Status=="SUCCEEDED") ? "部分提取"
            : "待提取";
        /// <summary>
        /// Every status not listed here, including the partial, interrupted and legacy states,
        /// falls into the "分析未完成" group.
        /// </summary>
        private static string StatusGroup(StyleLibraryStyle style) => StyleStatus(style) switch { "已分析"=>"已分析", "已提取"=>"已提取", "待提取" or "部分提取" or "提取中 / 待确认"=>"提取未完成", _=>"分析未完成" };
}
