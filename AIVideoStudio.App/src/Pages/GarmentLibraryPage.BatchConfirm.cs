/*
 * Confirms and tracks paid outfit-image generation for the current garment, and feeds the picker
 * for other catalog products. Both confirmation methods follow the same order: load client board
 * sources, check the point balance, check the garment has not changed, then ask the user. Each
 * check that fails returns false, but the sources already loaded are still returned. The progress
 * dialog polls the visible pending requests on a timer. Retrying swaps a failed request for a
 * fresh copy in the shared _pending list. The picker helpers rebuild a filtered list whenever the
 * search text or group changes.
 */
using System.IO.Compression;
using System.IO.Pipes;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using Application = Microsoft.UI.Xaml.Application;
using Button = Microsoft.UI.Xaml.Controls.Button;
using ComboBox = Microsoft.UI.Xaml.Controls.ComboBox;
using Grid = Microsoft.UI.Xaml.Controls.Grid;
using HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment;
using Image = Microsoft.UI.Xaml.Controls.Image;
using ListView = Microsoft.UI.Xaml.Controls.ListView;
using ListViewItem = Microsoft.UI.Xaml.Controls.ListViewItem;
using Panel = Microsoft.UI.Xaml.Controls.Panel;
using TextBox = Microsoft.UI.Xaml.Controls.TextBox;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
   /// <summary>
   /// Returns whether the user confirmed generating count board images for garment. The cost is 50
   /// points per image, so count 4 gives total 200. Any failed check or a cancelled dialog returns
   /// false. The loaded client sources are returned in every case.
   /// </summary>
   private async Task<(bool Confirmed, (string[], string[])? ClientSources)> ConfirmBoardAsync(string garment, string[]? sources, int count, AIVideoStudio.Core.Services.CloudGarmentClient.BoardModelReference? model)
   {
      (string[], string[])? clientSources = await ClientBoardSourcesAsync(sources);
      CheckIdentity();
      int total = count * 50;
      if (!await EnsureBoardBalanceAsync(total, _lifetime.Token)) return (false, clientSources);
      CheckIdentity();
      // The awaited steps may run while the user switches to another garment, so the request is
      // dropped if _garment no longer matches.
      if (_garment != garment) return (false, clientSources);
      var summary = new StackPanel { Spacing = 10 };
      summary.Children.Add(new TextBlock { Text = $"直接按当前风格生成 {count} 张全身搭配图，不先出搭配方案。每张 50 分，共 {total} 分。", TextWrapping = TextWrapping.Wrap });
      summary.Children.Add(new TextBlock { Text = model == null ? "模特：自动生成；目标商品锁死，非目标单品按当前风格参考图的廓形和配色提示词生成。" : "模特：使用当前指定模特；目标商品锁死，非目标单品按当前风格参考图的廓形和配色提示词生成。", TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = .75 });
      var go = await ProductDialog("确认生成搭配图", summary, $"确认生成 · {total}分").ShowAsync();
      // Only the Secondary result, the button labelled with the cost, counts as confirmation.
      if (go != ContentDialogResult.Secondary) return (false, clientSources);
      CheckIdentity();
      // The garment is compared again after the dialog closes, because it may have changed while
      // the dialog was open.
      return (_garment == garment, clientSources);
   }
   /// <summary>
   /// This is the multi-style version of ConfirmBoardAsync. Cost comes from the caller's total, not
   /// from count. For example, 3 styles at 2 images each gives total 6, so cost is 300 points. No
   /// sources are passed to ClientBoardSourcesAsync here.
   /// </summary>
   private async Task<(bool Confirmed, (string[], string[])? ClientSources)> ConfirmStylesAsync(string garment, string[] selected, int count, int total, AIVideoStudio.Core.Services.CloudGarmentClient.BoardModelReference? model)
   {
      (string[], string[])? clientSources = await ClientBoardSourcesAsync(null);
      CheckIdentity();
      int cost = total * 50;
      if (!await EnsureBoardBalanceAsync(cost, _lifetime.Token)) return (false, clientSources);
      CheckIdentity();
      if (_garment != garment) return (false, clientSources);
      var summary = new StackPanel { Spacing = 10 };
      summary.Children.Add(new TextBlock { Text = $"直接按当前风格生成：已选 {selected.Length} 个风格，每个风格 {count} 张，共 {total} 张。每张 50 分，共 {cost} 分。", TextWrapping = TextWrapping.Wrap });
      summary.Children.Add(new TextBlock { Text = model == null ? "模特：自动生成；目标商品锁死，非目标单品按当前风格参考图的廓形和配色提示词生成。" : "模特：使用当前指定模特；目标商品锁死，非目标单品按当前风格参考图的廓形和配色提示词生成。", TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = .75 });
      var go = await ProductDialog("确认生成搭配图", summary, $"确认生成 · {cost}分").ShowAsync();
      if (go != ContentDialogResult.Secondary) return (false, clientSources);
      CheckIdentity();
      return (_garment == garment, clientSources);
   }

   /// <summary>
   /// Opens a live status dialog for this garment's visible requests, refreshing the text every 2
   /// seconds until the dialog closes.
   /// </summary>
   private void ShowProgressDialog()
   {
      var dialog = ProductDialog("生图进度", new StackPanel().Tap(p => p.Children.Add(new TextBlock { Text = "正在读取任务状态…", TextWrapping = TextWrapping.Wrap })), null);
      // The close button is removed. The secondary button is then controlled by refresh, which
      // enables it only when GarmentGenerationProgress.CanQuery allows a query.
      dialog!.CloseButtonText = null;
      dialog.IsSecondaryButtonEnabled = false;
      var text = (TextBlock)((StackPanel)dialog.Content).Children[0];
      void refresh()
      {
         var rows = VisibleGenerationRequests().Where(x => x.Garment == _garment).ToArray();
         if (dialog is not null) dialog.IsSecondaryButtonEnabled = GarmentGenerationProgress.CanQuery(_busy, _polling, _activeSubmissions, rows.Length);
         text.Text = rows.Length == 0 ? "当前任务已结束，正在刷新商品内容。" : string.Join("\n\n", rows.Select(x =>
         {
            // Looks for the STYLE record whose id matches the request's style. This supplies the
            // style name used as a fallback title.
            var style = _records.FirstOrDefault(r => Text(r, "kind") == "STYLE" && Id(r) == x.Style);
            // The title depends on the request kind. When no matching style record is found, the
            // generic outfit-image label is used.
            var title = x.Kind == "MATERIAL_REUSE" ? "素材生成图片" : x.Kind == "ANALYSIS" ? "风格分析" : x.Kind == "DIRECTOR_LOOK" ? $"方案 Look {x.LookIndex} 生图" : x.Kind == "VIDEO" ? $"搭配视频 · {x.Seconds}s" : style.ValueKind == JsonValueKind.Object ? Text(Payload(style), "name") : "搭配图";
            var status = TaskStatus(x);
            return title + "：" + status + (string.IsNullOrEmpty(x.Error) ? "" : "\n说明：" + GarmentGenerationProgress.ErrorDetail(x.Error));
         }));
      }
      refresh();
      var timer = DispatcherQueue.GetForCurrentThread().CreateTimer();
      timer.Interval = TimeSpan.FromSeconds(2);
      // Stopping the timer on Closed ends the refreshes once the dialog is dismissed.
      dialog.Closed += (_, _) => timer.Stop();
      void tick(Microsoft.UI.Dispatching.DispatcherQueueTimer t, object e)
      {
         refresh();
      }
      timer.Tick += tick;
      timer.Start();
      ShowDialog(dialog);
   }

   /// <summary>
   /// Replaces a failed request with a copy that has a new key and cleared operation, state, error
   /// and pause flags. The retry is ignored unless the original is still in _pending with state
   /// FAILED.
   /// </summary>
   private async Task RetryRequestAsync(PendingRequest request)
   {
      var retry = request with { Key = Guid.NewGuid().ToString(), Operation = null, State = null, Error = null, PollingPaused = false, Hidden = false };
      int index = _pending.FindIndex(x => x.Key == request.Key);
      if (index < 0 || _pending[index].State != "FAILED") return;
      // The failed original is hidden, not removed, and the retry is appended. Both changes are
      // saved before submission.
      _pending[index] = _pending[index] with { Hidden = true };
      _pending.Add(retry);
      SavePending();
      // VIDEO requests go through the batch submit path as a one-element array. All other kinds
      // use SubmitAsync.
      await RunSubmissionAsync(() => request.Kind == "VIDEO" ? SubmitBoardBatchAsync(new[] { retry }) : SubmitAsync(retry));
   }

   /// <summary>
   /// Rebuilds the picker with products in the other-product scope, excluding the current garment
   /// and archived items. An empty group id or empty query matches everything, and the name search
   /// ignores case.
   /// </summary>
   private void FillOtherProducts(ListView list, ContentDialog dialog, TextBox search, ComboBox group, TextBlock empty, Action<JsonElement, Image, TextBlock, ListViewItem> loadEntry)
   {
      list.Items.Clear();
      // Clearing the list drops any selection, so confirmation stays disabled until a new item is
      // picked.
      dialog.IsSecondaryButtonEnabled = false;
      var query = search.Text.Trim();
      var groupId = (group.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
      foreach (var product in _products.Where(p => Text(p, "garment_id") != _garment && !IsArchived(p) && Scope(p) == CatalogOtherRole
         && (groupId.Length == 0 || Text(p, "group_id") == groupId)
         && (query.Length == 0 || Text(p, "name").Contains(query, StringComparison.OrdinalIgnoreCase))))
      {
         var row = new Grid { ColumnSpacing = 12 };
         row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });
         row.ColumnDefinitions.Add(new ColumnDefinition());
         var image = new Image { Width = 64, Height = 72, Stretch = Stretch.Uniform };
         row.Children.Add(image);
         var info = new StackPanel { Spacing = 4 };
         info.Children.Add(new TextBlock { Text = Text(product, "name"), FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
         info.Children.Add(new TextBlock { Text = ProductGroupName(product) + " · " + ScopeLabel(Scope(product)), FontSize = 12 });
         var available = new TextBlock { Text = "读取资料…", FontSize = 12 };
         info.Children.Add(available);
         Grid.SetColumn(info, 1);
         row.Children.Add(info);
         // Each entry starts disabled. loadEntry runs when the item loads, to fill in its image
         // and availability text.
         var entry = new ListViewItem { Tag = product, Content = row, HorizontalContentAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(8), IsEnabled = false };
         list.Items.Add(entry);
         entry.Loaded += (_, _) => loadEntry(product, image, available, entry);
      }
      // The empty placeholder is shown only when no product passed the filters.
      empty.Visibility = list.Items.Count != 0 ? Visibility.Collapsed : Visibility.Visible;
   }

   private void HookOtherProductPicker(ListView list, ContentDialog dialog, TextBox search, ComboBox group, TextBlock empty, Action<JsonElement, Image, TextBlock, ListViewItem> loadEntry)
   {
      void refill() => FillOtherProducts(list, dialog, search, group, empty, loadEntry);
      search.TextChanged += (_, _) => refill();
      group.SelectionChanged += (_, _) => refill();
      // Confirmation requires the selected entry to be enabled, so entries that are still disabled
      // cannot be chosen.
      list.SelectionChanged += (_, _) => dialog.IsSecondaryButtonEnabled = list.SelectedItem is ListViewItem item && item.IsEnabled;
   }
}
