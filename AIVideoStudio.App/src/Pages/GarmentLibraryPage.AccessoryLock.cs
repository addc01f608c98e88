/*
 * Shows a dialog where the user locks up to 8 saved accessory items and returns their ids, or null
 * if the dialog is cancelled. Saved accessories come from the cloud style library client, and each
 * distinct item gets one checkbox row whose thumbnail loads when the row loads. The row handlers
 * share the chosen set, the closed flag and a linked cancellation source. The finally block
 * cancels any thumbnail loads still pending once the dialog returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    private async Task<string[]?> ChooseGarmentAccessoriesAsync(Guid projectId)
    {
        // The base URL is taken from the environment variable first, then from settings, then from
        // a built-in default. A blank string counts as missing at each step.
        var styleClient = new CloudStyleLibraryClient(Services.HttpClient,
            Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") is { } u && !string.IsNullOrWhiteSpace(u) ? u : Services.Settings.CloudBaseUrl is { } su && !string.IsNullOrWhiteSpace(su) ? su : "https://cloud.example:18444/cloud", Services.Settings.CloudAccountToken ?? "",
            Path.Combine(AppPaths.RootDirectory,"style-library-cache"));
        // Dropping duplicate ItemIds gives each id a single checkbox, so the category check sees
        // it only once.
        var items = (await styleClient.AccessoriesAsync(_lifetime.Token)).Where(x=>x.Saved).DistinctBy(x=>x.ItemId).ToArray();
        CheckIdentity();
        var chosen = new HashSet<string>(StringComparer.Ordinal);
        var summary = new TextBlock { Text = "可跳过搭配品，或锁定最多 8 件；锁定后会按实际裁剪图保留外观。", TextWrapping = TextWrapping.Wrap };
        // Because this source is linked to the page lifetime, thumbnail loads stop when the page
        // ends or when the dialog closes.
        var list = new ListView { Height = 300, SelectionMode = ListViewSelectionMode.None }; using CancellationTokenSource previews=CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        bool closed = false;
        try { var previewToken = previews.Token;
        var stack = new StackPanel { Width = 480, Spacing = 10 };
        stack.Children.Add(summary);
        if (items.Length == 0) stack.Children.Add(new TextBlock { Text = "当前没有已保存的搭配品，可直接规划。", TextWrapping = TextWrapping.Wrap });
        else
        {
            foreach (var item in items)
            {
                var picture = new Image { Width = 48, Height = 48, Stretch = Stretch.Uniform };
                var text = new TextBlock { Text = $"{item.Name} · {item.Category} · {item.SourceStyleName}", TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
                var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
                row.Children.Add(picture); row.Children.Add(text);
                var box = new CheckBox { Content = row, Tag = item.ItemId, MinHeight = 56 };
                // The requested flag makes each row fetch its thumbnail at most once, even if
                // Loaded fires again.
                bool requested = false;
                box.Loaded += async (_, _) => {
                    if (closed||requested||string.IsNullOrWhiteSpace(item.ThumbnailUrl))return;requested=true;
                    // A thumbnail that arrives after the dialog has closed is dropped before it
                    // touches the image.
                    try { var thumb=await styleClient.ThumbnailAsync(item,previewToken);if (closed||previewToken.IsCancellationRequested)return;var path=new GarmentStorage().FileForUri(thumb);picture.Source=new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(path)); }
                    catch (OperationCanceledException) { } catch (Exception ex) { Services.Logger.Write("搭配品预览暂不可用：" + ex.Message); }
                };
                box.Checked += (_, _) => {
                    // Resetting IsChecked raises Unchecked, whose Remove does nothing because the
                    // id was never added. That handler then rewrites the summary with the
                    // unchanged count.
                    if (chosen.Count >= 8) { box.IsChecked = false; ShowMessage("搭配品最多 8 件", "同一件服饰最多保留 8 个搭配品。"); return; }
                    // Every category but accessories takes one locked item.
                    if (item.Category != "ACCESSORY" && items.Any(other => chosen.Contains(other.ItemId) && other.Category == item.Category))
                    { box.IsChecked = false; summary.Text = "同类上衣、下装、鞋或包只能锁定一件。"; return; }
                    // With one top already locked, checking a second top is refused, while a
                    // second ACCESSORY item still gets here.
                    chosen.Add(item.ItemId);
                    summary.Text = $"已锁定 {chosen.Count} 件，生成时会使用其实际裁剪图。";
                };
                box.Unchecked += (_, _) => { chosen.Remove(item.ItemId); summary.Text = $"已锁定 {chosen.Count} 件搭配品。"; };
                list.Items.Add(box);
            }
            stack.Children.Add(list);
        }
        var dialog = new ContentDialog { Title = "锁定真实搭配品", Content = stack, CloseButtonText = "取消", PrimaryButtonText = "继续", DefaultButton = ContentDialogButton.None, XamlRoot = XamlRoot };
        // Continue with nothing checked returns an empty array, not null, so callers can tell
        // skipping from cancelling.
        return await dialog.ShowAsync() == ContentDialogResult.Primary ? chosen.ToArray() : null;
        } finally { closed=true; previews.Cancel(); }
    }
}
