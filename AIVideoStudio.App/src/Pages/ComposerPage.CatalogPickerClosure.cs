using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The catalog picker's shared helpers; its state is .ReferencePreparation.cs's CatalogDialogSession and CatalogPickerState.
public sealed partial class ComposerPage
{
    private static string CatalogText(JsonElement element, string name) => WorkflowText(element, name);

    private static JsonElement CatalogPayload(JsonElement record) => WorkflowField(record, "payload");
}
