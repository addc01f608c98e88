using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using AIVideoStudio.Core.Services;
using static AIVideoStudio.App.Services;
using Shapes = Microsoft.UI.Xaml.Shapes;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    sealed class ImportBatchControls
    {
        public Grid Panel { get; }
        public ComboBox Scope { get; }
        public ComboBox Kind { get; }
        public ComboBox Storage { get; }
        public ComboBox View { get; }
        public CheckBox ChangeColor { get; }
        public TextBox Color { get; }
        public Button SelectAll { get; }
        public Button Clear { get; }
        public Button Apply { get; }
        public Button Undo { get; }
        public TextBlock Count { get; }
        /// <summary>
        /// A set, so selecting the same image twice keeps one entry.
        /// </summary>
        public HashSet<SupplierImportImage> Selected { get; } = [];
        public IReadOnlyList<SupplierImportBatchChange> Changes { get; set; } = [];
        public bool Rendering { get; set; }
        /// <summary>
        /// Index 0 of each box means "leave unchanged" and maps to null. Kind is offset by one into
        /// kinds, so index 3 picks kinds[2]. Color is sent, trimmed, only while ChangeColor is
        /// checked; an unchecked box yields null even if text is present.
        /// </summary>
        public SupplierImportBatchValues Values(string[] kinds) => new(
            Kind.SelectedIndex > 0 ? kinds[Kind.SelectedIndex - 1] : null,
            Storage.SelectedIndex switch { 1 => "AUTO", 2 => "CLOUD", 3 => "LOCAL", _ => null },
            View.SelectedIndex switch { 1 => "FRONT", 2 => "BACK", 3 => "MULTI", 4 => "UNKNOWN", _ => null },
            ChangeColor.IsChecked.GetValueOrDefault() ? Color.Text.Trim() : null);
        void ChangeColorChecked(object _, RoutedEventArgs _1) => Color.IsEnabled = true;
        void ChangeColorUnchecked(object _, RoutedEventArgs _1) => Color.IsEnabled = false;
    }
    sealed record LibraryStyleChoice(string Key, string Name, StyleLibraryStyle Private, PublicStyle Public)
    {
        /// <summary>
        /// A choice counts as public only when a public style is attached. The private style is not
        /// consulted.
        /// </summary>
        public bool IsPublic => Public is not null;
    }
    public sealed partial record PendingRequest(string Garment, string Kind, string Key, string[] Sources, int Count, string Style,
                                        string Operation = null, string State = null, string Target = "AUTO", string Error = null,
                                        string Gender = "FEMALE", int Seconds = 10, string Prompt = null,
                                        int VariantIndex = 1, int VariantCount = 1,
                                        CloudGarmentClient.CatalogCompanion[] Companions = null,
                                        CloudGarmentClient.BoardModelReference ModelReference = null,
                                        bool PollingPaused = false, bool Hidden = false,
                                        string[] StyleReferencePhotoIds = null,
                                        string ParentSession = null,
                                        int LookIndex = 0, int? PlanRevision = null);
    static readonly HashSet<string> AttributeOriginalTypes =
        ["PRODUCT_SOURCE", "WEAR_REFERENCE", "SIZE_CHART", "COMPOSITION_LABEL", "DETAIL", "OTHER"];
    static readonly string[] MaterialCategories = ["MODEL", "TOP", "BOTTOM", "INNER", "SHOES", "BAG", "ACCESSORY", "DRESS"];
    /// <summary>
    /// A missing selection or the placeholder entry both give an empty string.
    /// </summary>
    static string SupplierOptionText(ComboBox box) =>
        box.SelectedItem?.ToString() is { } text and not "未填写" ? text : "";
    /// <summary>
    /// Walks the visual tree depth-first in pre-order. A match is yielded and its children are
    /// still searched, so nested matches also appear. The recursion depth equals the tree depth.
    /// </summary>
    static IEnumerable<T> Descendants<T>(DependencyObject parent) where T : DependencyObject
    {
        for (var i = 0; i < Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is T found) yield return found;
            foreach (var nested in Descendants<T>(child)) yield return nested;
        }
    }
    static object ButtonContent(string text, Symbol icon) =>
        new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new SymbolIcon(icon), new TextBlock { Text = text }
            }
        };
    /// <summary>
    /// Invalid file-name characters become '_', then surrounding spaces and trailing dots are
    /// trimmed. For example "a:b. " becomes "a_b". If nothing is left, a fixed default name is
    /// used. A null argument throws.
    /// </summary>
    static string SafeName(string s)
    {
        var t = string.Concat(s.Select(c =>
            Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)).Trim().TrimEnd('.');
        return t is { Length: > 0 } ? t : "素材";
    }

    sealed class StyleGalleryCard
    {
        public Border Frame;
        public Button Add;
        public StackPanel AddBody;
        public Button GroupGenerate;
        public Button GroupProgress;
        public Button Materials;
        public ContentControl Main = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Top };
        public StackPanel Rail = new() { Spacing = 8 };
        public Dictionary<string, (Button Button, string Id)> Thumbnails = [];
        public Dictionary<string, FrameworkElement> Boards = [];
        public List<GarmentStyleGallery.Item> Items = [];
        public string Selected;
        public string Slot;
    }

#if false // second copy: LoadModelPhotoPreviewAsync (.BalanceAndCovers.cs) checks its load inline
    /// <summary>
    /// An async model photo load must pass this check before applying its result. Any change of
    /// revision, garment, scope or client, a cancelled token, or an unloaded image means the result
    /// is stale and is dropped.
    /// </summary>
    private bool CurrentModelPhotoLoad(CancellationToken ct, int revision, string garment, string scope,
                                       CloudGarmentClient client, FrameworkElement image) =>
        !ct.IsCancellationRequested && revision == _modelPhotoRevision &&
        garment == _garment && scope == _scope &&
        ReferenceEquals(client, _client) && image.IsLoaded;
#endif

    static bool SupplierImportStyleCanRegroup(SupplierImportStyle style) =>
        SupplierImportPlan.CanRegroup(style);
    /// <summary>
    /// Any phase not listed, including future ones, shows the preparing text.
    /// </summary>
    static string PhaseLabel(SupplierImportProgressPhase phase) => phase switch
    {
        SupplierImportProgressPhase.Classifying => "AI分类",
        SupplierImportProgressPhase.Validating => "校验资料",
        SupplierImportProgressPhase.Compressing => "自动压缩",
        SupplierImportProgressPhase.Uploading => "上传资料",
        SupplierImportProgressPhase.SavingProduct => "保存商品资料",
        SupplierImportProgressPhase.Completed => "已完成",
        SupplierImportProgressPhase.Cancelling => "正在停止",
        _ => "准备中"
    };

#if false // second copy: the cached catalog read (.Initialization.cs) calls ReadCachedListAsync inline
    /// <summary>
    /// Uses the page lifetime token, so the read is cancelled when the page's lifetime ends.
    /// </summary>
    Task<CloudGarmentClient.ListSnapshot> CachedCatalogListAsync(string path) =>
        _client.ReadCachedListAsync(path, _lifetime.Token);
#endif

    static void TraceCoverProbe(string stage, string garmentId, FrameworkElement cover, FrameworkElement counts, CancellationToken ct)
    {
        // Logs only when the environment variable is set to a non-empty value, so the probe costs
        // nothing otherwise.
        if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AIVIDEO_GROUP_SELECTION_PROBE")))
            Services.Logger.Write($"商品封面探针 {garmentId} {stage} imageLoaded={cover.IsLoaded} labelLoaded={counts.IsLoaded} cancelled={ct.IsCancellationRequested}");
    }

#if false // second copies: ProductCardLoader (.NestedHelpers.cs) counts assets, the product view loads (.Initialization.cs) check garment and request inline
    /// <summary>
    /// Counts assets whose payload asset_type equals type exactly. Assets with a missing type never
    /// match.
    /// </summary>
    private static int Assets(string type, IEnumerable<JsonElement> assets) => assets.Count(x => Text(Payload(x), "asset_type") == type);
    /// <summary>
    /// A null request skips the currency check and compares only garment and client.
    /// </summary>
    private bool ValidProductViewImageLoad(string garment, CloudGarmentClient client, GarmentProductViewLoading.Request request) =>
        _garment == garment && ReferenceEquals(client, _client) &&
        (request == null || _productViews.IsCurrent(request));
    /// <summary>
    /// This is the same as the product view check, but it also requires the target image to still
    /// be in the tree instead of comparing the client.
    /// </summary>
    private bool ValidCoverImageLoad(string garment, FrameworkElement image, GarmentProductViewLoading.Request request) =>
        _garment == garment && image.IsLoaded &&
        (request == null || _productViews.IsCurrent(request));
    /// <summary>
    /// Both overloads compare against the garment current at call time, so results loaded for a
    /// previous garment fail the check.
    /// </summary>
    private bool SameGarment(JsonElement x) => Text(x, "garment_id") == _garment;
    private bool SameGarment(PendingRequest x) => x.Garment == _garment;
#endif
}
