/*
 * Builds the guide pane's content in code: every Show method rebuilds one vertical stack from
 * scratch, starting with Reset, which clears it and adds a title row with a close button. Notes
 * and buttons follow, chosen from the sign-in state, tour progress, observations and pause flag
 * the caller passes in. Command buttons only raise the panel's events, and the shell's subscribers
 * decide what happens. The example-video buttons are the exception, since they open
 * GuideVideoDialog themselves.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Controls;

/// <summary>
/// The shell's guide pane. It shows one of three views (the guide center, the running tour's step,
/// or the free rehearsal's example videos) and only raises requests; the shell owns the tours and
/// decides what each request does.
/// </summary>
public sealed class GuidedHelpPanel : UserControl
{
    /// <summary>
    /// The single container that every view writes into; Reset clears it, so nothing from the
    /// previous view survives a Show call.
    /// </summary>
    private readonly StackPanel _body = new() { Spacing = 12, Padding = new Thickness(16) };

    public GuidedHelpPanel()
    {
        // The ScrollViewer lets a long tour list or step text scroll vertically, since the stack
        // itself never limits its height.
        Content = new ScrollViewer { Content = _body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        AutomationProperties.SetAutomationId(this, "GuidedHelpPanel");
    }

    /// <summary>
    /// Only TourRequested carries data, the id of the tour to start; the other events carry none.
    /// </summary>
    public event Action<string>? TourRequested;
    public event Action? CenterRequested;
    public event Action? NextRequested;
    public event Action? BackRequested;
    public event Action? RestartRequested;
    public event Action? PauseRequested;
    public event Action? ResumeRequested;
    public event Action? LocateRequested;
    public event Action? CloseRequested;
    public event Action? LoginRequested;
    public event Action? RegisterRequested;
    public event Action? RehearsalRequested;

    /// <summary>
    /// Lists the tours with each one's progress. The tour for the shown page (or
    /// <paramref name="preferredTourId"/>) comes first; signed out, only sign-in is offered.
    /// </summary>
    public void ShowCenter(GuidedTourDocument document, string destination, bool signedIn, string? preferredTourId)
    {
        Reset("引导中心");
        // Signed out, the method returns early with only the sign-in choices, so no tour progress
        // is listed.
        if (!signedIn)
        {
            _body.Children.Add(Note("登录前业务页面已锁定。请先登录，或使用管理员提供的邀请码注册。"));
            _body.Children.Add(Row(Command("登录", () => LoginRequested?.Invoke(), true), Command("注册", () => RegisterRequested?.Invoke())));
            _body.Children.Add(Command("跟着引导登录", () => TourRequested?.Invoke("account")));
            return;
        }
        _body.Children.Add(Note("选择一个任务，边操作边学习。"));
        // An explicit preferredTourId wins over the shown page's tour; if both are null, current
        // is null and no tour is highlighted or moved up.
        var current = preferredTourId ?? GuidedTours.ForDestination(destination)?.Id;
        // The account tour is left out of the signed-in list. OrderBy on a bool puts false before
        // true, so the current tour (key false) comes first, and the stable sort keeps
        // GuidedTours.All order for the rest.
        foreach (var tour in GuidedTours.All.Where(tour => tour.Id != "account").OrderBy(tour => tour.Id != current))
        {
            // A tour with no entry in the document leaves progress null and reads as not started.
            // StepIndex is zero-based, so StepIndex 2 of 5 steps shows "第 3 / 5 步".
            document.Tours.TryGetValue(tour.Id, out var progress);
            var state = progress is null ? "未开始"
                : progress.Completed ? "已完成"
                : $"进行到第 {progress.StepIndex + 1} / {tour.Steps.Count} 步";
            var button = Command($"{tour.Title} · {state}", () => TourRequested?.Invoke(tour.Id), tour.Id == current);
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            _body.Children.Add(button);
        }
        _body.Children.Add(Command("免费演练：先看操作示例", () => RehearsalRequested?.Invoke()));
    }

    /// <summary>
    /// The running tour's current step. Next is offered only on the step's page and once its
    /// requirement is observed; a finished tour offers a restart.
    /// </summary>
    public void ShowTour(GuidedTourSession session, IReadOnlySet<string> observations, bool inScope, bool paused,
        string? message, string? setupSummary)
    {
        var definition = session.Definition;
        Reset(definition.Title);
        // A null CurrentStep counts as a finished tour: only restart and the center are offered,
        // then the method returns.
        if (session.CurrentStep is not { } step)
        {
            _body.Children.Add(Note("这个引导已经完成。"));
            _body.Children.Add(Row(Command("重新开始", () => RestartRequested?.Invoke()), Command("引导中心", () => CenterRequested?.Invoke(), true)));
            return;
        }
        _body.Children.Add(Note($"第 {session.Progress.StepIndex + 1} / {definition.Steps.Count} 步"));
        _body.Children.Add(new TextBlock { Text = step.Title, FontSize = 16, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        _body.Children.Add(new TextBlock { Text = step.Body, TextWrapping = TextWrapping.Wrap });
        if (!string.IsNullOrWhiteSpace(setupSummary)) _body.Children.Add(Note(setupSummary));
        // A step without Requires is done at once; otherwise the observations set must contain
        // that exact key.
        var done = step.Requires is null || observations.Contains(step.Requires);
        if (step.Requires is not null)
            _body.Children.Add(Note(done ? "这一步已完成，可以进入下一步。" : "完成这一步后即可进入下一步。"));
        if (!inScope) _body.Children.Add(Note("这一步在其他页面，点「定位本步骤」前往。"));
        if (!string.IsNullOrWhiteSpace(message))
            _body.Children.Add(new InfoBar { IsOpen = true, IsClosable = false, Severity = InfoBarSeverity.Warning, Message = message });
        // In the account tour the sign-in and register buttons stay on every step until the
        // "account.signed-in" observation appears.
        if (definition.Id == "account" && !observations.Contains("account.signed-in"))
            _body.Children.Add(Row(Command("登录", () => LoginRequested?.Invoke(), true), Command("注册", () => RegisterRequested?.Invoke())));
        // While paused, the early return hides back, next, locate and pause, leaving resume and
        // the center.
        if (paused)
        {
            _body.Children.Add(Note("引导已暂停，进度已保存。"));
            _body.Children.Add(Row(Command("继续引导", () => ResumeRequested?.Invoke(), true), Command("引导中心", () => CenterRequested?.Invoke())));
            return;
        }
        var back = Command("上一步", () => BackRequested?.Invoke());
        // Back is disabled on the first step (StepIndex 0). Next needs both conditions: the step's
        // page is in scope and its requirement is observed.
        back.IsEnabled = session.Progress.StepIndex > 0;
        var next = Command("下一步", () => NextRequested?.Invoke(), true);
        next.IsEnabled = inScope && done;
        _body.Children.Add(Row(back, next));
        _body.Children.Add(Row(Command("定位本步骤", () => LocateRequested?.Invoke()), Command("暂停", () => PauseRequested?.Invoke())));
        _body.Children.Add(Row(Command("重新开始", () => RestartRequested?.Invoke()), Command("引导中心", () => CenterRequested?.Invoke())));
    }

    /// <summary>The free rehearsal: example videos of each task, watched without submitting or paying anything.</summary>
    public void ShowRehearsal()
    {
        Reset("免费演练");
        _body.Children.Add(Note("先看操作示例：不提交任务，也不扣费。看完可回到引导中心，跟着做一遍。"));
        foreach (var video in GuideVideos.All)
        {
            var item = new StackPanel { Spacing = 2 };
            item.Children.Add(new TextBlock { Text = $"▶ {video.Title} · {video.Duration}", TextWrapping = TextWrapping.Wrap });
            item.Children.Add(new TextBlock { Text = video.Summary, FontSize = 12, Opacity = 0.72, TextWrapping = TextWrapping.Wrap });
            var button = new Button { Content = item, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Left };
            AutomationProperties.SetAutomationId(button, "GuideVideo-" + video.Id);
            // The video button opens the dialog on this control's XamlRoot directly instead of
            // raising an event.
            button.Click += async (_, _) => await GuideVideoDialog.ShowAsync(XamlRoot, video);
            _body.Children.Add(button);
        }
        _body.Children.Add(Command("返回引导中心", () => CenterRequested?.Invoke()));
    }

    /// <summary>
    /// Column 0 takes the remaining width for the wrapping title, and column 1 sizes to the close
    /// button, which raises CloseRequested.
    /// </summary>
    private void Reset(string title)
    {
        _body.Children.Clear();
        var header = new Grid();
        header.ColumnDefinitions.Add(new ColumnDefinition());
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.Children.Add(new TextBlock { Text = title, FontSize = 18, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
        var close = new Button { Content = new SymbolIcon(Symbol.Cancel), Padding = new Thickness(6) };
        AutomationProperties.SetName(close, "关闭引导");
        close.Click += (_, _) => CloseRequested?.Invoke();
        Grid.SetColumn(close, 1);
        header.Children.Add(close);
        _body.Children.Add(header);
    }

    private static TextBlock Note(string text) =>
        new() { Text = text, FontSize = 12, Opacity = 0.78, TextWrapping = TextWrapping.Wrap };

    private static Button Command(string text, Action click, bool primary = false)
    {
        var button = new Button { Content = text };
        // A primary button gets AccentButtonStyle only if the app resources define it; otherwise
        // it keeps the default style instead of throwing.
        if (primary && Application.Current.Resources.TryGetValue("AccentButtonStyle", out var style))
            button.Style = (Style)style;
        button.Click += (_, _) => click();
        return button;
    }

    /// <summary>
    /// Lays the given buttons side by side, 8 pixels apart, in the order passed.
    /// </summary>
    private static StackPanel Row(params Button[] buttons)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        foreach (var button in buttons) row.Children.Add(button);
        return row;
    }
}
