/*
 * Builds two modal dialogs for the print page: a brand library editor and a mask-painting cleanup
 * tool for the current design. The brand dialog creates the form controls and hands them to a
 * BrandManager, which holds the edit state (uploaded logo id, id of the brand being edited) that
 * the button handlers read and write. The cleanup dialog collects painted strokes, renders them
 * into a PNG mask with SkiaSharp, uploads it and posts a new design derived from the current one,
 * which then replaces _design.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using static AIVideoStudio.App.Services;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    async Task AddBrand()
    {
        // Throws instead of returning, so the caller must catch the exception and show its
        // message.
        if(!_canPrintBrands)throw new InvalidOperationException("当前后台尚未启用品牌库，请更新配套后台后使用。");
        var items=new List<JsonElement>();
        var list=new StackPanel{Spacing=10};
        var status=new InfoBar{IsOpen=false,IsClosable=true,Severity=InfoBarSeverity.Informational};
        var name=Field("品牌名称","");
        var brandText=Field("品牌文字（可选）","");
        var style=Select("变形方式","贴合版式","沿花型","手绘做旧","解构重组");
        var strength=Select("变形强度","轻融合","中融合","深融合");
        var isDefault=new CheckBox{Content="设为默认品牌"};
        var logoPreview=new Border{Width=72,Height=72,Background=Ink(32,32,36),BorderBrush=Line,BorderThickness=new Thickness(1),CornerRadius=new CornerRadius(8),Child=Label("未上传",11)};
        // Empty strings mark the "nothing yet" state: an empty logoId blocks saving, and an empty
        // editingId makes Save create a new brand instead of updating one.
        var brands=new BrandManager{page=this,status=status,name=name,brandText=brandText,style=style,strength=strength,isDefault=isDefault,logoPreview=logoPreview,items=items,list=list,logoId="",editingId="",deleteId=""};
        var editor=new StackPanel{Spacing=10,Visibility=Visibility.Collapsed};
        var save=new Button{Content="保存品牌",MinHeight=36};
        var cancel=new Button{Content="取消",MinHeight=36};
        // The picker must be bound to the main window handle before it can open in a desktop WinUI
        // app. A cancelled pick returns null and exits quietly. The upload only stores the
        // returned id in brands.logoId, so the brand stays unsaved until Save is pressed.
        var pick=new Button{Content="上传透明 Logo",MinHeight=34};pick.Click+=async(_,_)=>{try{var p=new Windows.Storage.Pickers.FileOpenPicker();WinRT.Interop.InitializeWithWindow.Initialize(p,App.MainWindowHandle);p.FileTypeFilter.Add(".png");var f=await p.PickSingleFileAsync();if(f==null)return;var j=await _client.UploadAsync(f.Path,_life.Token);Check();brands.logoId=S(j,"id");logoPreview.Child=new Image{Source=await ReadBitmap(brands.logoId),Stretch=Stretch.Uniform,Width=58,Height=58};brands.SetStatus("Logo 已上传，尚未保存品牌。",InfoBarSeverity.Success);}catch(Exception e){brands.SetStatus(e.Message,InfoBarSeverity.Error);}};
        // New brands go to POST "brands" and edited ones to PUT "brands/{editingId}". The selected
        // index maps to an API code, and Math.Max turns "no selection" (-1) into index 0, so -1
        // sends "follow" and "light". Only the first line of an error message is shown.
        save.Click+=async(_,_)=>{if(brands.logoId.Length==0){brands.SetStatus("请先上传品牌 Logo。",InfoBarSeverity.Warning);return;}try{string path=brands.editingId.Length==0?"brands":"brands/"+brands.editingId;string method=brands.editingId.Length==0?"POST":"PUT";var result=await Api(path,new{name=name.Text,logo_id=brands.logoId,brand_text=brandText.Text,style_rule="自动融合印花",deformation_style=new[]{"follow","warp","handmade","deconstruct"}[Math.Max(0,style.SelectedIndex)],deformation_strength=new[]{"light","medium","deep"}[Math.Max(0,strength.SelectedIndex)],is_default=isDefault.IsChecked==true},new HttpMethod(method));brands.ResetEditor();status.IsOpen=true;status.Severity=InfoBarSeverity.Success;status.Message="品牌已保存";Reload();await brands.LoadAsync();}catch(Exception e){brands.SetStatus(e.Message.Split('\n')[0],InfoBarSeverity.Error);}};
        // Cancel clears the name, text and logo, but style, strength and the default checkbox keep
        // their current values.
        cancel.Click+=(_,_)=>{brands.editingId="";name.Text="";brands.logoId="";brandText.Text="";logoPreview.Child=Label("未上传",11);editor.Visibility=Visibility.Collapsed;};
        editor.Children.Add(Label("品牌资料",16));editor.Children.Add(name);editor.Children.Add(Row((logoPreview,-1),(pick,-1)));editor.Children.Add(brandText);editor.Children.Add(style);editor.Children.Add(strength);editor.Children.Add(isDefault);editor.Children.Add(Row((cancel,1),(save,1)));
        var head=new StackPanel{Spacing=12};head.Children.Add(Quiet("每个客户最多 3 个品牌；logo 建议透明 PNG。AI 生成印花时可多选品牌，每个品牌生成 1 张。"));
        head.Children.Add(new ScrollViewer{Content=list,VerticalScrollBarVisibility=ScrollBarVisibility.Auto,MaxHeight=360});
        head.Children.Add(editor);head.Children.Add(status);
        // The height cap is the window height minus 180, but never below 420. A 1000-pixel window
        // gives 820; with no XamlRoot it falls back to 800 - 180 = 620.
        var dialog=new ContentDialog{Title="品牌管理",Content=new ScrollViewer{Content=head,VerticalScrollBarVisibility=ScrollBarVisibility.Auto,MaxHeight=System.Math.Max(420,(XamlRoot?.Size.Height??800)-180)},CloseButtonText="关闭",XamlRoot=XamlRoot,RequestedTheme=ElementTheme.Dark};dialog.Resources["ContentDialogMaxWidth"]=720;
        // These controls are created after the manager, so they are attached here. Opened is
        // hooked before ShowAsync so DialogOpened runs when the dialog appears.
        brands.editor=editor;brands.save=save;dialog.Opened+=brands.DialogOpened;
        await dialog.ShowAsync();
    }
    async Task Clean()
    {
        // Takes a local copy so the rest of the method works on the design that was current when
        // the dialog opened.
        var design=_design;
        var bitmap=await ReadBitmap(S(P(design),"file_id"));
        // Each stroke keeps its points, the brush width at the moment it started and its own mark
        // canvas, so undo can remove exactly one stroke.
        var strokes=new List<(List<Windows.Foundation.Point>Points,double Width,Microsoft.UI.Xaml.Controls.Canvas Mark)>();
        List<Windows.Foundation.Point>? current=null;
        Microsoft.UI.Xaml.Controls.Canvas? currentMarks=null;
        // Clears and repaints every remaining stroke from its stored points and width.
        void Redraw()
        {
            foreach(var stroke in strokes)stroke.Mark.Children.Clear();
            foreach(var stroke in strokes)PaintMask(stroke.Mark,stroke.Points,stroke.Width);
        }
        // The mask is sized in bitmap pixels, so positions taken relative to it are image pixel
        // coordinates even when the Viewbox scales the frame. The transparent brush lets it
        // receive pointer events.
        var mask=new Microsoft.UI.Xaml.Controls.Canvas{Width=bitmap.PixelWidth,Height=bitmap.PixelHeight,Background=new SolidColorBrush(Microsoft.UI.Colors.Transparent)};
        var artwork=new Image{Source=bitmap,Width=bitmap.PixelWidth,Height=bitmap.PixelHeight,Stretch=Stretch.Fill};
        var frame=new Grid{Width=bitmap.PixelWidth,Height=bitmap.PixelHeight,Background=Ink(210,210,214)};frame.Children.Add(artwork);frame.Children.Add(mask);
        var brush=new Slider{Header="画笔大小",Minimum=6,Maximum=100,Value=24};var tolerance=new Slider{Header="去底容差",Minimum=0,Maximum=100,Value=30};var border=new CheckBox{Content="同时自动去除外边缘白底",IsChecked=true};
        // Capturing the pointer keeps move and release events coming when the pointer leaves the
        // mask. Each new mark canvas is not hit-testable, so the mask stays the event target.
        PointerEventHandler down=(_,e)=>{mask.CapturePointer(e.Pointer);current=[e.GetCurrentPoint(mask).Position];strokes.Add((current,brush.Value,currentMarks=new Microsoft.UI.Xaml.Controls.Canvas{Width=bitmap.PixelWidth,Height=bitmap.PixelHeight,IsHitTestVisible=false}));mask.Children.Add(currentMarks);if(e.GetCurrentPoint(mask).Properties.IsLeftButtonPressed)PaintMask(currentMarks,current,brush.Value);};
        PointerEventHandler move=(_,e)=>{if(current==null)return;var point=e.GetCurrentPoint(mask).Position;current.Add(point);PaintMask(currentMarks!,current,brush.Value);};
        // A click with no movement leaves a one-point stroke, which is repainted from scratch
        // here. Releasing the pointer or losing capture ends the current stroke.
        PointerEventHandler up=(_,_)=>{if(current?.Count==1){var editor=currentMarks!;editor.Children.Clear();PaintMask(editor,current!,brush.Value);}current=null;};
        mask.PointerPressed+=down;mask.PointerMoved+=move;mask.PointerReleased+=up;mask.PointerCaptureLost+=up;
        var clear=new Button{Content="清空标记"};clear.Click+=(_,_)=>{strokes.Clear();current=null;currentMarks=null;mask.Children.Clear();};
        // Removes the last stroke's canvas and data, then redraws the rest.
        var undo=new Button{Content="撤销上一笔"};undo.Click+=(_,_)=>{if(strokes.Count==0)return;var last=strokes[strokes.Count-1];strokes.RemoveAt(strokes.Count-1);mask.Children.Remove(last.Mark);current=null;currentMarks=null;Redraw();};
        var body=Stack(Quiet("红色标记表示需要擦除的区域；原稿保留，处理结果另存一个印花版本。"),new Microsoft.UI.Xaml.Controls.Viewbox{Child=frame,MaxHeight=360,Stretch=Stretch.Uniform},brush,tolerance,border,Row((undo,1),(clear,1)));
        // The apply action is the secondary button; the primary button cancels.
        var dialog=new ContentDialog{Title="透明底处理 · 局部擦除",Content=new ScrollViewer{Content=body,MaxHeight=Math.Max(240,(XamlRoot?.Size.Height??800)-230)},PrimaryButtonText="取消",SecondaryButtonText="应用处理",XamlRoot=XamlRoot,RequestedTheme=ElementTheme.Dark};
        // Any result other than Secondary, including closing the dialog, leaves without changes.
        CaptureProbeDialog(dialog,"cleanup");if(await dialog.ShowAsync()!=ContentDialogResult.Secondary)return;
        string? mask_id=null;
        // The mask is built only when some stroke has points; otherwise mask_id stays null. Each
        // stroke uses its own width. A one-point path gets a 0.01-pixel segment so the round cap
        // draws a dot. The temp PNG is deleted in finally even if the upload fails.
        if(strokes.Any(s=>s.Points.Count>0)){using var canvas=new SkiaSharp.SKBitmap(bitmap.PixelWidth,bitmap.PixelHeight);using var draw=new SkiaSharp.SKCanvas(canvas);draw.Clear(SkiaSharp.SKColors.Transparent);using var paint=new SkiaSharp.SKPaint{Color=SkiaSharp.SKColors.Red,StrokeWidth=(float)brush.Value,StrokeCap=SkiaSharp.SKStrokeCap.Round,IsAntialias=true,Style=SkiaSharp.SKPaintStyle.Stroke};foreach(var stroke in strokes){var points=stroke.Points;if(points.Count==0)continue;paint.StrokeWidth=(float)stroke.Width;using var path=new SkiaSharp.SKPath();path.MoveTo((float)points[0].X,(float)points[0].Y);foreach(var point in points.Skip(1))path.LineTo((float)point.X,(float)point.Y);if(points.Count==1)path.LineTo((float)points[0].X+0.01f,(float)points[0].Y);draw.DrawPath(path,paint);}using var image=SkiaSharp.SKImage.FromBitmap(canvas);using var encoded=image.Encode(SkiaSharp.SKEncodedImageFormat.Png,100);var temp=Path.Combine(Path.GetTempPath(),"avideo-print-mask-"+Guid.NewGuid()+".png");try{await File.WriteAllBytesAsync(temp,encoded.ToArray(),_life.Token);var upload=await _client.UploadAsync(temp,_life.Token);Check();mask_id=S(upload,"id");}finally{File.Delete(temp);}}
        // The new design reuses the original file_id and records the current design as parent_id,
        // so the original stays untouched.
        var outcome=await Api("designs",new{name=S(P(design),"name")+" · 清理",file_id=S(P(design),"file_id"),parent_id=S(design,"id"),remove_border=border.IsChecked==true,border_tolerance=tolerance.Value,mask_id});
        // The derived design becomes current, and _style is reset before the page reloads and
        // re-renders.
        _design=outcome;_style=default;SaveFace();await Reload();Render();
    }
}
