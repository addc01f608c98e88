/*
 * Fades an element in while its render offset moves up from 8 pixels to 0, both over 180 ms with
 * the same ease-out curve.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace AIVideoStudio.App.Platform;

/// <summary>Entrance animations for content that appears in place.</summary>
public static class Expand
{
    private static readonly Duration Length = new(TimeSpan.FromMilliseconds(180));

    /// <summary>Fades the element in while it slides up a few pixels into its place.</summary>
    public static void FadeAndSlide(UIElement element)
    {
        // An existing TranslateTransform is reused; any other kind of render transform on the
        // element is replaced by a new one.
        var shift = element.RenderTransform as TranslateTransform ?? new TranslateTransform();
        element.RenderTransform = shift;
        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        var fade = new DoubleAnimation { From = 0, To = 1, Duration = Length, EasingFunction = ease };
        var slide = new DoubleAnimation { From = 8, To = 0, Duration = Length, EasingFunction = ease };
        Storyboard.SetTarget(fade, element);
        Storyboard.SetTargetProperty(fade, "Opacity");
        // The slide targets the transform rather than the element, so its property path is the
        // transform's own Y.
        Storyboard.SetTarget(slide, shift);
        Storyboard.SetTargetProperty(slide, "Y");
        var storyboard = new Storyboard();
        storyboard.Children.Add(fade);
        storyboard.Children.Add(slide);
        storyboard.Begin();
    }
}
