/*
 * Builds the recipe batch settings form: group and workflow pickers, the person panel, a guidance
 * box, the chosen companion items and a searchable, paged gallery. These sit in a scrolling body
 * above a footer summary and an error line. The constructor seeds each choice from the previous
 * request or the report, then wires search, category and paging to RenderGallery, and scrolling to
 * QueueVisibleCards. Request reads the current choices back into a StylingBatchRequest.
 */
using System.Text.Json;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    private sealed partial class RecipeBatchSettingsView
    {
        /// <summary>
        /// The group comes from a remake first, then from the last recipe, then from the report;
        /// a remake keeps its group fixed.
        /// </summary>
        public RecipeBatchSettingsView(StyleLibraryStyle style, IReadOnlyList<JsonElement> groups, IReadOnlyList<StyleLibraryItem> items,
            StylingBatchRequest? previous, JsonElement report, BatchPersonSelector person, CloudStyleLibraryClient client,
            Action checkIdentity, CancellationToken lifetime, string? remakeGroup)
        {
            _person = person;
            _client = client;
            _checkIdentity = checkIdentity;
            _lifetime = lifetime;
            // Admits four holders at once.
            _images = new SemaphoreSlim(4);
            // Locked items start from the previous request, or none when there is no previous
            // request.
            _choices = new RecipeSettingsChoices(items, previous?.LockedItemIds ?? []);
            string groupId = remakeGroup ?? previous?.GroupId ?? BatchText(report, "group_id");
            _group = new ComboBox { Header = "商品分组", MinWidth = 260, IsEnabled = remakeGroup == null };
            foreach (JsonElement group in groups)
            {
                var option = new ComboBoxItem { Content = BatchText(group, "name"), Tag = BatchText(group, "group_id") };
                _group.Items.Add(option);
                // The option whose group id matches the chosen group is preselected.
                if (BatchText(group, "group_id") == groupId) _group.SelectedItem = option;
            }
            // Falls back to the first group when nothing matched, e.g. a group id missing from the
            // list; with no groups nothing is selected and Request sends an empty GroupId.
            if (_group.SelectedItem == null && _group.Items.Count > 0) _group.SelectedIndex = 0;
            _policy = new ComboBox { Header = "出图方式", MinWidth = 260, Items = { "看样图后放行余量", "完整方案规划后出图" } };
            // Workflow version 2 maps to the second option; any other value, or no previous
            // request, maps to the first.
            _policy.SelectedIndex = previous?.EffectiveWorkflowVersion == 2 ? 1 : 0;
            _guidance = new TextBox { Header = $"整批要求 · {style.Name}", Text = previous?.Guidance ?? "", AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 72, MaxLength = 800 };
            _chooseCompanions = new Button { Style = RecipeSecondaryStyle() };
            _selectionSummary = Text("", 13);
            _footerSummary = Text("", 13);
            _selected = new Grid { ColumnSpacing = 8, RowSpacing = 8 };
            _search = new TextBox { PlaceholderText = "搜索搭配品", MinWidth = 220 };
            _category = new ComboBox { MinWidth = 140 };
            // An empty tag stands for every category.
            _category.Items.Add(new ComboBoxItem { Content = "全部类别", Tag = "" });
            // Categories are listed once each, in the order the items first mention them.
            foreach (string category in items.Select(item => item.Category).Distinct())
                _category.Items.Add(new ComboBoxItem { Content = CategoryLabel(category), Tag = category });
            _category.SelectedIndex = 0;
            _filters = new Grid { ColumnSpacing = 8 };
            _filters.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
            _filters.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            Grid.SetColumn(_category, 1);
            _filters.Children.Add(_search);
            _filters.Children.Add(_category);
            _resultSummary = Text("", 12);
            _gallery = new Grid { ColumnSpacing = 12, RowSpacing = 12 };
            _previousPage = new Button { Content = "上一页", Style = RecipeSecondaryStyle() };
            _nextPage = new Button { Content = "下一页", Style = RecipeSecondaryStyle() };
            _pageSummary = Text("", 12);
            _pageSummary.VerticalAlignment = VerticalAlignment.Center;
            var pager = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { _previousPage, _pageSummary, _nextPage } };
            _top = new Grid { ColumnSpacing = 12 };
            _top.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            _top.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
            var choices = new StackPanel { Spacing = 10, Children = { _group, _policy } };
            Grid.SetColumn(person.Panel, 1);
            _top.Children.Add(choices);
            _top.Children.Add(person.Panel);
            var body = new StackPanel { Spacing = 12, Children = { _top, _guidance, _chooseCompanions, _selectionSummary, _selected, _filters, _resultSummary, _gallery, pager } };
            _scroll = new ScrollViewer { Content = body };
            Error = Text("", 13);
            Error.Foreground = ReportBrush("DangerOnGlassBrush");
            Root = new Grid { RowSpacing = 8 };
            Root.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });
            Root.RowDefinitions.Add(new() { Height = GridLength.Auto });
            Root.RowDefinitions.Add(new() { Height = GridLength.Auto });
            Grid.SetRow(_footerSummary, 1);
            Grid.SetRow(Error, 2);
            Root.Children.Add(_scroll);
            Root.Children.Add(_footerSummary);
            Root.Children.Add(Error);
            // The button only scrolls the filter row into view.
            _chooseCompanions.Click += (_, _) => _filters.StartBringIntoView();
            // Changing the search or the category goes back to page 0, so a new filter starts on
            // its first page.
            _search.TextChanged += (_, _) => { _page = 0; RenderGallery(); };
            _category.SelectionChanged += (_, _) => { _page = 0; RenderGallery(); };
            _previousPage.Click += (_, _) => { _page--; RenderGallery(); };
            _nextPage.Click += (_, _) => { _page++; RenderGallery(); };
            _scroll.ViewChanged += (_, _) => QueueVisibleCards();
            Root.SizeChanged += (_, _) => Reflow();
            // The selected-items area is drawn once before the form is shown.
            RenderSelection();
        }

        /// <summary>
        /// Sorting the locked ids ordinally gives the same list for the same selection whatever
        /// order items were chosen in; guidance is trimmed, and the second workflow option maps to
        /// version 2, anything else to 1.
        /// </summary>
        public StylingBatchRequest Request(string styleId) => new()
        {
            SourceStyleId = styleId,
            GroupId = (_group.SelectedItem as ComboBoxItem)?.Tag as string ?? "",
            Gender = _person.Gender,
            ModelReference = _person.Model,
            LockedItemIds = [.. _choices.SelectedIds.Order(StringComparer.Ordinal)],
            Guidance = _guidance.Text.Trim(),
            WorkflowVersion = _policy.SelectedIndex == 1 ? 2 : 1
        };

        /// <summary>Cards in as many columns as the dialog's width holds; locked rows in two.</summary>
        private void Reflow()
        {
            // Uses the explicit width, then the laid-out width, then 960 before layout has run.
            double width = Root.Width > 0 ? Root.Width : Root.ActualWidth > 0 ? Root.ActualWidth : 960;
            // At width 960 this gives (960 − 48) / 230 ≈ 3.97, truncated to 3 columns; narrow
            // widths still get 1.
            FlowGrid(_gallery, Math.Max(1, (int)((width - 48) / 230)));
            // Selected items use two columns from 640 px upward, one below.
            FlowGrid(_selected, width >= 640 ? 2 : 1);
        }
    }
}
