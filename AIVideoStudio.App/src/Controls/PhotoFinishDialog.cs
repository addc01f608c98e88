using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Controls;

/// <summary>
/// The photo-finish setting: whether generated photos also get the finishing pass. The choice is
/// saved to the settings; photo tasks snapshot it when they are submitted.
/// </summary>
public static class PhotoFinishDialog
{
    public static async Task ShowAsync(XamlRoot root)
    {
        var enabled = new ToggleSwitch
        {
            Header = "生成后自动后期",
            OnContent = "开",
            OffContent = "关",
            IsOn = Settings.PhotoFinish is { Enabled: true }
        };
        var panel = new StackPanel { Spacing = 10, MinWidth = 360 };
        panel.Children.Add(enabled);
        panel.Children.Add(new TextBlock
        {
            Text = "开启后，每张生成的照片再做一次成片后期，每张 0.05 元，提交前计入费用；原图和后期图分别保存。",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Opacity = 0.8
        });
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = "成片设置",
            Content = panel,
            PrimaryButtonText = "保存",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
        // The change goes to a copy that is then saved, so running tasks keep the settings they started with.
        var settings = CloneCurrentSettings();
        (settings.PhotoFinish ??= new()).Enabled = enabled.IsOn;
        SaveSettings(settings);
    }
}
