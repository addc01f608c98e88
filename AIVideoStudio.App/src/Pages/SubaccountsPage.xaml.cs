/*
 * Builds the subaccount page's account table, the inline recent-task panel, the management drawer
 * and the live quota preview in code, from the view model's current lists. Three page fields steer
 * the layout: _expandedId, _drawerOpen and _taskView. Expand, ShowDrawer and ShowTasks each set
 * these fields before calling Refresh or Render. RenderTable uses nine columns normally and seven
 * when the drawer is open. The drawer and task views read the model's Selected, Jobs and Audit,
 * which SelectAsync or LoadJobsAsync load first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class SubaccountsPage : Page
{
    /// <summary>
    /// Only the column is set, so every element added this way sits in the grid's first row.
    /// </summary>
    static void Cell(Grid grid,FrameworkElement element,int column){Grid.SetColumn(element,column);grid.Children.Add(element);}

    void RenderTable()
    {
        // Both children and column definitions are cleared so that switching between the drawer
        // and full layouts does not stack a stale header.
        TableHeader.Children.Clear();TableHeader.ColumnDefinitions.Clear();
        var header=TableGrid();
        // The label count must match the highest column the rows use: 7 labels for drawer columns
        // 0–6, 9 labels for full columns 0–8. The empty first label sits over the toggle button.
        var labels=_drawerOpen?new[]{"","名称","邮箱","状态","额度上限（元）","已用（元）","可用（元）"}:new[]{"","子账号","登录邮箱","状态","额度上限（元）","已用（元）","任务占用（元）","可用额度（元）","操作"};
        for(int i=0;i<labels.Length;i++)Cell(header,Text(labels[i],_drawerOpen?12:13,Muted),i);
        TableHeader.Children.Add(header);
        AccountsPanel.Children.Clear();
        if(_model.Accounts.Count==0)AccountsPanel.Children.Add(new TextBlock{Text=_model.Deleted?"没有已删除的子账号。":"暂无符合条件的子账号。",Foreground=Muted,Margin=new(24)});
        foreach(var row in _model.Accounts)
        {
            // With the drawer open, matching the model's selection is enough to highlight a row.
            // Otherwise the row must also be the expanded one, so a row selected through ShowTasks
            // alone stays plain.
            var acc=row.Data;var selected=_model.Selected?.Data.Id==acc.Id&&(_drawerOpen||_expandedId==acc.Id);
            var wrapper=new StackPanel();var grid=TableGrid();grid.MinHeight=_drawerOpen?57:70;
            // The icon follows selection in drawer mode and expansion in full mode.
            var toggle=new Button{Background=new SolidColorBrush(Colors.Transparent),BorderThickness=new(0),Padding=new(0),HorizontalAlignment=HorizontalAlignment.Center,Content=new FontIcon{Glyph=_drawerOpen?(selected?"\uE73D":"\uE739"):(_expandedId==acc.Id?"\uE70D":"\uE76C"),FontSize=13,Foreground=selected?Purple:Muted}};
            AutomationProperties.SetName(toggle,(_drawerOpen?"管理 ":"展开最近任务：")+acc.Name);
            // The same button either reopens the drawer on the current tab for this row or toggles
            // the inline expansion.
            toggle.Click+=async(_,_)=>{if(_drawerOpen)await ShowDrawer(row,_drawerTab);else await Expand(row);};
            Cell(grid,toggle,0);Cell(grid,Text(acc.Name,14,bold:true),1);Cell(grid,Text(string.IsNullOrWhiteSpace(acc.Email)?"未设置登录邮箱":acc.Email,_drawerOpen?12:14,Muted),2);
            var state=new StackPanel{Orientation=Orientation.Horizontal,Spacing=8,VerticalAlignment=VerticalAlignment.Center};state.Children.Add(new Ellipse{Width=10,Height=10,Fill=_model.Deleted?Muted:acc.Enabled?Green:Red});state.Children.Add(Text(_model.Deleted?"已删除":acc.Enabled?"启用":"已禁用",13,_model.Deleted?Muted:acc.Enabled?Green:Red));
            // The drawer layout uses a badge instead of the dot and label. A deleted state
            // outranks disabled when picking its colours.
            if(_drawerOpen){var badge=Badge(_model.Deleted?"已删除":acc.Enabled?"启用":"已禁用",acc.Enabled&&!_model.Deleted);if(!acc.Enabled||_model.Deleted){badge.Background=Brush(_model.Deleted?"#343843":"#4D2B32");((TextBlock)badge.Child).Foreground=_model.Deleted?Muted:Red;}badge.HorizontalAlignment=HorizontalAlignment.Left;Cell(grid,badge,3);}else Cell(grid,state,3);
            Cell(grid,Text(Quota(acc),14),4);Cell(grid,Text(Money(acc.SpentCent),14),5);
            // The drawer layout drops the reserved-amount column, so available moves from column 7
            // to 6 and the action links are omitted.
            if(_drawerOpen)Cell(grid,Text(Available(acc),14),6);
            else{Cell(grid,Text(Money(acc.ReservedCent),14),6);Cell(grid,Text(Available(acc),14),7);var links=new StackPanel{Orientation=Orientation.Horizontal,Spacing=3,VerticalAlignment=VerticalAlignment.Center};links.Children.Add(Link("查看任务",async(_,_)=>await ShowTasks(row)));links.Children.Add(Text("·",12,Muted));links.Children.Add(Link("管理",async(_,_)=>await ShowDrawer(row,"quota")));Cell(grid,links,8);}
            // The task panel reads the model's Jobs, which belong to the current selection, so it
            // is attached only when this row is both expanded and selected.
            wrapper.Children.Add(grid);if(!_drawerOpen&&_expandedId==acc.Id&&_model.Selected?.Data.Id==acc.Id)wrapper.Children.Add(RecentTasks(row));
            var border=new Border{Child=wrapper,Background=selected?Brush("#303044"):Brush("#1B1E23"),BorderBrush=Brush("#353A44"),BorderThickness=new(0,0,0,1),CornerRadius=new(selected?7:0)};
            // In drawer mode the whole row acts as a target, opening the drawer on the tab already
            // shown.
            if(_drawerOpen)border.PointerPressed+=async(_,_)=>await ShowDrawer(row,_drawerTab);AccountsPanel.Children.Add(border);
        }
    }

    /// <summary>
    /// Lists jobs from _model.Jobs, not from the row. The row is used only by the view-all link.
    /// </summary>
    FrameworkElement RecentTasks(SubaccountRow row)
    {
        var panel=new StackPanel{Spacing=8};
        var top=new Grid{};
        // The count is capped at the number shown: with 12 loaded jobs the title reads 3.
        top.Children.Add(Text($"最近任务（{Math.Min(3,_model.Jobs.Count)}）",17,bold:true));
        var all=Link("查看全部任务  →",async(_,_)=>await ShowTasks(row));
        all.HorizontalAlignment=HorizontalAlignment.Right;
        top.Children.Add(all);panel.Children.Add(top);
        // The header and every job row share these star widths, a 3 : 2 : 2.5 : 1 ratio, so their
        // columns line up.
        double[] widths={3,2,2.5,1};var grid=new Grid{ColumnSpacing=16,MinHeight=38};
        foreach(var w in widths)grid.ColumnDefinitions.Add(new(){Width=new(w,GridUnitType.Star)});
        var hs=new[]{"任务名称","状态","创建时间","费用（元）"};for(int i=0;i<hs.Length;i++)Cell(grid,Text(hs[i],13,Muted),i);
        panel.Children.Add(new Border{Child=grid,BorderBrush=Brush("#3A404A"),BorderThickness=new(0,1,0,0)});
        foreach(var job in _model.Jobs.Take(3))
        {
            var jg=new Grid{ColumnSpacing=16,MinHeight=44};foreach(var w in widths)jg.ColumnDefinitions.Add(new(){Width=new(w,GridUnitType.Star)});
            // Completed jobs get a green dot and every other status a blue one.
            var status=new StackPanel{Orientation=Orientation.Horizontal,Spacing=9,VerticalAlignment=VerticalAlignment.Center};status.Children.Add(new Ellipse{Width=9,Height=9,Fill=Complete(job.Data.Status)?Green:Brush("#5796F9")});status.Children.Add(Text(JobStatus(job.Data.Status),13));
            Cell(jg,Text(job.Data.Title,14),0);Cell(jg,status,1);Cell(jg,Text(SubaccountManagementViewModel.Time(job.Data.CreatedAt),13,Muted),2);Cell(jg,Text(Money(job.Data.BilledCent),14),3);
            panel.Children.Add(new Border{Child=jg,BorderBrush=Brush("#3A404A"),BorderThickness=new(0,1,0,0)});
        }
        if(_model.Jobs.Count==0)panel.Children.Add(Text("暂无任务记录。",13,Muted));
        return new Border{Child=panel,Background=Brush("#22272D"),CornerRadius=new(8),Padding=new(22),Margin=new(14,0,14,16)};
    }

    /// <summary>
    /// Clicking the already expanded row collapses it without reloading. Any other row becomes
    /// expanded and is selected through SelectAsync.
    /// </summary>
    async Task Expand(SubaccountRow row)
    {if(_expandedId==row.Data.Id){_expandedId=null;Render(false);return;}_expandedId=row.Data.Id;await Refresh(()=>_model.SelectAsync(row),false);}
    async Task ShowDrawer(SubaccountRow row,string tab)
    {
        // The drawer is never opened while the model is in its global task mode.
        if(_model.GlobalTasks)return;
        // The flags are set before loading so the next render already uses the drawer layout.
        _expandedId=null;_taskView=false;_drawerOpen=true;_drawerTab=tab;
        // Only a different account is reselected. The same account is just re-rendered with the
        // data already loaded.
        if(_model.Selected?.Data.Id!=row.Data.Id)await Refresh(()=>_model.SelectAsync(row),true);
        else Render(true);
    }

    /// <summary>
    /// When profile is true, the editable inputs (switches, name, email, password, quota radios and
    /// box) are overwritten from the account. When false, the user's pending edits are kept.
    /// </summary>
    void RenderDrawer(SubaccountRow row,bool profile)
    {
        var acc=row.Data;DrawerName.Text=acc.Name;DrawerEmail.Text=string.IsNullOrWhiteSpace(acc.Email)?"未设置登录邮箱":acc.Email;
        DrawerState.Text=_model.Deleted?"已删除":acc.Enabled?"启用":"已禁用";DrawerState.Foreground=_model.Deleted?Muted:acc.Enabled?Green:Red;
        DrawerStateBadge.Background=Brush(_model.Deleted?"#343843":acc.Enabled?"#1D4233":"#4D2B32");
        // A CreatedAt of zero or less is treated as unknown, and the account id is shown instead.
        // Otherwise it is read as Unix seconds and shown as a local date.
        DrawerMeta.Text=acc.CreatedAt<=0?$"账号编号 {acc.Id}  ·  {(_model.Deleted?"历史保留，可恢复账号":"邮箱与密码独立登录")}":"创建于 "+System.DateTimeOffset.FromUnixTimeSeconds(acc.CreatedAt).ToLocalTime().ToString("yyyy-MM-dd");
        ProfilePane.Visibility=_drawerTab=="profile"?Visibility.Visible:Visibility.Collapsed;QuotaPane.Visibility=_drawerTab=="quota"?Visibility.Visible:Visibility.Collapsed;DrawerTasksPane.Visibility=_drawerTab=="tasks"?Visibility.Visible:Visibility.Collapsed;DrawerAuditPane.Visibility=_drawerTab=="audit"?Visibility.Visible:Visibility.Collapsed;
        // The audit pane has no tab in this loop, so no tab is highlighted while it is shown.
        foreach(var tab in new[]{ProfileTab,QuotaTab,DrawerTasksTab}){var on=tab==ProfileTab&&_drawerTab=="profile"||tab==QuotaTab&&_drawerTab=="quota"||tab==DrawerTasksTab&&_drawerTab=="tasks";tab.Foreground=on?Purple:Muted;tab.BorderBrush=Purple;tab.BorderThickness=new(0,0,0,on?2:0);}
        MigrationPanel.Visibility=acc.HasPassword?Visibility.Collapsed:Visibility.Visible;
        GarmentManageSwitch.IsEnabled=!_model.Deleted;SaveGarmentPermissionButton.IsEnabled=!_model.Deleted;
        GarmentManageHint.Text=_model.Deleted?"已删除账号不能修改权限，请先恢复账号。":acc.GarmentManageAll?"当前：可管理主账号下全部商品。":"当前：只能管理自己创建的商品。";
        if(profile)GarmentManageSwitch.IsOn=acc.GarmentManageAll;
        var mainId=Services.CloneCurrentSettings().CloudMainAccountId;
        // This permission is not stored on the account. It is computed from the configured main
        // account id, and it is false when no main id is set.
        var canBuyerShowAll=mainId is int mainValue&&BuyerShowPermissions.CanManageAll(mainValue,acc.Id);
        BuyerShowManageSwitch.IsEnabled=!_model.Deleted;SaveBuyerShowPermissionButton.IsEnabled=!_model.Deleted;
        BuyerShowManageHint.Text=_model.Deleted?"已删除账号不能修改权限，请先恢复账号。":canBuyerShowAll?"当前：可管理主账号下全部买家秀模板。":"当前：只能管理自己创建的买家秀模板。";
        if(profile)BuyerShowManageSwitch.IsOn=canBuyerShowAll;
        // A quota of 0 means unlimited, so the limited radio and amount box are filled only for
        // positive quotas.
        if(profile){NameBox.Text=acc.Name;EmailBox.Text=acc.Email;MigrationPasswordBox.Password="";LimitedRadio.IsChecked=acc.QuotaCent>0;UnlimitedRadio.IsChecked=acc.QuotaCent==0;QuotaBox.Text=acc.QuotaCent>0?Money(acc.QuotaCent):"";}
        NameBox.IsEnabled=!_model.Deleted;QuotaPane.IsHitTestVisible=!_model.Deleted;QuotaPane.Opacity=_model.Deleted?0.5:1;ResetPasswordButton.IsEnabled=!_model.Deleted&&acc.HasPassword;ToggleMenuItem.IsEnabled=!_model.Deleted;
        ToggleMenuItem.Text=acc.Enabled?"停用账号":"启用账号";DeleteMenuItem.Text=_model.Deleted?"恢复账号…":"删除账号…";
        // The preview is refreshed last so it sees the values just written into the radios and
        // QuotaBox.
        QuotaLimitText.Text=acc.QuotaCent==0?"不限额":"¥ "+Money(acc.QuotaCent);QuotaSpentText.Text="¥ "+Money(acc.SpentCent);QuotaReservedText.Text="¥ "+Money(acc.ReservedCent);QuotaAvailableText.Text=acc.QuotaCent==0?"不限额":"¥ "+Available(acc);UpdateQuotaPreview();
        AuditPanel.Children.Clear();foreach(var hit in _model.Audit){var line=Text(hit,13,Muted);line.TextWrapping=TextWrapping.Wrap;AuditPanel.Children.Add(line);}if(_model.Audit.Count==0)AuditPanel.Children.Add(Text("暂无操作记录。",13,Muted));
        // At most four jobs are listed. Clicking one switches to the task view and then selects
        // that job.
        DrawerTaskCount.Text=$"共 {_model.JobTotal} 个任务";DrawerJobsPanel.Children.Clear();foreach(var job in _model.Jobs.Take(4))DrawerJobsPanel.Children.Add(Link(job.Data.Title+"  ·  "+JobStatus(job.Data.Status),async(_,_)=>{await ShowTasks(row);await SelectTask(job,false);}));
    }

    void UpdateQuotaPreview()
    {
        // Returns early until the page is ready and an account is selected.
        if(!_ready||_model.Selected is not{} selected)return;
        // The amount box is disabled while unlimited is chosen.
        LimitedRadio.IsEnabled=UnlimitedRadio.IsEnabled=!_model.Deleted;QuotaBox.IsEnabled=!_model.Deleted&&UnlimitedRadio.IsChecked != true;
        if(UnlimitedRadio.IsChecked==true){QuotaPreview.Text="不限额";QuotaFormula.Text="费用仍从主账号余额扣除。";SaveQuotaButton.IsEnabled=!_model.Deleted;return;}
        // Any parse exception falls through to the catch. For example, a quota of 100.00 with
        // 30.00 spent and 80.00 reserved gives −10, which is clamped to zero.
        try{var cent=SubaccountManagementViewModel.ParseQuota(false,QuotaBox.Text);QuotaPreview.Text="¥ "+Money(Math.Max(0,cent-selected.Data.SpentCent-selected.Data.ReservedCent));QuotaFormula.Text=$"= {Money(cent)} − {Money(selected.Data.SpentCent)} − {Money(selected.Data.ReservedCent)}";SaveQuotaButton.IsEnabled=!_model.Deleted;}
        catch{QuotaPreview.Text="—";QuotaFormula.Text="请输入大于 0 的金额，最多两位小数。";SaveQuotaButton.IsEnabled=false;}
    }

    /// <summary>
    /// Closes the drawer and inline panel. It selects the account if needed, otherwise it reloads
    /// job page 1, and then opens the first job when one exists.
    /// </summary>
    async Task ShowTasks(SubaccountRow row)
    {_expandedId=null;_drawerOpen=false;_taskView=true;if(_model.Selected?.Data.Id!=row.Data.Id)await Refresh(()=>_model.SelectAsync(row),false);else await Refresh(()=>_model.LoadJobsAsync(1),false);if(_model.Jobs.FirstOrDefault()is{} job)await SelectTask(job,false);}
}
