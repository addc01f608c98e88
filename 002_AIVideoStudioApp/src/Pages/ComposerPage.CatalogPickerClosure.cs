using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace AIVideoStudio.App.Pages;

// The catalog picker's captured state, under the names its closure bodies (.9.cs, .29-.31.xaml.cs) use;
// the same state stands named in .8.cs (CatalogDialogSession, CatalogPickerState).
public sealed partial class ComposerPage
{
    private static string CatalogText(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) ? value.ToString() : "";

    private static JsonElement CatalogPayload(JsonElement record) =>
        record.ValueKind == JsonValueKind.Object && record.TryGetProperty("payload", out var payload) ? payload : default;

    private sealed class xu
    {
        public ComposerPage kcv = null!;
        public CancellationTokenSource lifetime = null!;
        public string? token;
        public string? baseUrl;
        public bool photography;
        public bool productVideo;
        public bool videoSources;
        public bool videoBatch;
        public SemaphoreSlim previewGate = null!;
        public CancellationTokenSource previews = null!;
        public CancellationTokenSource? styleRequest;
        public CancellationTokenSource? request;
        public CancellationTokenSource? searchRequest;
        public Action<IReadOnlyList<string>>? longVideoSink;

        /// <summary>Closing the picker or a change of account or cloud address ends its work as a cancellation.</summary>
        internal void kcw()
        {
            lifetime.Token.ThrowIfCancellationRequested();
            if (token != Services.Settings.CloudAccountToken
                || baseUrl != (Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl))
                throw new OperationCanceledException("账号已切换，请重新选择。");
        }
    }

    private sealed partial class xv
    {
        public xu kda = null!;
        public ContentDialog dialog = null!;
        public ComboBox mode = null!;
        public ComboBox category = null!;
        public ComboBox group = null!;
        public ComboBox style = null!;
        public Dictionary<string, CancellationTokenSource> materialRequests = [];
        public HashSet<string> selectedProducts = [];
        public HashSet<string> selectedSkus = [];
        public Dictionary<string, JsonElement> selectedBoards = [];
        public TextBlock counts = null!;
        public bool loading;
        public int materialLoading;
        public Button all = null!;
        public Button allImages = null!;
        public Button clearImages = null!;
        public List<JsonElement> displayedBoards = [];
        public Expander selectedPanel = null!;
        public StackPanel selectedList = null!;
        public string? focusedSku;
        public HashSet<string> expandedProducts = [];
        public string root = "";
        public string scope = "";
        public CloudGarmentClient client = null!;
        public CloudGarmentClient materialClient = null!;
        public bool rebuildingAssets;
        public GridView assets = null!;
        public int shown;
        public int autoTrimmed;
        public Dictionary<string, List<JsonElement>> materialCache = [];
        public List<JsonElement> loaded = [];
        public TextBlock currentSkuTitle = null!;
        public Button moreAssets = null!;
        public ListView products = null!;
        public Grid layout = null!;
        public int selectionEpoch;
        public bool changingStyle;
        public int offset;
        public int version;
        public TextBox search = null!;
        public bool loadSucceeded;
        public Button more = null!;
        public Button retry = null!;
        public TextBlock status = null!;
        public SemaphoreSlim materialGate = null!;
        public List<ToggleButton> tabs = [];

        internal void kdh()
        {
            foreach (var pending in materialRequests.Values) pending.Cancel();
        }

        internal bool kdi() =>
            !kda.photography && !kda.productVideo && kda.kcv.ViewModel.IsVideoSingle && mode.SelectedIndex == 1;

        internal bool kdj() => !kda.productVideo && mode.SelectedIndex == 0;

        /// <summary>How many more images the target takes; new images replace the old ones where the target is not shared.</summary>
        internal int kdk()
        {
            var model = kda.kcv.ViewModel;
            if (kda.productVideo) return Math.Max(0, 4 - kda.kcv.ProductVideo.ProductImages.Count);
            if (!kda.videoSources || kdi()) return model.CatalogReferenceCapacity;
            return Math.Max(0, model.CatalogReferenceCapacity - model.AllImagePaths.Count);
        }

        /// <summary>Rebuilds the product and colour keys from selectedBoards, the one record of what is chosen.</summary>
        internal void kdl()
        {
            selectedProducts.Clear();
            selectedSkus.Clear();
            foreach (var board in selectedBoards.Values)
            {
                var product = CatalogText(board, "garment_id");
                selectedProducts.Add(product);
                selectedSkus.Add(CatalogSkuSelection.SkuKey(product, CatalogText(board, "catalog_sku_color")));
            }
        }

        internal string kdm() => (group.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
    }

    /// <summary>A small translucent action button over an image preview.</summary>
    private static Button eyj(string text) => new()
    {
        Content = text,
        FontSize = 11,
        Padding = new Thickness(10, 3, 10, 3),
        MinHeight = 0,
        Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(60, 255, 255, 255)),
        BorderThickness = new Thickness(0),
        Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White),
    };
}
