/*
 * Builds and runs a modal print-library dialog with an available list and a recycle-bin list,
 * where the user searches, pages, selects up to 100 prints and moves them to the recycle bin
 * through the backend. UploadDesignLibraryPrint creates every control and then defines local
 * functions that share its locals: Load fetches and pages the list, ident and SyncTabs refresh
 * labels and buttons, Delete confirms and posts deletions in chunks, and ApplyMutationAsync turns
 * each response into state changes or an InfoException. The flags closed, loading and epoch let
 * late async results be dropped once the dialog closes or a newer load starts. After the dialog
 * closes, the page reloads when the library changed or a usable design was picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage
{
        /// <summary>
        /// Everything after the final Render() call is a local function that captures this method's
        /// locals, so the controls, selection sets and flags exist only for one dialog session.
        /// </summary>
        async Task UploadDesignLibraryPrint()
        {
            // Fails before any UI is built when the backend lacks recycle-bin support, so the
            // caller sees an exception rather than an empty dialog.
            if (!_canDesignTrash) throw new InvalidOperationException("当前后台尚未启用印花回收站，请更新配套后台后使用。");
            // Opening a second library while one is already showing is silently ignored;
            // _designLibraryOpen is set just before ShowAsync and cleared when the dialog closes.
            if (_designLibraryOpen) return; SaveFace();
            // selected holds print keys across pages, while known maps those keys to their last
            // seen JSON so the confirmation can show names and impact counts for items no longer
            // on screen.
            var selected = new HashSet<string>(StringComparer.Ordinal); var known = new Dictionary<string, JsonElement>(StringComparer.Ordinal);
            var rowChecks = new Dictionary<string, CheckBox>(StringComparer.Ordinal); var rowCards = new Dictionary<string, Border>(StringComparer.Ordinal);
            var pageItems = Array.Empty<JsonElement>();
            // epoch increases on each load so an older request that finishes late can see it is
            // stale; mutated records that a delete succeeded, which forces a reload after closing.
            var offset = 0; long epoch = 0; var loading = false; var closed = false; var confirmOpen = false; var syncing = false; var mutated = false; var allowClose = false;
            ContentDialogResult? confirmResult = null; var use = default(JsonElement); var modeIndex = 0;
            var availableTab = Link("可用印花"); var trashTab = Link("回收站");
            var search = new TextBox { PlaceholderText = "搜索印花名称", HorizontalAlignment = HorizontalAlignment.Stretch };
            var find = new Button { Content = "搜索", MinHeight = 34, MinWidth = 76 }; var progress = new ProgressRing { Width = 18, Height = 18, IsActive = false, Visibility = Visibility.Collapsed, VerticalAlignment = VerticalAlignment.Center };
            var count = Label("已选 0 / 100", 13); count.VerticalAlignment = VerticalAlignment.Center;
            var all = Action("选择本页"); ToolTipService.SetToolTip(all, "选择当前页面的全部印花，最多 100 个"); var clear = Action("清空选择");
            var bulk = new Button { Content = "移入回收站", MinHeight = 34, MinWidth = 112 };
            var previous = Action("上一页"); var next = Action("下一页"); var page = Quiet("第 1 页", 12); page.HorizontalAlignment = HorizontalAlignment.Center; page.VerticalAlignment = VerticalAlignment.Center;
            var close = Action("关闭"); close.MinWidth = 88; var rows = new StackPanel { Spacing = 8 };
            var hint = Quiet("移入回收站后可随时恢复；已开发的款式和商品快照不会改变。", 12); hint.VerticalAlignment = VerticalAlignment.Center;
            var status = new InfoBar { IsOpen = false, IsClosable = true, Severity = InfoBarSeverity.Informational };
            // Six rows: header, toolbar, list (the only star row, so it absorbs spare height),
            // pager, footer and status bar.
            var content = new Grid { RowSpacing = 10 }; for (var i = 0; i < 6; i++) content.RowDefinitions.Add(new RowDefinition { Height = i == 2 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
            content.Children.Add(Row((availableTab, -1), (trashTab, -1), (search, 1), (progress, -1), (find, -1)));
            count.Foreground = Accent; count.FontSize = 12;
            var selectionPill = new Border { Background = Ink(52, 46, 72), CornerRadius = new CornerRadius(4), Padding = new Thickness(8, 2, 8, 2), Child = count, VerticalAlignment = VerticalAlignment.Center };
            var actions = new StackPanel { Orientation = Orientation.Horizontal, Children = { selectionPill }, VerticalAlignment = VerticalAlignment.Center };
            var toolbar = SurfaceCard(Row((actions, 1), (all, -1), (clear, -1), (bulk, -1)), 8);
            toolbar.Background = Ink(38, 38, 42);
            toolbar.Padding = new Thickness(10, 8, 10, 8);
            content.Children.Add(toolbar); Grid.SetRow(toolbar, 1);
            var scroll = Scroll(rows); content.Children.Add(scroll); Grid.SetRow(scroll, 2);
            var pager = Row((previous, -1), (page, 1), (next, -1)); content.Children.Add(pager); Grid.SetRow(pager, 3);
            var footer=new Border { BorderBrush=Line, BorderThickness=new Thickness(0, 1, 0, 0), Padding=new Thickness(0, 8, 0, 0), Child=Row((hint,1),(close,-1)) }; content.Children.Add(footer);
            Grid.SetRow(footer, 4);
            content.Children.Add(status); Grid.SetRow(status, 5);
            // The width follows the window minus a margin, clamped to 480–980; for example, a
            // 1200-wide window gives 1100, which is clamped to 980.
            content.Width = Math.Max(480, Math.Min(980, (XamlRoot?.Size.Width ?? 1200) - 100));
            content.Height = Math.Max(320, Math.Min(640, (XamlRoot?.Size.Height ?? 800) - 150));
            var confirmLayer = new Grid { Background = new SolidColorBrush(Windows.UI.Color.FromArgb(178, 8, 8, 10)), Visibility = Visibility.Collapsed };
            var previewLayer = new Grid { Background = new SolidColorBrush(Windows.UI.Color.FromArgb(190, 8, 8, 10)), Visibility = Visibility.Collapsed };
            var previewOpen = false;
            // The confirm and preview layers are stacked over content in the same cell, so showing
            // one covers the list without opening a second ContentDialog.
            var root = new Grid { Width = content.Width, Height = content.Height }; root.Children.Add(content); root.Children.Add(confirmLayer); root.Children.Add(previewLayer);
            var dialog = new ContentDialog { Title = "印花素材管理", Content = root, XamlRoot = XamlRoot, RequestedTheme = ElementTheme.Dark };
            // The dialog's default maximum size would clip the custom-sized content, so both
            // limits are raised to fit it.
            dialog.Resources["ContentDialogMaxWidth"] = Math.Max(480, content.Width + 48);
            dialog.Resources["ContentDialogMaxHeight"] = Math.Max(420, (XamlRoot?.Size.Height ?? 800) - 48);
            close.Click += (_, _) => dialog.Hide();
            var closeShortcut = new Microsoft.UI.Xaml.Input.KeyboardAccelerator { Key = Windows.System.VirtualKey.Escape };
            // Setting closed before Hide stops pending loads and delete chunks from touching the
            // UI after their awaits.
            closeShortcut.Invoked += (_, _) => { if (!closed) { closed = true; dialog.Hide(); } };
            content.KeyboardAccelerators.Add(closeShortcut);
            // ident(null) refreshes buttons and the selection pill without changing the page label
            // or pager visibility.
            clear.Click += (_, _) => { selected.Clear(); ident(null); };
            // Adds at most the first 100 items of the current page to the selection and stores
            // their JSON in known; items whose key is empty are skipped.
            all.Click += (_, _) => { foreach (var item in pageItems.Take(100)) { var key = DesignKey(item); if (key.Length==0) continue; selected.Add(key); known[key]=item; } ident(null); };
            // Validates the selection, shows an in-dialog confirmation, then posts the selected
            // keys in batches and reloads the list.
            async Task Delete()
            {
                // An empty or oversized selection only raises a warning in the status bar; nothing
                // is sent.
                if (selected.Count==0) { status.Message="请先选择要移入回收站的印花。"; status.Severity=InfoBarSeverity.Warning; status.IsOpen=true; return; }
                if (selected.Count>100) { status.Message="一次最多只能操作 100 个印花。"; status.Severity=InfoBarSeverity.Warning; status.IsOpen=true; return; }
                // confirmOpen makes the Closing handler cancel a close while the confirmation is
                // up; the outer finally clears it whatever the outcome.
                confirmOpen = true; Status(true);
                try
                {
                    var box=new StackPanel{Spacing=10,Width=540,Padding=new Thickness(18),Background=new SolidColorBrush(Color.FromArgb(255,36,36,42))};
                    box.Children.Add(Title("确认移入回收站？",18));
                    box.Children.Add(Quiet($"已选择 {selected.Count} 个印花。移入回收站后首页不再显示，随时可以恢复。",13));
                    // Impact counts are summed only for keys with a stored snapshot, so selected
                    // keys missing from known add zero.
                    var designReferences=selected.Sum(item=>known.TryGetValue(item,out var snapshot)?L(snapshot,"designImpacts").Length:0);
                    var orderReferences=selected.Sum(item=>known.TryGetValue(item,out var snapshot)?L(snapshot,"orderImpacts").Length:0);
                    box.Children.Add(Quiet($"已开发的款式将改为使用印花快照，{designReferences} 处引用会变化。已有订单不会改写，{orderReferences} 个订单引用仍会保留原印花。",12));
                    var list=new ListView{IsItemClickEnabled=false,SelectionMode=ListViewSelectionMode.None,MaxHeight=160};
                    // Falls back to the raw key when no snapshot is known for it.
                    foreach (var item in selected.Take(100)) list.Items.Add(known.TryGetValue(item,out var snapshot)?Name(snapshot):item);
                    if (selected.Count>100) list.Items.Add($"另有 {selected.Count-100} 个印花参与本次操作");
                    box.Children.Add(Scroll(list));
                    // The overlay buttons complete this source, which lets Delete await the user's
                    // choice like a dialog result.
                    var choice=new TaskCompletionSource<ContentDialogResult>();
                    var accept=new Button{Content="确认移入",MinHeight=34,MinWidth=96}; var back=new Button{Content="返回",MinHeight=34,MinWidth=88};
                    accept.Click+=(_,_)=>choice.TrySetResult(ContentDialogResult.Primary); back.Click+=(_,_)=>choice.TrySetResult(ContentDialogResult.None);
                    box.Children.Add(new StackPanel{Orientation=Orientation.Horizontal,Spacing=8,HorizontalAlignment=HorizontalAlignment.Right,Children={accept,back}});
                    var confirm=new Border{Child=box,HorizontalAlignment=HorizontalAlignment.Center,VerticalAlignment=VerticalAlignment.Center,RequestedTheme=ElementTheme.Dark};
                    // The parent dialog's primary button and content are blocked while the nested
                    // confirmation shows. The finally block restores them even if waiting fails.
                    confirmLayer.Children.Add(confirm); confirmLayer.Visibility = Visibility.Visible; dialog.IsPrimaryButtonEnabled=false; content.IsHitTestVisible=false;
                    try { confirmResult=await choice.Task; } finally { confirmLayer.Visibility = Visibility.Collapsed; confirmLayer.Children.Remove(confirm); dialog.IsPrimaryButtonEnabled=true; content.IsHitTestVisible=true; }
                }
                finally { confirmOpen = false; Status(false); }
                // confirmResult is only Primary when the accept button was pressed; returning,
                // closing or a close in the meantime aborts before any request.
                if (closed||confirmResult!=ContentDialogResult.Primary) return;
                // keys is a copy because selected is modified while the batches are posted.
                var keys=selected.ToArray(); var root=ServerRoot(ServerOrigin()); bulk.IsEnabled=false;
                try
                {
                    var deletedKeys=new HashSet<string>(StringComparer.Ordinal);
                    // Keys go out in batches of 20; for example, 45 keys make three requests of
                    // 20, 20 and 5.
                    for (var index=0;index<keys.Length;index+=20)
                    {
                        var chunk=keys.Skip(index).Take(20).ToArray();
                        // Each key is passed through Key before sending, the same normalisation
                        // Load uses for search matching.
                        var request=JsonSerializer.Serialize(new{designKeys=chunk.Select(Key).ToArray()});
                        var (code,body)=await PostJsonAsync($"{root}/api/design-library/delete",request);
                        // After the await, the dialog may have closed; the remaining batches and
                        // UI updates are then skipped.
                        if (closed) return;
                        // ApplyMutationAsync throws for any non-200 response, so a batch counts as
                        // deleted and leaves the selection only after the server accepted it;
                        // earlier batches stay deleted if a later one fails.
                        await ApplyMutationAsync(code,body); deletedKeys.UnionWith(chunk); foreach (var key in chunk) selected.Remove(key);
                        // Once the currently edited design is among the deleted keys, no further
                        // batches are sent.
                        if (deletedKeys.Contains(DesignKey(_design))) break;
                    }
                    // Reloads so deleted prints disappear from the available list; the success
                    // message appears only if something was deleted.
                    bulk.IsEnabled=true; await Load(false); if (closed) return;
                    status.Message=$"成功移入回收站 {deletedKeys.Count} 个印花。";status.Severity=InfoBarSeverity.Success;status.IsOpen=deletedKeys.Count>0;
                }
                catch(InfoException explanation){if(!closed)Partial(explanation.Message);}
                catch{if(!closed)Partial("操作未完成，请确认网络、后台和印花状态后重试。");}
                finally { bulk.IsEnabled=true; ident(null); Render(); }
            }
            bulk.Click += (_, _) => _ = Operate(Delete);
            // Switching tabs clears the search and returns to the first page; clicking the active
            // tab does nothing.
            availableTab.Click += (_, _) => { if(modeIndex!=0){modeIndex=0;search.Text="";offset=0;SyncTabs();_=Load(false);} };
            trashTab.Click += (_, _) => { if(modeIndex!=1){modeIndex=1;search.Text="";offset=0;SyncTabs();_=Load(false);} };
            find.Click += (_, _) => _ = Load(false);
            search.KeyDown += (_, args) => { if (args.Key == Windows.System.VirtualKey.Enter) _ = Load(false); };
            // Previous is ignored while a load runs or on the first page, so offset never goes
            // below zero.
            previous.Click += (_, _) => { if(loading||offset==0) return;offset--;_ = Load(false); };
            // Next can push offset past the last page; Load clamps it back to the last valid page.
            next.Click += (_, _) => { if(loading) return;offset++;_ = Load(false); };
            // Fetches the current tab's prints, filters by search, slices one page and reconciles
            // the row controls with it; announce forces a success message.
            async Task Load(bool announce)
            {
                // A load already in flight makes this call a no-op instead of queuing it.
                if (closed || loading) return;
                loading = true; Status(true); status.IsOpen=false; epoch++; var current=epoch; var url=ServerOrigin();
                // The server root replaces the origin only when it is non-blank.
                var root=ServerRoot(url);if(!string.IsNullOrWhiteSpace(root))url=root;
                try
                {
                    var prints=await DesignsAsync(url,now:false,archived:modeIndex==1);
                    // current != epoch means a newer load started; the result is then dropped.
                    if (closed || current != epoch) return;
                    // The recycle bin shows 18 rows per page, the available list 20; ident uses
                    // the same sizes.
                    var pageSize = modeIndex == 1 ? 18 : 20;
                    var query = Key(search.Text);
                    var matches = prints.Where(item => Key(Name(item)).Contains(query, StringComparison.Ordinal)).ToArray();
                    // There is always at least one page; for example, 45 matches at 20 per page
                    // give 3 pages, so offset is clamped to 0–2, while 0 matches give 1 page and
                    // offset 0.
                    var limit = Math.Max(1, (int)Math.Ceiling(matches.Length / (double)pageSize));
                    offset = Math.Clamp(offset, 0, limit - 1);
                    var source = matches.Skip(offset * pageSize).Take(pageSize).ToArray();
                    // Per-item flags are computed off the UI thread; AsOrdered keeps results in
                    // page order so indexes match row positions.
                    var pageResult=await Task.Run(() => source.AsParallel().AsOrdered().Select(item => new{Item=item,Active=DesignActive(item),Can=DesignCan(item),Use=Usable(item),Key=DesignKey(item)}).ToArray());
                    if (closed || current != epoch) return;
                    // pageItems changes only after the second staleness check, so select-page and
                    // the labels never point at a dropped result.
                    pageItems = source;
                    var retained = new HashSet<string>(StringComparer.Ordinal);
                    foreach (var existing in rowChecks.Keys.Concat(rowCards.Keys)) retained.Add(existing);
                    foreach (var result in pageResult) retained.Add(result.Key);
                    // Rows whose key is not on the new page are removed, but only when both a
                    // checkbox and a card are tracked for that key.
                    foreach (var stale in retained.Where(key => !pageResult.Any(result => result.Key == key)).ToArray())
                    {
                        if (rowChecks.TryGetValue(stale, out var check) && rowCards.TryGetValue(stale, out var card))
                        {
                            rows.Children.Remove(card); rowChecks.Remove(stale); rowCards.Remove(stale);
                        }
                    }
                    for (var index = 0; index < pageResult.Length; index++)
                    {
                        var item = pageResult[index];
                        // A row is reused only if the child at this position is a tracked card;
                        // otherwise PutRow builds it at this index.
                        var reuse = index < rows.Children.Count && rows.Children[index] is Border existing && rowCards.ContainsValue(existing) ? existing : null;
                        if (reuse is null) { PutRow(item.Item, item.Active, item.Can, item.Use, item.Key, index); continue; }
                        // For a reused position, the checkbox tracked under the item's key is
                        // updated in place if it is still in the visual tree; syncing is true only
                        // for these two assignments.
                        if (rowChecks.TryGetValue(item.Key,out var check)&&check.XamlRoot is{})
                        {
                            syncing=true; check.IsChecked=selected.Contains(item.Key); check.IsEnabled=item.Can; syncing=false;
                            continue;
                        }
                        PutRow(item.Item, item.Active, item.Can, item.Use, item.Key, index);
                    }
                    while (rows.Children.Count > pageResult.Length) rows.Children.RemoveAt(rows.Children.Count-1);
                    PutEmpty(pageResult.Length==0);
                    progress.IsActive=false;progress.Visibility=Visibility.Collapsed;ident(matches.Length);
                    // Zero matches always show a message, so an empty search result is not
                    // mistaken for a stalled load.
                    if (announce || matches.Length == 0) { status.Message=$"已加载 {matches.Length} 个印花。";status.Severity=InfoBarSeverity.Success;status.IsOpen=true; }
                }
                catch (InfoException explanation) { if (closed) return; Partial(explanation.Message); pageItems=Array.Empty<JsonElement>();Render();PutEmpty(true);progress.IsActive=false;progress.Visibility=Visibility.Collapsed; }
                catch { if (closed) return; Partial("印花加载失败。请确认管理后台已连接，或稍后再试。");pageItems=Array.Empty<JsonElement>();Render();PutEmpty(true);progress.IsActive=false;progress.Visibility=Visibility.Collapsed; }
                finally { loading=false;if(!closed)Status(false); }
            }
            // While the confirmation is open, closing is cancelled unless allowClose was set by a
            // mutation that returned a replacement design; closed is set either way.
            dialog.Closing += (_, args) => { if(!confirmOpen||allowClose){closed=true;return;} args.Cancel=true;if(!closed){closed=true;dialog.Hide();} };
            // Loads only on the first open, when no rows exist yet.
            dialog.Opened += (_, _) => { if(!closed&&rows.Children.Count==0)_ = Load(false); };
            // Clears image sources on rows whose grid ends in an Image before removing the rows,
            // and resets paging and the open flag.
            dialog.Closed += (_, _) => { closed=true;offset=0;_designLibraryOpen = false;confirmOpen=false;allowClose=false;foreach(var child in rows.Children.OfType<Border>())if(child.Child is Grid grid&&grid.Children.LastOrDefault() is Image image)image.Source=null;rows.Children.Clear(); };
            // The setter passed here replaces pageItems and also marks mutated, so a reload
            // follows after the dialog closes.
            CaptureDesignLibraryProbe(dialog,()=>pageItems,value=>{pageItems=value;mutated=true;Render();},()=>_ = status.IsOpen&&status.Title=="确认移入回收站"&&status.Message==$"已选择 {Math.Min(100,selected.Count)} 个印花。");
            // The finally clears the open flag even if ShowAsync throws.
            _designLibraryOpen = true; try { await dialog.ShowAsync(); } finally { _designLibraryOpen = false; }
            Check();
            if (UsableDesign(use))
            {
                // Position and size (_width, _offset, _center) reset only when the chosen design
                // has a different id; picking the same design keeps them.
                var changed = S(_design, "id") != S(use, "id");
                RememberEdit();
                if (changed) { _width = 24; _offset = 8; _center = 0; }
                _design = use;
                ChangedDevelopment();
                SaveFace();
                _screen = "develop";
            }
            // The reload runs after the dialog has closed, so it never overlaps the dialog's own
            // loads.
            if (mutated || UsableDesign(use)) await Reload();
            Render();
        // Shows or hides the spinner and turns hit testing off on the element hosting the list's
        // XamlRoot while work is running.
        void Status(bool active)
        {
            if (progress is not null) progress.IsActive=active;
            if (progress is not null) progress.Visibility=active?Visibility.Visible:Visibility.Collapsed;
            if (rows?.XamlRoot?.Content is FrameworkElement element)element.IsHitTestVisible=!active;
        }
        void ident(int? total)
        {
            // Passing null keeps the page label; in the recycle bin the page count is
            // ceil(total/18), for example 37 prints give (37+17)/18 = 3 pages.
            if (total is not null) page.Text=modeIndex==1 ? $"第 {offset+1} 页 · 共 {Math.Max(1,(total.Value+17)/18)} 页 · 本页 {pageItems.Length} 个 · 回收站 {total} 个" : $"第 {offset+1} 页 · 共 {total} 个 · 本页 {pageItems.Length} 个";
            if (clear is not null) clear.IsEnabled=selected.Count>0;
            if (bulk is not null) bulk.IsEnabled=selected.Count>0&&selected.Count<=100;
            if (all is not null) all.IsEnabled=pageItems.Length>0;
            if (previous is not null) previous.IsEnabled=offset>0;
            // With total null the next button stays enabled; otherwise the last page index is
            // (total-1)/pageSize, so 40 items at 20 per page allow offset 0 only, and 0 items give
            // 0 because integer division truncates -1/20 to 0.
            if (next is not null) next.IsEnabled=total is null||offset<Math.Max(0,(total.Value-1)/(modeIndex==1?18:20));
            // The pager is hidden when everything fits on one page and the user is on the first
            // page.
            if (total is not null) { var limit=modeIndex==1?18:20;pager.Visibility=total>limit||offset>0?Visibility.Visible:Visibility.Collapsed; }
            // Above 100 selected, the pill turns red and shows the count against the limit,
            // matching bulk being disabled in that state.
            SyncTabs();var warning=selected.Count>100;count.Text=warning?$"已选 {selected.Count} / 100":$"已选 {selected.Count} 个";count.Foreground=warning?Bad:Accent;if(selectionPill is not null)selectionPill.Background=warning?new SolidColorBrush(Color.FromArgb(44,220,38,38)):Ink(52,46,72);
            string archive=modeIndex==1?"将印花从回收站恢复到可用列表":"不会改变已开发款式和订单";
            string unavailable=modeIndex==1?"当前后台不支持恢复回收站印花。":"当前后台不支持将印花移入回收站。";
            if(toolCompatible is InfoBar capacity)capacity.IsOpen=_canDesignTrash&&_canDesignArchive;
            if(toolMessage is TextBlock explanation)explanation.Text=modeIndex==1?"恢复后将重新显示在可用印花中。":"可选本页最多 100 个印花，移入后仍可恢复。";
            ToolTipService.SetToolTip(bulk,_canDesignTrash&&_canDesignArchive?archive:unavailable);ToolTipService.SetToolTip(availableTab,null);ToolTipService.SetToolTip(trashTab,null);previous.Content=modeIndex==1?"上一页 · 回收站":"上一页";next.Content=modeIndex==1?"下一页 · 回收站":"下一页";
        }
        void SyncTabs()
        {
            if (availableTab is null || trashTab is null) return;
            // The host theme follows Root(), so the tab colours below are chosen for the same
            // theme.
            var light=Root()==ElementTheme.Light;
            if (rows?.XamlRoot?.Content is FrameworkElement host) host.RequestedTheme=light?ElementTheme.Light:ElementTheme.Dark;
            var focus=light?Windows.UI.Color.FromArgb(255, 24, 24, 27):Colors.White;
            TabState(availableTab,modeIndex==0,focus,light);TabState(trashTab,modeIndex==1,focus,light);
        }
        void TabState(Button tab,bool active,Windows.UI.Color focus,bool light)
        {
            // The active tab is filled with the focus colour and uses inverted text; inactive tabs
            // get a faint fill and border.
            tab.Background=new SolidColorBrush(active?focus:(light?Color.FromArgb(255,244,244,245):Color.FromArgb(28,255,255,255)));
            tab.BorderBrush=new SolidColorBrush(active?focus:(light?Color.FromArgb(255,212,212,216):Color.FromArgb(72,255,255,255)));
            tab.Foreground=new SolidColorBrush(active?(light?Colors.White:Colors.Black):(light?Color.FromArgb(255,39,39,42):Color.FromArgb(232,255,255,255)));
        }
        // Reports an error in a way that keeps a loaded page visible: with items on screen it
        // shows a warning saying the list was kept, otherwise it clears the page and shows an
        // error.
        void Partial(string message)
        {
            if (pageItems.Length > 0)
            {
                status.Message=message + " 当前列表已保留。";status.Severity=InfoBarSeverity.Warning;status.IsOpen=true;progress.IsActive=false;progress.Visibility=Visibility.Collapsed;
                return;
            }
            pageItems=Array.Empty<JsonElement>();Render();status.Message=message;status.Severity=InfoBarSeverity.Error;status.IsOpen=true;progress.IsActive=false;progress.Visibility=Visibility.Collapsed;
        }
        // Maps a delete response to state changes on 200 and to an InfoException with a user
        // message for every other code.
        async Task ApplyMutationAsync(int httpCode,string body)
        {
            // Codes outside 200–599 are rejected before the body is read.
            if(httpCode<200||httpCode>599)throw new InfoException("订单平台响应状态异常。");
            var code=httpCode;var message=FetchDesignStatementError(body,code);
            // Only exactly 200 counts as success; other 2xx codes fall through to the final throw,
            // for example 204 gives the generic failure message with the code.
            if(code==200)
            {
                mutated=true;
                var data=Data(body);
                // When the response carries a replacement design document, it becomes the current
                // design and allowClose lets the dialog close even with the confirmation open.
                if(data is{ValueKind:JsonValueKind.Object}value&&TryDesignDocument(value,out var next))
                {
                    _design=next;
                    allowClose=true;
                    if(_designLibraryOpen)dialog.Hide();
                    ChangedDevelopment();
                    SaveFace();
                    _screen="develop";
                }
                return;
            }
            if(code==401) throw new InfoException(AccountAuthExpired(message,code)?message:"印花管理后台登录已失效，请重新登录后再试。");
            if(code==404) throw new InfoException("印花管理后台暂未开放此操作，请更新配套后台后再试。");
            if(code==409) throw new InfoException(string.IsNullOrWhiteSpace(message)?"印花状态已变化，请刷新后重试。":message);
            // For 400 and 413 the server's message wins when present; otherwise the generic texts
            // below apply.
            if((code==400||code==413)&&!string.IsNullOrWhiteSpace(message)) throw new InfoException(message);
            if(code==400) throw new InfoException("操作未被允许，请刷新后重试。");
            if(code==413) throw new InfoException("本次选择过多，请减少后再试。");
            if(code==429) throw new InfoException("操作太频繁，请稍后再试。");
            if(code>=500) throw new InfoException(string.IsNullOrWhiteSpace(message)?"订单平台暂时繁忙，请稍后再试。":message);
            // Any remaining code shows the server message, or a generic failure that includes the
            // numeric code.
            throw new InfoException(string.IsNullOrWhiteSpace(message)?$"印花操作失败（{code}）。":message);
        }
        }
}
