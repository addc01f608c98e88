using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.Core.Services;

/// <summary>The colour reference pictures of the attribute dialog: a colour row with its picture button, and the picture list.</summary>
public static class AttributePicture
{
    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined)
            ? field.ToString() : "";

    private static JsonElement Payload(JsonElement record) => record.TryGetProperty("payload", out var payload) ? payload : default;

    private static string Label(JsonElement record) => GarmentMaterialPresentation.Label(GarmentMaterialPresentation.DisplayType(
        Text(Payload(record), "asset_type"), Text(record, "record_id"), Text(Payload(record), "source_view"), Text(Payload(record), "source_material_type")));

    private static IEnumerable<JsonElement> Originals(IEnumerable<JsonElement> records) =>
        records.Where(r => Text(r, "kind") == "ASSET" && Text(r, "deleted") is not ("1" or "True" or "true")
                           && GarmentMaterialPresentation.IsProductMaterial(Text(Payload(r), "asset_type"), Text(Payload(r), "reference_role"))
                           && Text(r, "parent_id").Length == 0);

    /// <summary>
    /// The colour's name box with a button that opens the picture picker for it; the line below
    /// tells how many pictures the colour had and that a new choice is kept until saving.
    /// </summary>
    public static FrameworkElement ReferenceEditor(IReadOnlyList<JsonElement> records, TextBox name, IReadOnlyList<JsonElement> colorReferences,
        Action<FrameworkElement, Action> showPicker, Action? closePicker)
    {
        var saved = colorReferences.FirstOrDefault(c => Text(c, "name") == name.Text);
        var count = saved.ValueKind == JsonValueKind.Object && saved.TryGetProperty("source_ids", out var ids) && ids.ValueKind == JsonValueKind.Array
            ? ids.EnumerateArray().Count(id => records.Any(r => Text(r, "record_id") == id.GetString())) : 0;
        var summary = new TextBlock { FontSize = 12, Opacity = .75, Text = count > 0 ? $"已关联 {count} 张参考图" : "尚未关联参考图" };
        var pick = new Button { Content = "选择参考图" };
        pick.Click += (_, _) => showPicker(name, () => summary.Text = "已选择参考图，保存属性后生效");
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { name, pick } };
        var editor = new StackPanel { Spacing = 4, Children = { row, summary } };
        editor.Unloaded += (_, _) => closePicker?.Invoke();
        return editor;
    }

    /// <summary>Lists the product's original pictures (only those usable as colour evidence when <paramref name="usableOnly"/>) into <paramref name="host"/>.</summary>
    public static void ReferencePicker(IReadOnlyList<JsonElement> records, FrameworkElement owner, Action<JsonElement> select, bool usableOnly, Panel host)
    {
        var candidates = Originals(records).Where(r => !usableOnly || GarmentSourceReview.CanUseAsReference(r)).ToList();
        if (candidates.Count == 0)
        {
            host.Children.Add(new TextBlock { Text = "没有可选的商品图或细节图。", TextWrapping = TextWrapping.Wrap });
            return;
        }
        for (var index = 0; index < candidates.Count; index++)
        {
            var record = candidates[index];
            var button = new Button { Content = $"资料 {index + 1} · {Label(record)}", HorizontalAlignment = HorizontalAlignment.Stretch };
            button.Click += (_, _) => select(record);
            host.Children.Add(button);
        }
    }
}
