/*
 * Builds the visual card for one product on the detail-production page: a fixed-width cover column
 * on the left and a stacked content column on the right. The content column holds a header row, a
 * hidden missing-materials panel, hidden progress controls, a hidden output preview and the action
 * buttons. Every control that other code updates later is stored back on the ProductState, so
 * BuildCard has to run before anything reads those state fields. Card buttons, the "操作" menu and
 * the "更多" flyout all route into page-level workflows such as StartProductFlow,
 * RunIdentifyOnlyAsync, OpenPreview and RemoveProductCard.
 */
using System.Text.Json;
using static AIVideoStudio.App.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.System;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage
{
    /// <summary>
    /// Creates new controls and overwrites the matching ProductState fields on each call, then
    /// returns state.Card as the root element for the caller to place in the list.
    /// </summary>
    private Border BuildCard(ProductState state)
    {
        // These brushes are created once per card and shared by several controls below, so
        // changing one here restyles every control that uses it.
        var titleBrush = UiBrush(255, 242, 243, 245);
        var mutedBrush = UiBrush(255, 162, 167, 176);
        var faintBrush = UiBrush(255, 113, 118, 127);
        var accentBrush = UiBrush(255, 183, 166, 249);
        var shadeBrush = UiBrush(51, 0, 0, 0);
        var cardBorderBrush = UiBrush(255, 67, 75, 91);

        // ── 封面（卡片左栏，与 Mac 产品卡一致：左封面 / 右内容） ──
        var coverHost = new Grid();
        // The cover image and the CoverEmpty placeholder share the same Grid cell; the image
        // starts collapsed so only the placeholder shows until other code loads a picture and
        // switches their visibility.
        state.CoverImage = new Image
        {
            Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill,
            Visibility = Visibility.Collapsed
        };
        coverHost.Children.Add(state.CoverImage);
        state.CoverEmpty = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 8
        };
        state.CoverEmpty.Children.Add(new FontIcon
            { Glyph = "\uE8B7", FontSize = 34, Foreground = faintBrush });
        state.CoverEmpty.Children.Add(new TextBlock
            { Text = "等待素材", FontSize = 12, Foreground = faintBrush });
        // Added after the image, so the placeholder draws on top of it whenever both are visible.
        coverHost.Children.Add(state.CoverEmpty);
        // 封面左上角徽记、右上角张数
        var coverBadgeBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(10),
            Padding = new Thickness(7, 3, 7, 3),
            CornerRadius = new CornerRadius(6),
            Background = UiBrush(190, 0, 0, 0)
        };
        // The badge text starts empty; its Border is stored later as CoverBadgeHost so the whole
        // badge can be shown, hidden or resized, not just its text.
        state.CoverBadge = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeights.SemiBold,
            Foreground = UiBrush(255, 255, 255, 255)
        };
        coverBadgeBorder.Child = state.CoverBadge;
        coverHost.Children.Add(coverBadgeBorder);
        // The image count sits in a mirrored Border in the top-right corner; it is stored as
        // CoverCountHost at the end of the method.
        state.CoverCount = new TextBlock
        {
            FontSize = 10,
            Foreground = UiBrush(230, 255, 255, 255)
        };
        var coverCountBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(10),
            Padding = new Thickness(7, 3, 7, 3),
            CornerRadius = new CornerRadius(6),
            Background = UiBrush(190, 0, 0, 0),
            Child = state.CoverCount
        };
        coverHost.Children.Add(coverCountBorder);
        // The 176 width must match the first cardLayout column, which is also 176; change both
        // together or the cover will overflow or leave a gap.
        var cover = new Border
        {
            Width = 176,
            Height = 220,
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            BorderBrush = UiBrush(64, 255, 255, 255),
            Background = shadeBrush,
            Child = coverHost
        };
        // ── 右侧内容栏（封面右侧：选框/任务名/状态 · 模板 · 待补资料 · 进度 · 成品/输出 · 按钮）──
        var content = new StackPanel { Spacing = 8 };

        // The title is a single trimmed line showing TaskName, while the tooltip on the next line
        // gives the full folder path that the trimmed title may hide.
        state.Title = new TextBlock
        {
            Text = state.TaskName,
            FontSize = 21,
            FontWeight = FontWeights.SemiBold,
            Foreground = titleBrush,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        ToolTipService.SetToolTip(state.Title, state.Folder);
        var metaLine = new StackPanel { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal, Spacing = 9, VerticalAlignment = VerticalAlignment.Center };
        state.MetaText = new TextBlock
        {
            FontSize = 12,
            Foreground = mutedBrush,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The pill and its text are created empty; ScanText is filled later, and the pill keeps
        // its green tint whatever the text says.
        state.ScanPill = new Border
        {
            Padding = new Thickness(7, 2, 7, 2),
            CornerRadius = new CornerRadius(5),
            BorderThickness = new Thickness(1),
            Background = UiBrush(24, 98, 218, 126),
            BorderBrush = UiBrush(80, 98, 218, 126)
        };
        state.ScanText = new TextBlock { FontSize = 10.5, Foreground = UiBrush(255, 98, 218, 126) };
        state.ScanPill.Child = state.ScanText;
        // Size text goes first and the scan pill follows on the same horizontal line.
        metaLine.Children.Add(state.MetaText);   // 尺寸文案
        metaLine.Children.Add(state.ScanPill);   // 已扫/需补 标记
        // 状态行：只留状态提示（待补资料/本款提示等）
        state.Status = new TextBlock
        {                   // 随卡片宽度自动换行
            TextWrapping = TextWrapping.Wrap,
            Foreground = mutedBrush,
            FontSize = 12.5
        };

        // Title, meta line and status stack vertically inside header column 1, the only star-sized
        // column, so this stack absorbs the spare width and the trimmed title shrinks first.
        var headerStack = new StackPanel { Spacing = 3, VerticalAlignment = VerticalAlignment.Center };   // 名称上、路径+状态下
        headerStack.Children.Add(state.Title);
        headerStack.Children.Add(metaLine);
        headerStack.Children.Add(state.Status);

        // ── 一行：选框 · 名称/状态 · 阶段 · 模板 · 操作 · 移除（水平）──
        var headerRow = new Grid { ColumnSpacing = 10 };
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });   // 选框
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // 名称/状态
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });   // 阶段徽记
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });   // 模板
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });   // 操作
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });   // 「移除这款」外露（不影响已生成）

        // IsChecked is set in the initializer before the handlers are attached, so creating the
        // card does not call ApplySelection; only later user toggles pass true or false to it.
        state.Selected = new CheckBox { IsChecked = true, MinWidth = 0, Padding = new Thickness(0), VerticalAlignment = VerticalAlignment.Center };
        state.Selected.Checked += (_, _) => ApplySelection(true);
        state.Selected.Unchecked += (_, _) => ApplySelection(false);

        // 阶段胶囊
        state.PhasePill = new Border
        {
            Padding = new Thickness(9, 3, 9, 3),
            CornerRadius = new CornerRadius(999),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Center,
            Background = UiBrush(32, 183, 166, 249),
            BorderBrush = UiBrush(110, 183, 166, 249)
        };
        state.PhaseText = new TextBlock { FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = accentBrush };
        state.PhasePill.Child = state.PhaseText;

        // CreateTemplatePicker builds the picker from the state, and only its MinWidth and
        // FontSize are overridden here for the header row.
        state.TemplatePicker = CreateTemplatePicker(state);
        state.TemplatePicker.MinWidth = 158;
        state.TemplatePicker.FontSize = 12;

        var moreButton = new Button
        {
            Content = "操作",
            FontSize = 12,
            MinHeight = 30,
            Padding = new Thickness(10, 2, 10, 2)
        };
        ApplyButtonStyle(moreButton, "GlassButtonStyle");

        var menu = new MenuFlyout();
        // Wraps every menu action in the same guard and error handling; the menu text itself
        // selects both the guard and the queued flag, so renaming an item changes its behavior.
        void AddMenuItem(string text, Func<Task> action)
        {
            var item = new MenuFlyoutItem { Text = text };
            item.Click += async (_, _) =>
            {
                // 生成/识别类菜单项需要本地图片：先判识别状态再下发；其余菜单项只判流水线空闲
                var needsImages = text.Contains("生成") || text == "识别资料 / 重新识别";
                if (_productWorkflowBusy || (needsImages && state.Readiness == AssetReadiness.Detecting))
                    return;
                // The queued markers are set before the action runs, whatever the action then
                // decides; "仅生成主图" marks the main-only queue, and any other text containing "生成"
                // marks the flow queue.
                if (text == "仅生成主图") state.QueuedMainOnlyAction = "queued";
                else if (text.Contains("生成")) state.QueuedFlowAction = "queued";
                // The click handler is async void, so without this catch an exception from the
                // awaited action would escape the handler; its message goes to the page-level
                // status instead.
                try
                {
                    await action();
                }
                catch (Exception ex)
                {
                    SetStatus(ex.Message);
                }
            };
            menu.Items.Add(item);
        }

        // ProductId is assigned before the read-only check, so it changes even when an armed card
        // returns early; otherwise the folder is marked as reconciling, images and the selection
        // index are reset, and the state is resolved again.
        AddMenuItem("识别资料 / 重新识别", async () =>
        {
            _vm.ProductId = "identify-profile";
            if (state.IsGenerationArmed) return;   // 生成态只读
            IdentifyStateService.SetReconciling(new DirectoryInfo(state.Folder), true);
            state.Images.Clear();
            state.SelectedIndex = 0;
            await ResolveAndBindProductState(state);
        });
        // The three generation items match the card buttons below: each passes its own detail and
        // main-image flags to SubmitDetailSideIntentOnly and starts the flow only when that call
        // returns true.
        AddMenuItem("生成详情 + 主图", () =>
        {
            if (SubmitDetailSideIntentOnly()) StartProductFlow(state);
            return Task.CompletedTask;
        });
        AddMenuItem("仅生成详情", () =>
        {
            if (SubmitDetailSideIntentOnly(mainImage: false))
                StartProductFlow(state, mainImageOnlyIntent: false);
            return Task.CompletedTask;
        });
        AddMenuItem("仅生成主图", () =>
        {
            if (SubmitDetailSideIntentOnly(detail: false)) StartMainImageOnlyFlow(state);
            return Task.CompletedTask;
        });
        AddMenuItem("预览详情", () =>
        {
            OpenPreview(state);
            return Task.CompletedTask;
        });
        AddMenuItem("修改资料", () => { OpenProductMetadataEditor(state, force: true); return Task.CompletedTask; });
        AddMenuItem("手动填写资料", () => { if (SubmitDetailSideIntentOnly()) StartManualDetailFlow(state); return Task.CompletedTask; });
        // These two items discard their tasks, so the try/catch in AddMenuItem only covers the
        // synchronous part of the call, not failures that happen later inside the scan or the
        // order dialog.
        AddMenuItem("重新扫描", () => { _ = ScanProductFoldersAsync(); return Task.CompletedTask; });
        AddMenuItem("主图顺序", () => { _ = OpenMainImageOrderAsync(state); return Task.CompletedTask; });
        AddMenuItem("打开成品目录", () => { OpenPath(state.LastOutputFolder); return Task.CompletedTask; });
        AddMenuItem("打开 ZIP", () => { OpenPath(state.LastZipPath); return Task.CompletedTask; });
        menu.Items.Add(new MenuFlyoutSeparator());
        // 仅从列表移除，文件保留
        var removeItem = new MenuFlyoutItem
        {
            Text = "移除这款"
        };
        // Both this menu item and the standalone delete icon call RemoveProductCard with the same
        // state, so the two stay equivalent.
        removeItem.Click += (_, _) => RemoveProductCard(state);
        menu.Items.Add(removeItem);
        moreButton.Flyout = menu;
        // The menu button is stored on the state so that the compact layout can reach it later.
        state.CompactMoreButton = moreButton;
        // 「移除这款」外露独立图标按钮：不影响已生成文件
        var removeButton = new Button
        {
            Content = new SymbolIcon { Symbol = Symbol.Delete },
            FontSize = 12,
            Padding = new Thickness(6, 4, 6, 4),
            CornerRadius = new CornerRadius(8),
            Background = UiBrush(0, 0, 0, 0),
            BorderThickness = new Thickness(0),
            Foreground = faintBrush,       // 不抢注意力的弱色图标
            VerticalAlignment = VerticalAlignment.Center
        };
        ToolTipService.SetToolTip(removeButton, new ToolTip { Content = "移除这款（不影响已生成文件）" });
        removeButton.Click += (_, _) => RemoveProductCard(state);

        // Each header child is given its column before it is added; the order of Add calls does
        // not decide position, only the Grid.SetColumn values 0 to 5 do.
        Grid.SetColumn(state.Selected, 0);
        headerRow.Children.Add(state.Selected);
        Grid.SetColumn(headerStack, 1);     // 名称在中间
        headerRow.Children.Add(headerStack);
        Grid.SetColumn(state.PhasePill, 2);
        headerRow.Children.Add(state.PhasePill);
        Grid.SetColumn(state.TemplatePicker, 3);
        headerRow.Children.Add(state.TemplatePicker);
        Grid.SetColumn(moreButton, 4);
        headerRow.Children.Add(moreButton);
        Grid.SetColumn(removeButton, 5);
        headerRow.Children.Add(removeButton);
        content.Children.Add(headerRow);

        // ── 下方：缺资料提示（默认隐藏，有缺才显示） ──
        state.MissingList = new StackPanel { Spacing = 2 };
        state.MissingSummary = new TextBlock
        {
            FontSize = 12.5,
            FontWeight = FontWeights.SemiBold,
            Foreground = UiBrush(255, 255, 221, 160),
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Visibility = Visibility.Collapsed
        };
        var missingStack = new StackPanel { Spacing = 2 };
        missingStack.Children.Add(state.MissingSummary);
        missingStack.Children.Add(state.MissingList);
        state.MissingPanel = new Border
        {
            Padding = new Thickness(10),
            CornerRadius = new CornerRadius(8),
            Background = UiBrush(22, 217, 166, 65),
            BorderBrush = UiBrush(90, 217, 166, 65),
            BorderThickness = new Thickness(1),
            Child = missingStack,
            Visibility = Visibility.Collapsed     // 有缺才显示
        };
        content.Children.Add(state.MissingPanel);

        // ── 进度：生成细阶段用进度条 + 单行阶段，默认隐藏
        state.RowProgress = new ProgressBar
        {
            Height = 6,
            Minimum = 0,
            Maximum = 1,
            Visibility = Visibility.Collapsed,
            Foreground = accentBrush,
            Background = shadeBrush
        };
        state.RowStage = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.7,
            FontSize = 11,
            Visibility = Visibility.Collapsed
        };
        content.Children.Add(state.RowProgress);
        content.Children.Add(state.RowStage);

        // ── 成品结果区（生成完成后才显示，默认折叠；每卡只显示自己这款）──
        state.OutputPanel = new Border
        {
            Padding = new Thickness(10),
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1),
            BorderBrush = UiBrush(45, 183, 166, 249),
            Background = UiBrush(28, 183, 166, 249),
            Visibility = Visibility.Collapsed
        };
        var outputStack = new StackPanel { Spacing = 6 };
        var resultHeader = new Grid();
        resultHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        resultHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var resultTitle = new TextBlock { Text = "成品预览", FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = titleBrush };
        state.ResultSummary = new TextBlock
        {
            FontSize = 11,
            Foreground = mutedBrush
        };
        resultHeader.Children.Add(resultTitle);
        Grid.SetColumn(state.ResultSummary, 1);
        resultHeader.Children.Add(state.ResultSummary);
        // Result thumbnails are laid out horizontally in ResultStrip, and the output text and
        // trimmed path sit below it.
        state.ResultStrip = new StackPanel
        {
            Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
            Spacing = 18,
            VerticalAlignment = VerticalAlignment.Center
        };
        state.Output = new TextBlock { FontSize = 11, Foreground = mutedBrush, TextWrapping = TextWrapping.Wrap };
        state.OutputPath = new TextBlock
        {
            FontSize = 10.5,
            Foreground = faintBrush,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        outputStack.Children.Add(resultHeader);
        outputStack.Children.Add(state.ResultStrip);
        outputStack.Children.Add(state.Output);
        outputStack.Children.Add(state.OutputPath);
        state.OutputPanel.Child = outputStack;
        content.Children.Add(state.OutputPanel);

        // ── 操作按钮（识别 / 生成）──
        var actionRow = new StackPanel
        {
            Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(0, 2, 0, 0)
        };
        // The identify, generate, detail-only, main, preview, edit and supplement buttons all
        // start disabled, and the supplement button also starts collapsed, until other code
        // enables them for this product.
        state.IdentifyButton = new Button
        {
            Content = "识别资料",
            IsEnabled = false,
            FontSize = 12.5
        };
        ApplyButtonStyle(state.IdentifyButton, "GlassButtonStyle");
        ToolTipService.SetToolTip(state.IdentifyButton, new ToolTip { Content = "单独识别资料（按本款实时报价计费），识别后核对卖点和字段再生成；失败或规则更新后可点这里重新识别，未完成的旧计费记录会先提示处理。" });
        // This button checks only the busy flag before setting ProductId and running
        // identification; unlike the menu item, it does not check Readiness or IsGenerationArmed
        // here.
        state.IdentifyButton.Click += async (_, _) =>
        {
            if (!_productWorkflowBusy) { _vm.ProductId = "identify-profile"; await RunIdentifyOnlyAsync(state); }
        };

        state.GenerateButton = new Button
        {
            Content = "生成详情 + 主图",
            IsEnabled = false,
            MinWidth = 150,
            MinHeight = 40,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        ApplyButtonStyle(state.GenerateButton, "PrimaryActionButtonStyle"); // 唯一高亮
        ToolTipService.SetToolTip(state.GenerateButton, new ToolTip { Content = "一次生成详情页和主图；主图在本机制作、免费。也可以只用右边两个按钮单独生成其中一项。" });
        // This mirrors the "生成详情 + 主图" menu item but has no busy or Detecting guard and sets no
        // queued flag; the gate is only SubmitDetailSideIntentOnly.
        state.GenerateButton.Click += (_, _) =>
        {
            if (SubmitDetailSideIntentOnly())
                StartProductFlow(state);
        };

        // 只生成详情，与「生成详情+主图」并列
        state.DetailOnlyButton = new Button
        {
            Content = "仅生成详情",
            IsEnabled = false,
            FontSize = 12.5
        };
        ApplyButtonStyle(state.DetailOnlyButton, "GlassButtonStyle");
        ToolTipService.SetToolTip(state.DetailOnlyButton, new ToolTip { Content = "只生成详情页，不制作主图；分析和详情费用规则不变。" });
        state.DetailOnlyButton.Click += (_, _) =>
        {
            if (SubmitDetailSideIntentOnly(mainImage: false))
                StartProductFlow(state, mainImageOnlyIntent: false);
        };

        // 补充资料：选文件后自动重新分析并生成，默认隐藏
        state.SupplementButton = new Button
        {
            Content = "补充资料",
            IsEnabled = false,
            Visibility = Visibility.Collapsed,
            Background = UiBrush(30, 217, 166, 65),
            BorderBrush = UiBrush(120, 217, 166, 65),
            BorderThickness = new Thickness(1),
            Foreground = UiBrush(255, 217, 166, 65),
            CornerRadius = new CornerRadius(8)
        };
        ToolTipService.SetToolTip(state.SupplementButton, new ToolTip { Content = "选择后自动重新分析并生成，解析按本款最新报价计费；取消不会调用模型。" });
        // The supplement button awaits its workflow inside an async void handler with no catch of
        // its own.
        state.SupplementButton.Click += async (_, _) => await SupplementMissingMaterialsAsync(state);

        state.PreviewButton = new Button
        {
            Content = "预览详情",
            IsEnabled = false,
            Background = UiBrush(43, 156, 141, 246),
            BorderBrush = UiBrush(179, 156, 141, 246),
            BorderThickness = new Thickness(1),
            Foreground = accentBrush,
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 6, 14, 6),
            FontSize = 12.5
        };
        ToolTipService.SetToolTip(state.PreviewButton, new ToolTip { Content = "用本机 HTML 预览详情页切片和主图。" });
        state.PreviewButton.Click += (_, _) => OpenPreview(state);

        // 仅生成主图：只生成主图，不碰详情页
        state.MainButton = new Button
        {
            Content = "仅生成主图",
            IsEnabled = false,
            FontSize = 12.5
        };
        ApplyButtonStyle(state.MainButton, "GlassButtonStyle");
        ToolTipService.SetToolTip(state.MainButton, new ToolTip { Content = "免费：只生成主图，1:1 和 3:4 两种尺寸，并应用品牌 Logo、位置和背景色。" });
        // The main-image button goes through ProductMainImageActionAsync and discards the task,
        // whereas the "仅生成主图" menu item calls StartMainImageOnlyFlow.
        state.MainButton.Click += (_, _) => _ = ProductMainImageActionAsync(state);

        state.EditFactsButton = new Button
        {
            Content = "修改资料",
            IsEnabled = false,
            FontSize = 12.5
        };
        ApplyButtonStyle(state.EditFactsButton, "GlassButtonStyle");
        ToolTipService.SetToolTip(state.EditFactsButton, new ToolTip { Content = "核对并修改商品名称、成分、尺码表或图片角色；保存后重新报价并重试。" });
        state.EditFactsButton.Click += (_, _) => OpenProductMetadataEditor(state, force: true);

        // 「更多」二级操作：不常用，不占主行
        var moreActionsButton = new Button { Content = "更多", FontSize = 12.5 };
        ApplyButtonStyle(moreActionsButton, "GlassButtonStyle");
        actionRow.Children.Add(state.IdentifyButton);
        actionRow.Children.Add(state.GenerateButton);
        actionRow.Children.Add(state.DetailOnlyButton);
        actionRow.Children.Add(state.MainButton);
        actionRow.Children.Add(state.PreviewButton);
        actionRow.Children.Add(state.EditFactsButton);
        actionRow.Children.Add(state.SupplementButton);
        actionRow.Children.Add(moreActionsButton);
        content.Children.Add(actionRow);

        // The folder button is not added to the action row; it is placed in the "更多" flyout below,
        // while the "打开成品目录" menu item opens the same LastOutputFolder.
        state.OpenFolderButton = new Button
        {
            Content = "打开成品目录",
            IsEnabled = false,
            FontSize = 12
        };
        ApplyButtonStyle(state.OpenFolderButton, "GlassButtonStyle");
        state.OpenFolderButton.Click += (_, _) => OpenPath(state.LastOutputFolder);

        state.OpenZipButton = new Button
        {
            Content = "打开 ZIP",
            IsEnabled = false,
            Visibility = Visibility.Collapsed,
            FontSize = 12
        };
        ApplyButtonStyle(state.OpenZipButton, "GlassButtonStyle");
        state.OpenZipButton.Click += (_, _) => OpenPath(state.LastZipPath);

        // 「重新扫描」放在常用按钮行
        var rescanButton = new Button { Content = "重新扫描", FontSize = 12 };
        ApplyButtonStyle(rescanButton, "GlassButtonStyle");
        // The rescan button is appended after "更多", so it becomes the last item in the row.
        rescanButton.Click += (_, _) => _ = ScanProductFoldersAsync();
        state.RescanButton = rescanButton;
        actionRow.Children.Add(rescanButton);
        // 「更多」内不常用操作收进弹出层
        var moreStack = new StackPanel { Spacing = 6, MinWidth = 180 };
        state.MainOrderButton = new Button { Content = "主图顺序", FontSize = 12, HorizontalAlignment = HorizontalAlignment.Stretch };
        ApplyButtonStyle(state.MainOrderButton, "GlassButtonStyle");
        ToolTipService.SetToolTip(state.MainOrderButton, new ToolTip { Content = "分别设置 1:1 和 3:4 主图的排列顺序；保存到商品事实 JSON，供导出资料包读取。" });
        state.MainOrderButton.Click += (_, _) => _ = OpenMainImageOrderAsync(state);
        // The listing package (main images, detail slices, originals, 商品资料.json) that automatic
        // listing takes a product from, exported beside the product's output.
        state.AutoListingButton = new Button { Content = "导出上架资料包", FontSize = 12, HorizontalAlignment = HorizontalAlignment.Stretch };
        ApplyButtonStyle(state.AutoListingButton, "GlassButtonStyle");
        // The export quietly does nothing when Input or Facts is null; otherwise it writes into
        // the "上架资料" folder under OutputDirectory, falling back to
        // OutputDirectoryFor(state.Folder), and reports a failure on this card's Status rather
        // than the page status.
        state.AutoListingButton.Click += async (_, _) =>
        {
            if (state.Input is null || state.Facts is null) return;
            try
            {
                await ShowListingExportedAsync(AIVideoStudio.Core.Services.UnifiedListingPackageExporter.Export(Path.Combine(state.OutputDirectory ?? OutputDirectoryFor(state.Folder), "上架资料"),
                    state.TaskName, state.Input, state.Facts, state.LastOutput, state.MainImages, AutoListingOriginalRoles));
            }
            catch (Exception ex) { state.Status.Text = "上架资料包导出失败：" + ex.Message; }
        };
        state.ManualButton = new Button
        {
            Content = "手动填写资料",
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        ApplyButtonStyle(state.ManualButton, "GlassButtonStyle");
        ToolTipService.SetToolTip(state.ManualButton, new ToolTip { Content = "不调用分析模型：自己填写商品字段、尺码和图片角色，然后本机排版。详情页 ¥1.00/款，主图免费。" });
        state.ManualButton.Click += (_, _) => { if (SubmitDetailSideIntentOnly()) StartManualDetailFlow(state); };
        // 插在按钮行最后一项之前
        actionRow.Children.Insert(actionRow.Children.Count - 1, state.ManualButton);
        moreStack.Children.Add(state.MainOrderButton);
        moreStack.Children.Add(state.AutoListingButton);
        moreStack.Children.Add(state.OpenFolderButton);   // 成品目录收进「更多」
        // The flyout holds the order, export and output-folder buttons, which stretch to the
        // stack's 180 minimum width.
        moreActionsButton.Flyout = new Flyout { Content = moreStack };

        // 左封面、右内容
        var cardLayout = new Grid
        {
            ColumnSpacing = 18
        };
        // The first column is fixed at 176 to match the cover Border, and the content column takes
        // the remaining width.
        cardLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(176) }); // 封面宽
        cardLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        cardLayout.Children.Add(cover);
        Grid.SetColumn(content, 1);
        cardLayout.Children.Add(content);

        // The finished card is stored on the state before the layout pieces below are recorded, so
        // later code can reach both the card and its inner parts.
        state.Card = new Border
        {
            Padding = new Thickness(16),
            CornerRadius = new CornerRadius(16),
            BorderThickness = new Thickness(1),
            BorderBrush = cardBorderBrush,
            Background = UiBrush(24, 130, 142, 165),
            Child = cardLayout
        };
        // The cover, badge and count borders, the cover column, the content stack and the action
        // row are kept so that layout code can resize or rearrange them without rebuilding the
        // card.
        state.CoverHost = cover;
        state.CoverBadgeHost = coverBadgeBorder;
        state.CoverCountHost = coverCountBorder;
        state.CoverColumn = cardLayout.ColumnDefinitions[0];
        state.ContentStack = content;
        state.Actions = actionRow;
        // Density is applied last, after every stored control exists, so a card created while the
        // list is compact matches the cards already shown.
        ApplyCardDensity(state, _compactList);
        return state.Card;
    }
}
