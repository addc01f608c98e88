using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The description steps of a style: extracting its summary in the background, the generated
// outfits shown beside it, and the accessory policies of its generation profile.
public sealed partial class StyleLibraryPage : Page
{
    readonly string _toolDescription = "提取风格描述";
    readonly string _toolPendingHint = "任务可能已在后台提交，请稍后在任务中心查看，不要重复提交。";

    // The analysis depth a new paid analysis is asked at; the description step sets the depth chosen.
    int newAnalysisDepth = 5;

    static string OutfitKey(StyleGeneratedOutfit outfit) => outfit.GarmentId + "/" + outfit.AssetId;

    // A field of the generated outfit by its name in the service's record; "" when it has none.
    static string GeneratedText(StyleGeneratedOutfit outfit, string key) => BatchText(JsonSerializer.SerializeToElement(outfit), key);

    void ShowProcessing(string title, string message, string label) => Status.Text = $"{label} · {title}：{message}";

    // Waits for the description job (at most 30 minutes) and shows the saved style; an analysis
    // request then goes on to the paid analysis at the depth chosen.
    async Task WaitSummary(StyleLibraryStyle style, CloudStyleJob job, bool analysis, int depth)
    {
        var client = _client ?? throw new InvalidOperationException("风格库尚未加载。");
        await client.WaitStyleJobAsync(job.JobId, _lifetime.Token, timeout: TimeSpan.FromMinutes(30));
        CheckSession();
        var updated = await client.GetAsync(style.StyleId, _lifetime.Token);
        CheckSession();
        if (_selected?.StyleId == updated.StyleId) _selected = updated;
        UpdateStyle(updated);
        Status.Text = "风格描述已更新。";
        if (!analysis) return;
        newAnalysisDepth = depth;
        await ExtractAsync(updated, true);
    }

    static class AccessoryDescriptionMode
    {
        public const string AiAnalysis = "AI_ANALYSIS", UserProvided = "USER_PROVIDED";
    }

    // Rows of the profile's "accessory_policies", as StyleGenerationPolicy reads them.
    static class AccessoryPolicy
    {
        public static JsonObject Save(StyleLibraryItem item, string description, string scene, string mode, int depth) => new()
        {
            ["item_id"] = item.ItemId, ["name"] = item.Name, ["category"] = item.Category,
            ["description"] = description.Trim(), ["scene"] = scene.Trim(), ["description_mode"] = mode, ["description_depth"] = depth
        };

        public static JsonObject Create(string name, string? category, string description, string scene, string mode, double weight) => new()
        {
            ["item_id"] = Guid.NewGuid().ToString("N"), ["name"] = name.Trim(), ["category"] = category ?? "",
            ["description"] = description.Trim(), ["scene"] = scene.Trim(), ["description_mode"] = mode,
            ["importance_weight"] = Math.Clamp(weight, 0, 1)
        };
    }

    // Puts the row into the style's profile, over the row of the same item if there is one.
    async Task UpsertPolicyAsync(string styleId, JsonObject row, string name)
    {
        try
        {
            var client = _client ?? throw new InvalidOperationException("风格库尚未加载。");
            var style = await client.GetAsync(styleId, _lifetime.Token);
            CheckSession();
            var profile = JsonNode.Parse(style.ProfileJson) as JsonObject ?? [];
            if (profile["accessory_policies"] is not JsonArray rows) profile["accessory_policies"] = rows = [];
            var id = (string?)row["item_id"];
            if (rows.OfType<JsonObject>().FirstOrDefault(r => (string?)r["item_id"] == id) is { } existing)
                foreach (var (key, value) in row) existing[key] = value?.DeepClone();
            else rows.Add(row);
            var saved = await client.SaveProfileAsync(styleId, profile.ToJsonString(), _lifetime.Token);
            CheckSession();
            if (_selected?.StyleId == styleId) { _selected = saved; UpdateStyle(saved); }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = $"{name}失败：{ex.Message}"; }
    }
}
