/*
 * Gates dialogs so only one shows at a time and none while the model is busy, applying dark
 * styling and turning failures into feedback.
 */
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Windows.System;
using System.Text.Json;
using SkiaSharp;

namespace AIVideoStudio.App.Pages;

public sealed partial class SubaccountsPage : Page
{
    private async Task<ContentDialogResult> ShowDialogAsync(ContentDialog dialog)
    {
        // A refused request returns None, the same result as a dismissed dialog.
        if (_dialogOpen || _model.Busy)
            return ContentDialogResult.None;
        _dialogOpen = true;
        try
        {
            dialog.XamlRoot = XamlRoot;
            dialog.RequestedTheme = ElementTheme.Dark;
            dialog.Resources["TextControlBorderBrushFocused"] = Brush("#9C82FF");
            dialog.Resources["AccentFillColorDefaultBrush"] = Brush("#9C82FF");
            dialog.PrimaryButtonStyle = (Style)Resources["Primary"];
            dialog.Background = Brush("#242830");
            return await dialog.ShowAsync();
        }
        catch (Exception ex)
        {
            // Failures are shown to the user rather than rethrown, and the caller sees None.
            ShowFeedback(ex.Message);
            return ContentDialogResult.None;
        }
        finally
        {
            // Reset in finally so an exception cannot leave the gate shut and block every later
            // dialog.
            _dialogOpen = false;
        }
    }
}
