/*
 * Holds the style library page's state for the generation report and small helpers for batch rows
 * and selectable batch cards. The row checks compare the JSON text of "style_id" or "batch_id"
 * from BatchText against the current style or another record. In the nested quote dialog scope,
 * the select and deselect handlers first change the dialog's selection and then restyle the card
 * from its checkbox. After that they recompute the total, so the checkbox must already hold its
 * new state. Cover loading is passed to the page along with the scope's token and gate.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Windows.Graphics.Imaging;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Seconds the report's polling loop waits between fetches; the wait ends early when the
    /// polling source is cancelled.
    /// </summary>
    private const int GenerationPollSeconds = 4;
    private const int GenerationRunPageSize = 100;
    private const int ReportShowIncrement = 12;

    private StyleLibraryStyle style = null!;
    private CloudStyleMatchClient client = null!;
    private GroupStyleBatchJournal journal = null!;
    private CancellationTokenSource polling = null!;
    private SemaphoreSlim reportCoverGate = null!;
    private List<Task> reportCoverLoads = null!;
    /// <summary>
    /// Keyed by batch and garment id; the stored signature decides whether a cached card can be
    /// reused, and switching batches clears the whole cache.
    /// </summary>
    private Dictionary<string, (string signature, FrameworkElement card)> reportCards = new();
    private JsonElement generationReport;
    private string generationMetric = null!, generationGrade = null!;
    private bool closed, refreshing;

    private ComboBox picker = null!, metric = null!, filter = null!, sort = null!;
    private StackPanel rows = null!, overview = null!, form = null!;
    private ContentDialog reportDialog = null!;
    private ProgressBar progress = null!;
    private Button nextResults = null!, refresh = null!, more = null!;
    private JsonElement displayed;
    private string lastReport = "";
    /// <summary>
    /// The last* fields record the inputs of the previous render, so a poll that changes nothing
    /// skips rebuilding the cards.
    /// </summary>
    private int lastSort, lastFilter, lastMetric, lastShowCount, showCount, offset;

    private bool IsCurrentStyleRun(JsonElement row)
    {
        return BatchText(row, "style_id") == style.StyleId;
    }

    private static bool IsSameBatch(JsonElement record, JsonElement row)
    {
        return BatchText(record, "batch_id") == BatchText(row, "batch_id");
    }

    private static void UpdateBatchCardBrushes(Border card, CheckBox check)
    {
        // A null IsChecked counts as unchecked, so an indeterminate box gets the plain glass
        // brushes.
        card.Background = (Brush)Application.Current.Resources[
            check.IsChecked.GetValueOrDefault() ? "SurfaceAccentSoftBrush" : "SurfaceGlassBrush"];
        card.BorderBrush = (Brush)Application.Current.Resources[
            check.IsChecked.GetValueOrDefault() ? "StrokeAccentBrush" : "StrokeGlassBrush"];
    }

    // The batch cards' check handlers belong to the quote dialog that holds the selection.
    private sealed partial class QuoteDialogScope
    {
    private void SelectBatchCard(string id, Border card, CheckBox check)
    {
        selected.Add(id);
        UpdateBatchCardBrushes(card, check);
        // Runs after the selection change so the total already reflects this id.
        UpdateTotal();
    }

    private void DeselectBatchCard(string id, Border card, CheckBox check)
    {
        selected.Remove(id);
        UpdateBatchCardBrushes(card, check);
        UpdateTotal();
    }

    private Task LoadBatchCardCoverAsync(JsonElement row, Image cover, TextBlock placeholder, TextBlock counts)
    {
        // Passing the scope's token and gate lets the scope cancel and throttle its own cover
        // loads.
        return page.LoadBatchProductCoverAsync(row, cover, placeholder, counts, coversLifetime.Token, coversGate);
    }
    }
}
