using System.Text.Json;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Deleting a product group. Products keep everything; a product without a product address
/// (preview_url or model_asset_name) could no longer be told apart once ungrouped, so those can be
/// gathered into a group of their own first, and the others are moved to the default group.
/// Each step returns false when the flow stops.
/// </summary>
public sealed class GarmentDeleteGroupFlow(
    CloudGarmentClient client,
    Action checkIdentity,
    Action<List<JsonElement>> setGroups,
    Action resetDisplayLimit,
    Action<string, InfoBarSeverity> message,
    Func<string, string, string, Task<bool>> confirm,
    Func<bool, Task> waitForDeploy,
    Func<Task> loadGroups,
    CancellationToken ct)
{
    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined)
            ? field.ToString() : "";

    private static bool HasAddress(JsonElement product) => Text(product, "preview_url").Length > 0 || Text(product, "model_asset_name").Length > 0;

    private async Task<List<JsonElement>> ProductsAsync(string group)
    {
        var products = await client.ListPagesAsync("garments?group_id=" + Uri.EscapeDataString(group), 100, null, ct);
        checkIdentity();
        return products.Where(p => Text(p, "group_id") == group).ToList();
    }

    private async Task<JsonElement> GroupAsync(string group)
    {
        var groups = await client.ListAsync("garment-groups", ct);
        checkIdentity();
        setGroups(groups);
        return groups.FirstOrDefault(g => Text(g, "group_id") == group);
    }

    private async Task MoveAsync(IEnumerable<JsonElement> products, string target)
    {
        foreach (var product in products)
        {
            await client.UpdateAsync("garments", Text(product, "garment_id"), new Dictionary<string, string> { ["group_id"] = target }, ct);
            checkIdentity();
        }
    }

    /// <summary>Gathers the group's products without an address into a new group, to add their addresses there.</summary>
    public async Task<bool> GuideAsync(string group)
    {
        var missing = (await ProductsAsync(group)).Where(p => !HasAddress(p)).ToList();
        if (missing.Count == 0) return true;
        var name = Text(await GroupAsync(group), "name");
        if (!await confirm("先替我分组", $"将 {missing.Count} 个没有网址的商品移到新分组「{name} · 待补网址」，之后可在那里补充网址。", "移动并继续")) return false;
        var created = await client.CreateGroupAsync(name + " · 待补网址", ct);
        checkIdentity();
        await MoveAsync(missing, Text(created, "group_id"));
        await GroupAsync(group);
        message($"已把 {missing.Count} 个没有网址的商品移到「{Text(created, "name")}」。", InfoBarSeverity.Informational);
        return true;
    }

    /// <summary>Moves the group's products that have an address to the default group; false (nothing moved) when the user chose not to.</summary>
    public async Task<bool> MoveUrlsAsync(string group, bool move)
    {
        if (!move) return false;
        var groups = await client.ListAsync("garment-groups", ct);
        checkIdentity();
        var fallback = groups.FirstOrDefault(g => Text(g, "system_default") is "true" or "True" or "1");
        if (fallback.ValueKind != JsonValueKind.Object || Text(fallback, "group_id") == group)
        {
            message("没有可接收商品的默认分组，分组未删除。", InfoBarSeverity.Warning);
            return false;
        }
        await MoveAsync((await ProductsAsync(group)).Where(HasAddress), Text(fallback, "group_id"));
        await waitForDeploy(false);
        checkIdentity();
        return true;
    }

    /// <summary>Deletes the group once confirmed and reloads the groups.</summary>
    public async Task<bool> DeleteAsync(string group)
    {
        var current = await GroupAsync(group);
        if (current.ValueKind != JsonValueKind.Object) return false;
        if (!await confirm("删除分组？", $"删除分组“{Text(current, "name")}”。商品、图片和生成记录保留。", "删除分组")) return false;
        await client.DeleteGroupAsync(group, ct);
        checkIdentity();
        await waitForDeploy(true);
        await loadGroups();
        resetDisplayLimit();
        message("分组已删除。", InfoBarSeverity.Success);
        return true;
    }
}
