/*
 * Builds the recipe batch board as a four-row grid: a summary line, a scrolling body of sample and
 * result grids under a state filter, a message line and a right-aligned action row. The session
 * drives the board through the public controls and through ShowBatch, Resize and Reflow, and it
 * listens to FilterChanged. Shows decides which items pass the filter. FlowGrid lays out the card
 * grids in equal star columns, adding or trimming row and column definitions to fit the child
 * count.
 */
using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    /// <summary>Places a grid's children row by row in the given number of equal columns.</summary>
    static void FlowGrid(Grid grid, int columns)
    {
        while (grid.ColumnDefinitions.Count < columns) grid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        while (grid.ColumnDefinitions.Count > columns) grid.ColumnDefinitions.RemoveAt(grid.ColumnDefinitions.Count - 1);
        // Ceiling division: 7 children in 3 columns need 3 rows.
        int rows = (grid.Children.Count + columns - 1) / columns;
        while (grid.RowDefinitions.Count < rows) grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        while (grid.RowDefinitions.Count > rows) grid.RowDefinitions.RemoveAt(grid.RowDefinitions.Count - 1);
        // Children are placed row by row; with 3 columns, child 4 lands in row 1, column 1.
        for (int i = 0; i < grid.Children.Count; i++)
        {
            Grid.SetRow((FrameworkElement)grid.Children[i], i / columns);
            Grid.SetColumn((FrameworkElement)grid.Children[i], i % columns);
        }
    }

    /// <summary>The recipe batch board: the batch's summary, its samples, the other results and the actions.</summary>
    private sealed class RecipeBatchWorkbenchView
    {
        /// <summary>
        /// Width budget per card column used by Reflow.
        /// </summary>
        const double CardWidth = 260;
        readonly ComboBox _filter = new() { MinWidth = 160 };
        readonly TextBlock _approval = Text("", 14);

        public Grid Root { get; } = new() { RowSpacing = 12 };
        public TextBlock Summary { get; } = Text("正在读取批次…", 14);
        public Grid Samples { get; } = new() { ColumnSpacing = 12, RowSpacing = 12 };
        public Grid Results { get; } = new() { ColumnSpacing = 12, RowSpacing = 12 };
        public TextBlock ImageStatus { get; } = Text("", 12);
        public TextBlock Message { get; } = Text("", 13);
        public Button Refresh { get; } = new() { Content = "刷新进度" };
        /// <summary>
        /// Approve starts hidden and disabled.
        /// </summary>
        public Button Approve { get; } = new() { Visibility = Visibility.Collapsed, IsEnabled = false };
        public Button Cancel { get; } = new() { Content = "取消放行", Visibility = Visibility.Collapsed };
        public Button Resubmit { get; } = new() { Content = "按原编号继续提交", Visibility = Visibility.Collapsed };
        public Button Reuse { get; } = new() { Content = "复用此配方", IsEnabled = false };
        public Button Retry { get; } = new() { Content = "重试失败项", Visibility = Visibility.Collapsed };
        public AppBarButton Stop { get; } = new() { Label = "停止此批次", Icon = new SymbolIcon(Symbol.Stop), IsEnabled = false };
        public event EventHandler? FilterChanged;

        public RecipeBatchWorkbenchView(double width, double height)
        {
            // The content is the TextBlock itself, so SetApprovalText relabels the button without
            // replacing its content.
            Approve.Content = _approval;
            Approve.Style = (Style)Application.Current.Resources["PrimaryActionButtonStyle"];
            // Shows matches these exact labels, so renaming one means changing both places; index
            // 0 shows every item.
            foreach (string label in new[] { "全部", "已完成", "待放行", "进行中", "失败" }) _filter.Items.Add(label);
            _filter.SelectedIndex = 0;
            _filter.SelectionChanged += (_, _) => FilterChanged?.Invoke(this, EventArgs.Empty);
            var resultsHeader = new Grid { ColumnSpacing = 12 };
            resultsHeader.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
            resultsHeader.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            resultsHeader.Children.Add(ReportHeading("全部商品", 15));
            Grid.SetColumn(_filter, 1);
            resultsHeader.Children.Add(_filter);
            var body = new StackPanel { Spacing = 12 };
            body.Children.Add(ReportHeading("指定样图", 15));
            body.Children.Add(Samples);
            body.Children.Add(ImageStatus);
            body.Children.Add(resultsHeader);
            body.Children.Add(Results);
            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
            // Buttons appear left to right in this order.
            foreach (UIElement action in new UIElement[] { Refresh, Reuse, Retry, Resubmit, Stop, Cancel, Approve }) actions.Children.Add(action);
            Root.RowDefinitions.Add(new() { Height = GridLength.Auto });
            // The scrolling body takes whatever height the summary, message and action rows leave.
            Root.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });
            Root.RowDefinitions.Add(new() { Height = GridLength.Auto });
            Root.RowDefinitions.Add(new() { Height = GridLength.Auto });
            var scroll = new ScrollViewer { Content = body };
            Grid.SetRow(scroll, 1);
            Grid.SetRow(Message, 2);
            Grid.SetRow(actions, 3);
            Root.Children.Add(Summary);
            Root.Children.Add(scroll);
            Root.Children.Add(Message);
            Root.Children.Add(actions);
            // Sets the initial size and card layout.
            Resize(width, height);
        }

        public void Resize(double width, double height)
        {
            Root.Width = width;
            Root.Height = height;
            Reflow();
        }

        /// <summary>Lays the sample and result cards out in as many columns as the width holds.</summary>
        public void Reflow()
        {
            // At width 1180 this gives (1180 − 24) / 260 ≈ 4.45, truncated to 4 columns; never
            // fewer than 1.
            int columns = Math.Max(1, (int)((Root.Width - 24) / CardWidth));
            FlowGrid(Samples, columns);
            FlowGrid(Results, columns);
        }

        public void ShowBatch(JsonElement snapshot, StylingBatchWorkbench workbench)
        {
            JsonElement[] items = StylingBatchReview.Items(snapshot);
            // Counts items in one state.
            int Count(string state) => items.Count(item => BatchText(item, "state") == state);
            // The auto-refresh note is added only while the workbench says to poll.
            Summary.Text = $"{RecipePhase(snapshot)} · 共 {items.Length} 张 · 已完成 {Count("SUCCEEDED")} · 待放行 {Count("HELD")} · 失败 {Count("FAILED")}"
                + (workbench.ShouldPoll ? " · 自动刷新中" : "");
            // The approval label reports the snapshot's held count.
            SetApprovalText($"看完样图后放行余下 {BatchNumber(snapshot, "held")} 张");
        }

        public void SetApprovalText(string text) => _approval.Text = text;

        /// <summary>Whether an item passes the chosen filter.</summary>
        public bool Shows(JsonElement item) => (_filter.SelectedItem as string) switch
        {
            "已完成" => BatchText(item, "state") == "SUCCEEDED",
            "待放行" => BatchText(item, "state") == "HELD",
            "失败" => BatchText(item, "state") is "FAILED" or "UNKNOWN",
            "进行中" => BatchText(item, "state") is not ("SUCCEEDED" or "HELD" or "FAILED" or "UNKNOWN" or "SKIPPED"),
            _ => true
        };
    }
}
