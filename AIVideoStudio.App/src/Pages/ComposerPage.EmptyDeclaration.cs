using System.Collections.Concurrent;
using System.Text.Json;
using System.Net.Http.Json;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Converters;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Resources;
using Windows.Graphics;
using Windows.Media.Playback;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
}
