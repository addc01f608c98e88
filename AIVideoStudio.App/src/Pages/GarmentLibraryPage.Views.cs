using Microsoft.UI.Xaml;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>A background load for a product view may apply its result only while that view is
    /// still the open one and was not cancelled; a null request (nothing open) never applies.</summary>
    bool IsProductStillCurrent(GarmentProductViewLoading.Request? request) =>
        request is not null && _productViews.IsCurrent(request);

    /// <summary>The product view being read now; a load that captured another one is stale.</summary>
    GarmentProductViewLoading.Request? ReadIdentity() => _productViews.Current;

    /// <summary>The field's text, or <paramref name="fallback"/> when it is missing or empty.</summary>
    static string Text(System.Text.Json.JsonElement element, string field, string fallback) =>
        Text(element, field) is { Length: > 0 } value ? value : fallback;

    /// <summary>True while a product's detail view (not the product list) is on screen.</summary>
    bool IsInDetailPage() => _loaded && _garment is not null && DetailPanel.Visibility == Visibility.Visible;
}
