using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Windows.System;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private sealed partial class BulkAddState
    {
        internal void OnTypeUnchecked(object a,RoutedEventArgs b)
        {
            UpdateSummary();
        }

        internal void OnSelectAllTypesClick(object a,RoutedEventArgs b)
        {
            foreach(var t in typeChecks)
            {
                t.IsChecked=true;
            }
            UpdateSummary();
        }

        internal void OnSelectAllClick(object a,RoutedEventArgs b)
        {
            foreach(var c in checks)
            {
                c.IsChecked=true;
            }
        }

        internal void OnClearClick(object a,RoutedEventArgs b)
        {
            foreach(var c in checks)
            {
                c.IsChecked=false;
            }
        }

        /// <summary>
        /// An empty match list changes nothing. The hint text and the refresh via UpdateSummary are skipped
        /// too.
        /// </summary>
        internal void OnAddClick(object a,RoutedEventArgs b)
        {
            var v=CheckedCategories();
            var r=VisibleMatches();
            if(r.Count==0)
            {
                return;
            }
            CatalogSkuSelection.SelectCategory(picker.selectedBoards,r,true);
            // The first added row becomes the focused SKU, identified by garment ID plus color.
            picker.focusedSku=CatalogSkuSelection.SkuKey(ComposerPage.CatalogText(r[0],"garment_id"),ComposerPage.CatalogText(r[0],"catalog_sku_color"));
            // The category filter is narrowed to the single chosen category; several choices reset
            // it to index 0. Position 0 of the filter sits ahead of bulkCategories, hence the +1.
            // For example, a choice at bulkCategories[2] gives SelectedIndex 3.
            picker.category.SelectedIndex=v.Length==1?Array.IndexOf(bulkCategories,v[0])+1:0;
            picker.RebuildSelectionKeys();
            picker.RenderProducts();
            picker.RenderAssets(true);
            hint.Text=$"已添加 {r.Count} 张（{String.Join("、",v)}），可以继续勾选颜色或类别；添加完后点击关闭。";
            UpdateSummary();
        }
    }

    private sealed class BulkColorRow
    {
        public CatalogSkuSelection.Sku sku;

        public BulkAddState bulk;

        public BulkColorRow()
        {
        }

        internal void OnChecked(object a,RoutedEventArgs b)
        {
            bulk.staged.Add(sku.Key);
            bulk.UpdateSummary();
        }

        internal void OnUnchecked(object a,RoutedEventArgs b)
        {
            bulk.staged.Remove(sku.Key);
            bulk.UpdateSummary();
        }
    }

    private sealed class CatalogProgressUpdate
    {
        public int completed;

        public int total;

        public CatalogDialogSession Session;

        public CatalogProgressUpdate()
        {
        }

        /// <summary>
        /// Progress callbacks may arrive after the page has unloaded, and those are ignored.
        /// </summary>
        internal void Apply()
        {
            if(!Session.page.IsLoaded)
            {
                return;
            }
            Session.page.ViewModel.AdvancePhotoBatchCatalogPreparation(completed,total,$"正在准备商品图片 {completed}/{total}…");
            App.ViewModel.StatusBar=$"正在准备商品图片 {completed}/{total}…";
        }
    }

    private sealed class CategoryTabClick
    {
        public int index;

        public ToggleButton tab;

        public ComposerPage.CatalogPickerState picker;

        public CategoryTabClick()
        {
        }

        internal void OnClick(object a,RoutedEventArgs b)
        {
            picker.category.SelectedIndex=index;
            tab.IsChecked=true;
        }
    }

#if false // second copies: the lambdas of UpdateSelectionSummary (.CatalogPickerSelection), RenderAssets (.CatalogPickerSelection) and RenderProducts (.CatalogPickerProducts) are the rows' handlers that are built
    private sealed class SelectedSkuRow
    {
        public IGrouping<string,JsonElement> sku;

        public ComposerPage.CatalogPickerState picker;

        public SelectedSkuRow()
        {
        }

        internal void OnRemoveClick(object a,RoutedEventArgs b)
        {
            // The keys are copied into an array first so that selectedBoards can be modified while
            // they are removed.
            foreach(var s in sku.Select(CatalogSkuSelection.ImageKey).ToArray())
            {
                picker.selectedBoards.Remove(s);
            }
            picker.RenderProducts();
            picker.RenderAssets(true);
        }
    }

    private sealed class SelectedSkuTitle
    {
        public JsonElement first;

        public ComposerPage.SelectedSkuRow row;

        public SelectedSkuTitle()
        {
        }

        internal void OnTitleClick(object a,RoutedEventArgs b)
        {
            row.picker.focusedSku=row.sku.Key;
            row.picker.expandedProducts.Add(ComposerPage.CatalogText(first,"garment_id"));
            row.picker.RenderProducts();
            row.picker.RenderAssets(true);
        }
    }

    private sealed class AssetThumbnailLoad
    {
        public JsonElement board;

        public Image image;

        public ComposerPage.CatalogPickerState picker;

        public AssetThumbnailLoad()
        {
        }

        internal async void OnImageLoaded(object a,RoutedEventArgs b)
        {
            await picker.LoadThumbnailAsync(image,board,true);
        }
    }

    private sealed class ProductListScroll
    {
        public ScrollViewer scroll;

        public double previousOffset;

        public ComposerPage.CatalogPickerState picker;

        public ProductListScroll()
        {
        }

        /// <summary>
        /// The scroll position is restored without animation, so a rebuilt list does not visibly
        /// jump.
        /// </summary>
        internal void RestoreOffset()
        {
            scroll.ChangeView(null,(double?)previousOffset,null,true);
        }
    }

    private sealed class ProductRow
    {
        public JsonElement product;

        public string gid;

        public Image image;

        public ComposerPage.ProductListScroll list;

        public ProductRow()
        {
        }

        /// <summary>
        /// The expanded state is recorded before the load runs. The current selection epoch is
        /// passed along so the loader can tell when a later selection has superseded this one.
        /// </summary>
        internal async void OnExpanding(Expander a,ExpanderExpandingEventArgs b)
        {
            list.picker.expandedProducts.Add(gid);
            await list.picker.LoadMaterialsAsync(product,list.picker.selectionEpoch);
        }

        internal void OnCollapsed(Expander a,ExpanderCollapsedEventArgs b)
        {
            list.picker.expandedProducts.Remove(gid);
        }

        internal async void OnImageLoaded(object a,RoutedEventArgs b)
        {
            await list.picker.LoadThumbnailAsync(image,product,false);
        }
    }

    private sealed class SkuRow
    {
        public CatalogSkuSelection.Sku sku;

        public ComposerPage.ProductRow productRow;

        public SkuRow()
        {
        }

        internal bool IsSameSku(JsonElement r)
        {
            return CatalogSkuSelection.SkuKey(ComposerPage.CatalogText(r,"garment_id"),ComposerPage.CatalogText(r,"catalog_sku_color"))==sku.Key;
        }

        internal void OnSkuClick(object a,RoutedEventArgs b)
        {
            productRow.list.picker.focusedSku=sku.Key;
            productRow.list.picker.RenderProducts();
            productRow.list.picker.RenderAssets(true);
        }
    }

    private sealed class SkuCoverLoad
    {
        public Image colorImage;

        public ComposerPage.SkuRow skuRow;

        public SkuCoverLoad()
        {
        }

        internal async void OnCoverLoaded(object a,RoutedEventArgs b)
        {
            await skuRow.productRow.list.picker.LoadThumbnailAsync(colorImage,skuRow.sku.Cover,true);
        }
    }
#endif

    private sealed class PublicStyleListLoad
    {
        public CloudStyleLibraryClient client;

        public CancellationToken ct;

        public bool isAdmin;

        public PublicStyleListLoad()
        {
        }

        internal async Task<List<PublicStyle>> LoadAsync()
        {
            if(!isAdmin)
            {
                return await client.PublicListAsync(ct);
            }
            // An administrator gets the management listing. Any failure other than cancellation is
            // logged and falls back to the ordinary public list, so the dialog still fills.
            try
            {
                return await client.PublicManageAsync(ct);
            }
            catch(OperationCanceledException)
            {
                // Cancellation is rethrown rather than falling back, so a closed dialog does not
                // start a second request.
                throw;
            }
            catch(Exception ex)
            {
                Services.Logger.Write("公共风格管理列表读取失败："+ex.Message);
                return await client.PublicListAsync(ct);
            }
        }
    }

    private sealed class StylePickerSession
    {
        public CancellationTokenSource lifetime;

        public string token;

        public string url;

        public ContentDialog dialog;

        public StylePickerSession()
        {
        }

        internal void EnsureCurrent()
        {
            // Closing the dialog cancels the lifetime source, so the cancellation check runs
            // before the account check.
            lifetime.Token.ThrowIfCancellationRequested();
            // Any change of the cloud account token or cloud base URL since this dialog opened
            // aborts the work as a cancellation. The base URL is resolved like the other callers:
            // environment variable first, then settings, then the built-in default.
            if(token!=Services.Settings.CloudAccountToken||url!=(Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")??Services.Settings.CloudBaseUrl??"https://cloud.example:18444/cloud"))
            {
                throw new OperationCanceledException("账号已切换，请重新选择。");
            }
        }

        internal void OnCloseClick(object s,RoutedEventArgs a)
        {
            lifetime.Cancel();
            dialog?.Hide();
        }
    }

    private sealed partial class StylePickerState
    {
        public bool isAdmin;

        public HashSet<string> publicSourceIds;

        public HashSet<string> publicReferenceShas;

        public Dictionary<string,string> privateNames;

        public string selectedBackgroundPreviewPath;

        public bool canApplyStyle;

        public TextBlock summary;

        public List<StyleBackground> selectedBackgrounds;

        public TextBlock sourceStyleText;

        public Grid dialogRoot;

        public Grid previewOverlay;

        public string publicCoverPath;

        public int selectedStyle;

        public List<(Border Card,Button Star,PhotoStyleChoice Choice)> styleRows;

        public CloudStyleLibraryClient client;

        public Dictionary<string,List<string>> selectedBackgroundsByStyle;

        public PublicStyle currentPublicStyle;

        public TextBlock selectedBackgroundLabel;

        public Button viewBackgroundButton;

        public List<(Border Card,StyleBackground Background,TextBlock Title)> backgroundRows;

        public bool publicSelected;

        public string backgroundMediaStyleId;

        public StackPanel backgroundList;

        public StackPanel backgroundPanel;

        public TextBlock backgroundHint;

        public ScrollViewer backgroundScroll;

        public int rendered;

        public PhotoStyleChoice[] choices;

        public StackPanel styleList;

        public ScrollViewer styleScroll;

        public CancellationTokenSource previews;

        public List<StyleLibraryPhoto> picked;

        public ScrollViewer styleSummaryScroll;

        public Grid photoGrid;

        public ScrollViewer photoHost;

        public StyleLibraryStyle currentPrivateStyle;

        public TextBlock styleTitle;

        public TextBlock styleSummary;

        public Border publicInfo;

        public TextBlock publicCoverHint;

        public StackPanel publicCoverPanel;

        public Border publicCoverFrame;

        public Image publicCoverImage;

        public ComposerPage.StylePickerSession owner;

        public Func<StyleLibraryPhoto,bool> publicReferencePhotoFilter;

        public Func<StyleLibraryPhoto,bool> publicReferenceShaFilter;

        public StylePickerState()
        {
        }

        /// <summary>
        /// Admins may not pick a private style that is already the source of a public style. A
        /// single-photo style whose only photo is also a public reference photo is excluded too.
        /// Non-admins may pick any private style.
        /// </summary>
        internal bool IsSelectablePrivateStyle(StyleLibraryStyle style)
        {
            if(isAdmin)
            {
                if(!publicSourceIds.Contains(style.StyleId))
                {
                    if(style.Photos.Count==1)
                    {
                        return!style.Photos.Any(publicReferencePhotoFilter??=IsPublicReferencePhoto);
                    }
                    return true;
                }
                return false;
            }
            return true;
        }

        internal bool IsPublicReferencePhoto(StyleLibraryPhoto photo)
        {
            return publicReferenceShas.Contains(photo.Sha256);
        }

        /// <summary>
        /// The source private style name is shown only when the name map exists and holds the
        /// source ID. A public style otherwise has no source label.
        /// </summary>
        internal PhotoStyleChoice ToPublicChoice(PublicStyle style)
        {
            string sourceStyleName=null;
            if(privateNames!=null&&!String.IsNullOrWhiteSpace(style.SourceStyleId)&&privateNames.TryGetValue(style.SourceStyleId,out var privateName))
            {
                sourceStyleName=privateName;
            }
            return new PhotoStyleChoice(style.PublicId,style.DisplayTitle,1,true,null,style,style.Background!=null,sourceStyleName);
        }

#if false // second copy: IsSelectablePrivateStyle holds the admin rule these two halves split (a published source, a lone public reference photo)
        internal bool IsPublicSource(StyleLibraryStyle style)
        {
            return publicSourceIds.Contains(style.StyleId);
        }

        /// <summary>
        /// For a style that is not a public source, this is true only when it has exactly one photo
        /// and that photo's hash is among the public reference hashes.
        /// </summary>
        internal bool IsLonePublicReferenceStyle(StyleLibraryStyle style)
        {
            if(!publicSourceIds.Contains(style.StyleId)&&style.Photos.Count==1)
            {
                return style.Photos.Any(publicReferenceShaFilter??=HasPublicReferenceSha);
            }
            return false;
        }

        internal bool HasPublicReferenceSha(StyleLibraryPhoto photo)
        {
            return publicReferenceShas.Contains(photo.Sha256);
        }
#endif

        internal void OnPublicCoverDoubleTapped(object a,DoubleTappedRoutedEventArgs b)
        {
            ShowPreviewOverlayAsync();
        }

        internal async void OnViewBackgroundClick(object a,RoutedEventArgs b)
        {
            if(!String.IsNullOrWhiteSpace(selectedBackgroundPreviewPath))
            {
                await ShowPreviewOverlayAsync(selectedBackgroundPreviewPath);
            }
        }

        /// <summary>
        /// The flag is also kept on this object because the dialog may not exist yet. UpdateApplySummary reapplies
        /// the flag to the primary button once the dialog is there.
        /// </summary>
        internal void SetCanApplyStyle(bool enabled)
        {
            canApplyStyle=enabled;
            if(owner.dialog!=null)
            {
                owner.dialog.IsPrimaryButtonEnabled=enabled;
            }
        }

        internal void UpdateApplySummary()
        {
            // With several backgrounds, the summary says they rotate in click order. With none or
            // one, it says one style reference is drawn at random and shared by every photo in the
            // task. Without an applicable style, it points the user to extract a background first.
            summary.Text=canApplyStyle?selectedBackgrounds.Count>1?$"将按风格拍摄台的方式拍摄；本次 {selectedBackgrounds.Count} 张背景按点选顺序逐张轮换。":"将按风格拍摄台的方式拍摄；本次随机引用一张风格参考，同一任务的所有照片共用。":"这个风格没有可拍摄背景。请先去风格库提取背景，再回来应用。";
            if(owner.dialog!=null)
            {
                owner.dialog.IsPrimaryButtonEnabled=canApplyStyle;
            }
        }

        internal void ShowSourceStyleName(string sourceName)
        {
            sourceStyleText.Text=String.IsNullOrWhiteSpace(sourceName)?"":"来源私有风格："+sourceName;
            sourceStyleText.Visibility=String.IsNullOrWhiteSpace(sourceName)?Visibility.Collapsed:Visibility.Visible;
        }

        /// <summary>
        /// At most one preview overlay exists at a time, because previewOverlay is set before the
        /// overlay is shown. A missing root, a blank path or a path with no file does nothing.
        /// </summary>
        internal async Task ShowPreviewOverlayAsync(string overridePath = null)
        {
            var state=new ComposerPage.PreviewActions();
            state.session=this;
            if(dialogRoot==null||previewOverlay!=null)
            {
                return;
            }
            // An explicit path, such as a chosen background, takes precedence over the public
            // cover path.
            state.path=overridePath?? publicCoverPath;
            if(String.IsNullOrWhiteSpace(state.path)||!File.Exists(state.path))
            {
                return;
            }
            state.overlay=new Grid
            {
                Background=new SolidColorBrush(Color.FromArgb(0xF2,0x0A,0x0C,0x10)),
                IsTabStop=true
            };
            Image image=new()
            {
                Stretch=Stretch.Uniform,
                Margin=new Thickness(20,52,20,40)
            };
            try
            {
                // The image is loaded before any overlay state is published. A cancelled or failed
                // load returns quietly and leaves previewOverlay null, so a later preview can
                // still open.
                image.Source=await LocalBitmap.LoadAsync(state.path,2600,owner.lifetime.Token);
            }
            catch(OperationCanceledException)
            {
                return;
            }
            catch(Exception ex)
            {
                Services.Logger.Write("预览放大读取失败："+ex.Message);
                return;
            }
            state.overlay.Children.Add(image);
            var close=new Button
            {
                Content="×",
                FontSize=20,
                Width=36,
                Height=36,
                Padding=new Thickness(0),
                CornerRadius=new CornerRadius(18),
                Background=new SolidColorBrush(Color.FromArgb(0x50,0,0,0)),
                BorderThickness=new Thickness(0),
                Foreground=new SolidColorBrush(Microsoft.UI.Colors.White),
                HorizontalAlignment=HorizontalAlignment.Right,
                VerticalAlignment=VerticalAlignment.Top,
                Margin=new Thickness(0,8,8,0)
            };
            state.hintText=new TextBlock
            {
                Text="点击画面或 Esc 关闭",
                FontSize=11,
                Foreground=new SolidColorBrush(Microsoft.UI.Colors.White),
                HorizontalAlignment=HorizontalAlignment.Center,
                VerticalAlignment=VerticalAlignment.Bottom,
                Margin=new Thickness(0,0,0,12)
            };
            state.overlay.Children.Add(close);
            state.overlay.Children.Add(state.hintText);
            var copy=ComposerPage.ActionButton("复制");
            var save=ComposerPage.ActionButton("另存为");
            AutomationProperties.SetName(copy,"复制图片到剪贴板");
            AutomationProperties.SetName(save,"图片另存为");
            var floatingActions=new StackPanel
            {
                Orientation=Orientation.Horizontal,
                Spacing=6,
                HorizontalAlignment=HorizontalAlignment.Right,
                VerticalAlignment=VerticalAlignment.Bottom,
                Margin=new Thickness(0,0,12,36)
            };
            floatingActions.Children.Add(copy);
            floatingActions.Children.Add(save);
            // Taps on the copy and save buttons are marked handled so they don't reach the
            // overlay's tap handler.
            floatingActions.Tapped+=(_,e)=>e.Handled=true;
            state.overlay.Children.Add(floatingActions);
            copy.Click+=state.OnCopyButtonClick;
            save.Click+=state.OnSaveAsButtonClick;
            var flyout=new MenuFlyout();
            var menuCopy=new MenuFlyoutItem
            {
                Text="复制",
                Icon=new SymbolIcon(Symbol.Copy)
            };
            menuCopy.Click+=state.OnCopyMenuClick;
            var menuSave=new MenuFlyoutItem
            {
                Text="另存为…",
                Icon=new SymbolIcon(Symbol.Save)
            };
            menuSave.Click+=state.OnSaveAsMenuClick;
            flyout.Items.Add(menuCopy);
            flyout.Items.Add(menuSave);
            state.overlay.ContextFlyout=flyout;
            var copyShortcut=new KeyboardAccelerator
            {
                Key=VirtualKey.C,
                Modifiers=VirtualKeyModifiers.Control
            };
            copyShortcut.Invoked+=state.OnCopyAccelerator;
            state.overlay.KeyboardAccelerators.Add(copyShortcut);
            // This is recorded before the handlers are attached and the overlay is added, so a
            // second request made while the overlay is showing returns early.
            previewOverlay=state.overlay;
            state.overlay.Tapped+=state.OnOverlayTapped;
            state.overlay.KeyDown+=state.OnOverlayKeyUp;
            close.Click+=state.OnCloseClick;
            dialogRoot.Children.Add(state.overlay);
            // Focus is moved programmatically so that Esc, the key handler and the Ctrl+C
            // accelerator act on the overlay straight away.
            state.overlay.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Highlights only the row at selectedStyle. An out-of-range index clears every highlight.
        /// </summary>
        internal void HighlightSelectedStyle()
        {
            for(int i = 0;i<styleRows.Count;i++)
            {
                bool selected=i==selectedStyle;
                styleRows[i].Card.Background=(Brush)Application.Current.Resources[selected?"SurfaceAccentSelectedBrush":"SurfaceGlassBrush"];
                styleRows[i].Card.BorderBrush=(Brush)Application.Current.Resources[selected?"StrokeAccentBrush":"StrokeGlassBrush"];
            }
        }

        /// <summary>
        /// Picks the image for a private style in a fixed order: cover, then extracted background,
        /// then the first photo. A failed cover or background download falls through to the next
        /// source. Cancellation always propagates. A style with no usable cover or background and
        /// no photos yields null.
        /// </summary>
        internal async Task<string> PrivateStyleImageAsync(StyleLibraryStyle style,bool fullCover,CancellationToken ct)
        {
            if(style.Cover is StyleCover cover&&!String.IsNullOrEmpty(cover.Sha256))
            {
                try
                {
                    return fullCover?await client.CoverAsync(style.StyleId,cover,ct):await client.CoverThumbnailAsync(style.StyleId,cover,ct);
                }
                catch(OperationCanceledException)
                {
                    throw;
                }
                catch
                {
                }
            }
            if(style.Background is StyleBackground background&&!String.IsNullOrEmpty(background.Sha256))
            {
                try
                {
                    return fullCover?await client.BackgroundAsync(style.StyleId,background,ct):await client.BackgroundThumbnailAsync(style.StyleId,background,ct);
                }
                catch(OperationCanceledException)
                {
                    throw;
                }
                catch
                {
                }
            }
            // The first photo is the last fallback. Any error it throws reaches the caller.
            return style.Photos.Count==0?null:await client.PhotoAsync(style.StyleId,style.Photos[0],true,ct);
        }
    }
}
