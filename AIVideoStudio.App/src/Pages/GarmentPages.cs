/*
 * Builds the content of one gallery card on the garment library page and answers two questions
 * about that card: which board is selected and where its file is. CreateCardContent reads the
 * gallery type and trash flag from the enclosing scopes and picks a layout. A video card shows a
 * poster that becomes a player, and an image card shows a picture that can be zoomed. A footer is
 * then added for trash, look-board or other cards. Images and posters are not loaded here but
 * handed to AttachViewportImage with a loader delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

using AIVideoStudio.App.Platform;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage:Page{
private sealed partial class GalleryCardScope{
internal StackPanel CreateCardContent(){
var content=new StackPanel{Spacing=10};
// The model-photo selector goes first in the panel, but only for model photos outside the trash.
if(assetScope.galleryScope.type=="MODEL_PHOTO"&&!assetScope.galleryScope.trash)
    content.Children.Add(assetScope.galleryScope.page.CreateModelPhotoSelector(id));
TextBlock heading;
// For a video card, a button holding the poster sits over a collapsed MediaPlayerElement in the
// same 340-high grid; the play click swaps them.
if(assetScope.galleryScope.type=="VIDEO"){
    var video=new VideoCardScope();
    video.card=this;
    video.poster=new Image{Stretch=Stretch.Uniform};
    var posterGrid=new Grid();
    posterGrid.Children.Add(video.poster);
    // The play badge is a 52-pixel circle (radius 26) on a dark fill with alpha 180, centred over
    // the poster.
    var playBadge=new Border{Width=52,Height=52,CornerRadius=new CornerRadius(26),Background=new SolidColorBrush(Color.FromArgb(180,25,25,32)),HorizontalAlignment=HorizontalAlignment.Center,VerticalAlignment=VerticalAlignment.Center,Child=new SymbolIcon(Symbol.Play)};
    posterGrid.Children.Add(playBadge);
    video.loading=new TextBlock{Text="正在提取视频封面…",FontSize=12,Margin=new Thickness(8),VerticalAlignment=VerticalAlignment.Bottom,HorizontalAlignment=HorizontalAlignment.Center};
    posterGrid.Children.Add(video.loading);
    video.play=new Button{Content=posterGrid,HorizontalAlignment=HorizontalAlignment.Stretch,HorizontalContentAlignment=HorizontalAlignment.Stretch,VerticalContentAlignment=VerticalAlignment.Stretch,Padding=new Thickness(0)};
    video.player=new MediaPlayerElement{AreTransportControlsEnabled=true,Stretch=Stretch.Uniform,Visibility=Visibility.Collapsed};
    video.videoFrame=new Grid{Height=340};
    video.videoFrame.Children.Add(video.player);
    video.videoFrame.Children.Add(video.play);
    video.videoFrame.SizeChanged+=video.OnVideoFrameSizeChanged;
    // If the page already holds a MediaPlayer for this id, the rebuilt card attaches it and shows
    // the player at once instead of the poster button.
    if(assetScope.galleryScope.page._videoPlayers.TryGetValue(id,out var mediaPlayer)){
        video.player.SetMediaPlayer(mediaPlayer);
        video.player.Visibility=Visibility.Visible;
        video.play.Visibility=Visibility.Collapsed;
    }
    AutomationProperties.SetName(video.play,"播放视频："+title);
    video.garment=assetScope.galleryScope.page._garment;
    AttachViewportImage(video.poster,video.LoadPosterAsync);
    video.play.Click+=video.OnPlayClick;
    content.Children.Add(video.videoFrame);
    var openLocation=new Button{Content="打开文件位置",HorizontalAlignment=HorizontalAlignment.Right,FontSize=12,Padding=new Thickness(8,4,8,4)};
    openLocation.Click+=OpenFileLocation_Click;
    content.Children.Add(openLocation);
}else{
    // Model photos start with no source outside demo mode and wait for the lazy preview load;
    // other types start from the page's image cache, which gives null when the id is missing.
    var image=new Image{Source=assetScope.galleryScope.type=="MODEL_PHOTO"&&!assetScope.galleryScope.page._demo?null:assetScope.galleryScope.page._images.GetValueOrDefault(id),Stretch=Stretch.Uniform,HorizontalAlignment=HorizontalAlignment.Stretch};
    var imageGarment=assetScope.galleryScope.page._garment;
    if(assetScope.galleryScope.type=="MODEL_PHOTO"){
        // The lambda captures this clone, the garment and the model-photo revision as they are
        // when the card is built, not when the image later loads.
        var previewAsset=assetScope.a.Clone();
        var revision=assetScope.galleryScope.page._modelPhotoRevision;
        AttachViewportImage(image,()=>assetScope.galleryScope.page.FillModelPhotoPreviewAsync(image,previewAsset,imageGarment,revision));
    }else{
        // Every non-video, non-model-photo type uses the gallery-image loader, and the last
        // argument tells it whether the card is a look board.
        AttachViewportImage(image,()=>assetScope.galleryScope.page.FillGalleryImageAsync(image,id,imageGarment,assetScope.galleryScope.type=="LOOK_BOARD"));
    }
    var zoom=new Grid{HorizontalAlignment=HorizontalAlignment.Stretch,Height=340};
    zoom.Children.Add(image);
    // 4/3 is the default ratio passed to SetGalleryAspectHeight; a look board uses 16/9 only when
    // its parent record's payload has format "9:16".
    var galleryRatio=4d/3;
    if(assetScope.galleryScope.type=="LOOK_BOARD"){
        var parent=assetScope.galleryScope.page._records.FirstOrDefault(x=>Id(x)==Text(assetScope.a,"parent_id"));
        galleryRatio=Text(Payload(parent),"format")=="9:16"?16d/9:4d/3;
    }
    // The ratio is re-applied on each size change with the new width, so the grid's height follows
    // its width.
    zoom.SizeChanged+=(_,e)=>SetGalleryAspectHeight(zoom,e.NewSize.Width,galleryRatio);
    AutomationProperties.SetName(zoom,"双击查看完整搭配图："+title);
    ToolTipService.SetToolTip(zoom,"双击查看大图，可拖动和滚轮缩放");
    zoom.DoubleTapped+=OnZoomDoubleTapped;
    content.Children.Add(zoom);
}
heading=new TextBlock{Text=title,FontSize=16,FontWeight=FontWeights.SemiBold,TextWrapping=TextWrapping.Wrap,VerticalAlignment=VerticalAlignment.Center};
// Trash cards get only the title and restore and permanent-delete buttons, both disabled in demo
// mode.
if(assetScope.galleryScope.trash){
    content.Children.Add(heading);
    var actions=new StackPanel{Orientation=Orientation.Horizontal,Spacing=8};
    var restore=new Button{Content="恢复",IsEnabled=!assetScope.galleryScope.page._demo};
    var deleteForever=new Button{Content="永久删除",IsEnabled=!assetScope.galleryScope.page._demo};
    restore.Click+=OnRestoreClick;
    deleteForever.Click+=OnPurgeClick;
    actions.Children.Add(restore);
    actions.Children.Add(deleteForever);
    content.Children.Add(actions);
}else if(assetScope.galleryScope.type=="LOOK_BOARD"){
    var header=new Grid{ColumnSpacing=8};
    header.ColumnDefinitions.Add(new ColumnDefinition());
    header.ColumnDefinitions.Add(new ColumnDefinition{Width=GridLength.Auto});
    header.Children.Add(heading);
    var tools=new StackPanel{Orientation=Orientation.Horizontal,Spacing=4,VerticalAlignment=VerticalAlignment.Center};
    // Whatever content FavoriteButton sets is replaced by the star glyph and a compact size here.
    var favorite=assetScope.galleryScope.page.FavoriteButton(styleId,id);
    favorite.Content="☆";
    favorite.Padding=new Thickness(8,4,8,4);
    favorite.MinWidth=32;
    favorite.FontSize=14;
    tools.Children.Add(favorite);
    var menu=new MenuFlyout();
    // Item1 of the state is the menu text, and Item2 being true disables the material item.
    var materialState=assetScope.galleryScope.page.MaterialActionState(id);
    var materialItem=new MenuFlyoutItem{Text=materialState.Item1,IsEnabled=!materialState.Item2};
    materialItem.Click+=OnMaterialActionClick;
    menu.Items.Add(materialItem);
    menu.Items.Add(new MenuFlyoutSeparator());
    var deleteLook=new MenuFlyoutItem{Text="删除当前搭配",Icon=new SymbolIcon(Symbol.Delete),IsEnabled=!assetScope.galleryScope.page._demo};
    deleteLook.Click+=OnDeleteLookClick;
    menu.Items.Add(deleteLook);
    var more=new DropDownButton{Content="更多",Flyout=menu,FontSize=12,Padding=new Thickness(8,4,8,4),MinHeight=32};
    AutomationProperties.SetName(more,"更多搭配操作");
    tools.Children.Add(more);
    Grid.SetColumn(tools,1);
    header.Children.Add(tools);
    content.Children.Add(header);
    // Two star columns give the photo and video buttons equal widths.
    var buttons=new Grid{ColumnSpacing=8};
    buttons.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
    buttons.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
    var takePhoto=new Button{Content="去拍照",Style=(Style)Application.Current.Resources["PrimaryActionButtonStyle"],FontSize=12,Padding=new Thickness(6,4,6,4),MinHeight=40,HorizontalAlignment=HorizontalAlignment.Stretch};
    var makeVideo=new Button{Content="生成视频",FontSize=12,Style=(Style)assetScope.galleryScope.page.Resources["GarmentSecondaryButton"],HorizontalAlignment=HorizontalAlignment.Stretch,MinHeight=40};
    Grid.SetColumn(makeVideo,1);
    // The catalog label line is added only when the label is non-empty, and it sits above the two
    // action buttons.
    var lookLabel=CatalogLookLabel(look);
    if(lookLabel.Length>0)
        content.Children.Add(new TextBlock{Text=lookLabel,FontSize=12,TextWrapping=TextWrapping.Wrap});
    ToolTipService.SetToolTip(takePhoto,"带入当前搭配图，进入拍照页面设置后生成");
    ToolTipService.SetToolTip(makeVideo,"带入当前搭配图，进入拍视频页面设置后生成");
    takePhoto.Click+=OnTakePhotoClick;
    makeVideo.Click+=OnMakeVideoClick;
    buttons.Children.Add(takePhoto);
    buttons.Children.Add(makeVideo);
    content.Children.Add(buttons);
}else{
    var footer=new Grid{ColumnSpacing=8};
    footer.ColumnDefinitions.Add(new ColumnDefinition());
    footer.ColumnDefinitions.Add(new ColumnDefinition{Width=GridLength.Auto});
    // Model photos leave the footer grid unused and instead stack a two-line, ellipsised title
    // (full text in its tooltip) above a row with the cover button and delete.
    if(assetScope.galleryScope.type!="MODEL_PHOTO")
        footer.Children.Add(heading);
    var delete=new Button{Content="删除",IsEnabled=!assetScope.galleryScope.page._demo,FontSize=12,Padding=new Thickness(8,4,8,4),MinHeight=32};
    delete.Click+=OnDeleteClick;
    var actions=new StackPanel{Orientation=Orientation.Horizontal,Spacing=6};
    if(assetScope.galleryScope.type=="MODEL_PHOTO")
        actions.Children.Add(assetScope.galleryScope.page.CreateModelCoverButton(assetScope.a));
    actions.Children.Add(delete);
    if(assetScope.galleryScope.type=="MODEL_PHOTO"){
        heading.MaxLines=2;
        heading.TextTrimming=TextTrimming.CharacterEllipsis;
        ToolTipService.SetToolTip(heading,title);
        content.Children.Add(heading);
        content.Children.Add(actions);
    }else{
        // For other types the title fills the first column and the actions sit in the auto-width
        // second column.
        Grid.SetColumn(actions,1);
        footer.Children.Add(actions);
        content.Children.Add(footer);
    }
}
return content;
}
/// <summary>
/// Finds the first style whose boards include this card's cardRef and returns that style's Selected
/// id; with a null cardRef, no matching style, or a null Selected, it falls back to this card's own
/// id.
/// </summary>
internal string SelectedBoardId()=>assetScope.galleryScope.page._styleGallery.Values.FirstOrDefault(s=>cardRef!=null&&s.Boards.Values.Any(board=>board==cardRef))?.Selected??id;
/// <summary>
/// Runs inside RunPreviewAsync: it resolves the original file path first, then calls CheckIdentity
/// after that await and before ShellFileLocation.Open, so the check applies to the page state after
/// the path lookup.
/// </summary>
internal async void OpenFileLocation_Click(object sender,RoutedEventArgs e){
await assetScope.galleryScope.page.RunPreviewAsync(async()=>{
    var path=await assetScope.galleryScope.page.OriginalImageFileAsync(id);
    assetScope.galleryScope.page.CheckIdentity();
    ShellFileLocation.Open(path);
});
}
}
}
