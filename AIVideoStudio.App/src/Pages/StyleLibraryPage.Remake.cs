/*
 * Re-running one outfit is a chain of awaited steps under the page-wide `_dialogOpen` flag: the
 * garment's group seeds the recipe dialog, the free preview is cut down to this garment, and the
 * rows the operator ticks start the batch. `CheckSession` is called again after every await,
 * before the next step uses the page.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    // Makes one generated outfit again: the recipe settings for its product's group, a free
    // preview of that product's colours whose cost the operator confirms, then the client batch.
    // The old picture stays; the new one joins it once made.
    async Task RemakeGeneratedOutfit(StyleLibraryStyle style, StyleGeneratedOutfit item)
    {
        // This return comes before the try, so the finally never clears a `_dialogOpen` flag that
        // this call did not set.
        if (_dialogOpen || _busy || _client is not { } client)
        { Status.Text = "当前页面仍在加载或已有操作进行中，请稍后再试。"; return; }
        // The flag is set before the first await, so a second click during any await is refused by
        // the guard above.
        _dialogOpen = true;
        var ct = _lifetime.Token;
        try
        {
            CheckSession();
            var garments = new CloudGarmentClient(Services.HttpClient, BaseUrl, Services.Settings.CloudAccountToken ?? "");
            var group = BatchText(await garments.GetGarmentAsync(item.GarmentId), "group_id");
            CheckSession();
            if (await ConfigureRecipeSettingsAsync(style, default, ct, group) is not { } request)
            { Status.Text = "已取消重新搭配。"; return; }
            CheckSession();
            Status.Text = "正在免费预检商品颜色和费用…";
            var preview = await client.PreviewBatchWithPersonAsync(style.StyleId, request.GroupId, "REGENERATE",
                request.Gender, request.ModelReference, ct);
            CheckSession();
            // Keeps every preview field but narrows "items" to this garment's rows; a preview of
            // three products with one match keeps one row.
            var scoped = JsonNode.Parse(preview.GetRawText())!.AsObject();
            scoped["items"] = new JsonArray([.. preview.GetProperty("items").EnumerateArray()
                .Where(row => BatchText(row, "garment_id") == item.GarmentId).Select(row => JsonNode.Parse(row.GetRawText()))]);
            preview = JsonSerializer.SerializeToElement(scoped);
            HashSet<string> selected = new(StringComparer.Ordinal);
            // Only the confirm (secondary) button with at least one ticked row goes on; closing or
            // confirming an empty selection cancels.
            if (await BatchSelectionDialog(preview, selected, true).ShowAsync() != ContentDialogResult.Secondary || selected.Count == 0)
            { Status.Text = "已取消重新搭配，未提交生成。"; return; }
            CheckSession();
            StartClientBoardBatch(style, preview, selected, request.Gender, null);
            Status.Text = $"已开始重新搭配「{item.GarmentName}」，任务会出现在任务历史。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "重新搭配失败：" + ex.Message; }
        finally { _dialogOpen = false; }
    }
}
