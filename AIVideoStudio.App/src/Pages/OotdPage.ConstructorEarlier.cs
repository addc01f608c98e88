/*
 * Sets up the page when it is built: the two buttons open their flyouts on click, and on load the
 * prompt box gets a wheel handler and any stored image path is applied.
 */
using static AIVideoStudio.App.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class OotdPage : Page, INotifyPropertyChanged
{
    public OotdPage()
    {
        InitializeComponent();
        PreRenderButton.Click += (s, e) => PreRenderButton.Flyout.ShowAt(PreRenderButton);
        VideoButton.Click += (s, e) => VideoButton.Flyout.ShowAt(VideoButton);
        this.Loaded += (_, _) =>
        {
            // Passing true also delivers wheel events that the text box has already marked
            // handled.
            PromptBox.AddHandler(
                UIElement.PointerWheelChangedEvent,
                new PointerEventHandler(PromptBox_PointerWheel),
                true
            );
            
            if (!string.IsNullOrEmpty(_pendingBaseImagePath))
            {
                // The path is cleared before the call so a later Loaded event does not apply the
                // same image again.
                var path = _pendingBaseImagePath;
                _pendingBaseImagePath = null;
                SetReferenceImageAsync(path);
            }
        };
    }
}
