using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>The import dialog's batch settings row (scope, supplier, recognition, staging, category,
    /// file names). Not the image batch editor, which is <see cref="ImportBatchControls"/>.</summary>
    sealed class ImportSettingsControls
    {
        public required ComboBox Scope { get; init; }
        public required ComboBox Supplier { get; init; }
        public required ComboBox FileSkill { get; init; }
        public required ComboBox Vision { get; init; }
        public required ComboBox Staging { get; init; }
        public required ComboBox Category { get; init; }
        public required CheckBox Filenames { get; init; }
    }
}
