using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// 创作台：视频卡片舞台的交互面。状态/操作绑定 ProductVideoViewModel。
/// </summary>
public sealed partial class ComposerPage : Page,
    global::Microsoft.UI.Xaml.Markup.IComponentConnector
{
}
