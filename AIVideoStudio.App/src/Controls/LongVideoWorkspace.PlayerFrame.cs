/*
 * Wraps a media player element in a rounded black frame, 320 pixels high, with a faint white
 * outline.
 */
using System.ComponentModel;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspace : UserControl, INotifyPropertyChanged
{
internal static Microsoft.UI.Xaml.Controls.Border CreatePlayerFrame(global::Microsoft.UI.Xaml.Controls.MediaPlayerElement player)
{
// An alpha of 46 out of 255 makes the white outline about 18% opaque, so it shows as a subtle edge
// against the fully opaque black background.
return new Border
{
    Height = 320,
    CornerRadius = new CornerRadius(8),
    Background = new SolidColorBrush(ColorHelper.FromArgb(255, 0, 0, 0)),
    BorderBrush = new SolidColorBrush(ColorHelper.FromArgb(46, 255, 255, 255)),
    BorderThickness = new Thickness(1),
    Child = player,
};
}
}
