using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Text.Json;
using Windows.Storage;
namespace AIVideoStudio.App.Pages;
public sealed partial class PrintCenterPage : Page
{
 CancellationTokenSource _life=new();string _session="",_screen="blanks";List<JsonElement> _blanks=[],_designs=[],_styles=[];
 readonly Grid _layout=new(){RowSpacing=14,Margin=new(24,16,24,16)};readonly StackPanel _header=new(){Spacing=12};readonly Grid _body=new();readonly Grid _footer=new(){ColumnSpacing=12};readonly InfoBar _notice=new(){IsOpen=false,IsClosable=true};readonly ProgressRing _progress=new(){Width=20,Height=20,IsActive=false};
 double _width=24,_offset=8;string _side="front",_process="light";readonly HashSet<string> _colors=new();readonly Dictionary<string,BitmapImage> _images=new(),_placementImages=new();readonly SemaphoreSlim _imageLoads=new(4);
 string _pendingRequest="",_previewColor="",_styleName="",_styleCode="";
 readonly Dictionary<string,FaceDraft> _faces=new();readonly List<DevelopmentSnapshot> _editUndo=[],_editRedo=[];string _historyBlank="";string _savedBlankRevision="";string _savedBlankId="";
 public PrintCenterPage(){InitializeComponent();RequestedTheme=ElementTheme.Dark;Background=Ink(36,36,39);_footer.Padding=new(0,14,0,0);_footer.BorderBrush=Line;_footer.BorderThickness=new(0,1,0,0);_layout.RowDefinitions.Add(new(){Height=GridLength.Auto});_layout.RowDefinitions.Add(new(){Height=GridLength.Auto});_layout.RowDefinitions.Add(new(){Height=new(1,GridUnitType.Star)});_layout.RowDefinitions.Add(new(){Height=GridLength.Auto});_layout.Children.Add(_header);_layout.Children.Add(_notice);Grid.SetRow(_notice,1);_layout.Children.Add(_body);Grid.SetRow(_body,2);_layout.Children.Add(_footer);Grid.SetRow(_footer,3);_footer.ColumnDefinitions.Add(new(){Width=GridLength.Auto});_footer.ColumnDefinitions.Add(new(){Width=new(1,GridUnitType.Star)});_footer.ColumnDefinitions.Add(new(){Width=GridLength.Auto});Content=_layout;SizeChanged+=(_,args)=>ScheduleWorkbenchResize(args.PreviousSize.Width,args.NewSize.Width);
  // Each load replaces the token source and re-reads the session and client, so a page revisited
  // after Unloaded starts fresh. If the first Reload fails, no header has been built, so the
  // fallback view draws a header, a message and a retry footer. ProbeAsync runs in either case.
  Loaded+=async(_,_)=>{_life.Dispose();_life=new CancellationTokenSource();_session=Session;_client=new(Services.HttpClient,Endpoint,Token);Services.SettingsChanged+=SettingsChanged;await Run(async()=>{await Reload();Render();if(!_canDevelop){_notice.Message="印花开发仅限VIP客户；可以查看已有成果。";_notice.Severity=InfoBarSeverity.Informational;_notice.IsOpen=true;}});if(_header.Children.Count==0){Header();_body.Children.Add(Label("暂时无法连接印花中心，请点击刷新重试。",14));Footer("刷新",async()=>{await Reload();Render();});}await ProbeAsync();};
  Unloaded+=(_,_)=>{Services.SettingsChanged-=SettingsChanged;_life.Cancel();};
 }
 void SettingsChanged()
 {
  // Only a change of session resets the page. Other settings changes leave it untouched.
  if(Session==_session)return;
  // A running import is only stopped, while an idle one is disposed. The reference is dropped in
  // both cases.
  var session=_blankImportSession;if(session!=null){if(session.Running)session.Stop();else session.Dispose();}
  // Cancelling _life ends work tied to the old account, and the caches are cleared so images and
  // face drafts from that account are not shown again.
  _blankImportSession=null;_blankImportIdentity=null;_life.Cancel();_images.Clear();_placementImages.Clear();_faces.Clear();
  _blank=_design=_style=default;
  _body.Children.Clear();_footer.Children.Clear();
  _notice.Message="账号已切换，请重新进入印花中心。";_notice.Severity=InfoBarSeverity.Warning;_notice.IsOpen=true;
 }
 /// <summary>
 /// Feature flags are matched by exact string against the server's list. If a blank was selected,
 /// it is looked up again by id and becomes default if that id is gone. With no selection, the
 /// first active blank is picked. Without design-trash support, a selected design that no longer
 /// appears in the list is cleared.
 /// </summary>
 async Task Reload(){var c=await Api("capabilities");_canLSize=A(c,"features").Any(x=>x.ToString()=="l-size-calibration-v3");_canDesignTrash=A(c,"features").Any(x=>x.ToString()=="design-trash-v1");_canPrintBrands=A(c,"features").Any(x=>x.ToString()=="print-brand-v1");_canReferenceAnalysis=A(c,"features").Any(x=>x.ToString()=="print-reference-analysis-v1");_canDevelop=S(c,"canDevelopPrint")=="True";_canManage=S(c,"canManageBlanks")=="True";c=await Api("blanks");_blanks=A(c,"items").ToList();c=await Api("designs");_designs=A(c,"items").ToList();c=await Api("styles?include_trashed=true");_styles=A(c,"items").ToList();var selectedBlankId=S(_blank,"id");_blank=selectedBlankId.Length==0?_blanks.FirstOrDefault(x=>S(x,"status")=="active"):_blanks.FirstOrDefault(x=>S(x,"id")==selectedBlankId);if(_canDesignTrash)await ForgetTrashedDesignsAsync();else if(_design.ValueKind==JsonValueKind.Object&&!_designs.Any(x=>S(x,"id")==S(_design,"id"))){_design=default;}}
 void Header()
 {
  // The shared progress ring is detached from its old row first, because an element can have only
  // one parent and the header is rebuilt on every render.
  if(_progress.Parent is Panel parent)parent.Children.Remove(_progress);
  _header.Children.Clear();
  var title=Label(_screen=="confirm"?"确认款式":_screen=="export"?"存入商品中心":"印花中心",25);
  // The breadcrumb hides below 850 px of width so the title row fits.
  var trail=Quiet(_screen=="confirm"||_screen=="export"?"印花中心  /  印花开发  /  "+title.Text:"从一件胚衫，开发属于你的新款式",12);trail.VerticalAlignment=VerticalAlignment.Center;trail.Visibility=ActualWidth<850?Visibility.Collapsed:Visibility.Visible;
  _header.Children.Add(Row((title,-1d),(trail,1d),(DialogAction("印花素材 / 回收站",ShowDesignLibrary),-1d),(Action("刷新",async()=>{await Reload();Render();},false),-1d),(_progress,-1d)));
  var tabs=new StackPanel{Orientation=Orientation.Horizontal,Spacing=24};
  foreach(var item in new[]{("blanks","胚衫库"),("develop","印花开发"),("styles","开发款式")})
  {
   // The confirm and export screens are steps of development, so they keep the develop tab
   // highlighted.
   var active=_screen==item.Item1||(item.Item1=="develop"&&(_screen=="confirm"||_screen=="export"));
   var button=Action(item.Item2,()=>Show(item.Item1),false);
   button.Background=new SolidColorBrush(Microsoft.UI.Colors.Transparent);button.BorderThickness=new(0);button.Foreground=active?Accent:Muted;button.Padding=new(2,4,2,10);
   tabs.Children.Add(new Border{Child=button,BorderBrush=active?Accent:Line,BorderThickness=new(0,0,0,active?2:0)});
  }
  _header.Children.Add(new Border{Child=tabs,BorderBrush=Line,BorderThickness=new(0,0,0,1)});
 }
 /// <summary>
 /// Image caches are cleared only when the screen really changes. Re-showing the same screen keeps
 /// them.
 /// </summary>
 Task Show(string screen){if(_screen!=screen){_images.Clear();_placementImages.Clear();}_screen=screen;Render();return Task.CompletedTask;}
 void Render()
 {
  Header();_body.Children.Clear();_body.ColumnDefinitions.Clear();_body.RowDefinitions.Clear();_footer.Children.Clear();
  switch(_screen){case"develop":Develop();break;case"confirm":ConfirmView();break;case"export":ExportView();break;case"styles":_body.Children.Add(StyleLibrary());break;default:Blanks();break;}
 }
 void Footer(string title,Func<Task> next,bool enabled=true,string?secondary=null,Func<Task>?back=null)
 {
  _footer.Children.Add(Action("取消",()=>Show("blanks"),false));
  var actions=new StackPanel{Orientation=Orientation.Horizontal,Spacing=10,HorizontalAlignment=HorizontalAlignment.Right};
  if(secondary!=null&&back!=null)actions.Children.Add(Action(secondary,back,false));
  var primary=Action(title,next);primary.IsEnabled=enabled;actions.Children.Add(primary);
  Grid.SetColumn(actions,2);_footer.Children.Add(actions);
 }
 Grid Columns(params (FrameworkElement Item,double Width)[] items)
 {
  // Below 1000 px the columns become Pivot tabs and the width weights are ignored. The tab titles
  // depend on whether the screen is blanks.
  if(ActualWidth<1000)
  {var tabs=new Grid();Pivot p=new();for(var i=0;i<items.Length;i++)p.Items.Add(new PivotItem{Header=i==0?(_screen=="blanks"?"胚衫库":"款式预览"):(_screen=="blanks"?"胚衫详情":"资料核对"),Content=items[i].Item});tabs.Children.Add(p);return tabs;}
  // Heights are synced on load and again when first sized or wide enough. Narrow resizes are
  // skipped, since that layout becomes tabs on the next render.
  var g=new Grid{ColumnSpacing=20,RowSpacing=16};foreach(var i in items){g.ColumnDefinitions.Add(new(){Width=new(i.Width,GridUnitType.Star)});g.Children.Add(i.Item);}g.Loaded+=(_,_)=>SyncWorkbenchHeight(g);g.SizeChanged+=(_,args)=>{if(args.PreviousSize.Width==0||args.NewSize.Width>=1000)SyncWorkbenchHeight(g);};return g;
 }
 /// <summary>
 /// With no decodeWidth given, it is twice the height, clamped to 160–640. For example, a height of
 /// 200 gives 400, and an infinite height is treated as 200.
 /// </summary>
 Image Photo(string id,double height=200,int? decodeWidth=null){var image=new Image{Height=height,Stretch=Stretch.Uniform,HorizontalAlignment=HorizontalAlignment.Stretch};if(id.Length>0)_=LoadThumbAsync(id,image,decodeWidth??Math.Clamp((int)Math.Ceiling((double.IsFinite(height)?height:200)*2),160,640));return image;}
 // A second copy of the image loader; LoadThumbAsync (PrintCenterPage.BlankImportReview.cs) is the one that is built.
#if false
 /// <summary>
 /// Loads are capped at four at a time by _imageLoads. An id already in _images is reused. The
 /// download is kept only when the returned checksum equals the id, compared case-insensitively.
 /// The bitmap is cached only if the target image is still in the visual tree, so a tab switch
 /// mid-load leaves no entry. Every failure is swallowed, and the image stays blank.
 /// </summary>
 async Task LoadImage(Image image,string id,int decodeWidth=480)
 {try{await _imageLoads.WaitAsync();try{if(_images.TryGetValue(id,out var cached)){image.Source=cached;return;}var client=new CloudFileClient(Services.HttpClient,Endpoint,Token);var temp=Path.Combine(Path.GetTempPath(),"avideo-print-"+Convert.ToHexString(Guid.NewGuid().ToByteArray())+".png");var checksum=await client.DownloadPublicFileAsync(id,temp,CancellationToken.None);if(!string.Equals(checksum,id,StringComparison.OrdinalIgnoreCase))return;CachePrintImage(id,temp);using var data=File.OpenRead(temp);using var stream=data.AsRandomAccessStream();var source=new BitmapImage{DecodePixelWidth=decodeWidth};await source.SetSourceAsync(stream);if(image.XamlRoot!=null){image.Source=source;_images[id]=source;}}finally{_imageLoads.Release();}}catch{}}
#endif
 static string FirstFile(JsonElement blank)=>S(A(P(blank),"variants").FirstOrDefault().TryField("front"),"file_id");
 void Blanks()
 {
  var search=new TextBox{PlaceholderText="搜索胚衫名称、款号或供应商",MinWidth=170};var category=Select("",["全部类别","上装","下装","连身服装","套装"]);category.Width=115;var archived=new CheckBox{Content="含归档"};var import=new Button{Content="导入胚衫（AI分析）",MinHeight=38};import.Click+=async(_,_)=>await ImportBlankBatchAsync();
  var filters=Row((search,1d),(category,-1d),(archived,-1d),(import,-1d));
  var cards=new GridView{IsItemClickEnabled=true,SelectionMode=ListViewSelectionMode.None};cards.ItemsPanel=(ItemsPanelTemplate)Microsoft.UI.Xaml.Markup.XamlReader.Load("<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><ItemsWrapGrid Orientation='Horizontal' MaximumRowsOrColumns='3'/></ItemsPanelTemplate>");
  var details=new StackPanel{Spacing=12};double cardWidth=210;
  void Load()
  {
   cards.Items.Clear();
   // Filters combine category, status and search. Archived blanks appear only when the box is
   // ticked. The search matches name, article number or supplier, ignoring case. Results are
   // sorted by created_at compared as strings, newest first. Choosing a blank discards the design,
   // style, colours and faces picked for the previous one.
   var q=search.Text.Trim();var k=category.SelectedItem?.ToString()??"全部类别";var rows=_blanks.Where(x=>k=="全部类别"||Catalog(x)==k).Where(x=>archived.IsChecked==true||S(x,"status")=="active").Where(x=>q.Length==0||S(x,"name").Contains(q,StringComparison.OrdinalIgnoreCase)||S(P(x),"article_no").Contains(q,StringComparison.OrdinalIgnoreCase)||S(x,"supplier").Contains(q,StringComparison.OrdinalIgnoreCase)).OrderByDescending(x=>S(x,"created_at"));
   foreach(var blank in rows)cards.Items.Add(BlankCard(blank,_blank.ValueKind==JsonValueKind.Object&&S(_blank,"id")==S(blank,"id"),cardWidth,async()=>{_blank=blank;_design=_style=default;_colors.Clear();_faces.Clear();_styleName=_styleCode="";await Show("blanks");}));
   if(cards.Items.Count==0)cards.Items.Add(Label("暂无符合条件的胚衫。",14));
   this.details=details;ShowBlank();
  }
  // Card width is a third of the panel less 10 px, kept between 180 and 210. For example, a 600 px
  // panel gives 196. Every resize rebuilds the cards.
  cards.ItemClick+=(_,e)=>{if(e.ClickedItem is Button{Tag:JsonElement blank}){_blank=blank;Load();}};search.TextChanged+=(_,_)=>Load();archived.Checked+=(_,_)=>Load();archived.Unchecked+=(_,_)=>Load();category.SelectionChanged+=(_,_)=>Load();cards.SizeChanged+=(_,args)=>{cardWidth=Math.Max(180,Math.Min(210,(args.NewSize.Width-10)/3));Load();};
  var list=new Grid();list.Children.Add(Vertical(filters,cards));Load();
  _body.Children.Add(Columns((list,2.4),(Scroll(details),1d)));
  // Developing needs the permission and a selected blank that is active, so an archived blank can
  // be viewed but not used.
  Footer("用这件胚衫开发 →",ShowDevelop,_canDevelop&&_blank.ValueKind==JsonValueKind.Object&&S(_blank,"status")=="active");FooterSummary(_blank.ValueKind==JsonValueKind.Object?"已选："+S(P(_blank),"name"):"胚衫库独立管理，成品款式存入商品中心");
 }
}
