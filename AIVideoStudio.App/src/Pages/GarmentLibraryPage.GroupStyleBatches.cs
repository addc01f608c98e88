/*
 * Shows a dialog of group-style generation batches and lets the user resume one of them. The
 * server list is merged with the local journal: entries the server already lists are acknowledged,
 * and the rest are shown first. The picker, the refresh button and a 4-second timer all refresh
 * the panel through BatchView.RefreshAsync. Each press of the secondary button prepares a retry,
 * asks which rows to resume and submits them with an idempotency key. After the dialog closes, the
 * page opens the product stored in openProduct or reloads its records.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    private async Task ShowGroupStyleBatchesAsync()
    {
        PruneResumeJournal();
        var style = await identity.DispatchAsync(_scope, ct => client.ListAsync("group-style-batches", ct));
        PruneResumeJournal();
        var unresolved = journal.Load();
        // Each kept journal entry is inserted at index 0, so later journal entries appear above
        // earlier ones. Because the search covers entries already inserted, a second journal entry
        // with the same batch_id is acknowledged rather than shown twice.
        foreach (var item in unresolved)
        {
            if (style.Any(b => Text(b, "batch_id") == Text(item, "batch_id")))
            {
                journal.Acknowledge(Text(item, "batch_id"));
            }
            else
            {
                style.Insert(0, item);
            }
        }
        var picker = new ComboBox { Header = "分组生成批次", HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var item in style)
        {
            var id = Text(item, "batch_id");
            // Only the label is shortened; for example, a 16-character id shows its first 10
            // characters. Tag keeps the full id for the retry calls.
            var shortId = id.Length <= 10 ? id : id[..10];
            picker.Items.Add(new ComboBoxItem { Content = $"{Text(item, "group_name")} · {Text(item.GetProperty("style"), "name")} · {shortId}", Tag = id });
        }
        // With no server or journal batches, the dialog is never built.
        if (picker.Items.Count == 0) { Message("暂无分组生成批次。"); return; }
        picker.SelectedIndex = 0;
        var rows = new StackPanel { Spacing = 8 };
        var summary = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = .78 };
        var planText = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = .7 };
        var progressBar = new ProgressBar { Minimum = 0, Maximum = 1, Height = 6 };
        AutomationProperties.SetName(progressBar, "分组生成进度");
        var progressText = new TextBlock { FontSize = 12, HorizontalAlignment = HorizontalAlignment.Right, Opacity = .78 };
        var summaryLayout = new Grid { ColumnSpacing = 8 };
        summaryLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        summaryLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        summaryLayout.Children.Add(new TextBlock { Text = "生成进度", FontSize = 12, Opacity = .78, VerticalAlignment = VerticalAlignment.Center });
        summaryLayout.Children.Add(progressText);
        Grid.SetColumn(progressText, 1);
        statValues = new();
        statGrid = new Grid { ColumnSpacing = 8 };
        // There are five equal columns, one for each Stat call below. Stat puts each card in the
        // next column, so the call order sets the left-to-right order.
        for (var i = 0; i < 5; i++) statGrid.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        Stat("succeeded", "完成", "#4CD964");
        Stat("failed", "失败", "#FF6B6B");
        Stat("running", "处理中", "#FFC857");
        Stat("skipped", "跳过", "#A6A6A8");
        Stat("planned", "计划", "#A087F0");
        // Page-level state is reset here because it survives from any earlier opening of this
        // dialog.
        openProduct = null;
        progressDialog = null;
        var refreshButton = new Button { Content = "刷新 / 续查原任务", HorizontalAlignment = HorizontalAlignment.Left, Style = (Style)Resources["GarmentSecondaryButton"] };
        var panel = new StackPanel { Spacing = 12 };
        panel.Children.Add(picker);
        panel.Children.Add(statGrid);
        panel.Children.Add(summaryLayout);
        panel.Children.Add(progressBar);
        panel.Children.Add(planText);
        panel.Children.Add(summary);
        panel.Children.Add(refreshButton);
        panel.Children.Add(rows);
        refreshing = false;
        closed = false;
        retryConfirmation = false;
        picker.SelectionChanged += async (_, _) => await RefreshAsync(false);
        refreshButton.Click += async (_, _) => await RefreshAsync(true);
        // This first refresh runs before the dialog exists. A second refresh runs after
        // progressDialog is assigned.
        await RefreshAsync(true);
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
        timer.Tick += async (_, _) => await RefreshAsync(true);
        dialog = ProductDialog("分组生成记录", new ScrollViewer { Content = panel, MaxHeight = 600 }, "继续生成（0）");
        dialog.PrimaryButtonText = "关闭";
        // The continue button starts disabled, with a count of zero in its label.
        dialog.IsSecondaryButtonEnabled = false;
        dialog.Resources["ContentDialogMaxWidth"] = 760.0;
        dialog.SecondaryButtonClick += (_, args) =>
        {
            // Cancelling the click keeps the dialog open while a refresh or a retry confirmation
            // is in progress.
            if (refreshing || retryConfirmation) args.Cancel = true;
        };
        progressDialog = dialog;
        await RefreshAsync(false);
        // The hide is posted through the DispatcherQueue because the cancellation callback can run
        // off the UI thread. If the token is already cancelled, the next line throws before
        // anything is shown.
        using var cancellation = originalToken.Register(() => DispatcherQueue.TryEnqueue(() => dialog.Hide()));
        originalToken.ThrowIfCancellationRequested();
        try
        {
            // Started inside the try so the finally below always stops it.
            timer.Start();
            // Every secondary result runs one retry round and then shows the dialog again. Any
            // other result ends the loop.
            while (await dialog.ShowAsync() == ContentDialogResult.Secondary)
            {
                // While the nested selection dialog is open, the timer is stopped and closed is
                // set, so no periodic refresh runs.
                closed = true;
                timer.Stop();
                var selectedBatch = ((ComboBoxItem)picker.SelectedItem).Tag.ToString();
                try
                {
                    var retry = await identity.DispatchAsync(_scope, ct => client.PrepareGroupStyleBatchRetryAsync(selectedBatch, ct));
                    PruneResumeJournal();
                    var selected = new HashSet<string>(StringComparer.Ordinal);
                    // The selection dialog fills the selected set, using resume_count from the
                    // prepared retry.
                    var picked = await CreateGroupSelectionDialog(retry, selected, true, GroupCount(retry, "resume_count")).ShowAsync();
                    if (picked == ContentDialogResult.Secondary)
                    {
                        PruneResumeJournal();
                        // Ordinal sorting makes the key independent of the order in which rows
                        // were ticked.
                        var ordered = selected.OrderBy(x => x, StringComparer.Ordinal).ToArray();
                        var fingerprint = Text(retry, "fingerprint");
                        // The key is the hex SHA-256 of the fingerprint followed by the JSON array
                        // of rows. For example, "f" with rows b and a hashes f["a","b"], so the
                        // same selection against the same prepared retry always gives the same
                        // key.
                        var key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fingerprint + JsonSerializer.Serialize(ordered))));
                        await identity.DispatchAsync(_scope, ct => client.CreateGroupStyleBatchRetryAsync(selectedBatch, new
                        {
                            idempotency_key = key,
                            selected_rows = ordered,
                            retry_fingerprint = fingerprint,
                            item_model_preferences = ItemModelPreferences()
                        }, ct));
                        PruneResumeJournal();
                    }
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception exception) { Message(exception.Message + "；请查询原批次。", InfoBarSeverity.Warning); }
                // Refresh state is restored before the dialog is shown again.
                closed = false;
                await RefreshAsync();
                timer.Start();
            }
        }
        finally
        {
            // This also runs when cancellation ends the loop, so the timer never keeps ticking
            // after the dialog is gone.
            closed = true;
            timer.Stop();
        }
        PruneResumeJournal();
        // openProduct was cleared at the start, so this branch runs only if a refresh stored a
        // garment while the dialog was open.
        if (openProduct is not null)
        {
            await OpenProductAsync(JsonSerializer.SerializeToElement(new { garment_id = openProduct }));
        }
        else if (_garment is not null)
        {
            await LoadRecordsAsync();
        }
        // A local function captures this dialog's controls; resume defaults to false.
        Task RefreshAsync(bool resume = false) => BatchView.RefreshAsync(picker, rows, summary, planText, progressBar, progressText, resume);
    }

    /// <summary>
    /// Builds one counter card and registers its value text in statValues under the key, so later
    /// refreshes can update the number.
    /// </summary>
    private Border Stat(string key, string label, string hex)
    {
        var value = new TextBlock { Text = "0", FontSize = 20, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(HexColor(hex)) };
        var caption = new TextBlock { Text = label, FontSize = 11, Opacity = .7 };
        var stack = new StackPanel { Spacing = 1, HorizontalAlignment = HorizontalAlignment.Center };
        stack.Children.Add(value);
        stack.Children.Add(caption);
        var card = new Border
        {
            Child = stack,
            Padding = new Thickness(8, 6, 8, 6),
            CornerRadius = new CornerRadius(8),
            Background = (Brush)Application.Current.Resources["SurfaceGlassBrush"],
            BorderBrush = (Brush)Application.Current.Resources["StrokeGlassBrush"],
            BorderThickness = new Thickness(1)
        };
        statValues[key] = value;
        // The child count before adding equals the next free column index, so the nth call lands
        // in column n−1.
        Grid.SetColumn(card, statGrid.Children.Count);
        statGrid.Children.Add(card);
        return card;
    }
}
