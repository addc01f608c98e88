/*
 * Drives a page that manages subaccounts and also works as a site-wide task browser, with both
 * modes sharing one view model. The constructor wires up the page's lifecycle. Loaded resumes
 * reads, loads data and balance, then starts a timer that polls running jobs. Unloaded bumps the
 * generation counter, cancels reads and previews, disposes preview leases, and clears caches and
 * panels. Refresh and RefreshDetail run a model action and then redraw. Render rebuilds
 * visibility, sizing and text from model state plus the _drawerOpen and _taskView flags. Static
 * helpers format cents, statuses and badges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AIVideoStudio.App;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class SubaccountsPage : Page
{
    /// <summary>
    /// True while Render or OnNavigatedTo set controls from code; Render resets it in a finally
    /// block.
    /// </summary>
    private bool _rendering;
    /// <summary>
    /// _ready becomes true only after InitializeComponent, so Render and AdaptWorkspace do nothing
    /// before the named controls exist. _visible holds between Loaded and Unloaded. _detailLoading
    /// marks a detail fetch so the main loading indicator stays hidden during it.
    /// </summary>
    private bool _ready, _taskView, _visible, _detailLoading;
    /// <summary>
    /// Incremented on every Render and on Unloaded.
    /// </summary>
    private int _generation;
    /// <summary>
    /// Set only when a refresh ends with the message "已更新"; while it is null, the page shows
    /// "等待同步".
    /// </summary>
    private DateTimeOffset? _syncedAt;
    private bool _drawerOpen;
    private string _drawerTab = "quota";
    private readonly TextBox _createName = new() { Header = "名称" };
    private readonly TextBox _createEmail = new() { Header = "登录邮箱" };
    private readonly PasswordBox _createPassword = new() { Header = "登录密码（至少 8 位）" };
    private readonly ComboBox _createQuota = new() { Header = "额度", ItemsSource = new[] { "限制额度", "不限额度" }, SelectedIndex = 0 };
    private readonly TextBox _createAmount = new() { Header = "限额（元，大于 0）", PlaceholderText = "请输入金额" };

    public SubaccountsPage()
    {
        // Session root and token fall back to empty strings when the settings hold null.
        _model = new(); _media = new(Services.HttpClient); _sessionRoot = Services.Settings.CloudBaseUrl ?? ""; _sessionToken = Services.Settings.CloudAccountToken ?? "";
        _previewCache = new(AppPaths.RootDirectory); _previewLeases = new(StringComparer.OrdinalIgnoreCase); _previewLife = new();
        InitializeComponent();
        _ready = true;
        // Keeps the detail panel 36 px narrower than its surface; widths of 36 or less are
        // skipped, so MaxWidth never becomes zero or negative.
        JobDetailSurface.SizeChanged += (_, _) => { if (JobDetailSurface.ActualWidth > 36) JobDetailPanel.MaxWidth = JobDetailSurface.ActualWidth - 36; };
        // DrawerWidth depends on ManagementGrid's current width, so an open drawer is resized on
        // every size change.
        SizeChanged += (_, _) => { if (_drawerOpen) DrawerColumn.Width = new GridLength(DrawerWidth); AdaptWorkspace(); };
        _model.PropertyChanged += (_, _) => UpdateLoadingState();
        _taskRefresh.Tick += async (_, _) =>
        {
            // Polling is skipped when the page is hidden, not in global mode, unauthorized or
            // busy, or when no job on the current page is running.
            if (!_visible || !_model.GlobalTasks || !_model.Authorized || _model.Busy ||
                !_model.Jobs.Any(j => IsRunningJob(j.Data))) return;
            // Serialized snapshots of totals, jobs and detail are compared before and after the
            // refresh, so Render runs only when something changed. _visible is checked again
            // because the page may unload during the await.
            var before = JsonSerializer.Serialize(new { _model.JobTotal, Jobs = _model.Jobs.Select(j => j.Data), _model.Detail });
            await _model.RefreshGlobalTasksAsync();
            if (_visible && before != JsonSerializer.Serialize(new { _model.JobTotal, Jobs = _model.Jobs.Select(j => j.Data), _model.Detail }))
                Render();
        };
        Unloaded += (_, _) =>
        {
            // Bumping _generation on unload makes it differ from any value captured before
            // unloading.
            _visible = false; _generation++; _taskRefresh.Stop();
            _model.CancelReads(); _previewLife.Cancel();
            foreach (var lease in _previewLeases.Values) lease.Dispose();
            _previewLeases.Clear(); _downloads.Clear(); _thumbnails.Clear(); _durations.Clear(); _durationSeconds.Clear(); _jobRows.Clear(); _membersRendered = ""; _detailSignature = "";
            JobsPanel.Children.Clear(); MembersPanel.Children.Clear(); JobDetailPanel.Children.Clear();
        };
        Loaded += async (_, _) =>
        {
            // Unloaded cancels _previewLife, so a page that is shown again gets a fresh source
            // before previews load.
            if (_previewLife.IsCancellationRequested) { _previewLife.Dispose(); _previewLife = new(); }
            _previewCache.ScheduleCleanup();
            _visible = true; _model.ResumeReads();
            // LoadAsync runs first so LoadBalance sees the loaded Authorized state; the timer
            // starts only in global mode.
            await Refresh(() => _model.LoadAsync());
            await LoadBalance();
            if (_model.GlobalTasks) _taskRefresh.Start(); await CaptureManagementProbe();
        };
    }

    // 顶栏"全站任务"直接进入任务管理，不经中间页
    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Only the parameter "owner-tasks" turns on global task mode; any other parameter,
        // including null, turns it off.
        _model.GlobalTasks = e.Parameter is string s && s == "owner-tasks";
        if (_model.GlobalTasks)
        {
            // _rendering wraps the SelectedIndex change because it is made from code, not by the
            // user.
            _taskView = true; _model.JobStatus = ""; _rendering = true; JobStateBox.SelectedIndex = 0; _rendering = false;
            MemberSearchBox.PlaceholderText = "搜索名称或邮箱";
        }
    }
    private void UpdateLoadingState()
    {
        // In task view the page stays enabled while busy; otherwise the whole page is disabled
        // during loads.
        IsEnabled = _taskView || !_model.Busy;
        var taskLoading = _model.Busy && !_detailLoading;
        LoadingIndicator.Visibility = taskLoading ? Visibility.Visible : Visibility.Collapsed;
        TaskLoadingIndicator.IsActive = _taskView && taskLoading;
        TaskLoadingIndicator.Visibility = _taskView ? Visibility.Visible : Visibility.Collapsed;
        DetailLoadingIndicator.IsActive = _detailLoading && _model.Busy;
        DetailLoadingIndicator.Visibility = DetailLoadingIndicator.IsActive ? Visibility.Visible : Visibility.Collapsed;
        StatusText.Text = _model.Message;
        // Routine messages ("已更新", "正在加载…", empty) are hidden; only other messages are shown.
        StatusText.Visibility = _model.Message is "已更新" or "正在加载…" or "" ? Visibility.Collapsed : Visibility.Visible;
        TaskStatusText.Text = _model.Message;
        TaskStatusText.Visibility = _taskView && StatusText.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
        CreateButton.IsEnabled = !_model.Busy && _model.Authorized;
    }
    private async Task LoadBalance()
    {
        if (!_model.Authorized || _model.GlobalTasks) return;
        try
        {
            var me = await new CloudAccountClient(Services.HttpClient).MeAsync(_sessionRoot, _sessionToken);
            // BalanceCent is in cents, so 12345 shows as ¥123.45. Authorized is checked again
            // after the await, and on any exception only the transfer note is shown.
            if (_model.Authorized) BalanceHint.Text = $"主账号可用余额  ¥{(decimal)me.Account.BalanceCent / 100:N2}  ·  分配额度不会转账。";
        }
        catch { if (_model.Authorized) BalanceHint.Text = "分配额度不会转账。"; }
    }
    private async Task Refresh(Func<Task> action, bool profile = false)
    {
        // Scope and scroll offset are captured first. If account, page and filters are unchanged
        // after the action, the old offset is restored; a changed scope leaves the list's new
        // position alone.
        var scope = JobListScope;
        var offset = JobsScroll.VerticalOffset;
        await action();
        if (_model.Message == "已更新") _syncedAt = DateTimeOffset.Now;
        Render(profile);
        if (_taskView && scope == JobListScope)
        {
            JobsScroll.UpdateLayout();
            JobsScroll.ChangeView(null, offset, null, true);
        }
    }
    /// <summary>
    /// Joins selected account id, page, search, kind, status and days with "|"; any difference
    /// means a different job list.
    /// </summary>
    private string JobListScope => $"{_model.Selected?.Data.Id}|{_model.JobPage}|{_model.JobSearch}|{_model.JobKind}|{_model.JobStatus}|{_model.JobDays}";
    private async Task SelectTask(JobRow item, bool force = false)
    {
        if ((!_model.GlobalTasks && _model.Busy) || !_visible) return;
        // Re-selecting the job already in Detail (same JobId and AccountId) is ignored unless
        // force is set.
        if (!force && _model.Detail is { } d && d.JobId == item.Data.JobId && d.AccountId == item.Data.AccountId) return;
        await RefreshDetail(() => _model.SelectJobAsync(item));
    }
    private async Task RefreshDetail(Func<Task> action)
    {
        if (!_model.GlobalTasks && _model.Busy) return;
        // While this is true, UpdateLoadingState shows the detail indicator. The finally block
        // clears it even if the action throws, but the exception still propagates and the redraw
        // below is skipped.
        _detailLoading = true;
        try { await action(); }
        finally { _detailLoading = false; UpdateLoadingState(); }
        if (!_visible) return;
        // Lost authorization needs a full Render; otherwise only the existing job buttons are
        // restyled and the detail is redrawn.
        if (!_model.Authorized) { Render(); return; }
        foreach (var button in JobsPanel.Children.OfType<Button>())
            if (button.Tag is CloudManagedJob job) StyleJobSelection(button, job);
        RenderJobDetail();
    }
    private void StyleJobSelection(Button button, CloudManagedJob job)
    {
        // A job is selected only when both JobId and AccountId match, since job ids alone may
        // repeat across accounts.
        var selected = _model.Detail?.JobId == job.JobId && _model.Detail?.AccountId == job.AccountId;
        button.Background = Brush(selected ? "#343146" : "#21252B");
        button.BorderBrush = selected ? Purple : Brush("#353A44");
        // A selected job gets a 1 px border on every side; an unselected one keeps only the 1 px
        // bottom line as a row divider.
        button.BorderThickness = new(selected ? 1 : 0, selected ? 1 : 0, selected ? 1 : 0, 1);
        button.CornerRadius = new(selected ? 6 : 0);
    }
    private void Render(bool profile = false)
    {
        if (!_ready) return;
        _rendering = true; _generation++;
        try
        {
            // The drawer is forced closed when there is no authorization or no selected
            // subaccount.
            if (!_model.Authorized || _model.Selected is null) _drawerOpen = false;
            DrawerColumn.Width = new(_drawerOpen ? DrawerWidth : 0);
            Drawer.Visibility = _drawerOpen ? Visibility.Visible : Visibility.Collapsed;
            // CreateButton moves to the filter row while the drawer is open and back to the header
            // when it closes; the Parent checks make repeated renders do nothing.
            if (_drawerOpen && CreateButton.Parent == HeaderActions) { HeaderActions.Children.Remove(CreateButton); TableFilters.Children.Insert(0, CreateButton); }
            else if (!_drawerOpen && CreateButton.Parent == TableFilters) { TableFilters.Children.Remove(CreateButton); HeaderActions.Children.Add(CreateButton); }
            TableHost.Visibility = _taskView ? Visibility.Collapsed : Visibility.Visible;
            TaskWorkspace.Visibility = _taskView ? Visibility.Visible : Visibility.Collapsed;
            FooterGrid.Visibility = _taskView ? Visibility.Collapsed : Visibility.Visible;
            TaskStatusText.Visibility = _taskView && StatusText.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
            MainSurface.Padding = new(28, _taskView ? 20 : 30, 28, _taskView ? 10 : 16);
            MainSurface.RowSpacing = _taskView ? 16 : 24;
            AdaptWorkspace();
            BalanceHint.Visibility = _drawerOpen || _taskView ? Visibility.Collapsed : Visibility.Visible;
            SubtitleText.Text = !_taskView ? (_drawerOpen ? $"管理团队成员的访问权限与额度分配  ·  {(_syncedAt is { } syncedAt ? syncedAt.ToString("已同步 HH:mm") : "等待同步")}" : "管理团队账号、额度与任务。") : "管理子账号、分配使用额度，查看他们的任务与生成记录。";
            SearchContainer.Width = _drawerOpen ? 260 : 320;
            StateBox.Width = _drawerOpen ? 125 : 160;
            Segments.Visibility = _drawerOpen ? Visibility.Collapsed : Visibility.Visible;
            StateBox.Visibility = _drawerOpen ? Visibility.Collapsed : Visibility.Visible;
            ActiveViewButton.Background = Brush(_model.Deleted ? "#22262D" : "#574C91"); DeletedViewButton.Background = Brush(_model.Deleted ? "#574C91" : "#22262D");
            ActiveViewButton.Foreground = _model.Deleted ? Muted : Brush("#FFFFFF"); DeletedViewButton.Foreground = _model.Deleted ? Brush("#FFFFFF") : Muted;
            ActiveViewButton.Content = !_model.Deleted ? $"使用中（{_model.Total}）" : "使用中";
            DeletedViewButton.Content = _model.Deleted ? $"已删除（{_model.Total}）" : "已删除";
            PagingText.Text = _model.AccountPaging; PreviousButton.IsEnabled = _model.Page > 1; NextButton.IsEnabled = _model.HasNext;
            SyncText.Text = $"{(_syncedAt is { } syncedAt2 ? "已同步 " + syncedAt2.ToString("yyyy-MM-dd HH:mm") : "等待同步")}  ·  共 {_model.Total} 个子账号";
            // Table and drawer are drawn only in subaccount mode; global mode relies on the task
            // workspace below.
            if (!_model.GlobalTasks)
            {
                RenderTable();
                if (_model.Selected is { } row) RenderDrawer(row, profile);
            }
            PageTitle.Text = _model.GlobalTasks ? "全站任务" : "子账号管理";
            MembersTitle.Text = _model.GlobalTasks ? "账号列表" : "子账号列表";
            // Replaces the subtitle chosen earlier in this method when in global mode.
            if (_model.GlobalTasks) SubtitleText.Text = "查看所有账号的生成任务、输入素材与生成结果。";
            CreateButton.Visibility = _model.GlobalTasks ? Visibility.Collapsed : Visibility.Visible;
            TaskProfileButton.Visibility = TaskQuotaButton.Visibility = TaskAuditButton.Visibility = BackToListButton.Visibility = _model.GlobalTasks ? Visibility.Collapsed : Visibility.Visible;
            OwnerAccountPaging.Visibility = _model.GlobalTasks ? Visibility.Visible : Visibility.Collapsed;
            OwnerAccountPageText.Text = $"第 {_model.Page} 页";
            OwnerAccountPrevious.IsEnabled = _model.Page > 1; OwnerAccountNext.IsEnabled = _model.HasNext;
            if (_taskView)
            {
                RenderMembers();
                RenderJobs();
                RenderJobDetail();
            }
        }
        finally { _rendering = false; }
    }
    /// <summary>
    /// 40% of the grid, clamped to 400–650: a width of 1200 gives 480, and 2000 gives 650. Before
    /// layout, when ActualWidth is 0, it falls back to 450.
    /// </summary>
    private double DrawerWidth => ManagementGrid.ActualWidth > 0
        ? Math.Clamp(ManagementGrid.ActualWidth * 0.4, 400, 650)
        : 450;
    private void AdaptWorkspace()
    {
        if (!_ready) return;
        // Scale is (width − 76) / 930, clamped to 0.72–1. For example, width 700 gives 624 / 930 ≈
        // 0.67, clamped to 0.72, so the minimum widths become 151.2, 252 and 266.4. At scale 1 the
        // three minimums add up to 930. A width of 76 or less leaves the scale at 1.
        var available = Math.Max(0, ManagementGrid.ActualWidth - 76);
        var scale = available > 0 ? Math.Clamp(available / 930.0, 0.72, 1.0) : 1;
        TaskWorkspace.ColumnDefinitions[0].MinWidth = 210 * scale;
        TaskWorkspace.ColumnDefinitions[1].MinWidth = 350 * scale;
        TaskWorkspace.ColumnDefinitions[2].MinWidth = 370 * scale;
    }
    private static TextBlock Text(string value, double size = 14, Brush color = null, bool bold = false) => new()
    {
        Text = value,
        FontSize = size,
        Foreground = color ?? Brush("#F0F1F5"),
        FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal,
        VerticalAlignment = VerticalAlignment.Center,
        TextTrimming = TextTrimming.CharacterEllipsis
    };
    private Button Link(string caption, RoutedEventHandler click)
    {
        // The button's look comes from the page resource keyed "Link".
        var button = new Button { Content = caption, Style = (Style)Resources["Link"] };
        button.Click += click;
        return button;
    }
    /// <summary>
    /// Converts cents to two decimals with invariant group separators, so 123456 becomes
    /// "1,234.56".
    /// </summary>
    private static string Money(int cent) => (cent / 100m).ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// A QuotaCent of 0 means no limit, not a zero limit.
    /// </summary>
    private static string Quota(CloudSubaccountInfo sub) => sub.QuotaCent == 0 ? "不限额" : Money(sub.QuotaCent);
    /// <summary>
    /// Remaining is quota minus spent minus reserved, floored at 0: 10000 − 7000 − 4000 shows
    /// "0.00".
    /// </summary>
    private static string Available(CloudSubaccountInfo sub) => sub.QuotaCent == 0 ? "—" : Money(Math.Max(0, sub.QuotaCent - sub.SpentCent - sub.ReservedCent));
    /// <summary>
    /// Any kind other than "image", including null, is labelled as video.
    /// </summary>
    private static string Kind(string kind) => kind == "image" ? "图片任务" : "视频任务";
    /// <summary>
    /// Unknown statuses are shown as the raw string.
    /// </summary>
    private static string JobStatus(string status) => status switch { "completed" or "succeeded" => "已完成", "running" => "生成中", "failed" => "失败", _ => status };
    /// <summary>
    /// Matches both English and Chinese status strings, including full-width and half-width bracket
    /// forms of the pending-result label.
    /// </summary>
    private static bool IsRunningJob(CloudManagedJob job) => job.Status is "running" or "pending" or "生成中" or "云端排队" or "上传素材" or "queued" or "processing" or "结果待确认（可续查）" or "结果待确认(可续查)" or "uploading" or "draft";
    private static bool Complete(string status) => status is "已完成" or "completed" or "succeeded";
    private static Border Badge(string status, bool success) => new() { Background = Brush(success ? "#214432" : "#393451"), CornerRadius = new(5), Padding = new(10, 5, 10, 5), VerticalAlignment = VerticalAlignment.Center, Child = Text(status, 12, success ? Green : Purple, true) };
    /// <summary>
    /// Builds 7 star columns when the drawer is open and 9 otherwise, with tighter spacing beside
    /// the drawer.
    /// </summary>
    private Grid TableGrid()
    {
        var g = new Grid { Padding = new(10, 0, 10, 0), ColumnSpacing = _drawerOpen ? 8 : 12 };
        foreach (var width in _drawerOpen ? new[] { .25, .8, 1.6, .85, 1, .8, 1 } : new[] { .25, .85, 1.7, .85, 1, .85, 1, 1, 1.2 })
            g.ColumnDefinitions.Add(new() { Width = new(width, GridUnitType.Star) });
        return g;
    }
}
