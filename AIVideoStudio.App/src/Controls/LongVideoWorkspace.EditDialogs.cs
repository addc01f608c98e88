using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspace : UserControl, INotifyPropertyChanged
{
    private async void EditSegments_Click(object sender, RoutedEventArgs e)
    {
        // 另一种编辑分段的方法：直接给每段填开始/结束秒数
        var project = Project;
        // Editing needs an analysed plan; without one there are no segment times to show.
        if (!project.HasPlan) { FooterStatusText.Text = "先完成分析，再编辑分段。"; return; }
        if (!project.CanEditSegments)
        {
            FooterStatusText.Text = "已有提交或生成结果，不能直接改分段；请先重新分析，或在新的项目里调整。";
            return;
        }
        // When the reference length is unknown (zero), the last segment end is used as the upper
        // bound for every box.
        double duration = project.ReferenceDuration.TotalSeconds > 0
            ? project.ReferenceDuration.TotalSeconds
            : project.Segments.Max(segment => segment.End);
        var boxes = new List<(NumberBox start, NumberBox end)>();
#if false // RangeDialogState.syncing is the shared guard of the built handlers
        // Shared guard for the linked boxes. Writing a neighbour's value raises that box's
        // ValueChanged, which would write back and bounce between the two boxes without it.
        bool syncing = false;
#endif

        var rows = new StackPanel { Spacing = 6 };
        var header = new Grid { ColumnSpacing = 8 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
        header.Children.Add(new TextBlock { Text = "分段", FontSize = 11, Opacity = 0.7 });
        var startHeader = new TextBlock { Text = "开始（秒）", FontSize = 11, Opacity = 0.7 };
        Grid.SetColumn(startHeader, 1);
        header.Children.Add(startHeader);
        var endHeader = new TextBlock { Text = "结束（秒）", FontSize = 11, Opacity = 0.7 };
        Grid.SetColumn(endHeader, 2);
        header.Children.Add(endHeader);
        rows.Children.Add(header);
        foreach (var segment in project.Segments)
        {
            var grid = new Grid { ColumnSpacing = 8 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            grid.Children.Add(new TextBlock { Text = $"{segment.IndexLabel} · {segment.Look}", VerticalAlignment = VerticalAlignment.Center, FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis });
            var startBox = new NumberBox { Value = segment.Start, Minimum = 0, Maximum = duration, SmallChange = 0.1, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact, FontSize = 12 };
            Grid.SetColumn(startBox, 1);
            grid.Children.Add(startBox);
            var endBox = new NumberBox { Value = segment.End, Minimum = 0, Maximum = duration, SmallChange = 0.1, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact, FontSize = 12 };
            Grid.SetColumn(endBox, 2);
            grid.Children.Add(endBox);
            boxes.Add((startBox, endBox));
            rows.Children.Add(grid);
        }

        var errorText = new TextBlock { FontSize = 11, Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 232, 106, 106)), TextWrapping = TextWrapping.Wrap };
        // The dialog's handlers are RangeDialogState's and RangeBoxSync's, which keep each boundary
        // inside its neighbours and a segment within 15 s.
        var state = new RangeDialogState { boxes = boxes, errorText = errorText, duration = duration, project = project, owner = this };

        // 联动：把「上一段的 End」绑到「下一段的 Start」，只改一个就够了。
        for (int i = 0; i < boxes.Count; i++)
        {
            // Copied per iteration because every lambda here would otherwise capture the same loop
            // variable and see its final value.
            int current = i;
            var (startBox, endBox) = boxes[current];
            var sync = new RangeBoxSync { current = current, state = state };
            if (current == 0)
            {
                // The first segment's start has no previous end to stay linked to, so it is
                // locked.
                startBox.IsEnabled = false;
            }
            else startBox.ValueChanged += sync.OnStartValueChanged;
            endBox.ValueChanged += sync.OnEndValueChanged;
#if false // the same links as lambdas, with no bounds; RangeBoxSync's are built
            if (current != 0)
            {
                startBox.ValueChanged += (_, args) =>
                {
                    if (syncing) return;
                    syncing = true;
                    // Moving a start also moves the previous segment's end, so the two never drift
                    // apart.
                    boxes[current - 1].end.Value = args.NewValue;
                    syncing = false;
                };
            }
            endBox.ValueChanged += (_, args) =>
            {
                if (syncing) return;
                syncing = true;
                // The last segment's end has no following start to update.
                if (current + 1 < boxes.Count) boxes[current + 1].start.Value = args.NewValue;
                syncing = false;
            };
#endif
        }

        var hint = new TextBlock
        {
            Text = "改任意一个开始/结束时间，相邻段会自动对齐，不用逐段改；单段 0.5–15 秒，删除过分段时允许中间留空。只调时间，不改变 look 和供给图。",
            FontSize = 11,
            Opacity = 0.72,
            TextWrapping = TextWrapping.Wrap
        };
        var mergeButton = new Button { Content = "合并同 look 相邻段", FontSize = 12, Padding = new Thickness(10, 2, 10, 2), HorizontalAlignment = HorizontalAlignment.Left };

        var content = new StackPanel { Spacing = 10, Width = 560 };
        content.Children.Add(hint);
        content.Children.Add(new ScrollViewer { Content = rows, MaxHeight = 360, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        content.Children.Add(errorText);
        content.Children.Add(mergeButton);

        var dialog = new ContentDialog
        {
            Title = "编辑分段",
            Content = content,
            PrimaryButtonText = "保存分段",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark
        };
        dialog.Resources["ContentDialogMaxWidth"] = 640d;
        state.dialog = dialog;
        mergeButton.Click += state.OnMergeClick;
        dialog.PrimaryButtonClick += state.OnPrimaryButtonClick;

#if false // the merge and save as lambdas over a draft of the boxes; RangeDialogState's are built
        mergeButton.Click += (_, _) =>
        {
            var draft = BuildDraft();
            // Returns how many segments were merged; zero means the boxes are left untouched.
            int merged = draft.MergeSimilarAdjacent();
            if (merged == 0) { errorText.Text = "没有可合并的同 look 相邻段。"; return; }
            // Guard is held so writing merged values does not cascade through the linked handlers.
            // The loop stops at the shorter list, so rows past the merged count keep their old
            // values.
            syncing = true;
            for (int i = 0; i < draft.Segments.Length && i < boxes.Count; i++) { boxes[i].start.Value = draft.Segments[i].Start; boxes[i].end.Value = draft.Segments[i].End; }
            syncing = false;
            errorText.Text = $"已合并 {merged} 段。";
        };

        // 校验推迟到「保存」：任何一步校验不过都把弹窗留着、在这里写清楚原因，再改/再点保存。
        dialog.PrimaryButtonClick += (_, eventArgs) =>
        {
            // Setting Cancel keeps the dialog open for another try. An unchanged plan is also
            // reported here and keeps the dialog open; only a real change closes it.
            if (TryApplySegments(out var message, out int changed))
            {
                if (changed == 0) message = "分段没有变化。";
                else { errorText.Text = ""; return; }
            }
            errorText.Text = message + "（点「保存分段」再试）";
            eventArgs.Cancel = true;
        };

#endif

        // The timeline is redrawn only after a successful save; Cancel leaves the project as it
        // was.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            RenderTimeline();
            UpdateSegmentContext();
            FooterStatusText.Text = $"分段已更新：{project.PlanSummary}。确认无误后点「开始生成」。";
        }
    }

    // MARK: - File picking, probing, trimming

    /// <summary>
    /// 视频预检：超过 3 分钟就问用户要不要截取前 3 分钟。取消或截取失败时返回空路径。
    /// </summary>
    private async Task<(string Path, bool Trimmed, double Duration)> PrepareReferenceVideoForUseAsync(string path)
    {
        double duration = 0;
        // If probing fails, duration stays 0, which passes the length check below and the file is
        // used untrimmed.
        try { duration = MediaProbe.Probe(path).DurationSeconds; } catch { }

        // The extra half second lets clips that run just past 3 minutes, such as 180.3 s, through
        // without a prompt.
        if (duration <= 180.5) return (path, false, duration);

        var dialog = new ContentDialog
        {
            Title = "参考视频超过 3 分钟",
            Content = new TextBlock
            {
                Text = $"这个视频 {FormatTime(duration)}，长视频目前最多支持 {LongVideoLimits.MaxReferenceLabel}。\n" +
                       $"将自动截取前 {LongVideoLimits.MaxReferenceLabel} 用于分析和生成；原文件不会被修改。继续？",
                TextWrapping = TextWrapping.Wrap
            },
            PrimaryButtonText = "截取前 3 分钟",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark
        };
        // An empty path tells the caller the user declined the trim.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            return ("", false, duration);

        FooterStatusText.Text = "正在截取参考视频…";
        var trimmed = await TrimReferenceVideoAsync(path);
        // An empty or whitespace result counts as a failed trim.
        if (string.IsNullOrWhiteSpace(trimmed))
        {
            FooterStatusText.Text = "截取参考视频失败，请换一个 3 分钟以内的视频。";
            return ("", false, duration);
        }
        return (trimmed, true, duration);
    }

    // MARK: - Extra subjects

    /// <summary>新增/编辑一个额外角色：先选类型，再选一组可清晰同框的参考图。</summary>
    internal async Task<LongVideoSubjectItem?> EditSubjectAsync(LongVideoSubjectItem? existing)
    {
        var typeBox = new ComboBox
        {
            Header = "角色类型",
            ItemsSource = new[] { "人物", "宠物", "物品 / 商品" },
            SelectedIndex = existing is null ? 1 : JobSubjectKinds.Normalize(existing.Kind) switch
            {
                "person" => 0,
                "object" => 2,
                _ => 1
            },
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        var nameBox = new TextBox { Header = "名称（可选）", Text = existing?.Label ?? "", PlaceholderText = "例如：第二位模特、橘猫、手提包" };
        // Works on a copy, so picking images and then cancelling leaves the existing item
        // unchanged.
        var paths = existing?.ImagePaths.ToList() ?? new List<string>();
        var imageStatus = new TextBlock { Text = paths.Count == 0 ? "还没有参考图" : $"{paths.Count} 张参考图", TextWrapping = TextWrapping.Wrap };
        var chooseImages = new Button { Content = "选择图片…", HorizontalAlignment = HorizontalAlignment.Left };
        chooseImages.Click += async (_, _) =>
        {
            var opened = await FilePicker.PickFilesAsync(background: false);
            // An empty pick keeps the earlier image selection instead of clearing it.
            if (opened.Length == 0) return;
            paths = opened.ToList();
            imageStatus.Text = $"{paths.Count} 张参考图";
        };
        var panel = new StackPanel { Spacing = 10, MinWidth = 380 };
        panel.Children.Add(typeBox);
        panel.Children.Add(nameBox);
        panel.Children.Add(chooseImages);
        panel.Children.Add(imageStatus);
        panel.Children.Add(new TextBlock { Text = "人物只提供脸/发型/身体身份；宠物锁定品种/毛色/体型；物品锁定外形/颜色/材质。都不会覆盖其他角色或场景。", TextWrapping = TextWrapping.Wrap, Opacity = 0.7, FontSize = 12 });
        var dialog = new ContentDialog
        {
            Title = existing is null ? "添加额外角色" : "编辑额外角色",
            Content = panel,
            PrimaryButtonText = "保存",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return null;
        // With no images the existing item is not modified and null is returned, just as on
        // cancel.
        if (paths.Count == 0) { FooterStatusText.Text = "没有参考图，未保存该角色。"; return null; }
        // Index order must match the ItemsSource list; any other index, including -1, becomes pet.
        string kind = typeBox.SelectedIndex == 0 ? "person" : typeBox.SelectedIndex == 2 ? "object" : "pet";
        // An existing item is updated in place and then returned.
        var item = existing ?? new LongVideoSubjectItem();
        item.Kind = kind;
        item.Label = nameBox.Text;
        item.SetImages(paths);
        return item;
    }
}
