using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Controls;

/// <summary>
/// What is new in this version: each new way of making a video with what it needs and how to start
/// it. The shell shows it once per version; settings can show it again.
/// </summary>
public static class ReleaseIntroDialog
{
    private static readonly ReleaseFeature[] Features =
    [
        new()
        {
            Id = "background",
            Title = "换背景 · 保留原动作",
            Materials = "材料：一条已有的商品视频。",
            Steps = "步骤：拍视频 → 单条视频 → 原创玩法，选「换背景 · 保留原动作」；可上传一张背景图锁定环境。",
            Example = "示例：室内试穿视频换到街景，人物动作不变。",
            Note = "注意：不上传背景图时会推荐 3 个场景供选择。"
        },
        new()
        {
            Id = "remake",
            Title = "参考重拍 · 动作迁移",
            Materials = "材料：商品或模特照片，加一条想模仿的动作视频。",
            Steps = "步骤：拍视频 → 原创玩法，选「参考重拍 · 动作迁移」，确认后回主窗口生成。",
            Example = "示例：把一条爆款走秀视频的动作换成自己的模特和衣服。",
            Note = "注意：参考视频里的人物数量要和照片一致。"
        },
        new()
        {
            Id = "extend",
            Title = "视频续写",
            Materials = "材料：一条已有的成片。",
            Steps = "步骤：拍视频 → 原创玩法，选「视频续写」，系统自动提取成片的最后一帧接着拍。",
            Example = "示例：5 秒的转身镜头续写成完整的展示。",
            Note = "注意：续写沿用原片的人物和服装。"
        },
        new()
        {
            Id = "accessories",
            Title = "配饰去除",
            Materials = "材料：参考视频里带有不想保留的包、帽子等配饰。",
            Steps = "步骤：复刻参考视频时打开配饰设置，勾选要去掉的配饰。",
            Example = "示例：参考视频里的手提包不出现在成片中。",
            Note = "注意：只对复刻参考视频生效。"
        },
    ];

    /// <summary>True when the user read it through ("知道了"); false when it was dismissed.</summary>
    public static async Task<bool> ShowAsync(XamlRoot root)
    {
        var panel = new StackPanel { Spacing = 16, MaxWidth = 520 };
        foreach (var feature in Features)
        {
            var item = new StackPanel { Spacing = 4 };
            item.Children.Add(new TextBlock
            {
                Text = feature.Title,
                FontSize = 15,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap
            });
            foreach (var line in new[] { feature.Materials, feature.Steps, feature.Example, feature.Note })
                item.Children.Add(new TextBlock { Text = line, FontSize = 13, Opacity = 0.85, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(item);
        }
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = "新版本介绍",
            Content = new ScrollViewer { Content = panel, MaxHeight = Math.Max(240, root.Size.Height - 260) },
            PrimaryButtonText = "知道了",
            CloseButtonText = "稍后再看",
            DefaultButton = ContentDialogButton.Primary
        };
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }
}
