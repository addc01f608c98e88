using AIVideoStudio.App.ViewModels; using AIVideoStudio.Core.Services; using Microsoft.UI; using Microsoft.UI.Xaml; using Microsoft.UI.Xaml.Controls; using Microsoft.UI.Xaml.Media; using System.Text; using System.Text.Json; namespace AIVideoStudio.App.Pages;
public sealed partial class SubaccountsPage:Page{
static readonly SolidColorBrush Muted=Brush("#AEB5C5"), Purple=Brush("#A78EFF"), Green=Brush("#5BDD97"), Red=Brush("#FB7D91");
 internal static IEnumerable<Image> FindImages(DependencyObject parent){
  if(parent is Image image)yield return image;
  for(int i=0;i<VisualTreeHelper.GetChildrenCount(parent);i++)foreach(var child in FindImages(VisualTreeHelper.GetChild(parent,i)))yield return child;
 }
#if false // second copies: the constructor (Pages/SubaccountsPage.SubaccountPage.cs) hooks the same steps to SizeChanged, PropertyChanged, the task timer, Unloaded and Loaded
 /// <summary>
 /// Keeps an 18-pixel margin on each side, e.g. a 400-pixel surface gives a 364-pixel panel.
 /// </summary>
 void OnJobBounds(object a,SizeChangedEventArgs b){if(JobDetailSurface.ActualWidth>36)JobDetailPanel.MaxWidth=JobDetailSurface.ActualWidth-36;}
 void OnSize(object a,SizeChangedEventArgs b){ if(_drawerOpen)DrawerColumn.Width=new GridLength(DrawerWidth); AdaptWorkspace(); }
 /// <summary>
 /// Polls only while shown, signed in, idle and at least one job is running. The total, job data
 /// and detail are serialized before and after the refresh, and the page redraws only when that
 /// JSON differs; the visibility check is repeated because the page may unload during the await.
 /// </summary>
 void OnModel(object a,System.ComponentModel.PropertyChangedEventArgs b)=>UpdateLoadingState(); private async void OnTaskTimer(object a,object b){ if(!_visible||!_model.GlobalTasks||!_model.Authorized||_model.Busy)return; if(!_model.Jobs.Any(j=>IsRunningJob(j.Data))) return; var before=JsonSerializer.Serialize(new{_model.JobTotal,Jobs=_model.Jobs.Select(j=>j.Data),_model.Detail}); await _model.RefreshGlobalTasksAsync(); if(_visible&&before!=JsonSerializer.Serialize(new{_model.JobTotal,Jobs=_model.Jobs.Select(j=>j.Data),_model.Detail})) Render(false); }
 /// <summary>
 /// Bumping the generation lets pending async work detect that the page was left; leases are
 /// disposed before their map is cleared.
 /// </summary>
 void OnUnloaded(object a,RoutedEventArgs b)
 {_visible=false;_generation++;_taskRefresh.Stop();_model.CancelReads();_previewLife.Cancel();foreach(var l in _previewLeases.Values)l.Dispose();_previewLeases.Clear();_downloads.Clear();_thumbnails.Clear();_durations.Clear();_durationSeconds.Clear();_jobRows.Clear();_membersRendered="";_detailSignature="";JobsPanel.Children.Clear();MembersPanel.Children.Clear();JobDetailPanel.Children.Clear();}
 async void OnLoaded(object a,RoutedEventArgs b){
     // A token cancelled by a previous unload cannot be reused, so a fresh one is made before
     // previews start again.
     if(_previewLife.IsCancellationRequested){_previewLife.Dispose();_previewLife=new();}
     _previewCache.ScheduleCleanup();
     _visible=true;_model.ResumeReads();await Refresh(()=>_model.LoadAsync(1),false);await LoadBalance();if(_model.GlobalTasks)_taskRefresh.Start();
     await CaptureManagementProbe(); }
#endif
}
