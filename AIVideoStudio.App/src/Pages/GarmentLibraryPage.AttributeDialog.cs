/*
 * Helpers for the basic attributes dialog. ApplyReport clears the report panel and refills it with
 * material, size-table and evidence lines. It then either shows the warnings alone or also copies
 * the report's attributes into the form controls. FinishSave runs after a successful save: it
 * clears the notice, reloads the attributes from the saved detail, and shows a confirmation
 * message.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

// Pieces of the basic attributes dialog (GarmentLibraryPage.BasicAttributes.cs).
public sealed partial class GarmentLibraryPage
{
    private static Button Action(string text, Symbol? symbol = null)
    {
        // Without a symbol the button holds plain text; with one, the icon and label sit side by
        // side.
        if (symbol is not { } icon) return new Button { Content = text };
        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        content.Children.Add(new SymbolIcon(icon)); content.Children.Add(new TextBlock { Text = text });
        return new Button { Content = content };
    }

    private static Button IconButton(Symbol symbol, string tip)
    {
        var button = new Button { Content = new SymbolIcon(symbol), VerticalAlignment = VerticalAlignment.Center };
        // The button shows only an icon, so the tooltip carries its text.
        ToolTipService.SetToolTip(button, tip);
        return button;
    }

    // A property of a report or attributes object, boxed for an anonymous request body; null when absent.
    private static object? Element(JsonElement? source, string name) =>
        source is { ValueKind: JsonValueKind.Object } value && value.TryGetProperty(name, out var found) && found.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined) ? found.Clone() : null;

    // Shows a recognition report; a fresh draft (the apply button on screen) also fills the form with its attributes.
    private void ApplyReport(JsonElement? draft, TextBox category, ComboBox fit, ComboBox length, TextBox features, TextBox summary,
        List<(TextBox Name, HashSet<string> SourceIds)> colorFields, StackPanel reportPanel, Button apply, TextBlock notice, ScrollViewer formScroll, HorizontalAlignment _)
    {
        // A null draft becomes a default JsonElement whose ValueKind is Undefined, so the readers
        // below take one value type either way.
        var report = draft ?? default;
        void Line(string text) => reportPanel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, FontSize = 13 });
        string Source(JsonElement id) => originalLabel(id.GetString());
        // Uses the first non-empty payload name of a record with that id, then the id itself, then
        // "". For example, an unknown id "a1" is shown as "a1".
        string originalLabel(string? id) => _records.Where(r => Text(r, "id") == id).Select(r => Text(Payload(r), "name")).FirstOrDefault(n => n.Length > 0) ?? id ?? "";
        // Clearing first keeps a second apply from duplicating the lines.
        reportPanel.Children.Clear();
        foreach (var material in AttributeArray(report, "materials"))
            Line(originalLabel(Text(material, "source_id")) + "：" + string.Join("、", AttributeArray(material, "types").Select(x => x.GetString())) + "\n" + Text(material, "description"));
        foreach (var row in AttributeArray(report, "size_table"))
        {
            var item = AttributeObject(row, "measurements");
            // Measurements print with up to three decimals, so 72.50 shows as "72.5cm"; a row
            // without a measurements object shows only its size.
            Line("尺码 " + Text(row, "size") + "：" + (item.ValueKind == JsonValueKind.Object ? string.Join("；", item.EnumerateObject().Select(p => $"{p.Name} {p.Value.GetDecimal():0.###}cm")) : ""));
        }
        foreach (var evidence in AttributeArray(report, "evidence"))
            Line(AttributeFieldLabel(Text(evidence, "field")) + " · " + string.Join("、", AttributeArray(evidence, "source_ids").Select(Source)) + "：" + Text(evidence, "reason") + "（" + AttributeConfidence(Text(evidence, "confidence")) + "）");
        Line("识别依据对应当时的资料；人工修改后的属性以保存内容为准。");
        var warnings = string.Join("\n", AttributeArray(report, "warnings").Select(x => x.GetString()));
        // With the apply button hidden, the report is only displayed, and the notice holds just
        // the warnings; the form is left unchanged.
        if (apply.Visibility != Visibility.Visible) { notice.Text = warnings; return; }
        var attributes = AttributeObject(report, "attributes");
        category.Text = Text(attributes, "category");
        var colors = AttributeArray(attributes, "colors").ToArray();
        // Only as many colors as there are fields are filled. With 3 colors and 2 fields the third
        // color is dropped; extra fields keep their earlier text.
        for (var i = 0; i < Math.Min(colors.Length, colorFields.Count); i++)
        {
            colorFields[i].Name.Text = Text(colors[i], "name"); colorFields[i].SourceIds.Clear();
            // Empty ids are skipped, and the set drops repeats.
            foreach (var id in AttributeArray(colors[i], "source_ids")) if (id.GetString() is { Length: > 0 } value) colorFields[i].SourceIds.Add(value);
        }
        // An empty fit or length selects the "未填写" entry instead of leaving the old choice.
        fit.SelectedItem = Text(attributes, "fit") is { Length: > 0 } fitValue ? fitValue : "未填写";
        length.SelectedItem = Text(attributes, "length") is { Length: > 0 } lengthValue ? lengthValue : "未填写";
        features.Text = Text(attributes, "features"); summary.Text = Text(attributes, "summary");
        notice.Text = (warnings.Length > 0 ? warnings + "\n" : "") + "已填入识别草稿，可以继续修改；点击保存才更新商品。";
        // Scrolls the form back to the top and leaves the horizontal offset and zoom as they are.
        formScroll.ChangeView(null, 0, null);
    }

    /// <summary>
    /// A null element reads as "" for any field.
    /// </summary>
    private static string Text(JsonElement? element, string field) => element is { } value ? Text(value, field) : "";

    private void FinishSave(JsonElement detail, TextBlock notice)
    {
        CheckIdentity();
        notice.Text = "";
        // Reloads the form from the saved detail, so what is shown matches what was stored.
        SetBasicAttributes(detail);
        Message("商品属性已保存。", InfoBarSeverity.Informational);
    }
}
