using System; using System.Collections.Generic; using System.IO; using System.Text.Json; using System.Text.Json.Nodes; using System.Threading.Tasks;
using Microsoft.UI.Xaml; using Microsoft.UI.Xaml.Controls; using AIVideoStudio.Core.Services;
namespace AIVideoStudio.App.Pages { public sealed partial class PrintCenterPage:Page {
    sealed partial class DevelopScope { internal async Task SaveAndRenderAsync(){await page.SaveCurrentStyle();page.Render();}}
    /// <summary>
    /// Switching to a garment with a different id resets width, offset and center to 24, 8 and 0;
    /// choosing the same garment again keeps the current placement values.
    /// </summary>
    sealed class DesignChoice { public JsonElement design; public DevelopScope scope; internal Task ApplyAsync(){ bool changedGarment=PrintCenterPage.S(scope.page._design,"id")!=PrintCenterPage.S(design,"id");scope.page.RememberEdit();if(changedGarment){scope.page._width=24;scope.page._offset=8;scope.page._center=0;}scope.page._design=design;scope.page.ChangedDevelopment();scope.page.SaveFace();scope.page.Render();return Task.CompletedTask;} }
    sealed class PreviewColorChoice { public ComboBox preview; public DevelopScope scope;
        /// <summary>
        /// Ignores out-of-range indexes, including -1 when the selection is cleared, and
        /// reselection of the active colour, so the face is saved only before a real change.
        /// </summary>
        internal void OnPreviewChanged(object a,SelectionChangedEventArgs b){if(preview.SelectedIndex<0||preview.SelectedIndex>=scope.options.Length)return;string color=scope.options[preview.SelectedIndex].Color;if(color==scope.page._previewColor)return;scope.page.SaveFace();scope.page._previewColor=color;scope.page.Render();} }
    sealed class ColorToggle { public string color; public PreviewColorChoice picker; internal void AddColor(object a,RoutedEventArgs b){picker.scope.page.RememberEdit();picker.scope.page._colors.Add(color);picker.scope.page.ChangedDevelopment();picker.scope.page.Render();} internal void RemoveColor(object a,RoutedEventArgs b){picker.scope.page.RememberEdit();picker.scope.page._colors.Remove(color);picker.scope.page.ChangedDevelopment();picker.scope.page.Render();} }
    sealed class OtherFaceLoader { public PrintPlacementEditor other; public FaceDraft otherDraft; public DevelopScope scope;
        internal async void OnLoadOther(object a,RoutedEventArgs b){ await scope.page.LoadPlacement(other,scope.opposite,otherDraft?.Design??default,scope.epoch); } }
    sealed class VisualProbe { public PrintCenterPage page; public string output; public List<object> checks;
        /// <summary>
        /// The 800 ms delay and UpdateLayout let pending layout settle before the footer position
        /// is measured.
        /// </summary>
        internal async Task CaptureAsync(string name){ await Task.Delay(800); page.UpdateLayout();
                var footerPoint=page._footer.TransformToVisual(page).TransformPoint(default);
                await SaveVisualProbeImageAsync(page._layout,output,name);
                // bottomInside allows 1 px of slack, so a footer ending at 801 on an 800-high page
                // still passes; scale records the DPI factor the snapshot was taken at.
                checks.Add(new{name=name,pageWidth=page.ActualWidth,pageHeight=page.ActualHeight,footerBottom=footerPoint.Y+page._footer.ActualHeight,bottomInside=footerPoint.Y+page._footer.ActualHeight<=page.ActualHeight+1,scale=page.XamlRoot.RasterizationScale});
                // Writing "ready.txt" with the snapshot name signals that this capture and its
                // checks entry are done; the file is overwritten on each capture.
                await File.WriteAllTextAsync(Path.Combine(output,"ready.txt"),name);
                // Waits up to 150 × 100 ms (about 15 s) for a "<name>.continue" file in the output
                // folder, then returns even if it never appears.
                for(int wait=0;wait<150&&!File.Exists(Path.Combine(output,name+".continue"));wait++)await Task.Delay(100); } }
    sealed partial class BlankCalibrationDialog {
        public int current; public string face; public LPrintCalibrationState state; public bool switching;
        public NumberBox center,neck,left,top,right,bottom; public CheckBox lConfirmed; public TextBlock status; public Button applyButton;
        public double lLength,lChest; public JsonArray variants; public TextBox color,size,name,code,fabric,weight,sizes,supplier; public JsonObject node,geometry,calibrationDefaults; public string[] scopes; public ComboBox category; public JsonArray sizeChart;
        public TextBlock lSummary; public Dictionary<string,LPrintCalibrationState> states; public PrintCalibrationEditor editor; public StackPanel chartPanel; public TextBlock error; public int generation; public bool loading,existing,closed;
        public PrintCenterPage page; public ComboBox colors,side,tool;
        public Button upload;
        public int aiElapsed,aiTotal;
        public TextBlock aiStatus;
        public bool calibrating,saving;
        public ProgressBar aiProgress;
        public StackPanel aiProgressPanel;
        public DispatcherTimer aiTimer;
        public Button aiButton,confirm;
        public ContentDialog dialog; public TextBlock aiButtonLabel; public JsonElement original;
        public Func<PrintCalibrationValue,PrintCalibrationValue> adjustValue;
        public Action refresh,refreshSummary,refreshChart,refreshAi;
        // A second copy of the state key, which LoadImageAsync (PrintCenterPage.CalibrationEditor.cs) builds inline.
#if false
        /// <summary>
        /// Keys calibration states by current index and face, e.g. "2/back".
        /// </summary>
        internal string StateKey(){return current.ToString()+"/"+face;}
#endif
        /// <summary>
        /// switching stays true while the number boxes are filled so change handlers can skip these
        /// programmatic updates. The scale warning fires when the X/Y px/cm ratio exceeds 1.2
        /// either way, e.g. 12 vs 10 is 1.2 and passes, 12.5 vs 10 warns.
        /// </summary>
        internal void ShowState(){ if(state==null)return;switching=true;var v=state.Value;center.Value=v.CenterX;neck.Value=v.NeckY;left.Value=v.Left;top.Value=v.Top;right.Value=v.Right;bottom.Value=v.Bottom;lConfirmed.IsChecked=state.ImageConfirmed;switching=false;status.Text=$"原图 {state.Width:0} × {state.Height:0} px · "+(v.Approved?"已确认":state.CanConfirm?"待确认":"未完成：填写L码数据、核对底图并绘制双尺线")+(state.PixelsPerCm>0?$" · X {state.PixelsPerCm:0.###} / Y {state.PixelsPerCmY:0.###} px/cm":"")+(state.PixelsPerCm>0&&state.PixelsPerCmY>0&&Math.Max(state.PixelsPerCm/state.PixelsPerCmY,state.PixelsPerCmY/state.PixelsPerCm)>1.2?" · 横纵尺度差异显著：请核对测点、L码与照片透视；明显透视照片不能保证生产精度。":"");if(applyButton!=null){applyButton.IsEnabled=state.Value.Approved;applyButton.Content="应用当前"+(face=="front"?"正面":"背面")+"到同款";}}
        internal string SizeChartHash(){return PrintCalibrationDefaults.SizeChartHash(lLength,lChest);}
    }}
}
