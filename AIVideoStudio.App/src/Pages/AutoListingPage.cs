using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// The page of the shell's "auto-listing" navigation tag (also in the XAML type table). None of its
/// content is in the source, so it is a plain page with nothing on it.
/// </summary>
public sealed class AutoListingPage : Page
{
}
