using System.Net;
using System.Text.Json;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    // The state RefreshGroupStyleBatchAsync (GarmentLibraryPage.GroupStyleBatchRefresh.cs) draws into.
    private sealed partial class GroupStyleBatchDialog
    {
        public GroupStyleBatchesScope remote = null!;
        public ComboBox picker = null!;
        public ContentDialog? progressDialog;
        public Dictionary<string, TextBlock> statValues = [];
        public ProgressBar progressBar = null!;
        public TextBlock progressText = null!;
        public TextBlock planText = null!;
        public TextBlock summary = null!;
        public Panel rows = null!;
        /// <summary>Journal entries whose billing outcome is not known yet; such a batch is only read, never resumed.</summary>
        public List<JsonElement> unresolved = [];
        public bool refreshing, closed, retryConfirmation;
        /// <summary>The product the user chose to open; the dialog's owner opens it after the dialog closes.</summary>
        public string? openProduct;
    }

    /// <summary>True when a paid call failed without a clear answer (no response, a timeout, a gateway
    /// error), so the charge may have gone through and the batch must be reconciled with the server.</summary>
    static bool IsAmbiguousBillingResult(Exception error) => error switch
    {
        HttpRequestException { StatusCode: null } => true,
        HttpRequestException { StatusCode: HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout } => true,
        TaskCanceledException { InnerException: TimeoutException } => true,
        IOException => true,
        _ => false
    };
}
