/*
 * Handles the click that removes a video source accessory by running the view model's remove
 * command and then calling the accessory preview routine.
 */
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using AIVideoStudio.App.Platform;
using Microsoft.UI;
using Microsoft.Web.WebView2.Core;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private void RemoveVideoAccessory_Click(object sender, RoutedEventArgs e)
    {
        // The sender and event args are not passed on, so they have no say in what gets removed.
        ViewModel.RemoveVideoSourceAccessoryCommand.Execute(null);
        // This runs after the command, so it sees the accessories as the command left them.
        PreviewVideoSourceAccessories(false);
    }
}
