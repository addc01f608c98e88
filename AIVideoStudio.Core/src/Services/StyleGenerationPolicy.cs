using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>What a style's profile says about generating with it: the accessories it leans on and how much.</summary>
public sealed record StyleGenerationPolicy(IReadOnlyList<StyleGenerationPolicy.AccessoryPolicy> AccessoryPolicies)
{
    /// <summary>An accessory of the style and its weight in the looks (0–1).</summary>
    public sealed record AccessoryPolicy(string ItemId, string Name, string Category, double ImportanceWeight)
    {
        /// <summary>The accessory as the library item it edits.</summary>
        public static implicit operator StyleLibraryItem(AccessoryPolicy policy) =>
            new() { ItemId = policy.ItemId, Name = policy.Name, Category = policy.Category, StyleId = "" };
    }

    /// <summary>The policy in a profile's "accessory_policies"; rows without a name are left out and weights are held to 0–1.</summary>
    public static StyleGenerationPolicy FromProfile(JsonElement profile)
    {
        static string Text(JsonElement row, string name) =>
            row.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString()!.Trim() : "";
        if (profile.ValueKind != JsonValueKind.Object || !profile.TryGetProperty("accessory_policies", out var rows) ||
            rows.ValueKind != JsonValueKind.Array)
            return new([]);
        return new(rows.EnumerateArray().Where(row => row.ValueKind == JsonValueKind.Object && Text(row, "name").Length > 0)
            .Select(row => new AccessoryPolicy(Text(row, "item_id"), Text(row, "name"), Text(row, "category"),
                row.TryGetProperty("importance_weight", out var weight) && weight.TryGetDouble(out var value) ? Math.Clamp(value, 0, 1) : 0))
            .ToArray());
    }
}
