/*
 * Supplies the helper objects behind the garment library page's attribute dialog.
 * FrontSourceLookup and FrontSourceMatch test whether a page record is a usable front-view primary
 * asset for a given id. AttributeEditor holds the dialog's shared state: the source records, their
 * review drafts, the color rows and the page of material cards. The dialog swaps between its
 * attribute form and a picture picker that reuses the same host and secondary button. Closing goes
 * through the page's dispatcher queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core;
using AIVideoStudio.Core.Services;
namespace AIVideoStudio.App.Pages;
public sealed partial class GarmentLibraryPage : Page
{
    private sealed partial class ButtonInvoker
    {
        /// <summary>
        /// Clicks the button through its UI Automation invoke pattern, then waits 70 ms so its
        /// handlers can start before the layout of panel is refreshed.
        /// </summary>
        internal async System.Threading.Tasks.Task InvokeAsync(Microsoft.UI.Xaml.Controls.Button button)
        {
            Microsoft.UI.Xaml.Automation.Peers.ButtonAutomationPeer peer = new(button);
            ((Microsoft.UI.Xaml.Automation.Provider.IInvokeProvider)peer.GetPattern(Microsoft.UI.Xaml.Automation.Peers.PatternInterface.Invoke)).Invoke();
            await System.Threading.Tasks.Task.Delay(70);
            panel.UpdateLayout();
        }
    }
    private sealed class FrontSourceLookup
    {
        public GarmentLibraryPage page;
        public string previous;
        public Func<string, bool> hasFrontSource;
        public FrontSourceLookup() {}
        /// <summary>
        /// Scans every record on the page and returns true if any one matches both the id and all
        /// the front-primary conditions in FrontSourceMatch.
        /// </summary>
        internal bool HasFrontSource(string id) { FrontSourceMatch match = new() { lookup=this, id=id }; return page._records.Any(match.IsFrontPrimary); }
        /// <summary>
        /// Accepts a combo item only if it is enabled and its text equals previous, so a disabled
        /// item never counts as the previous choice.
        /// </summary>
        internal bool MatchesPrevious(Microsoft.UI.Xaml.Controls.ComboBoxItem i) => i.IsEnabled && i.Content?.ToString()==previous;
    }
    private sealed class FrontSourceMatch
    {
        public string id;
        public GarmentLibraryPage.FrontSourceLookup lookup;
        public FrontSourceMatch() {}
        /// <summary>
        /// Each condition must hold: the same id, kind ASSET, not deleted, not a prepared
        /// reference, primary material and view FRONT.
        /// </summary>
        internal bool IsFrontPrimary(JsonElement r) => Id(r)==id && Text(r, "kind")=="ASSET" && !IsSourceDeleted(r) && !IsPreparedReference(r) && IsPrimaryMaterial(r) && lookup.page.SourceView(r)=="FRONT";
    }
    private sealed partial class AttributeEditor
    {
        /// <summary>
        /// Source records in display order; sourceReviews uses the same indexes, and SourceLabel
        /// numbers each record by its position here.
        /// </summary>
        public List<System.Text.Json.JsonElement> originals;
        public Microsoft.UI.Xaml.Style secondaryButton;
        public Microsoft.UI.Xaml.Style inputStyle;
        public Microsoft.UI.Xaml.Controls.StackPanel fields;
        /// <summary>
        /// Each entry holds a color text box and the same HashSet its row edits, so later picture
        /// choices show up here without copying.
        /// </summary>
        public List<(TextBox box, HashSet<string> sources)> colorFields;
        public GarmentLibraryPage page;
        public Microsoft.UI.Xaml.Style choiceStyle;
        public Action<FrameworkElement,Action> showPicturePicker;
        public Microsoft.UI.Xaml.Controls.StackPanel colorPanel;
        public Microsoft.UI.Xaml.Controls.GridView materialGrid;
        /// <summary>
        /// Zero-based page number of the material grid, with 12 cards per page.
        /// </summary>
        public int materialPage;
        public GarmentSourceReview[] sourceReviews;
        public HashSet<string> selectedSources;
        public string[] reviewLabels;
        public string[] reviewKinds;
        public Microsoft.UI.Xaml.Controls.Button materialPrevious;
        public Microsoft.UI.Xaml.Controls.Button materialNext;
        public Microsoft.UI.Xaml.Controls.TextBlock materialPageLabel;
        public Microsoft.UI.Xaml.Controls.Border pickerHost;
        public Microsoft.UI.Xaml.Controls.ScrollViewer formScroll;
        /// <summary>
        /// Non-null only while the picture picker is open; OnSecondaryButtonClick relies on that to
        /// tell picker mode from form mode.
        /// </summary>
        public Action cancelPicturePicker;
        public Microsoft.UI.Xaml.Controls.ContentDialog dialog;
        public Action closePicturePicker;
        public Microsoft.UI.Xaml.Controls.TextBlock notice;
        public Microsoft.UI.Xaml.Controls.StackPanel reportPanel;
        public bool working;
        public Microsoft.UI.Xaml.Controls.Button recognize;
        public Microsoft.UI.Xaml.Controls.Button apply;
        public Microsoft.UI.Xaml.Controls.ProgressRing progress;
        public CloudGarmentClient client;
        public string garment;
        public System.Threading.CancellationTokenSource lifetime;
        public System.Text.Json.JsonElement? draftReport;
        public TextBox category;
        public System.Text.Json.JsonElement[] colorReferences;
        public Microsoft.UI.Xaml.Controls.ComboBox fit;
        public Microsoft.UI.Xaml.Controls.ComboBox length;
        public TextBox features;
        public TextBox summary;
        public bool supplementAfterSave;
        /// <summary>
        /// Cached after first use by CloseLater, so later calls enqueue the same delegate.
        /// </summary>
        public Microsoft.UI.Dispatching.DispatcherQueueHandler closeHandler;
        public Func<JsonElement,string> describeSource;
        public AttributeEditor() {}
        /// <summary>
        /// Gives a 1-based label for a record still in originals. Otherwise it shows at most the
        /// first 8 characters of the id, so a 5-character id is shown whole.
        /// </summary>
        internal string SourceLabel(string id) { int index=originals.FindIndex(r=>Id(r)==id); return index<0 ? "历史资料（"+id.Substring(0,Math.Min(8,id.Length))+"，当前不可用）" : "资料 "+(index+1); }
        internal Button CreateButton(string text, Symbol? icon = null) { Button button=new() { Style=secondaryButton }; if(icon is Symbol symbol){ StackPanel content=new() { Orientation=Orientation.Horizontal, Spacing=8 }; content.Children.Add(new SymbolIcon(symbol){Width=16,Height=16}); content.Children.Add(new TextBlock{Text=text,VerticalAlignment=VerticalAlignment.Center}); button.Content=content; } else button.Content=text; return button; }
        internal TextBox AddTextField(string header, string value, int limit, bool multiline = false) { TextBox box=new() { Style=inputStyle, Header=header, Text=value, MaxLength=limit, AcceptsReturn=multiline, TextWrapping=TextWrapping.Wrap }; fields.Children.Add(box); return box; }
        /// <summary>
        /// Builds one color row plus its hidden picture picker. State and event handlers live in a
        /// ColorFieldScope per row, so every row edits only its own sources.
        /// </summary>
        internal void AddColorField(string name, IEnumerable<string> sources)
{
    // Rows are capped at 16; any further call, including from LoadColors, is silently ignored.
    if(colorFields.Count>=16) return;
    ColorFieldScope scope=new() { editor=this };
    scope.box=new TextBox { Style=inputStyle, Text=name, PlaceholderText="颜色名称", MaxLength=40, Width=210 };
    // Ordinal comparison, so source ids that differ only in case stay distinct.
    scope.assigned=new HashSet<string>(sources,StringComparer.Ordinal); scope.pictures=CreateButton("选择对应图片"); scope.selectedPictures=new StackPanel { Orientation=Orientation.Horizontal, Spacing=6 };
    scope.picker=new StackPanel { Spacing=10, HorizontalAlignment=HorizontalAlignment.Stretch }; scope.pickerTitle=new TextBlock { Text="选择颜色对应的图片", FontWeight=Microsoft.UI.Text.FontWeights.SemiBold, TextWrapping=TextWrapping.Wrap }; scope.picker.Children.Add(scope.pickerTitle);
    scope.selectedCount=new TextBlock{FontSize=13,TextWrapping=TextWrapping.Wrap}; scope.picker.Children.Add(scope.selectedCount);
    scope.filter=new ComboBox{Style=choiceStyle,HorizontalAlignment=HorizontalAlignment.Stretch};
    scope.filter.Items.Add(new ComboBoxItem{Content="颜色图 · 正面",Tag="PRODUCT_FRONT"}); scope.filter.Items.Add(new ComboBoxItem{Content="颜色图 · 背面",Tag="PRODUCT_BACK"}); scope.filter.Items.Add(new ComboBoxItem{Content="颜色图 · 方向待确认",Tag="PRODUCT_UNKNOWN"}); scope.filter.Items.Add(new ComboBoxItem{Content="颜色合集图",Tag="COLOR_COLLECTION"}); scope.filter.Items.Add(new ComboBoxItem{Content="细节合集图",Tag="DETAIL_COLLECTION"}); scope.filter.Items.Add(new ComboBoxItem{Content="全部资料",Tag=""});
    foreach(string type in new[]{"WEAR_REFERENCE","DETAIL","SIZE_CHART","COMPOSITION_LABEL","OTHER"}) scope.filter.Items.Add(new ComboBoxItem{Content=GarmentMaterialPresentation.Label(type),Tag=type});
    scope.filter.SelectedIndex=0; scope.picker.Children.Add(scope.filter);
    // List height is window height minus 380, clamped to 120..360. A 600-pixel window gives 220, a
    // 400-pixel one gives 120 and a 900-pixel one gives 360.
    scope.grid=new Grid { ColumnSpacing=8, RowSpacing=8 }; scope.columns=3; ScrollViewer list=new() { Content=scope.grid, MaxHeight=Math.Clamp(page.XamlRoot.Size.Height-380,120,360), VerticalScrollBarVisibility=ScrollBarVisibility.Auto, HorizontalScrollMode=ScrollMode.Disabled, HorizontalScrollBarVisibility=ScrollBarVisibility.Disabled }; scope.picker.Children.Add(list);
    scope.filter.SelectionChanged += scope.OnFilterChanged;
    scope.picker.SizeChanged += scope.OnPickerSizeChanged;
    // Refresh runs once after all handlers are attached, so the picker shows the starting filter
    // and assigned pictures before the row is shown.
    var clear=CreateButton("清除关联"); clear.Click+=scope.OnClear; scope.picker.Children.Add(clear); scope.pictures.Click += scope.OnPicturesClick; scope.Refresh();
    scope.row=new StackPanel{Spacing=6}; var top=new StackPanel{Orientation=Orientation.Horizontal,Spacing=8}; top.Children.Add(scope.box); top.Children.Add(scope.pictures); Button remove=CreateButton("移除"); top.Children.Add(remove); scope.row.Children.Add(top); scope.row.Children.Add(scope.selectedPictures); remove.Click+=scope.OnRemove; colorFields.Add((scope.box,scope.assigned)); colorPanel.Children.Add(scope.row);
}
        internal bool IsMissingSource(string id) => !originals.Any(r=>Id(r)==id);
        internal void LoadColors(System.Text.Json.JsonElement[] values)
{ colorFields.Clear(); colorPanel.Children.Clear(); foreach(JsonElement item in values) AddColorField(Text(item,"name"),AttributeArray(item,"source_ids").Select(id=>id.GetString()!)); if(values.Length==0) AddColorField("",Array.Empty<string>()); }
        internal void OnAddColor(object a, RoutedEventArgs b) => AddColorField("",Array.Empty<string>());
        internal ComboBox AddChoice(string header, string field, string[] choices)
{ var combo=new ComboBox { Style=choiceStyle, Header=header, HorizontalAlignment=HorizontalAlignment.Stretch }; foreach(string value in choices) combo.Items.Add(value); string current=Text(page._basicAttributes,field); combo.SelectedIndex=Math.Max(0,Array.IndexOf(choices,current)); fields.Children.Add(combo); return combo; }
        internal bool IsDisplayed(JsonElement r)=>!page.IsDisplayDuplicate(r);
        /// <summary>
        /// Sort key that gives size charts 0 and all other records 1, so an ascending sort puts
        /// size charts first.
        /// </summary>
        internal int SizeChartFirst(JsonElement r)=>page.SourceDisplayType(r)=="SIZE_CHART" ? 0 : 1;
        internal int MaterialOrder(JsonElement r)=>GarmentMaterialPresentation.Order(page.SourceDisplayType(r));
        /// <summary>
        /// A non-empty source_material_type from the payload wins. Otherwise any PRODUCT_ display
        /// type becomes PRODUCT_SOURCE, WEAR_REFERENCE becomes WORN and other types pass through
        /// unchanged.
        /// </summary>
        internal GarmentSourceReview CreateReview(JsonElement r)=> new(Id(r),Text(Payload(r),"source_material_type") is { Length: >0 } sourceType ? sourceType : page.SourceDisplayType(r) is "PRODUCT_FRONT" or "PRODUCT_BACK" or "PRODUCT_UNKNOWN" or "PRODUCT_MULTI" ? "PRODUCT_SOURCE" : page.SourceDisplayType(r)=="WEAR_REFERENCE" ? "WORN" : page.SourceDisplayType(r),page.SourceView(r),page.SourceColors(Id(r)));
        internal void ShowMaterialPage()
{
    materialGrid.Items.Clear();
    // Shows positions materialPage*12 up to the end of that page or of the list. With 30 records,
    // page 2 shows positions 24 to 29.
    for(int position=materialPage*12;position<Math.Min(originals.Count,(materialPage+1)*12);position++)
    { MaterialCardScope card=new() { editor=this }; JsonElement r=originals[position]; card.draft=sourceReviews[position]; card.id=Id(r);
        var cell=new StackPanel{Width=235,Spacing=6,Margin=new Microsoft.UI.Xaml.Thickness(4)}; cell.Children.Add(new TextBlock{Text=$"资料 {position+1}",FontWeight=Microsoft.UI.Text.FontWeights.SemiBold}); var thumb=page.SourceThumbnail(r,0,150,false,true); thumb.MaxWidth=235; thumb.DoubleTapped+=card.OnThumbnailDoubleTapped; cell.Children.Add(thumb); Button original=CreateButton("查看原图"); original.Click+=card.OnViewOriginal; cell.Children.Add(original);
        var pick=new CheckBox{Content="参与识别",IsChecked=selectedSources.Contains(card.id)}; pick.Checked+=card.OnChecked; pick.Unchecked+=card.OnUnchecked; cell.Children.Add(pick);
        card.hint=new TextBlock{FontSize=12,TextWrapping=TextWrapping.Wrap,Foreground=new SolidColorBrush(Windows.UI.Color.FromArgb(255,255,107,107))};
        // A draft kind missing from reviewKinds leaves no item selected. In demo mode all three
        // editors are read-only.
        card.kindChoice=new ComboBox{Header="图片用途",ItemsSource=reviewLabels,SelectedIndex=Array.IndexOf(reviewKinds,card.draft.Kind),HorizontalAlignment=HorizontalAlignment.Stretch,IsEnabled=!page._demo}; card.kindChoice.SelectionChanged+=card.OnKindChanged; cell.Children.Add(card.kindChoice);
        // Any view other than FRONT, BACK or MULTI, including empty, is shown as the fourth
        // choice.
        card.viewChoice=new ComboBox{Header="正背面",ItemsSource=new[]{"正面","背面","合集 / 多图","待确认"},SelectedIndex=card.draft.View switch{"FRONT"=>0,"BACK"=>1,"MULTI"=>2,_=>3},HorizontalAlignment=HorizontalAlignment.Stretch,IsEnabled=!page._demo}; card.viewChoice.SelectionChanged+=card.OnViewChanged; cell.Children.Add(card.viewChoice);
        card.color = new TextBox { Header = "颜色", Text = card.draft.ColorText, PlaceholderText="单色一个名称；合集用 / 分隔", MaxLength=200, IsEnabled=!page._demo };
        card.color.TextChanged += card.OnColorChanged; cell.Children.Add(card.color);
        card.UpdateHint(); cell.Children.Add(card.hint);
        materialGrid.Items.Add(cell);}
    // These enable flags are what keep OnPreviousPage and OnNextPage in range. With 30 records,
    // Next is off on page 2 because 36 is not below 30.
    materialPrevious.IsEnabled=materialPage>0; materialNext.IsEnabled=(materialPage+1)*12<originals.Count;
    // Page count rounds up, with a floor of 1. Zero records gives 1/1 and 30 records give 3 pages.
    materialPageLabel.Text=$"{materialPage+1}/{System.Math.Max(1,(originals.Count+11)/12)} 页";
}
        internal void OnPreviousPage(object a, RoutedEventArgs b) {materialPage--;ShowMaterialPage();}
        internal void OnNextPage(object a, RoutedEventArgs b) {materialPage++;ShowMaterialPage();}
        /// <summary>
        /// Brings the form back and restores the save button. Clearing cancelPicturePicker sends
        /// the next secondary click to the normal save path.
        /// </summary>
        internal void HidePicturePicker() { pickerHost.Child=null; pickerHost.Visibility=Visibility.Collapsed; formScroll.Visibility=Visibility.Visible; cancelPicturePicker=null; dialog.Title="商品基础属性"; dialog.SecondaryButtonText=page._demo ? "只读预览" : "保存属性"; dialog.IsSecondaryButtonEnabled=!page._demo; }
        /// <summary>
        /// The picker takes the form's place in the same dialog, and the secondary button becomes a
        /// finish button. onCancel is stored so that click can run it.
        /// </summary>
        internal void ShowPicturePicker(FrameworkElement picker, Action onCancel) { pickerHost.Child=picker; pickerHost.Visibility=Visibility.Visible; formScroll.Visibility=Visibility.Collapsed; cancelPicturePicker=onCancel; dialog.Title="选择对应图片"; dialog.SecondaryButtonText="完成选择"; dialog.IsSecondaryButtonEnabled=true; }
        internal void OnSecondaryButtonClick(ContentDialog a, ContentDialogButtonClickEventArgs b)
{ if (cancelPicturePicker is not null) { Action cancel=cancelPicturePicker; b.Cancel=true; cancel(); closePicturePicker(); } }
        /// <summary>
        /// Queues the close on the page dispatcher instead of closing inside the current handler.
        /// </summary>
        internal void CloseLater() => page.DispatcherQueue.TryEnqueue(closeHandler ?? (closeHandler=CloseNow));
        internal void CloseNow()
{
    // Form fields are cleared before the dialog is hidden.
    fields.Children.Clear(); dialog.Hide();
}
    }
}
