using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    // ShowGroupStyleBatchesAsync (.GroupStyleBatches.cs) keeps its dialog state in one GroupStyleBatchDialog, which its
    // refreshes (RefreshGroupStyleBatchAsync, .GroupStyleBatchRefresh) draw into; these members forward to it.
    private GroupStyleBatchDialog? _batchView;
    private Grid statGrid = null!;
    private ContentDialog dialog = null!;

    private GroupStyleBatchDialog BatchView
    {
        get
        {
            // A new sign-in scope or page lifetime starts a fresh viewer, so no call runs under an old identity.
            if (_batchView is null || _batchView.remote.identity.Scope != _scope || _batchView.remote.originalToken != _lifetime.Token)
                _batchView = new()
                {
                    remote = new()
                    {
                        page = this, client = _client!, originalToken = _lifetime.Token,
                        identity = new GroupStyleActionGuard(_scope, _lifetime.Token),
                        journal = new GroupStyleBatchJournal(Path.Combine(AppPaths.RootDirectory, "garment-cache", _scope, "group-confirmations")),
                    }
                };
            return _batchView;
        }
    }

    private GroupStyleActionGuard identity => BatchView.remote.identity;
    private GroupStyleBatchJournal journal => BatchView.remote.journal;
    private CloudGarmentClient client => BatchView.remote.client;
    private CancellationToken originalToken => BatchView.remote.originalToken;
    private Dictionary<string, TextBlock> statValues { get => BatchView.statValues; set => BatchView.statValues = value; }
    private string? openProduct { get => BatchView.openProduct; set => BatchView.openProduct = value; }
    private ContentDialog? progressDialog { get => BatchView.progressDialog; set => BatchView.progressDialog = value; }
    private bool refreshing { get => BatchView.refreshing; set => BatchView.refreshing = value; }
    private bool closed { get => BatchView.closed; set => BatchView.closed = value; }
    private bool retryConfirmation { get => BatchView.retryConfirmation; set => BatchView.retryConfirmation = value; }

    /// <summary>Drops the journal entries of batches found finished, so the viewer lists only batches still open.</summary>
    private void PruneResumeJournal() => journal.PruneCovered();

    /// <summary>The styling person (gender and chosen model) that retried items are made with, as the batch's own items were.</summary>
    private object ItemModelPreferences() => new
    {
        gender = _stylingModel?.Gender ?? (StylingGender.SelectedIndex == 1 ? "MALE" : "FEMALE"),
        model = SelectedStylingModel is { } model ? new { model_id = model.ModelId, photo_sha256 = model.PhotoSha256 } : null,
    };

    private sealed partial class GroupStyleBatchDialog
    {
        /// <summary>Hands the viewer's controls to the dialog state and redraws the selected batch.</summary>
        public Task RefreshAsync(ComboBox picker, Panel rows, TextBlock summary, TextBlock planText, ProgressBar progressBar, TextBlock progressText, bool resume)
        {
            (this.picker, this.rows, this.summary, this.planText, this.progressBar, this.progressText) = (picker, rows, summary, planText, progressBar, progressText);
            if (!unresolvedLoaded) { unresolved = remote.journal.Load(); unresolvedLoaded = true; }
            return RefreshGroupStyleBatchAsync(resume);
        }

        private bool unresolvedLoaded;
    }
}
