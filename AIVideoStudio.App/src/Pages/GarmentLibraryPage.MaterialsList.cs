/*
 * Rebuilds the page's materials view: a searchable list of material packages, and for the selected
 * package its title, action buttons, preview images and a two-column grid of item cards.
 * RenderMaterialsAsync reads shared page state (_garment, _materialPackageId, _materialPackages,
 * _materialSaveErrors and the search box) and returns early when that state's combined signature
 * has not changed, so it can be called often. When it does rebuild, it clears and recreates every
 * control, capturing the scroll offsets of the package list and the item grid beforehand and
 * restoring them afterward. FindMaterialScroll supplies the list's inner ScrollViewer for that
 * restore, and the buttons call the page's other async material methods.
 */
using static AIVideoStudio.App.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Win32;
using System;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>
    /// _renderingMaterials stays true from just after the signature check until the finally block,
    /// so it is reset even when an awaited preview load throws or the method returns early for a
    /// missing package.
    /// </summary>
    async Task RenderMaterialsAsync()
    {
        if(MaterialsPanel is null)return;
        // Serializing the whole package list and the save-error map means any change to any field
        // of any package, or any new or cleared save error, forces a full rebuild.
        var signature=_garment+_materialPackageId+MaterialSearch.Text+JsonSerializer.Serialize(_materialPackages)+JsonSerializer.Serialize(_materialSaveErrors);
        if(signature==_materialSignature)return;
        _materialSignature=signature;
        _renderingMaterials=true;
        try{
        // The offset must be read before Items.Clear, which resets the list's scroll position; if
        // no ScrollViewer is found, the offset falls back to 0.
        var listScroll=FindMaterialScroll(MaterialPackagesList);
        var listOffset=listScroll?.VerticalOffset??0;
        MaterialPackagesList.Items.Clear();
        // An empty or whitespace-only search matches every package, because Contains with an empty
        // string is always true. The done count includes only items whose state is exactly
        // SUCCEEDED.
        foreach(var p in _materialPackages.Where(p=>Text(p,"name").Contains(MaterialSearch.Text.Trim(),StringComparison.OrdinalIgnoreCase))){var items=MaterialEntries(p);var done=items.Count(i=>Text(i,"state")=="SUCCEEDED");var row=new Grid{ColumnSpacing=10};row.ColumnDefinitions.Add(new(){Width=new(68)});row.ColumnDefinitions.Add(new(){Width=new(1,GridUnitType.Star)});
        // Each cover image is awaited in turn inside the loop, so the time to render grows with
        // the number of matching packages.
        var cover=new Border{Width=68,Height=90,CornerRadius=new(4),Background=new SolidColorBrush(Colors.White),Child=new Image{Source=await PreviewAsync(Text(p,"board_id"),false),Stretch=Microsoft.UI.Xaml.Media.Stretch.Uniform}};ToolTipService.SetToolTip(cover,"原始搭配图");row.Children.Add(cover);
        // The favorite flag is accepted as "true", "True" or "1". Any gender value other than MALE
        // gets the second label, including a missing one.
        var details=new StackPanel{Spacing=5,VerticalAlignment=VerticalAlignment.Center};details.Children.Add(new TextBlock{Text=(Text(p,"favorite")is "true"or"True"or"1"?"★ ":"")+Text(p,"name"),TextWrapping=TextWrapping.Wrap,FontWeight=FontWeights.SemiBold});details.Children.Add(new TextBlock{Text=(Text(p,"gender")=="MALE"?"男生":"女生")+$" · {done}/{items.Length} 完成",FontSize=12,TextWrapping=TextWrapping.Wrap});Grid.SetColumn(details,1);row.Children.Add(details);
        // The card's Tag holds the package id, and selection is restored by matching it against
        // _materialPackageId.
        var card=new ListViewItem{Tag=Text(p,"package_id"),Content=row,HorizontalContentAlignment=HorizontalAlignment.Stretch,Padding=new(8),MinHeight=106};MaterialPackagesList.Items.Add(card);if(Text(p,"package_id")==_materialPackageId)MaterialPackagesList.SelectedItem=card;}
        // UpdateLayout runs first so the ScrollViewer knows the new content height before
        // ChangeView jumps back to the saved offset, with animation disabled.
        MaterialPackagesList.UpdateLayout();FindMaterialScroll(MaterialPackagesList)?.ChangeView(null,listOffset,null,true);
        // When no package matches, FirstOrDefault yields a default JsonElement whose ValueKind is
        // Undefined; the check below relies on this.
        var package=_materialPackages.FirstOrDefault(p=>Text(p,"package_id")==_materialPackageId);
        MaterialPreview.Children.Clear();MaterialActions.Children.Clear();
        // The item grid keeps its scroll offset only when the same package is rendered again;
        // switching packages starts at the top.
        var itemOffset=_materialRenderedPackage==_materialPackageId?MaterialItemsScroll.VerticalOffset:0;_materialRenderedPackage=_materialPackageId;
        MaterialItems.Children.Clear();MaterialItems.ColumnDefinitions.Clear();MaterialItems.RowDefinitions.Clear();
        // With no selected package, the item grid and action area stay empty and only the hint
        // text is shown.
        if(package.ValueKind!=JsonValueKind.Object){MaterialPreview.Children.Add(new TextBlock{Text="从搭配方案点击「一键抽取搭配」建立素材包。",TextWrapping=TextWrapping.Wrap});return;}
        var entries=MaterialEntries(package);
        MaterialActions.Children.Add(new TextBlock{Text=Text(package,"name"),FontSize=20,FontWeight=FontWeights.SemiBold,TextWrapping=TextWrapping.Wrap});
        // Model photos need at least one successful MODEL item with an asset, at least one
        // non-MODEL item, and every item successful with an asset. For example, a finished model
        // plus two garments, one still DRAFT, gives false.
        var ready=entries.Any(i=>Text(i,"category")=="MODEL"&&Text(i,"state")=="SUCCEEDED"&&Text(i,"asset_id").Length>0)&&entries.Any(i=>Text(i,"category")!="MODEL")&&entries.All(i=>Text(i,"state")=="SUCCEEDED"&&Text(i,"asset_id").Length>0);
        // The click handler captures this render's package and ready values; while
        // _materialHandoffBusy is set, the button is disabled and shows the busy label.
        var handoff=new Button{Content=ButtonContent(_materialHandoffBusy?"准备素材中…":"生成模特照",Symbol.Pictures),FontSize=18,FontWeight=FontWeights.SemiBold,MinHeight=48,HorizontalAlignment=HorizontalAlignment.Stretch,Style=(Style)Application.Current.Resources["PrimaryActionButtonStyle"],IsEnabled=ready&&!_materialHandoffBusy};handoff.Click+=async(_,_)=>{
            await HandoffToOutfitComposerAsync(handoff,package,ready);
        };
        var actionRow=new Grid{ColumnSpacing=12};actionRow.ColumnDefinitions.Add(new());actionRow.ColumnDefinitions.Add(new());
        actionRow.Children.Add(handoff);
        // Video needs only a successful MODEL item with an asset, so it can be enabled while
        // garment items are still incomplete.
        var videoReady=entries.Any(i=>Text(i,"category")=="MODEL"&&Text(i,"state")=="SUCCEEDED"&&Text(i,"asset_id").Length>0);
        var videoHandoff=new Button{Content=ButtonContent("生成视频",Symbol.Video),FontSize=18,FontWeight=FontWeights.SemiBold,MinHeight=48,HorizontalAlignment=HorizontalAlignment.Stretch,Style=(Style)Application.Current.Resources["PrimaryActionButtonStyle"],IsEnabled=videoReady&&!_materialHandoffBusy};videoHandoff.Click+=async(_,_)=>
        {
            await HandoffToOutfitVideoAsync(handoff,videoHandoff,package,ready,videoReady);
        };
        Grid.SetColumn(videoHandoff,1);actionRow.Children.Add(videoHandoff);MaterialActions.Children.Add(actionRow);
        MaterialActions.Children.Add(new TextBlock{Text="生成视频：带入白底模特图，进入视频页面设置后生成。",TextWrapping=TextWrapping.Wrap,FontSize=12});
        MaterialActions.Children.Add(new TextBlock{Text=ready?"带入白底模特与整套搭配，进入模特照页面设置后生成。":"请先完成白底模特和全部搭配单品的提取。",TextWrapping=TextWrapping.Wrap,FontSize=12});
        var operations=new StackPanel{Orientation=Orientation.Horizontal,Spacing=6};operations.Children.Add(MaterialButton("改名",()=>RenameMaterialAsync(package,null)));operations.Children.Add(MaterialButton("收藏",()=>ToggleMaterialFavoriteAsync(package)));operations.Children.Add(MaterialButton("下载全部",()=>DownloadMaterialsAsync(package)));MaterialActions.Children.Add(operations);
        // _materialExtractionAction is recreated on every render and is not added to the creation
        // panel. It is attached to the first model preview below, and UpdateMaterialActions runs
        // once the new instance exists.
        var creation=new StackPanel{Orientation=Orientation.Horizontal,Spacing=6};creation.Children.Add(MaterialButton("添加素材",async()=>{await ReplaceMaterialAsync(package,null);await LoadMaterialPackagesAsync();}));_materialExtractionAction=MaterialButton("再次提取 · 50分",()=>RetryMaterialExtractionAsync(Text(package,"package_id")));_materialExtractionAction.Style=(Style)Application.Current.Resources["PrimaryActionButtonStyle"];_materialExtractionAction.MinHeight=44;_materialExtractionAction.MinWidth=188;_materialExtractionAction.Padding=new(20,10,20,10);UpdateMaterialActions();MaterialActions.Children.Add(creation);
        // Extraction is offered when the package itself FAILED, or when a READY or DRAFT package
        // has any item still DRAFT or FAILED.
        var needsExtraction=Text(package,"state")=="FAILED"||((Text(package,"state")is"READY"or"DRAFT")&&entries.Any(i=>Text(i,"state")is"DRAFT"or"FAILED"));
        if(needsExtraction)MaterialActions.Children.Add(new TextBlock{Text="素材提取未完成，可点击「再次提取」重新提取整套搭配，提交前会确认50分费用。",TextWrapping=TextWrapping.Wrap,FontSize=12});
        if(Text(package,"state")=="FAILED"&&Text(package,"error").Length>0)MaterialActions.Children.Add(new TextBlock{Text="提取失败："+Text(package,"error"),TextWrapping=TextWrapping.Wrap,FontSize=12});
        // Save errors are keyed by the package's atlas asset id; saveFailed also changes the
        // status text on ATLAS_READY item cards below.
        var saveFailed=_materialSaveErrors.TryGetValue(Text(package,"atlas_asset_id"),out var saveError);
        if(saveFailed)MaterialActions.Children.Add(new TextBlock{Text="保存失败："+saveError+"。已有白底图保留，重试不收费。",TextWrapping=TextWrapping.Wrap,FontSize=12});
        // Any crop_mode other than COORDINATES is shown as the legacy grid-crop case.
        var cropModeText=Text(package,"crop_mode")=="COORDINATES"?"白底图按识别坐标在本地裁剪":"本次为旧任务，继续按原网格在本地裁剪";
        MaterialActions.Children.Add(new TextBlock{Text=cropModeText+"，请预览检查边界，必要时替换素材。",TextWrapping=TextWrapping.Wrap,FontSize=12});
        var models=entries.Where(i=>Text(i,"category")=="MODEL").ToArray();
        // Only the first model preview carries the extraction button; with no MODEL items, a
        // placeholder preview with an empty asset id carries it instead.
        for(var i=0;i<models.Length;i++)await AddMaterialPreviewAsync("白底模特 · "+MaterialState(models[i]),Text(models[i],"asset_id"),290,i==0?_materialExtractionAction:null);
        if(models.Length==0)await AddMaterialPreviewAsync("白底模特 · 待提取","",290,_materialExtractionAction);
        if(Text(package,"state")=="LOCATION_FAILED")MaterialPreview.Children.Add(new TextBlock{Text="白底图已生成，素材定位失败。点击上方「重试提取 · 免费」，继续识别和保存，费用为0分。",TextWrapping=TextWrapping.Wrap,FontSize=14});
        await AddMaterialPreviewAsync("原始搭配",Text(package,"board_id"),170);
        // The atlas preview appears only when the package has an atlas asset id.
        if(Text(package,"atlas_asset_id").Length>0)await AddMaterialPreviewAsync("整套白底图",Text(package,"atlas_asset_id"),170);
        MaterialItems.ColumnDefinitions.Add(new());MaterialItems.ColumnDefinitions.Add(new());
        // Items fill two columns row by row: index 5 goes to column 1 (5%2) and row 2 (5/2), and a
        // new auto-height row is added on each even index.
        for(var index=0;index<entries.Length;index++){
            var item=entries[index];var id=Text(item,"item_id");var asset=Text(item,"asset_id");
            var card=new StackPanel{Spacing=6};
            // Only items with an asset get an image and double-tap preview; asset is a
            // per-iteration local, so each handler opens its own item's picture.
            if(asset.Length>0){var row=new Grid{HorizontalAlignment=HorizontalAlignment.Stretch};row.Children.Add(new Image{Source=await PreviewAsync(asset,false),Height=140,Stretch=Microsoft.UI.Xaml.Media.Stretch.Uniform});ToolTipService.SetToolTip(row,"双击查看原图");row.DoubleTapped+=async(_,args)=>await PreviewMaterialAsync(asset,args);card.Children.Add(row);}
            card.Children.Add(new TextBlock{Text=Text(item,"name"),TextWrapping=TextWrapping.Wrap,FontWeight=FontWeights.SemiBold});
            // For an ATLAS_READY item while the package has a save error, the free-retry text
            // replaces the normal state label.
            card.Children.Add(new TextBlock{Text=MaterialCategoryLabel(Text(item,"category"))+" · "+(saveFailed&&Text(item,"state")=="ATLAS_READY"?"保存失败，可免费重试":MaterialState(item)),FontSize=12,TextWrapping=TextWrapping.Wrap});
            if(Text(item,"error").Length>0)card.Children.Add(new TextBlock{Text=Text(item,"error"),FontSize=12,TextWrapping=TextWrapping.Wrap});
            var primary=new StackPanel{Orientation=Orientation.Horizontal,Spacing=4};
            primary.Children.Add(MaterialButton("编辑",()=>RenameMaterialAsync(package,item)));
            // Replacing uploads a new picture under the item's category.
            primary.Children.Add(MaterialButton("替换",()=>ReplaceMaterialAsync(package,item)));
            primary.Children.Add(MaterialButton("删除",()=>HideMaterialAsync(package,item)));
            card.Children.Add(primary);
            var secondary=new StackPanel{Orientation=Orientation.Horizontal,Spacing=4};
            // Per-item download passes the item id and appears only for successful items that have
            // an asset.
            if(asset.Length>0&&Text(item,"state")=="SUCCEEDED")secondary.Children.Add(MaterialButton("下载",()=>DownloadMaterialsAsync(package,id)));
            if(Text(item,"state")=="ATLAS_READY")secondary.Children.Add(MaterialButton("免费保存重试",()=>RetryMaterialSaveAsync(package)));
            if(secondary.Children.Count>0)card.Children.Add(secondary);
            var tile=new Border{Child=card,Style=(Style)Application.Current.Resources["CardBorderStyle"],Padding=new(8)};
            if(index%2==0)MaterialItems.RowDefinitions.Add(new(){Height=GridLength.Auto});
            Grid.SetColumn(tile,index%2);Grid.SetRow(tile,index/2);MaterialItems.Children.Add(tile);
        }
        // Low priority lets the new grid finish layout before scrolling. The captured id makes the
        // restore a no-op if another package was selected before it runs.
        var renderedPackage=_materialPackageId;
        DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low,()=>{if(renderedPackage==_materialPackageId)MaterialItemsScroll.ChangeView(null,itemOffset,null,true);});
        }finally{
            _renderingMaterials=false;
        }
    }
    /// <summary>
    /// Depth-first search that returns the root itself if it is a ScrollViewer, otherwise the first
    /// one found among its descendants, or null.
    /// </summary>
    static ScrollViewer? FindMaterialScroll(DependencyObject root){
        if(root is ScrollViewer scroll)return scroll;for(var i=0;i<VisualTreeHelper.GetChildrenCount(root);i++){var found=FindMaterialScroll(VisualTreeHelper.GetChild(root,i));if(found!=null)return found;}return null;}
}
