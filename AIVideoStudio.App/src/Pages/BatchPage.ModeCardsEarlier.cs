using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using AIVideoStudio.App.Controls;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// <b>Step 4 — Generate.</b> Three-card batch hub (single / image batch / video batch).
/// Each mode pages back to the image library or video library for its inputs.
/// </summary>
public sealed partial class BatchPage : Page
{
    /// <summary>
    /// Minimum card width in DIPs; the column count is chosen so that no card is narrower than
    /// this.
    /// </summary>
    private const double CardMinWidthDip = 340;
    private const double CardColumnGapDip = 12;

    public BatchViewModel ViewModel { get; } = new(
        shell: PageHost.Services.GetService<ShellViewModel>(),
        appInfo: PageHost.Services.GetService<AppInfoViewModel>(),
        costLedger: PageHost.Services.GetService<CostLedgerViewModel>());

    public BatchPage()
    {
        InitializeComponent();
        // See LibraryPage.OnTriggersAttached — a StateTrigger whose
        // condition is true at attach fires its setters in the same
        // dependency update as the trigger's attach, which crashes the
        // TriggerBase.OnAttached path. Defer until XAML is fully wired.
        DispatcherQueue.TryEnqueue(
            Microsoft.UI.Dispatching.DispatcherQueuePriority.Low,
            OnTriggersAttached);
    }

    private void OnTriggersAttached()
    {
        ApplyRegime();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Step2 source pick may already be queued when the user opens this card.
        EntryUnitListPicker.CommitPendingPick();
        // The back intent is applied before the cost hint is refreshed and the columns recomputed,
        // so both see the restored mode.
        ViewModel.ApplyBackIntent();
        ViewModel.RefreshCostHintIfNeeded();
        ApplyRegime();
    }

    /// <summary>Recomputes the card column counts from the available width.
    /// OnNavigatedTo fires before the XamlRoot/ActualWidth is
    /// final, so the resize is also hooked to SizeChanged.</summary>
    private void ApplyRegime()
    {
        // Width falls back to ActualWidth only while the page is visible; otherwise 0 is passed,
        // and the column counts come from GridRegimeRules.ColumnsFor at zero width.
        var width = XamlRoot?.Size.Width is > 0 ? XamlRoot.Size.Width : Opacity > 0 ? ActualWidth : 0;
        // With the composer mode choice a fourth card joins the first row, so its column cap rises
        // from 3 to 4.
        var columns1 = ViewModel.HasComposerModeChoice ? 4.0d : 3.0d;
        // Both branches yield 2, so the second row's column cap is 2 whether or not the composer
        // mode choice is shown.
        var columns2 = ViewModel.HasComposerModeChoice ? 2.0d : 2.0d;
        // Both rows share the card minimum, gap and 48 DIP margin, so they wrap at the same widths
        // and differ only in their column cap.
        CardsHost.Columns = GridRegimeRules.ColumnsFor(width, minCardWidth: CardMinWidthDip, columnGap: CardColumnGapDip, maxColumns: columns1, margins: 48);
        CardsHost.Columns2 = GridRegimeRules.ColumnsFor(width, minCardWidth: CardMinWidthDip, columnGap: CardColumnGapDip, maxColumns: columns2, margins: 48);
    }

    private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // CardsHost.Height is left unset so it keeps its laid
        // out height (the measured maximum card height) and only rewraps.
        ApplyRegime();
    }
}
