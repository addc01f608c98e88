using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Controls;

/// <summary>Helpers for the app's glass-styled buttons.</summary>
public static class GlassButton
{
    /// <summary>The caption says what pressing the button will check or do; it shows as the button's tooltip.</summary>
    public static void SetCaption(Button button, string caption)
    {
        ToolTipService.SetToolTip(button, caption);
        AutomationProperties.SetHelpText(button, caption);
    }
}
