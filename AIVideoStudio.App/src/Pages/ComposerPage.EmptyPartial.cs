using System.Net.Http;
using System.Collections.Concurrent;
using System.Web;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Windows.Storage.Pickers;
using AIVideoStudio.App.ViewModels;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
}
