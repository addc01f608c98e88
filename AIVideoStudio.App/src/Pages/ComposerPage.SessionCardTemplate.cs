using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    // Card for a ProductVideoSession: the grid carries the title as its accessible name,
    // followed by the title, badge and subtitle text, all kept in sync with the session.
    private const string SessionCardTemplateXaml =
        "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" +
        "<Grid AutomationProperties.Name=\"{Binding Title, Mode=OneWay}\">" +
        "<Grid.RowDefinitions><RowDefinition Height=\"Auto\" /><RowDefinition Height=\"Auto\" /><RowDefinition Height=\"Auto\" /></Grid.RowDefinitions>" +
        "<TextBlock Text=\"{Binding Title, Mode=OneWay}\" />" +
        "<TextBlock Grid.Row=\"1\" Text=\"{Binding Badge, Mode=OneWay}\" />" +
        "<TextBlock Grid.Row=\"2\" Text=\"{Binding Subtitle, Mode=OneWay}\" />" +
        "</Grid>" +
        "</DataTemplate>";

    /// <summary>
    /// Builds the template at runtime from a string, so binding paths are resolved by reflection on
    /// the DataContext rather than checked at compile time; a misspelled property fails silently
    /// instead of breaking the build.
    /// </summary>
    private static DataTemplate CreateSessionCardTemplate()
    {
        // XamlReader.Load returns object; the cast throws if the root element stops being a
        // DataTemplate.
        return (DataTemplate)XamlReader.Load(SessionCardTemplateXaml);
    }
}
