using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The blanks screen's details panel that ShowBlank (.BrandSteps.cs) fills (Blanks() hands its own in).
public sealed partial class PrintCenterPage
{
    StackPanel details = new();
}
