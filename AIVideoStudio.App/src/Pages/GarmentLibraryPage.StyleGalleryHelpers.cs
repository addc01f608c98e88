using AIVideoStudio.App;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using Windows.UI.Core;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
#if false // second copies: GroupStyleGallery (.StyleGallery.cs) builds the style cards with these inline; LoadSourceThumbnailAsync (.SourceImages.cs) checks its loads
    private static async void DoubleTappedRoutedEventHandler(Func<string, Task> previewAsync, JsonElement record, DoubleTappedRoutedEventArgs args)
    {
        // Marking the tap handled before awaiting keeps it from bubbling to parent handlers while
        // the preview opens.
        args.Handled = true;
        await previewAsync(Id(record));
    }

    // An image load only applies while the page still shows the garment, scope,
    // client, request and selection it was started for.
    private bool IsProductImageLoadCurrent(string? garment, string? scope, CloudGarmentClient? client, Image image, CancellationToken ct,
        bool dialogContext, GarmentProductViewLoading.Request? request, JsonElement record, string? selection)
    {
        // Garment, scope and client must all still match, and the image must still be loaded and
        // the token not cancelled; any change while the load was running drops the result.
        if (garment == null || _garment != garment || _scope != scope || !ReferenceEquals(client, _client) || !image.IsLoaded || ct.IsCancellationRequested)
            return false;
        // Dialog previews skip the view-request and record checks, since they aren't tied to the
        // page's product views or record list.
        if (!dialogContext && request != null && !_productViews.IsCurrent(request))
            return false;
        // In demo mode the record list isn't checked, so a load still applies after its record
        // leaves _records.
        if (!dialogContext && !_demo && !_records.Any(r => Id(r) == Id(record)))
            return false;
        // The source image also has to match the selection it was loaded for, so a late load
        // doesn't overwrite a newer pick.
        if (image == SourceImage && selection != _selectedSource)
            return false;
        // The catalog primary image only accepts the record currently chosen as its thumbnail
        // source; other images pass here.
        return image != CatalogPrimaryImage || Id(record) == _catalogPrimaryThumbnailSource;
    }

    /// <summary>
    /// Keys carry the garment prefix, so groups with the same id under different garments don't
    /// collide.
    /// </summary>
    private string StyleGalleryKey(GarmentStyleGallery.GroupedStyle group) => _garment + ":" + group.Id;
    private bool IsOutsideStyleGalleryOrder(string key) => !_styleGalleryOrder.Contains(key);
    private Border StyleGalleryFrame(string key) => _styleGallery[key].Frame;
    private static Func<string, bool> Excluding(HashSet<string> keys) => key => !keys.Contains(key);
    private static Func<GarmentStyleGallery.Item, FrameworkElement> BoardFor(Dictionary<string, FrameworkElement> boards) => item => boards[item.Id];
    private static Func<KeyValuePair<string, FrameworkElement>, bool> HoldsCard(FrameworkElement card) => pair => ReferenceEquals(pair.Value, card);
    private static Func<PendingRequest, bool> RequestFor(string key) => request => request.Key == key;
    private static Func<JsonElement, bool> RecordWithId(string id) => row => Id(row) == id;
    private static Func<JsonElement, bool> ParentOf(JsonElement asset) => row => Id(row) == Text(asset, "parent_id");
    private static Func<GarmentStyleGallery.Item, Button> ThumbnailFor(StyleGalleryCard state) => item => state.Thumbnails[item.Id].Item1;
    private static Func<UIElement, bool> NotAmong(Button[] desired) => element => !desired.Contains<UIElement>(element);
    private static Func<GarmentStyleGallery.Item, bool> IsPreferred(string? preferred) => item => item.Id == preferred;

    private static void SyncFooter(StyleGalleryCard state, SizeChangedEventArgs e)
    {
        // Below 430 wide, progress wraps to its own row spanning all three columns; otherwise it
        // sits in column 2 beside materials.
        var narrow = e.NewSize.Width < 430;
        Grid.SetColumnSpan(state.GroupGenerate, 1);
        Grid.SetRow(state.Materials, 0);
        Grid.SetColumn(state.Materials, 1);
        Grid.SetColumnSpan(state.Materials, 1);
        Grid.SetRow(state.GroupProgress, narrow ? 1 : 0);
        Grid.SetColumn(state.GroupProgress, narrow ? 0 : 2);
        Grid.SetColumnSpan(state.GroupProgress, narrow ? 3 : 1);
    }

    private void ActivateStyleGallery(StyleGalleryCard state) => _activeStyleGalleryCard = state;
    private async void GroupGenerateStylesRoutedEventHandler(object _, RoutedEventArgs args) => await ShowGroupStyleBatchesAsync();
    private async void AddStyleGalleryBoardRoutedEventHandler(StyleGalleryCard additionState) => await AddStyleGalleryBoardAsync(additionState);
    private async void GenerateCardStyleRoutedEventHandler(StyleGalleryCard additionState) => await GenerateGroupStyleAsync(additionState.Selected);
    private async void OpenCardMaterialsRoutedEventHandler(StyleGalleryCard state)
    {
        if (state.Selected is { } selected)
            await OpenMaterialsAsync(selected);
    }

    private static void LimitScrollHeight(ScrollViewer scroll, SizeChangedEventArgs e)
    {
        // A zero height (not yet measured) is ignored; otherwise the cap is 520 or the available
        // height, whichever is smaller.
        if (e.NewSize.Height > 0) scroll.MaxHeight = Math.Min(520, e.NewSize.Height);
    }

    private async void TrashCompletedBoardOnDelete(GarmentStyleGallery.Item item, KeyRoutedEventArgs e)
    {
        // Only completed boards outside demo mode are trashed; other keys pass through unhandled.
        if (e.Key != VirtualKey.Delete || !item.Completed || _demo) return;
        e.Handled = true;
        await ChangeBoardTrashAsync(item.Id, "delete");
    }

    private void ChooseStyleGalleryBoard(StyleGalleryCard current, GarmentStyleGallery.Item item)
    {
        _activeStyleGalleryCard = current;
        SelectStyleGalleryBoard(current, item);
    }

    private Task FillBoardImageAsync(Image image, GarmentStyleGallery.Item item, string garment) => FillGalleryImageAsync(image, item.Id, garment, true);
#endif

    private bool IsStyleLibraryLoadCurrent(string? garment, string? scope, CloudGarmentClient? garmentClient)
        => garment == _garment && scope == _scope && ReferenceEquals(garmentClient, _client);
}
