using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

/// <summary>The building blocks of the composer's code-built workflow dialogs (rows, lines, labels, banners) and their estimates.</summary>
internal static class WorkflowUi
{
    /// <summary>Which part of the app a priced task belongs to.</summary>
    internal enum TaskFamily { Composer }

    // A narration is priced per started thousand characters of its script.
    private const int NarrationCentPerThousandCharacters = 100;

    internal static TextBlock Text(string text, double size, Brush foreground) => new()
    {
        Text = text,
        FontSize = size,
        Foreground = foreground,
        TextWrapping = TextWrapping.Wrap,
    };

    internal static TextBlock Label(string text) => new()
    {
        Text = text,
        FontWeight = FontWeights.SemiBold,
        VerticalAlignment = VerticalAlignment.Center,
    };

    internal static StackPanel Stack(double spacing) => new() { Spacing = spacing };

    internal static StackPanel Row(double spacing = 8) => new() { Orientation = Orientation.Horizontal, Spacing = spacing };

    /// <summary>One line of the dialog: its content, set apart from the next line.</summary>
    internal static Border Line(UIElement content) => new() { Child = content, Padding = new Thickness(0, 2, 0, 2) };

    internal static StackPanel Wrap(FrameworkElement label, FrameworkElement control)
    {
        var row = Row(12);
        row.Children.Add(label);
        row.Children.Add(control);
        return row;
    }

    internal static StackPanel Field(string label, UIElement content)
    {
        var field = Stack(6);
        field.Children.Add(Label(label));
        field.Children.Add(content);
        return field;
    }

    /// <summary>Adds <paramref name="control"/> to the row as the part that takes the room left over.</summary>
    internal static void MakeFlexible(StackPanel row, FrameworkElement control)
    {
        control.MinWidth = 180;
        control.HorizontalAlignment = HorizontalAlignment.Stretch;
        row.Children.Add(control);
    }

    internal static void AlignCenter(StackPanel row)
    {
        foreach (var child in row.Children.OfType<FrameworkElement>())
            child.VerticalAlignment = VerticalAlignment.Center;
    }

    /// <summary>Sets a group of related controls apart from the lines around it.</summary>
    internal static void ApplyEmphasizedSubgroup(Border line)
    {
        line.Padding = new Thickness(12, 8, 12, 8);
        line.CornerRadius = new CornerRadius(6);
        line.Background = (Brush)Application.Current.Resources["CardBackgroundFillColorSecondaryBrush"];
    }

    /// <summary>A panel shown as a notice: tinted and padded.</summary>
    internal static StackPanel Banner(StackPanel panel)
    {
        panel.Padding = new Thickness(12);
        panel.CornerRadius = new CornerRadius(6);
        panel.Background = (Brush)Application.Current.Resources["SystemFillColorCautionBackgroundBrush"];
        return panel;
    }

    /// <summary>The price of synthesizing <paramref name="text"/> as a narration, in cents, and as the quote shown.</summary>
    internal static string EstimateNarration(TaskFamily family, string text, out int cent)
    {
        var thousands = Math.Max(1, (text.Trim().Length + 999) / 1000);
        cent = thousands * NarrationCentPerThousandCharacters;
        return $"配音约 ¥{cent / 100m:0.00}（{text.Trim().Length} 字）";
    }

    /// <summary>A theme brush or other resource of the app, looked up by its key.</summary>
    internal sealed class ThemeResources
    {
        internal Brush Resource(string key) => (Brush)Application.Current.Resources[key];
    }
}
