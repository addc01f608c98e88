/*
 * Builds the per-colour review dialog for a group-style preview by turning each preview item into
 * a bordered row with a checkbox, a cover area and descriptive text. One GroupStyleCoverDialog
 * owner holds the state all rows share: the eligible checkboxes, the queued cover-loading
 * delegates, the select-all and clear buttons, the totals text and a three-slot semaphore for
 * cover work. Each row's PersonCoverCardSession handles its own check events and accent. Cover
 * loads are only collected into coverStarts here, not started. A replay method shows the dialog
 * over a recorded preview and logs the ids left ticked.
 */
using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>
    /// The per-colour review of a group-style preview, or of a retry preview when
    /// <paramref name="continuation"/> is set. Every row the server would generate starts ticked and
    /// can be unticked; skipped rows show why and cannot be ticked. The ticked row ids are kept in
    /// <paramref name="chosen"/>; the secondary button confirms.
    /// </summary>
    ContentDialog CreateGroupSelectionDialog(JsonElement preview, HashSet<string> chosen, bool continuation, int count)
    {
        // coverLifetime is linked to the page's _lifetime token, so cancelling the page also
        // cancels the cover work tied to this dialog.
        var owner = new GroupStyleCoverDialog
        {
            page = this, chosen = chosen, continuation = continuation, eligible = [], coverTasks = [], coverStarts = [],
            coverLifetime = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token), coverGate = new SemaphoreSlim(3),
            coverDispatcher = DispatcherQueue,
            totals = new TextBlock { FontSize = 13, TextWrapping = TextWrapping.Wrap },
            all = new Button { Content = "全选" }, clear = new Button { Content = "清空" },
        };
        var rows = new StackPanel { Spacing = 8 };
        // If "items" is missing or is not an array, the dialog has no rows and shows only the
        // buttons and the totals.
        var items = preview.TryGetProperty("items", out var list) && list.ValueKind == JsonValueKind.Array ? list.EnumerateArray().ToArray() : [];
        foreach (var item in items)
        {
            // Only a reason exactly equal to "GENERATE" makes a row tickable. Any other reason
            // disables the checkbox, dims the row to 0.6 opacity and appends the skip reason after
            // the colour.
            var generate = Text(item, "reason") == "GENERATE";
            var card = new PersonCoverCardSession
            {
                owner = owner, item = item, id = GroupStyleSelection.Id(item),
                cover = new Image { Width = 56, Height = 72, Stretch = Stretch.Uniform },
                placeholder = new TextBlock { Text = "读取图片…", FontSize = 11, TextWrapping = TextWrapping.Wrap },
                counts = new TextBlock { FontSize = 11, Opacity = .7, TextWrapping = TextWrapping.Wrap },
                checkbox = new CheckBox { IsEnabled = generate, MinWidth = 0, VerticalAlignment = VerticalAlignment.Center },
            };
            var text = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
            text.Children.Add(new TextBlock { Text = Text(item, "name"), FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
            text.Children.Add(new TextBlock { Text = GroupStyleSelection.Color(item) + (generate ? "" : " · " + GroupSkipReason(Text(item, "reason"))), FontSize = 12, Opacity = .78 });
            text.Children.Add(card.counts);
            // The placeholder and the image share one cell, and the image is added second, so it
            // draws on top of the placeholder once it has content.
            var picture = new Grid { Width = 56, Height = 72 };
            picture.Children.Add(card.placeholder);
            picture.Children.Add(card.cover);
            var row = new Grid { ColumnSpacing = 10 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The checkbox is never given a column, so it stays in the default column 0.
            Grid.SetColumn(picture, 1);
            Grid.SetColumn(text, 2);
            row.Children.Add(card.checkbox); row.Children.Add(picture); row.Children.Add(text);
            card.card = new Border { Child = row, Padding = new Thickness(8), CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1), Opacity = generate ? 1 : .6 };
            // Only eligible rows get check handlers and join owner.eligible, so select-all, clear
            // and the initial ticking below never touch skipped rows.
            if (generate)
            {
                owner.eligible.Add(card.checkbox);
                card.checkbox.Checked += card.Checkbox_Checked;
                card.checkbox.Unchecked += card.Checkbox_Unchecked;
            }
            card.Accent();
            // The method group is queued without being called, so no image is read while the
            // dialog is being built.
            owner.coverStarts.Add(card.LoadCoverAsync);
            rows.Children.Add(card.card);
        }
        owner.all.Click += owner.AllButton_Click;
        owner.clear.Click += owner.ClearButton_Click;
        var tools = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        tools.Children.Add(owner.all); tools.Children.Add(owner.clear);
        var panel = new StackPanel { Spacing = 10 };
        // The count argument appears only in this continuation note and is ignored otherwise.
        if (continuation) panel.Children.Add(new TextBlock { Text = $"原批次可续查 {count} 个；下面勾选要重试的失败颜色，每张 50 分。", TextWrapping = TextWrapping.Wrap, FontSize = 13 });
        panel.Children.Add(tools);
        panel.Children.Add(new ScrollViewer { Content = rows, MaxHeight = 420, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        panel.Children.Add(owner.totals);
        owner.dialog = ProductDialog(continuation ? "选择要重试的颜色" : "选择要生成的商品颜色", panel, "确认");
        owner.dialog.Opened += owner.Dialog_Opened;
        owner.dialog.Closed += owner.Dialog_Closed;
        // Ticking happens after the handlers are attached, so each false-to-true change raises
        // Checked and flows through the row's handler before the footer totals are refreshed.
        foreach (var box in owner.eligible) box.IsChecked = true;
        owner.UpdateFooter();
        return owner.dialog;
    }

    /// <summary>
    /// The demo's and the probe's replay of the group-style selection: the per-colour review over a
    /// recorded preview, as the group flow opens it; the rows left ticked are logged.
    /// </summary>
    async Task ReplayGroupSelectionAsync(JsonElement preview)
    {
        var chosen = new HashSet<string>(StringComparer.Ordinal);
        // This is a fresh, non-continuation review with count 0, so chosen holds whatever the row
        // handlers left ticked when the dialog closed.
        var result = await CreateGroupSelectionDialog(preview, chosen, false, 0).ShowAsync();
        Services.Logger.Write($"分组选择回放：{result}，选中 {chosen.Count} 项 {string.Join(",", chosen)}");
    }
}
