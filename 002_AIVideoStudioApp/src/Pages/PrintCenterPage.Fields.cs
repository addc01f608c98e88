using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The blanks screen's controls that the list handlers in .5.cs read (Blanks() hands its own in).
public sealed partial class PrintCenterPage
{
    StackPanel details = new(); GridView cards = new(); TextBox search = new(); CheckBox archived = new(); ComboBox category = new(); double cardWidth = 210;
}
