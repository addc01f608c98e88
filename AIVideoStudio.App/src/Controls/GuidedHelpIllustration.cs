/*
 * Builds an optional illustration panel for a guided-tour step. Describe maps the step's Target to
 * a Diagram record, and Create turns it into a vertical panel: a caption, a row of two tiles
 * joined by an arrow, and a numbered list of the diagram's actions. Tile shows a bundled help
 * image when the named file exists under the app's Assets/Help folder, and otherwise falls back to
 * a symbol icon. Brush pulls theme brushes from the application's resources. When Describe has no
 * entry for a target, Create returns null, so callers must treat null as "show no illustration".
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Automation;
using MediaBrush = Microsoft.UI.Xaml.Media.Brush;

namespace AIVideoStudio.App.Controls;

internal static class GuidedHelpIllustration
{
    /// <summary>
    /// Returns null for any target Describe does not list, before any UI element is created.
    /// </summary>
    internal static FrameworkElement? Create(GuidedTourStep step)
    {
        Diagram? diagram = Describe(step.Target);
        if (diagram == null)
        {
            return null;
        }

        StackPanel root = new()
        {
            Spacing = 8,
            MaxWidth = 320,
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        // The automation id includes the target, so each illustrated step gets its own id, and the
        // help text gives the step body to assistive tools.
        AutomationProperties.SetAutomationId(root, "GuideIllustration-" + step.Target);
        AutomationProperties.SetHelpText(root, step.Body);

        root.Children.Add(Label("操作示意 · 非当前素材或任务", 11));

        // The star, auto, star columns give both tiles equal width and size the middle column to
        // the arrow.
        Grid flow = new() { ColumnSpacing = 8 };
        flow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        flow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        flow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // This tile stays in column 0 because no column is set, and it is the only tile given the
        // asset. The right tile always shows the icon.
        flow.Children.Add(Tile(diagram.From, diagram.Icon, diagram.Asset));

        FontIcon arrow = new()
        {
            Glyph = "\uE72A",
            FontSize = 18,
            VerticalAlignment = VerticalAlignment.Center
        };
        AutomationProperties.SetName(arrow, "然后");
        Grid.SetColumn(arrow, 1);
        flow.Children.Add(arrow);

        Border right = Tile(diagram.To, diagram.Icon);
        Grid.SetColumn(right, 2);
        flow.Children.Add(right);
        root.Children.Add(flow);

        // Badges count from 1, so index 0 shows "1". An empty Actions array adds no rows.
        for (int index = 0; index < diagram.Actions.Length; index++)
        {
            Grid row = new() { ColumnSpacing = 8 };
            // The fixed 22-wide column matches the badge width, and a corner radius of 11 (half of
            // 22) makes the badge a circle.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.Children.Add(new Border
            {
                Width = 22,
                Height = 22,
                CornerRadius = new CornerRadius(11),
                Background = Brush("SurfaceAccentSoftBrush"),
                VerticalAlignment = VerticalAlignment.Top,
                Child = new TextBlock
                {
                    Text = (index + 1).ToString(),
                    FontSize = 12,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            });
            TextBlock stepText = Label(diagram.Actions[index], 13);
            Grid.SetColumn(stepText, 1);
            row.Children.Add(stepText);
            root.Children.Add(row);
        }

        return root;
    }

    private static Border Tile(string caption, Symbol icon, string? asset = null)
    {
        StackPanel panel = new()
        {
            Spacing = 6,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // Path.GetFileName keeps only the file name, so an asset such as "x/guide-product.jpg"
        // still resolves to Assets/Help/guide-product.jpg under the app base directory. A null
        // asset skips the lookup.
        string? imagePath = asset == null ? null : Path.Combine(AppContext.BaseDirectory, "Assets", "Help", Path.GetFileName(asset));
        // A missing file is not an error. The tile falls back to the symbol icon instead.
        if (imagePath != null && File.Exists(imagePath))
        {
            Image image = new()
            {
                Source = new BitmapImage { DecodePixelWidth = 160, UriSource = new Uri(imagePath) },
                Width = 68,
                Height = 68,
                Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            AutomationProperties.SetName(image, "示例：" + caption);
            panel.Children.Add(image);
        }
        else
        {
            panel.Children.Add(new SymbolIcon(icon)
            {
                Width = 68,
                Height = 68,
                HorizontalAlignment = HorizontalAlignment.Center
            });
        }

        TextBlock label = Label(caption, 12);
        label.TextAlignment = TextAlignment.Center;
        panel.Children.Add(label);

        return new Border
        {
            Padding = new Thickness(8),
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
            BorderBrush = Brush("StrokeAccentBrush"),
            Background = Brush("SurfaceGlassBrush"),
            Child = panel
        };
    }

    /// <summary>
    /// Every label wraps and allows text selection. Only the font size varies between callers.
    /// </summary>
    private static TextBlock Label(string text, double size) => new()
    {
        Text = text,
        FontSize = size,
        TextWrapping = TextWrapping.Wrap,
        IsTextSelectionEnabled = true
    };

    private static MediaBrush? Brush(string name)
    {
        // Returns null when the key is missing or its value is not a brush. Callers assign the
        // result directly, so the element is then left without that brush rather than failing.
        return Microsoft.UI.Xaml.Application.Current.Resources.TryGetValue(name, out object? value) ? value as MediaBrush : null;
    }

    /// <summary>
    /// Targets are matched by exact string comparison. Several targets share one diagram through
    /// "or" patterns, and any unlisted target falls to null. Entries with a null asset always
    /// render icons in both tiles.
    /// </summary>
    private static Diagram? Describe(string target)
    {
        return target switch
        {
            "ImagePreviewCard" or "StudioMaterials" => new(
                "guide-product.jpg", Symbol.Add, "商品图片", "素材区",
                ["点击素材框，或者把产品图片拖入框内", "可以是平铺图或者是已有上身图", "看到素材缩略图后，继续下一步"]),
            "AppearanceCard" or "StudioModelPicker" => new(
                "guide-identity.jpg", Symbol.Contact, "人物示例", "身份选择",
                ["选择身份来源，或明确沿用原图人物", "白背景正面身份图最优", "确认后继续下一步"]),
            "ReferenceImageCard" => new(
                "reference-video.jpg", Symbol.Pictures, "摄影参考示意", "图片参考区",
                ["添加希望学习的摄影参考图", "预览并核对画面方向", "商品事实仍以真实素材为准"]),
            "FlatLayReferenceCard" => new(
                "guide-flatlay.jpg", Symbol.Pictures, "平铺参考示意", "图片参考区",
                ["添加希望学习的平铺展示参考图", "预览并核对画面方向", "商品事实仍以真实素材为准"]),
            "ReferenceVideoCard" => new(
                "reference-video.jpg", Symbol.Video, "视频封面示意", "视频参考区",
                ["添加要参考的视频", "检查预览与时长", "确认动作和画面后继续"]),
            "StudioStylePicker" => new(
                null, Symbol.Pictures, "风格卡片", "选中风格",
                ["浏览风格预览与说明", "点击想使用的风格卡片", "确认参考完整后继续"]),
            "StudioShotSettings" => new(
                null, Symbol.Setting, "更多设置", "张数 / 景别",
                ["设置每个风格的拍摄张数", "打开景别分配，核对比例", "查看实际张数，再继续下一步"]),
            "FlatLayMode" => new(
                "guide-product.jpg", Symbol.Pictures, "商品示例", "平铺 / 立体图",
                ["打开拍照片页面", "选择“平铺 / 立体图”", "继续添加商品和平铺展示参考"]),
            "PhotoSettings" => new(
                null, Symbol.Setting, "拍摄设置", "张数 / 清晰度 / 画幅",
                ["核对需要生成的张数", "选择清晰度和画幅", "确认设置后再检查费用"]),
            "GenerateButton" or "StudioGenerateButton" => new(
                null, Symbol.Accept, "检查配置", "费用确认",
                ["检查素材和生成参数", "核对预计数量与费用", "真实提交由你手动决定"]),
            "HistoryList" or "HistoryOutput" => new(
                null, Symbol.List, "任务列表", "详情 / 结果",
                ["有任务时，选择一条记录", "查看输入、实际状态和结果", "没有任务也可以继续了解"]),
            "ModelList" => new(
                "guide-identity.jpg", Symbol.Contact, "人物示例", "人物卡片",
                ["浏览人物库中的卡片", "点选人物，查看当前选择", "创作前确认要使用的身份来源"]),
            "ModelActionsButton" or "ModelGroomingButton" => new(
                "guide-identity.jpg", Symbol.More, "选中模特", "… → 妆发资产",
                ["先选中要查看的模特卡片", "点击该卡片右下角的“…”", "选择“妆发资产”，查看已有内容"]),
            "AccountButton" => new(
                null, Symbol.Contact, "登录 / 注册", "账号状态",
                ["已有账号可以直接登录", "新账号使用管理员提供的邀请码注册", "登录成功后自动进入功能引导"]),
            "GuideCenterButton" => new(
                null, Symbol.Home, "操作引导", "功能目录",
                ["选择想了解的创作功能", "跟随步骤逐项检查", "实际生成仍需你手动确认"]),
            _ => null
        };
    }

    /// <summary>
    /// Asset is an optional file name looked up in the help folder. Icon is the fallback for the
    /// left tile and always used for the right. From and To caption the two tiles, and Actions
    /// lists the numbered steps in display order.
    /// </summary>
    private sealed record Diagram(string? Asset, Symbol Icon, string From, string To, string[] Actions);
}
