/*
 * Opens the AI print workspace as a ContentDialog, built and run by one GenerateDialogState
 * instance that owns every control and all per-session state. ShowAsync builds the controls and
 * lays them out in two scrolling columns, then waits for the dialog to close. It returns whatever
 * the state's use field holds at that point. In legacy mode the mode selector, the analysis button
 * and the brands card are hidden.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

// The AI print workspace (AI 印花): reference images, analysis, brands, quote and generation jobs.
// Its state is the closure class GenerateDialogState (.GenerateDialogState.cs), its steps .GenerateDialogViews/.GenerateDialogRequests/.WorkspaceSteps.cs.
public sealed partial class PrintCenterPage
{
    /// <summary>Opens the workspace; the answer is the design the user chose to use, or default.</summary>
    Task<JsonElement> ShowAiWorkspaceAsync()
    {
        // Callers have to expect this exception when development access is off.
        if (!_canDevelop) throw new InvalidOperationException("印花开发仅限VIP客户。");
        // Legacy mode applies when either brand printing or reference analysis is not permitted.
        return new GenerateDialogState { page = this, legacy = !_canPrintBrands || !_canReferenceAnalysis }.ShowAsync();
    }

    sealed partial class GenerateDialogState
    {
        /// <summary>
        /// Jobs currently listed in the results card, with the newest first.
        /// </summary>
        readonly List<JsonElement> shownJobs = [];

        /// <summary>
        /// Price and buttons are refreshed together after any input change.
        /// </summary>
        void Sync() { UpdatePrice(); UpdateButtons(); }

        // Jobs answered by a submit or a poll replace the shown ones with the same id; the newest come first.
        void UpsertJobs(JsonElement[] jobs)
        {
            // Each incoming job replaces any shown job whose S(…, "id") matches it, then goes to
            // the front. For a batch [a, b], b ends up on top, followed by a.
            foreach (var job in jobs) { shownJobs.RemoveAll(shown => S(shown, "id") == S(job, "id")); shownJobs.Insert(0, job); }
            // The spread passes a copy, so the renderer never holds the live list.
            RenderPrintJobs([.. shownJobs]);
        }

        /// <summary>
        /// Uses the controls that ShowAsync creates, so it has to run after them. Calling it twice
        /// would attach every handler twice.
        /// </summary>
        void WireBridgeApi()
        {
            addRef.Click += OnAddReferencesClick; analysisButton.Click += OnAnalyzeClick; generateButton.Click += OnGenerateClick;
            refresh.Click += OnRefreshRecentClick; prompt.TextChanged += OnInstructionChanged; name.TextChanged += OnInstructionChanged;
        }

        internal async Task<JsonElement> ShowAsync()
        {
            // Resets all per-session state so each opening starts with no references, brands,
            // selections or analysis.
            references = []; brands = []; selectedBrands = new(StringComparer.Ordinal); analysisId = ""; analysisCent = -1;
            name = Field("印花名称"); prompt = Field("描述你想要的印花（越具体越好）"); prompt.AcceptsReturn = true; prompt.TextWrapping = TextWrapping.Wrap; prompt.MinHeight = 96;
            mode = Select("生成模式", "复刻模式 · 提取参考印花", "创新模式 · 重新设计");
            brandsPanel = new StackPanel { Spacing = 6 }; brandHint = Quiet("正在加载品牌…");
            analysisBody = new StackPanel { Spacing = 4 }; analysisCard = SurfaceCard(analysisBody, 12); analysisCard.Visibility = Visibility.Collapsed;
            analysisButton = new Button { Content = "分析参考图", MinHeight = 34 };
            // SelectedIndex 1 preselects the middle of the three strengths.
            deformStyle = Select("变形方式", "贴合版式", "沿花型", "手绘做旧", "解构重组"); deformStrength = Select("变形强度", "轻融合", "中融合", "深融合"); deformStrength.SelectedIndex = 1;
            theme = Field("开发主题（可选）"); direction = Field("风格方向（可选）"); craft = Field("工艺要求（可选）");
            price = Label("正在获取报价…", 15); status = new InfoBar { IsOpen = false, IsClosable = true };
            generateButton = new Button { Content = "生成", MinHeight = 42, HorizontalAlignment = HorizontalAlignment.Stretch };
            refresh = new Button { Content = "刷新", MinHeight = 30 };
            addRef = new Button { Width = 72, Height = 72, Content = Label("＋", 20) };
            refTiles = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 }; refHint = Quiet("");
            recentList = new StackPanel { Spacing = 8 };
            recentCard = SurfaceCard(Stack(Row((Label("生成结果", 15), 1), (refresh, -1)), Quiet("生成成功后点「使用」，即可放到衣服上预览。"), recentList), 14);
            var left = Stack(Label("① 印花描述", 16), name, prompt, Label("② 参考图与模式", 16), mode, refTiles, refHint, analysisButton, analysisCard,
                new Expander { Header = "风格与工艺（可选）", Content = Stack(theme, direction, craft), HorizontalAlignment = HorizontalAlignment.Stretch });
            var brandsCard = SurfaceCard(Stack(Label("③ 品牌与变形", 15), brandsPanel, brandHint, Row((deformStyle, 1), (deformStrength, 1))), 14);
            // Legacy mode hides the controls tied to reference analysis and brands. The fields
            // still exist, so later code can use them.
            if (legacy) { mode.Visibility = analysisButton.Visibility = brandsCard.Visibility = Visibility.Collapsed; }
            var right = Stack(brandsCard, SurfaceCard(Stack(Label("本次生成", 15), price, generateButton, status), 14), recentCard);
            content = new Grid { ColumnSpacing = 16 };
            content.ColumnDefinitions.Add(new ColumnDefinition()); content.ColumnDefinitions.Add(new ColumnDefinition());
            var leftScroll = Scroll(left); var rightScroll = Scroll(right); Grid.SetColumn(rightScroll, 1);
            content.Children.Add(leftScroll); content.Children.Add(rightScroll);
            // A ContentDialog needs the XamlRoot of the hosting page before it can be shown.
            dialog = new ContentDialog { Title = "AI 印花工作台", Content = content, CloseButtonText = "关闭", XamlRoot = page.XamlRoot, RequestedTheme = ElementTheme.Dark };
            SizeDialog();
            // Loading starts only once the dialog is open, so the UI is visible before any data
            // arrives.
            dialog.Opened += (_, _) => Load();
            dialog.Closed += OnDialogClosed;
            // Completes when the dialog closes; use has been set by then, or it stays default.
            await dialog.ShowAsync();
            return use;
        }
    }
}
