/*
 * Drives a page that shows library models, and optionally grooming look images, as cards in a
 * gallery. RefreshSafe fetches models through a cloud client, builds the cards, rebuilds the style
 * list and runs Filter, which fills VisibleModels from the gender, style, grooming and search
 * controls. Card photos load lazily as gallery containers come into view, throttled by the _photos
 * semaphore and tied to the _lifetime token source. Each refresh, account switch or unload cancels
 * that source, so older loads stop. In picker mode the editing and studio actions are hidden, and
 * unloading leaves the settings subscription in place.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
using WinRT.Interop;
namespace AIVideoStudio.App.Pages;
public sealed partial class ModelLibraryPage:Page
{
 /// <summary>
 /// Only a non-picker page detaches here: it unsubscribes from settings changes, cancels
 /// outstanding loads and stops portrait tracking.
 /// </summary>
 private void OnUnloaded(object sender, RoutedEventArgs e){if(!_picker)
   {
    Services.SettingsChanged-=OnSettingsChanged;
    _lifetime.Cancel();StopPortraitTracking();
   }}

 private void OnSettingsChanged(){
  // Settings events may arrive off the UI thread, so the work is queued to the dispatcher before
  // any control is touched.
  DispatcherQueue.TryEnqueue(()=>{
   // Acts only when the session captured at the last refresh differs from the current one. Cards,
   // portrait state and the observer are then cleared so nothing from the previous account stays
   // on screen.
   if(_session!=Session)
   {
    _lifetime.Cancel();StopPortraitTracking();
    _portraitJob=null;_portraitClient=null;
    PortraitStatus.Visibility=Visibility.Collapsed;
    _portraitObserver?.Invoke(null);VisibleModels.Clear();_models.Clear();
    Status.Text="账号已切换，请刷新模特库。";
   }});
 }

 private async void OnRefresh(object sender,RoutedEventArgs e){
  // The portrait is restored only after the refresh has finished, and only outside picker mode.
  await RefreshSafe();if(!_picker)await RestorePortrait();
 }

 private async Task RefreshSafe(){
  // The _busy flag makes overlapping refreshes return at once. The controls stay disabled until
  // the finally block re-enables them.
  if(_busy)return;_busy=true;ModelLoading.IsActive=true;CreateButton.IsEnabled=false;
  LibrarySource.IsEnabled=false;StyleFilter.IsEnabled=false;Status.Text="正在加载模特…";
  // Cancelling and replacing the token source stops photo loads still running from the previous
  // refresh before new cards are built.
  _lifetime.Cancel();_lifetime.Dispose();_lifetime=new();var ct=_lifetime.Token;
  try
  {
   _session=Session;_client=Client();_models.Clear();VisibleModels.Clear();
   // Index 0 fetches both lists at the same time and concatenates them. Any other index fetches
   // one list, passing true only for index 1.
   List<LibraryModel> all=LibrarySource.SelectedIndex==0
    ?(await Task.WhenAll(_client.ListAsync(ct,false),_client.ListAsync(ct,true))).SelectMany(x=>x).ToList()
    :await _client.ListAsync(ct,LibrarySource.SelectedIndex==1);
   // The session is checked again after the await, so a list fetched for an account that has since
   // been switched is not shown.
   CheckSession();
   _models=all.Select(x=>new ModelLibraryCard(x,_picker)).ToList();
   _lookCards=ModelGroomingPreviewStore.ListAll().Select(x=>new ModelLibraryCard(x)).ToList();
   // The style list is rebuilt before Filter so that the style selection Filter reads matches the
   // new models.
   RebuildStyleFilter();
   Filter();_lastRefresh=DateTimeOffset.UtcNow;
  }
  catch(OperationCanceledException){}
  catch(Exception ex){Status.Text=ex.Message;Services.Logger.Write($"模特库加载失败：{ex.Message}");}
  finally
  {
   _busy=false;ModelLoading.IsActive=false;CreateButton.IsEnabled=true;
   LibrarySource.IsEnabled=true;StyleFilter.IsEnabled=true;
  }
 }

 private async Task LoadPhoto(ModelLibraryCard card,CloudModelLibraryClient client,CancellationToken ct)
 {
  // A card that already has a photo, or is loading one, is skipped, so repeated container events
  // do not start duplicate downloads.
  if(card.Photo!=null||card.PhotoLoading)return;
  card.PhotoLoading=true;bool entered=false;
  try
  {
   // The entered flag records whether the semaphore was actually acquired. A wait cancelled before
   // acquiring must not call Release in finally.
   await _photos.WaitAsync(ct);entered=true;
   // Uses the single avatar when the model has an avatar hash, otherwise the thumbnail. Any
   // failure other than cancellation falls back to the thumbnail. With no avatar hash, this means
   // the thumbnail request is made a second time.
   string path;try{path=!string.IsNullOrWhiteSpace(card.Model.AvatarSha256)?await client.AvatarAsync(card.Model,ct):await client.ThumbnailAsync(card.Model,ct);}
   catch(Exception ex) when(ex is not OperationCanceledException)
   {Services.Logger.Write($"模特单人头像加载失败，回退六视图缩略图：{ex.Message}");path=await client.ThumbnailAsync(card.Model,ct);}
   ct.ThrowIfCancellationRequested();CheckSession();
   // Decodes at 440 pixels and rechecks the session before assigning, so a switched account never
   // receives this bitmap.
   BitmapImage? bitmap=await LocalBitmap.LoadAsync(path,440,ct);CheckSession();card.Photo=bitmap;
  }catch(OperationCanceledException){}
  catch(Exception ex){if(!ct.IsCancellationRequested)Status.Text="部分照片未加载，点刷新重试。";Services.Logger.Write($"模特照片加载失败：{ex.Message}");}
  finally{card.PhotoLoading=false;if(entered)_photos.Release();}
 }

 private async Task LoadLookPhoto(ModelLibraryCard card)
 {
  var look=card.Look;if(look==null||card.Photo!=null||card.LookLoading||_client==null)return;
  card.LookLoading=true;
  try
  {
   var identity=new LibraryModel(look.ModelId,look.ModelName,"FEMALE",look.Sha256,
    "image/jpeg",false,look.ModelScope,null,null,0,null,null,null,null,0,0);
   string? path=await ModelGroomingPreviewStore.EnsureThumbnailAsync(
    _client,identity,look,512,_lifetime.Token);if(path==null)return;
   var bitmap=await LocalBitmap.LoadAsync(path,512,_lifetime.Token);
   if(bitmap!=null)card.Photo=bitmap;
  }
  catch(OperationCanceledException){}
  catch(Exception ex){Services.Logger.Write($"妆发 Look 缩略图加载失败：{ex.Message}");}
  finally{card.LookLoading=false;}
 }
 private void OnGalleryContainerChanging(ListViewBase sender,ContainerContentChangingEventArgs args){
  // Recycled containers drop their card's bitmap to bound memory. The photo is loaded again when
  // the card is next realized.
  if(args.InRecycleQueue){if(args.Item is ModelLibraryCard recycled)recycled.Photo=null;return;}
  if(args.Item is not ModelLibraryCard card)return;
  if(card.Photo!=null)return;
  if(card.Look!=null){_=LoadLookPhoto(card);return;}
  if(_client!=null)_=LoadPhoto(card,_client,_lifetime.Token);
 }
 private void RebuildStyleFilter()
 {
  // Before the first build there is no meaningful selection, so the remembered tag is empty, which
  // means all styles.
  var current=_styleFilterInitialized?(StyleFilter.SelectedItem as ComboBoxItem)?.Tag as string??"":"";
  // While this flag is set, OnStyleChanged ignores the selection events raised by clearing and
  // refilling the list.
  _rebuildingStyleFilter=true;
  try
  {
   StyleFilter.SelectedIndex=-1;
   StyleFilter.Items.Clear();
   StyleFilter.Items.Add(new ComboBoxItem{Content="全部风格",Tag=""});
   // Styles are deduplicated ordinally and then sorted by the current culture. Models without a
   // style add nothing.
   foreach(string style in _models.Select(static x=>StyleOf(x.Model))
    .Where(static style=>style.Length>0).Distinct(StringComparer.Ordinal)
    .OrderBy(static style=>style,StringComparer.CurrentCulture))
    StyleFilter.Items.Add(new ComboBoxItem{Content=style,Tag=style});
   var selected=StyleFilter.Items.OfType<ComboBoxItem>().FirstOrDefault(item=>
    string.Equals(item.Tag as string,current,StringComparison.Ordinal));
   // The previous style is reselected if it still exists. Otherwise the list falls back to index
   // 0, the all-styles item.
   StyleFilter.SelectedIndex=selected==null?0:StyleFilter.Items.IndexOf(selected);
   _styleFilterInitialized=true;
  }
  finally{_rebuildingStyleFilter=false;}
 }
 private static string StyleOf(LibraryModel model)
 {
  // Only PUBLIC models have a style: the trimmed text before the first '·', 1 to 30 characters
  // long. For example, "Street · A" gives "Street", while "·A" and names without '·' give "".
  if(!string.Equals(model.Scope,"PUBLIC",StringComparison.OrdinalIgnoreCase))return "";
  string name=model.Name;int separator=name.IndexOf('·');
  if(separator<=0)return "";
  string style=name[..separator].Trim();
  return style.Length>0&&style.Length<=30?style:"";
 }
 private void Filter()
 {
  // Change handlers can fire before the gallery exists, so filtering waits until it does.
  if(Gallery==null)return;
  string gender=(GenderFilter.SelectedItem as ComboBoxItem)?.Tag as string??"",
   style=(StyleFilter.SelectedItem as ComboBoxItem)?.Tag as string??"",
   grooming=(GroomingFilter.SelectedItem as ComboBoxItem)?.Tag as string??"",
   query=Search.Text.Trim();
  VisibleModels.Clear();
  // In look mode only the search text applies. The gender, style and grooming filters do not apply
  // to look cards.
  if(_allowLooks&&IdentityKindFilter.SelectedIndex==1)
  {
   foreach(var look in _lookCards.Where(x=>x.Name.Contains(query,StringComparison.OrdinalIgnoreCase)))
    VisibleModels.Add(look);
   Status.Text=$"{VisibleModels.Count} 张妆发图";UpdateEmptyState();return;
  }
  foreach(var x in _models.Where(x=>(gender.Length==0||x.Model.Gender==gender)
   &&(style.Length==0||string.Equals(StyleOf(x.Model),style,StringComparison.Ordinal))
   &&(grooming.Length==0||(grooming=="YES")==x.Model.HasGrooming)
   &&x.Name.Contains(query,StringComparison.OrdinalIgnoreCase))) VisibleModels.Add(x);
  // Shows a plain total when nothing is hidden and a visible/total pair otherwise. For example, 3
  // of 10 shows "3 / 10".
  Status.Text=_models.Count==0?"0 位模特":VisibleModels.Count==_models.Count?$"{_models.Count} 位模特":$"{VisibleModels.Count} / {_models.Count} 位模特";
  UpdateEmptyState();
 }
 private void UpdateEmptyState()
 {
  if(_allowLooks&&IdentityKindFilter.SelectedIndex==1)
  {
   Empty.Text=VisibleModels.Count==0?"还没有妆发图。请先到模特库生成妆发图。":"";
   Empty.Visibility=VisibleModels.Count==0?Visibility.Visible:Visibility.Collapsed;
   return;
  }
  // An empty library gets a hint that depends on picker mode. A library whose models are all
  // filtered out gets a no-match message instead.
  Empty.Text=_models.Count==0?_picker?"模特库还没有照片，请先到左侧“模特库”添加，再回来选择。":"还没有模特，上传照片或制作 AI 模特后即可选用。":"没有找到符合条件的模特。";
  Empty.Visibility=VisibleModels.Count==0?Visibility.Visible:Visibility.Collapsed;
 }
 private void OnSearch(object sender,Microsoft.UI.Xaml.Controls.TextChangedEventArgs e)=>Filter();
 private void OnIdentityKindChanged(object sender,SelectionChangedEventArgs e)=>Filter();
 private void OnGenderChanged(object sender,SelectionChangedEventArgs e)=>Filter();
 private void OnGroomingChanged(object sender,SelectionChangedEventArgs e)=>Filter();
 private void OnStyleChanged(object sender,SelectionChangedEventArgs e){if(!_rebuildingStyleFilter)Filter();}
 /// <summary>
 /// Source changes are ignored until the page is loaded and the gallery exists, so setting the
 /// initial selection does not trigger a fetch.
 /// </summary>
 private async void OnSourceChanged(object sender,SelectionChangedEventArgs e){if(Gallery!=null&&IsLoaded)await RefreshSafe();}
 private void OnSelectionChanged(object sender,SelectionChangedEventArgs e)=>SelectionUpdated?.Invoke();
 private async void OnCardDoubleTapped(object sender,Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
 {
  // Picker mode does not open previews on double-tap.
  if(_picker||e.OriginalSource is not DependencyObject source)return;
  var card=CardUnder(source);if(card==null)return;
  e.Handled=true;
  if(card.Model.IsDigitalHuman) await PreviewDigitalHumanAsync(card);
  else await OpenLarge(card);
 }
 private static ModelLibraryCard? CardUnder(DependencyObject source)
 {
  // The walk up the visual tree stops at any Button, so a double-tap on a card's menu button does
  // not also open the preview.
  for(;source!=null;source=VisualTreeHelper.GetParent(source)){if(source is Button)return null;
   if(source is FrameworkElement element&&element.DataContext is ModelLibraryCard card)return card;}
  return null;
 }
 private async void OnCreate(object sender,RoutedEventArgs e)=>await Edit(null);
 private void OnMenu(object sender,RoutedEventArgs e)
 {
  if(sender is not Button button||button.Tag is not ModelLibraryCard card)return;
  var flyout=new MenuFlyout();
  var inspect=new MenuFlyoutItem{Text=card.Model.IsDigitalHuman?"查看数字人原图":"查看原图"};
  inspect.Click += async(_,_)=>{if(card.Model.IsDigitalHuman)await PreviewDigitalHumanAsync(card);else await OpenLarge(card);};
  flyout.Items.Add(inspect);
  var groomingItem=new MenuFlyoutItem{Text="妆发资产"};
  groomingItem.Click += async(_,_)=>await ShowModelGroomingAsync(card);
  flyout.Items.Add(groomingItem);
  // The digital-human studio entry appears only outside picker mode. Edit and delete below also
  // require the model's CanEdit.
  if(!_picker)
  {
   var digitalItem=new MenuFlyoutItem{Text=card.Model.IsDigitalHuman?"修改数字人":"以此模特制作数字人"};
   digitalItem.Click += async(_,_)=>await OpenDigitalHumanStudioAsync(card);
   flyout.Items.Add(digitalItem);
  }
  if(card.Model.CanEdit)
  {
   var edit=new MenuFlyoutItem{Text=card.Model.IsDigitalHuman?"修改名字":"修改"};
   edit.Click += async(_,_)=>await Edit(card);
   flyout.Items.Add(edit);
   var delete=new MenuFlyoutItem{Text="删除"};
   delete.Click += async(_,_)=>await Delete(card);
   flyout.Items.Add(delete);
  }
  flyout.ShowAt(button);
 }
 private async Task OpenLarge(ModelLibraryCard card)
 {
  if(_client==null||!IsLoaded)return;
  try
  {
   // The session is captured before any await and compared again before the viewer opens, so an
   // account switch during the download discards the result.
   string session=Session;CheckSession();
   if(card.Look!=null)
   {
    var identity=new LibraryModel(card.Look.ModelId,card.Look.ModelName,"FEMALE",
     card.Look.Sha256,"image/jpeg",false,card.Look.ModelScope,null,null,0,null,null,null,null,0,0);
    string preview=await ModelGroomingPreviewStore.EnsureImageAsync(
     Client(),identity,card.Look,_lifetime.Token);
    // An empty path, or a path whose file does not exist, counts as a failed download.
    if(string.IsNullOrWhiteSpace(preview)||!System.IO.File.Exists(preview))
    {Status.Text="妆发图下载失败，请重试。";return;}
    if(_lifetime.IsCancellationRequested||session!=Session)return;
    ImageViewer.ShowAsync(XamlRoot,preview,card.Name);return;
   }
   var path=await _client.PhotoAsync(card.Model,_lifetime.Token);
   if(_lifetime.IsCancellationRequested||session!=Session)return;
   ImageViewer.ShowAsync(XamlRoot,path,card.Name);
  }
  catch(OperationCanceledException){}
  catch(Exception ex){Status.Text=$"无法打开原图：{ex.Message}";}
 }
 /// <summary>
 /// Wraps an image in a transparent, borderless button, giving it a hit target plus a tooltip and
 /// an accessible name.
 /// </summary>
 private static Button OriginalPhotoButton(Image photo)
 {
  var button=new Button
  {
   Content=photo,Padding=new Thickness(0),BorderThickness=new Thickness(0),
   Background=new SolidColorBrush(Colors.Transparent),HorizontalAlignment=HorizontalAlignment.Center
  };
  ToolTipService.SetToolTip(button,"双击查看大图，可拖动和滚轮缩放");
  AutomationProperties.SetName(button,"双击查看大图，可拖动和滚轮缩放");
  return button;
 }
 private async Task Delete(ModelLibraryCard card)
 {
  // Does nothing while a dialog is open or another load or delete runs. The finally block resets
  // both flags even when the user cancels the confirmation.
  if(_dialogOpen||_busy)return;
  _dialogOpen=true;_busy=true;LibrarySource.IsEnabled=false;CreateButton.IsEnabled=false;
  try{
   CheckSession();
   if(!await AppDialogs.ConfirmAsync("删除模特",$"删除“{card.Name}”？已创建的生成任务不受影响。","删除","取消",true,null,null))return;
   Status.Text="正在删除…";ModelLoading.IsActive=true;
   // The public flag is true only when Scope is exactly "PUBLIC", compared case-sensitively here.
   // The card is removed locally only after the delete call succeeds.
   await _client!.DeleteAsync(card.Model.ModelId,_lifetime.Token,card.Model.Scope=="PUBLIC");CheckSession();
   _models.Remove(card);VisibleModels.Remove(card);UpdateEmptyState();
   Status.Text=$"模特已删除，剩余 {_models.Count} 位模特。";
  }
  catch(Exception ex){Status.Text=$"删除模特失败：{ex.Message}";Services.Logger.Write($"模特库删除失败：{ex.Message}");}
  finally{_dialogOpen=false;_busy=false;ModelLoading.IsActive=false;LibrarySource.IsEnabled=true;CreateButton.IsEnabled=true;}
 }
 /// <summary>
 /// Delegates to ModelIdentityLookPicker with a fixed title and returns its result.
 /// </summary>
 public static async Task<ModelLibraryPickResult?> PickIdentityAsync(XamlRoot root,bool allowLooks = true)
  => await ModelIdentityLookPicker.PickAsync(root,false,"选择模特或妆发图");
}
