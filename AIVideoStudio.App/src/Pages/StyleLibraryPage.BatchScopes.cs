using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
#if false // second copy of the full lists' apply: LoadAsync (StyleLibraryPage.RecipeSessionLoad.cs) applies them through ApplyList and RenderPublic
    private sealed partial class LoadedListsScope
    {
        internal void ApplyLoadedLists()
        {
            // A newer load may have replaced this one; a cancelled result is dropped so it cannot
            // overwrite fresher lists.
            if (token.IsCancellationRequested)
            {
                return;
            }
            // Extraction styles are removed from both the saved list and the trash before they are
            // stored; shared styles are kept as loaded.
            loadScope.page._styles = Enumerable.ToList<AIVideoStudio.Core.Services.StyleLibraryStyle>(Enumerable.Where<AIVideoStudio.Core.Services.StyleLibraryStyle>((System.Collections.Generic.IEnumerable<AIVideoStudio.Core.Services.StyleLibraryStyle>)styles, (AIVideoStudio.Core.Services.StyleLibraryStyle style) =>
            {
                return !StyleLibraryPage.IsExtractionStyle(style);
            }));
            loadScope.page._trash = Enumerable.ToList<AIVideoStudio.Core.Services.StyleLibraryStyle>(Enumerable.Where<AIVideoStudio.Core.Services.StyleLibraryStyle>((System.Collections.Generic.IEnumerable<AIVideoStudio.Core.Services.StyleLibraryStyle>)trash, (AIVideoStudio.Core.Services.StyleLibraryStyle style) =>
            {
                return !StyleLibraryPage.IsExtractionStyle(style);
            }));
            loadScope.page._publicStyles = publicStyles;
            // Counts are refreshed from the new lists before the list is redrawn.
            loadScope.page._tilesOnly = false;
            loadScope.page.UpdateLibraryCounts();
            // The list is redrawn only when nothing is selected and the current tab shows the
            // reloaded data: the styles tab, the trash tab, or the items tab under any source
            // filter except "我的搭配品".
            bool a = (object)loadScope.page._selected == null;
            if (a)
            {
                string b = loadScope.page._tab;
                bool c;
                if (b == "styles" || b == "trash")
                {
                    c = true;
                }
                else
                {
                    c = false;
                }
                a = c || loadScope.page._tab == "items" && loadScope.page._itemSourceFilter != "我的搭配品";
            }
            if (a)
            {
                loadScope.page.ShowList();
            }
            // Logs elapsed time and the size of each list for diagnosis.
            Services.Logger.Write((string)$"风格库后台列表：{watch.ElapsedMilliseconds}ms，风格 {styles.Count} / 回收站 {trash.Count} / 公共 {publicStyles.Count}");
        }
    }
#endif

    private sealed class CardFilter
    {
        public string query;

        public string filter;

        public AIVideoStudio.App.Pages.StyleLibraryPage owner;

        public CardFilter()
        {
        }

        /// <summary>
        /// A card must match the text query by its name, the source style name of its item, or the
        /// name of any item on its board. Only after that are the category and source filters
        /// applied.
        /// </summary>
        internal bool Matches(StyleLibraryCard c)
        {
            if (!c.Name.Contains(query, System.StringComparison.OrdinalIgnoreCase))
            {
                // A missing item or source style name is treated as empty text.
                if (!(c.Item?.SourceStyleName ?? "").Contains(query, System.StringComparison.OrdinalIgnoreCase))
                {
                    AIVideoStudio.Core.Services.StyleLibraryBoard g = c.Board;
                    bool h;
                    if ((object)g == null)
                    {
                        h = false;
                    }
                    else
                    {
                        h = Enumerable.Any<AIVideoStudio.Core.Services.StyleLibraryBoardItem>((System.Collections.Generic.IEnumerable<AIVideoStudio.Core.Services.StyleLibraryBoardItem>)g.Items, ItemMatches);
                    }
                    if (!h)
                    {
                        return false;
                    }
                }
            }
            // Shared cards pass only under an "all" filter or an empty filter.
            if ((object)c.Public != null)
            {
                return filter.StartsWith("全部") || filter.Length == 0;
            }
            AIVideoStudio.Core.Services.StyleLibraryBoard board = c.Board;
            // Board cards ignore the category filter and use only the board source filter: "我的搭配板"
            // keeps boards whose id is among the owner's own boards, "公共搭配板" keeps public boards,
            // and any other value keeps all boards.
            if ((object)board != null)
            {
                if (owner._boardSourceFilter == "我的搭配板" && !Enumerable.Any<AIVideoStudio.Core.Services.StyleLibraryBoard>((System.Collections.Generic.IEnumerable<AIVideoStudio.Core.Services.StyleLibraryBoard>)owner._boards, new BoardMatch { board = board }.IsSameBoard))
                {
                    return false;
                }
                if (owner._boardSourceFilter == "公共搭配板" && !board.Public)
                {
                    return false;
                }
                return true;
            }
            if (filter.StartsWith("全部") || filter.Length == 0)
            {
                return true;
            }
            AIVideoStudio.Core.Services.StyleLibraryStyle b;
            // This filter keeps only styles for which NeedsV5 holds; cards with no style never
            // match it.
            if (filter == "需要重新提取")
            {
                AIVideoStudio.Core.Services.StyleLibraryStyle d = c.Style;
                return (object)d != null && StyleLibraryPage.NeedsV5(d);
            }
            b = c.Style;
            // Style cards are matched by status group, other cards by the category label of their
            // item, with an empty category when there is none.
            return ((object)b != null ? StyleLibraryPage.StatusGroup(b) : StyleLibraryPage.CategoryLabel(c.Item?.Category ?? "")) == filter;
        }

        internal bool ItemMatches(AIVideoStudio.Core.Services.StyleLibraryBoardItem item)
        {
            return item.Name.Contains(query, System.StringComparison.OrdinalIgnoreCase);
        }
    }

    private sealed class BoardMatch
    {
        public AIVideoStudio.Core.Services.StyleLibraryBoard board;

        public BoardMatch()
        {
        }

        internal bool IsSameBoard(AIVideoStudio.Core.Services.StyleLibraryBoard mine)
        {
            return mine.BoardId == board.BoardId;
        }
    }

    private sealed class BatchReportScope
    {
        public AIVideoStudio.Core.Services.StyleLibraryStyle style;

        public AIVideoStudio.Core.Services.GroupStyleBatchJournal journal;

        public System.Text.Json.JsonElement report;

        public System.Func<System.Text.Json.JsonElement, bool> sourceMatch;

        public BatchReportScope()
        {
        }

#if false // second copy: closures of a service-submitted shape of ApplyStyleGroupAsync (StyleLibraryPage.GroupApply.cs), which the page builds
        /// <summary>
        /// A report belongs to this style when its source style id or its source board equals the
        /// style id.
        /// </summary>
        internal bool IsFromStyle(System.Text.Json.JsonElement x)
        {
            return StyleLibraryPage.BatchText(x, "source_style_id") == style.StyleId || StyleLibraryPage.BatchText(x, "source_board") == style.StyleId;
        }

        internal bool IsReportGroup(Microsoft.UI.Xaml.Controls.ComboBoxItem row)
        {
            // Compares the row's tag text with the report's group id; a row with no tag never
            // matches.
            return ((object)((Microsoft.UI.Xaml.FrameworkElement)row).Tag)?.ToString() == StyleLibraryPage.BatchText(report, "group_id");
        }
#endif
    }

    private sealed class BatchAcknowledgement
    {
        public string batchId;

        public AIVideoStudio.App.Pages.StyleLibraryPage.BatchReportScope scope;

        public BatchAcknowledgement()
        {
        }

        /// <summary>
        /// Both methods acknowledge the same batch id in the journal.
        /// </summary>
        internal void Acknowledge()
        {
            scope.journal.Acknowledge(batchId);
        }

        internal void AcknowledgeLater()
        {
            scope.journal.Acknowledge(batchId);
        }
    }

    private sealed class BatchSelection
    {
        public bool fullWorkflow;

        public System.Text.Json.JsonElement preview;

        public System.Collections.Generic.HashSet<string> chosen;

        public int unit;

        public Microsoft.UI.Xaml.Controls.TextBlock totals;

        public Microsoft.UI.Xaml.Controls.ContentDialog dialog;

        public bool continuation;

        public bool sampled;

        public Microsoft.UI.Xaml.Controls.Button all;

        public System.Collections.Generic.List<Microsoft.UI.Xaml.Controls.CheckBox> eligible;

        public Microsoft.UI.Xaml.Controls.Button clear;

        public AIVideoStudio.App.Pages.StyleLibraryPage owner;

        public System.Threading.CancellationTokenSource coverLifetime;

        public System.Threading.SemaphoreSlim coverGate;

        public System.Collections.Generic.List<System.Threading.Tasks.Task> coverTasks;

        public System.Collections.Generic.List<System.Func<System.Threading.Tasks.Task>> coverStarts;

        public Microsoft.UI.Dispatching.DispatcherQueue coverDispatcher;

        public Microsoft.UI.Dispatching.DispatcherQueueHandler disposeCoversHandler;

        public System.Func<System.Threading.Tasks.Task, bool> releaseCoversContinuation;

        public BatchSelection()
        {
        }

        internal void UpdateTotals()
        {
            int a;
            try
            {
                // Amounts are integer minor units, shown as yuan by dividing by 100: 1234 reads as
                // ¥12.34. On the plain path the count times unit is checked, so an overflowing
                // product throws and lands in the catch below.
                a = ((!fullWorkflow) ? checked(chosen.Count * unit) : StylingBatchReview.SelectionCost(preview, (System.Collections.Generic.IReadOnlySet<string>)chosen));
            }
            catch (System.Exception b)
            {
                totals.Text = b.Message;
                dialog.IsSecondaryButtonEnabled = false;
                return;
            }
            totals.Text = (continuation ? $"重试 {chosen.Count} 个失败颜色 · 本次合计 ¥{(decimal)a / new decimal(100):0.00}" : $"已勾选 {chosen.Count} 个颜色 · 生成 {chosen.Count} 张 · 合计 ¥{(decimal)a / new decimal(100):0.00}");
            dialog.SecondaryButtonText = (continuation ? $"确认重试 {chosen.Count} 张 · ¥{(decimal)a / new decimal(100):0.00}" : $"确认生成 {chosen.Count} 张 · ¥{(decimal)a / new decimal(100):0.00}");
            // Sampled runs replace both texts set just above: the total is the whole budget, and
            // the button only moves on to a second confirmation of sample count and cost.
            if (sampled)
            {
                totals.Text = string.Concat($"已勾选 {chosen.Count} 个颜色 · ", fullWorkflow ? "规划与图片" : "图片", $"总预算 ¥{(decimal)a / new decimal(100):0.00}（分两阶段确认）");
                dialog.SecondaryButtonText = "下一步：确认样图数量和费用";
            }
            // Confirm needs at least one colour; select-all stays enabled until every eligible box
            // is ticked, clear-all while anything is ticked.
            dialog.IsSecondaryButtonEnabled = chosen.Count > 0;
            ((Microsoft.UI.Xaml.Controls.Control)all).IsEnabled = chosen.Count < eligible.Count;
            ((Microsoft.UI.Xaml.Controls.Control)clear).IsEnabled = chosen.Count > 0;
        }

        /// <summary>
        /// Ticking each box raises its Checked handler, which adds the id and recomputes the totals
        /// once per box.
        /// </summary>
        internal void SelectAll(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            foreach (Microsoft.UI.Xaml.Controls.CheckBox d in eligible)
            {
                ((Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)d).IsChecked = true;
            }
        }

        internal void ClearAll(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            foreach (Microsoft.UI.Xaml.Controls.CheckBox d in eligible)
            {
                ((Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)d).IsChecked = false;
            }
        }

        internal void StartCovers(Microsoft.UI.Xaml.Controls.ContentDialog a, Microsoft.UI.Xaml.Controls.ContentDialogOpenedEventArgs b)
        {
            // Opened can fire again for the same dialog; the cover loads start only on the first
            // open.
            if (coverTasks.Count > 0)
            {
                return;
            }
            foreach (System.Func<System.Threading.Tasks.Task> d in coverStarts)
            {
                coverTasks.Add(d.Invoke());
            }
        }

        internal void StopCovers(Microsoft.UI.Xaml.Controls.ContentDialog a, Microsoft.UI.Xaml.Controls.ContentDialogClosedEventArgs b)
        {
            // Cancelling first lets in-flight cover loads stop early, and only once all of them
            // have finished are the token source and gate disposed, so no load touches a disposed
            // object.
            coverLifetime.Cancel();
            // The continuation runs on the thread pool, whatever the outcome of the loads, and
            // hands disposal back to the UI dispatcher.
            Task.WhenAll((System.Collections.Generic.IEnumerable<System.Threading.Tasks.Task>)coverTasks).ContinueWith<bool>((releaseCoversContinuation ?? (releaseCoversContinuation = new System.Func<System.Threading.Tasks.Task, bool>(ReleaseCovers))), System.Threading.CancellationToken.None, System.Threading.Tasks.TaskContinuationOptions.None, System.Threading.Tasks.TaskScheduler.Default);
        }

        /// <summary>
        /// The handler delegate is created once and cached for any later calls.
        /// </summary>
        internal bool ReleaseCovers(System.Threading.Tasks.Task a)
        {
            return coverDispatcher.TryEnqueue(disposeCoversHandler ?? (disposeCoversHandler = new Microsoft.UI.Dispatching.DispatcherQueueHandler(DisposeCovers)));
        }

        internal void DisposeCovers()
        {
            coverLifetime.Dispose();
            coverGate.Dispose();
        }
    }

    private sealed class BatchProductCard
    {
        public System.Text.Json.JsonElement item;

        public Microsoft.UI.Xaml.Controls.Border card;

        public Microsoft.UI.Xaml.Controls.CheckBox checkbox;

        public string id;

        public Microsoft.UI.Xaml.Controls.Image cover;

        public Microsoft.UI.Xaml.Controls.TextBlock placeholder;

        public Microsoft.UI.Xaml.Controls.TextBlock counts;

        public AIVideoStudio.App.Pages.StyleLibraryPage.BatchSelection selection;

        public BatchProductCard()
        {
        }

        /// <summary>
        /// The card's background and border follow the checkbox; an indeterminate box counts as
        /// unticked.
        /// </summary>
        internal void UpdateCardBrushes()
        {
            card.Background = (Microsoft.UI.Xaml.Media.Brush)(object)Microsoft.UI.Xaml.Application.Current.Resources[((Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)checkbox).IsChecked.GetValueOrDefault() ? "SurfaceAccentSoftBrush" : "SurfaceGlassBrush"];
            card.BorderBrush = (Microsoft.UI.Xaml.Media.Brush)(object)Microsoft.UI.Xaml.Application.Current.Resources[((Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)checkbox).IsChecked.GetValueOrDefault() ? "StrokeAccentBrush" : "StrokeGlassBrush"];
        }

        /// <summary>
        /// Adds the id to the shared selection. As a set, it ignores a duplicate, and removing an
        /// absent id is harmless.
        /// </summary>
        internal void OnChecked(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            selection.chosen.Add(id);
            UpdateCardBrushes();
            selection.UpdateTotals();
        }

        internal void OnUnchecked(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            selection.chosen.Remove(id);
            UpdateCardBrushes();
            selection.UpdateTotals();
        }

        /// <summary>
        /// Every card shares one cancellation token and gate, so closing the dialog stops them all
        /// at once and the gate limits how many run together.
        /// </summary>
        internal System.Threading.Tasks.Task LoadCoverAsync()
        {
            return selection.owner.LoadBatchProductCoverAsync(item, cover, placeholder, counts, selection.coverLifetime.Token, selection.coverGate);
        }
    }

    private sealed class BatchRecordsScope
    {
        public AIVideoStudio.Core.Services.StyleLibraryStyle style;

        public AIVideoStudio.App.Pages.StyleLibraryPage owner;

        public AIVideoStudio.Core.Services.CloudStyleLibraryClient client;

        public System.Threading.CancellationToken ct;

        public AIVideoStudio.Core.Services.GroupStyleBatchJournal journal;

        public System.Func<System.Text.Json.JsonElement, bool> sourceMatch;

        public BatchRecordsScope()
        {
        }

#if false // second copy of the records' style filter: ShowRecipeBatchRecordsRecoverable (StyleLibraryPage.RecipeBatchRecords.cs) keeps the style's batches by style_id
        internal bool IsFromStyle(System.Text.Json.JsonElement b)
        {
            return StyleLibraryPage.BatchText(b, "source_style_id") == style.StyleId || StyleLibraryPage.BatchText(b, "source_board") == style.StyleId;
        }
#endif
    }

    private sealed partial class BatchRecordsSession
    {
        public System.Collections.Generic.Dictionary<string, Microsoft.UI.Xaml.Controls.TextBlock> statValues;

        public Microsoft.UI.Xaml.Controls.Grid statGrid;

        public Microsoft.UI.Xaml.Controls.ScrollViewer scroller;

        public bool openHistory;

        public Microsoft.UI.Xaml.Controls.ContentDialog dialog;

        public bool closed;

        public bool loading;

        public bool retryArmed;

        public bool retrySubmitting;

        public Microsoft.UI.Xaml.Controls.ComboBox picker;

        public Microsoft.UI.Xaml.Controls.ProgressBar progressBar;

        public Microsoft.UI.Xaml.Controls.TextBlock progressText;

        public Microsoft.UI.Xaml.Controls.TextBlock planText;

        public Microsoft.UI.Xaml.Controls.TextBlock summary;

        public Microsoft.UI.Xaml.DispatcherTimer timer;

        public int page;

        public Microsoft.UI.Xaml.Controls.TextBlock pageLabel;

        public Microsoft.UI.Xaml.Controls.Button previousPage;

        public Microsoft.UI.Xaml.Controls.Button nextPage;

        public AIVideoStudio.Core.Services.BatchRecordRefreshState refreshState;

        public Microsoft.UI.Xaml.Controls.StackPanel rows;

        public AIVideoStudio.App.Pages.StyleLibraryPage.BatchRecordsScope scope;

        public BatchRecordsSession()
        {
        }

        /// <summary>
        /// Builds one stat tile starting at "0" and records its value text under the key, so a
        /// repeated key replaces the earlier entry. The tile goes in the next grid column, numbered
        /// by how many children the grid has.
        /// </summary>
        internal Microsoft.UI.Xaml.Controls.Border AddStat(string key, string label, string hex)
        {
            Microsoft.UI.Xaml.Controls.TextBlock a = new Microsoft.UI.Xaml.Controls.TextBlock
            {
                Text = "0",
                FontSize = 20.0,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(StyleLibraryPage.BatchHex(hex))
            };
            Microsoft.UI.Xaml.Controls.TextBlock b = new Microsoft.UI.Xaml.Controls.TextBlock
            {
                Text = label,
                FontSize = 11.0,
                Opacity = 0.7
            };
            Microsoft.UI.Xaml.Controls.StackPanel c = new Microsoft.UI.Xaml.Controls.StackPanel
            {
                Spacing = 1.0,
                HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center
            };
            c.Children.Add((Microsoft.UI.Xaml.UIElement)(object)a);
            c.Children.Add((Microsoft.UI.Xaml.UIElement)(object)b);
            Microsoft.UI.Xaml.Controls.Border d = new Microsoft.UI.Xaml.Controls.Border
            {
                Child = (Microsoft.UI.Xaml.UIElement)(object)c,
                Padding = new Microsoft.UI.Xaml.Thickness(8.0, 6.0, 8.0, 6.0),
                CornerRadius = new Microsoft.UI.Xaml.CornerRadius(8.0),
                Background = (Microsoft.UI.Xaml.Media.Brush)(object)Microsoft.UI.Xaml.Application.Current.Resources["SurfaceGlassBrush"],
                BorderBrush = (Microsoft.UI.Xaml.Media.Brush)(object)Microsoft.UI.Xaml.Application.Current.Resources["StrokeGlassBrush"],
                BorderThickness = new Microsoft.UI.Xaml.Thickness(1.0)
            };
            statValues[key] = a;
            Microsoft.UI.Xaml.Controls.Grid.SetColumn((Microsoft.UI.Xaml.FrameworkElement)(object)d, statGrid.Children.Count);
            statGrid.Children.Add((Microsoft.UI.Xaml.UIElement)(object)d);
            return d;
        }

        internal void OnOpened(Microsoft.UI.Xaml.Controls.ContentDialog a, Microsoft.UI.Xaml.Controls.ContentDialogOpenedEventArgs b)
        {
            // Scrolls to the top each time the dialog opens.
            scroller.ChangeView(default(double?), 0.0, default(float?), true);
        }

        /// <summary>
        /// Marks that history was asked for before hiding the dialog, so the caller can tell this
        /// close apart from others.
        /// </summary>
        internal void OpenHistory(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            openHistory = true;
            dialog.Hide();
        }

        internal void OnButtonClick(Microsoft.UI.Xaml.Controls.ContentDialog a, Microsoft.UI.Xaml.Controls.ContentDialogButtonClickEventArgs args)
        {
            // Keeps the dialog open while a load, armed retry or retry submission is in progress.
            if (loading || retryArmed || retrySubmitting)
            {
                args.Cancel = true;
            }
        }

        internal async void OnPickerChanged(object a, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs b)
        {
            // A new group choice goes back to the first page before reloading.
            page = 0;
            await RefreshAsync(false);
        }

        internal async void OnPreviousPage(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            // Paging back stops at page 0; paging forward is not capped here.
            page = Math.Max(0, page - 1);
            await RefreshAsync(false);
        }

        internal async void OnNextPage(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            int num = page;
            page = num + 1;
            await RefreshAsync(false);
        }

        internal async void OnContinueBatch(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            // Only this path passes true to www; the picker, paging and timer reload with false.
            await RefreshAsync(true);
        }

        internal async void OnTimerTick(object a, object b)
        {
            await RefreshAsync(false);
        }
    }
}
