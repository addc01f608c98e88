/*
 * Builds and shows the app's styled modal dialogs (info, success, warning, error, confirmation,
 * danger) and reports which footer button closed them. The public helpers wrap their arguments in
 * a request and call ShowAsync, which moves onto the main window's UI thread if needed.
 * ShowOnUiAsync then drops recent duplicates, logs the request and waits on a one-slot gate, so
 * dialogs appear one after another. ShowCoreAsync builds a ContentDialog with transparent default
 * chrome whose content is a custom sheet: an icon, the text, a collapsible detail section and a
 * footer from BuildFooter. Footer buttons and Escape store the result in a local and hide the
 * dialog, and that stored value is what the caller receives.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;

namespace AIVideoStudio.App.Controls;

/// <summary>
/// The only state is the gate and the duplicate map, both static, so every dialog in the process
/// shares one queue and one duplicate window.
/// </summary>
public static class AppDialogs
{
    /// <summary>
    /// One-slot semaphore held for the whole time a dialog is open, so a second request waits until
    /// the first has been hidden instead of opening alongside it.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);
    /// <summary>
    /// Serializes every read and write of Recent inside IsRecentDuplicate.
    /// </summary>
    private static readonly object RecentLock = new();
    /// <summary>
    /// Maps a kind|title|message key to the UTC time that dialog was last shown. The comparison is
    /// ordinal, so keys that differ only in case count as different.
    /// </summary>
    private static readonly Dictionary<string, DateTimeOffset> Recent = new(StringComparer.Ordinal);

    public static Task ShowInfoAsync(string title, string message, string? detail = null, string? meta = null) =>
        ShowAsync(new AppDialogRequest
        {
            Kind = AppDialogKind.Info,
            Title = title,
            Message = message,
            Detail = detail,
            Meta = meta
        });

    public static Task ShowSuccessAsync(string title, string message, string? detail = null, string? meta = null) =>
        ShowAsync(new AppDialogRequest
        {
            Kind = AppDialogKind.Success,
            Title = title,
            Message = message,
            Detail = detail,
            Meta = meta
        });

    public static Task ShowWarningAsync(string title, string message, string? detail = null, string? meta = null) =>
        ShowAsync(new AppDialogRequest
        {
            Kind = AppDialogKind.Warning,
            Title = title,
            Message = message,
            Detail = detail,
            Meta = meta
        });

    /// <summary>
    /// Only the error helper lets a caller set an automation id; the other helpers fall back to the
    /// shared default id set in ShowCoreAsync.
    /// </summary>
    public static Task ShowErrorAsync(
        string title,
        string message,
        string? detail = null,
        string? meta = null,
        string? automationId = null) =>
        ShowAsync(new AppDialogRequest
        {
            Kind = AppDialogKind.Error,
            Title = title,
            Message = message,
            Detail = detail,
            Meta = meta,
            AutomationId = automationId
        });

    /// <summary>
    /// Returns true only when the primary button closed the dialog. Cancel, Escape, a missing
    /// window or a display failure all give false.
    /// </summary>
    public static async Task<bool> ConfirmAsync(
        string title,
        string message,
        string confirmText = "确定",
        string cancelText = "取消",
        bool danger = false,
        string? detail = null,
        string? meta = null)
    {
        // Deduplicate is turned off so that asking the same question twice in a row is never
        // dropped by the duplicate filter, which would return None and read as a cancel.
        var result = await ShowAsync(new AppDialogRequest
        {
            Kind = danger ? AppDialogKind.Danger : AppDialogKind.Confirmation,
            Title = title,
            Message = message,
            Meta = meta,
            Detail = detail,
            PrimaryText = confirmText,
            CloseText = cancelText,
            PrimaryIsDanger = danger,
            Deduplicate = false
        }).ConfigureAwait(true);
        return result == AppDialogResult.Primary;
    }

    /// <summary>
    /// Entry point for every dialog. A missing window or a failed dispatch does not throw: the
    /// request is logged and the task completes with None.
    /// </summary>
    public static Task<AppDialogResult> ShowAsync(AppDialogRequest request)
    {
        var window = App.Window;
        if (window is null)
        {
            Log(request, "主窗口还没有创建，弹窗未显示");
            return Task.FromResult(AppDialogResult.None);
        }

        // Already on the UI thread, so the dialog is built directly.
        if (window.DispatcherQueue.HasThreadAccess)
        {
            return ShowOnUiAsync(request, window);
        }

        // Off the UI thread, the work is queued to the window's dispatcher and its result is
        // bridged back through this source. Asynchronous continuations stop the caller's await
        // from resuming inline on the UI thread inside SetResult.
        var completion = new TaskCompletionSource<AppDialogResult>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        var enqueued = window.DispatcherQueue.TryEnqueue(async () =>
        {
            try
            {
                completion.SetResult(await ShowOnUiAsync(request, window));
            }
            catch (Exception exception)
            {
                // Forwards anything ShowOnUiAsync lets escape, so the caller's task faults instead
                // of never completing.
                completion.SetException(exception);
            }
        });
        // When the queue refuses the work, the lambda never runs, so the task is completed here
        // with None.
        if (!enqueued)
        {
            Log(request, "回不到 UI 线程，弹窗未显示");
            return Task.FromResult(AppDialogResult.None);
        }

        return completion.Task;
    }

    /// <summary>
    /// Runs on the UI thread. The XamlRoot check and the duplicate filter come before the gate, so
    /// an unshowable or suppressed request returns at once instead of waiting behind an open
    /// dialog.
    /// </summary>
    private static async Task<AppDialogResult> ShowOnUiAsync(AppDialogRequest request, MainWindow window)
    {
        var root = (window.Content as FrameworkElement)?.XamlRoot;
        if (root is null)
        {
            Log(request, "没有 XamlRoot，弹窗未显示");
            return AppDialogResult.None;
        }

        if (request.Deduplicate && IsRecentDuplicate(request))
        {
            return AppDialogResult.None;
        }

        Log(request);

        // ConfigureAwait(true) resumes on the UI thread, which ShowCoreAsync needs in order to
        // create XAML elements.
        await Gate.WaitAsync().ConfigureAwait(true);
        try
        {
            return await ShowCoreAsync(request, root).ConfigureAwait(true);
        }
        catch (Exception exception)
        {
            // Any failure while building or showing is logged and reported as None. The finally
            // block still releases the gate, so the next queued dialog can open.
            Log(request, "弹窗显示失败：" + exception);
            return AppDialogResult.None;
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>
    /// Builds the visual tree in code and awaits the dialog. Returns whatever Finish last recorded,
    /// or None if the dialog closed some other way.
    /// </summary>
    private static async Task<AppDialogResult> ShowCoreAsync(AppDialogRequest request, XamlRoot root)
    {
        var palette = PaletteFor(request.Kind);
        // An explicit PrimaryIsDanger wins; when it is null, the danger styling follows the kind.
        var dangerPrimary = request.PrimaryIsDanger ?? request.Kind == AppDialogKind.Danger;
        var size = root.Size;
        // Width is the root width minus 140, held between 300 and 440: a window 1000 wide gives
        // 440, 500 gives 360 and 400 gives 300.
        var dialogWidth = Math.Clamp(size.Width - 140, 300, 440);
        // The dialog's own background, border and padding are zeroed so that only the custom sheet
        // built below is visible.
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            RequestedTheme = ElementTheme.Dark,
            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(0),
            Padding = new Thickness(0),
            MinWidth = 0,
            MaxWidth = Math.Max(320, size.Width),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        // The automation id falls back to a shared value when the request gives none; the
        // accessible name is the title.
        AutomationProperties.SetAutomationId(dialog, request.AutomationId ?? "AppDialog");
        AutomationProperties.SetName(dialog, request.Title);
        var transparent = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        // Clears the dialog's own surface brushes through its resources so they cannot show around
        // the sheet.
        dialog.Resources["ContentDialogBackground"] = transparent;
        dialog.Resources["ContentDialogTopOverlay"] = transparent;
        dialog.Resources["ContentDialogBorderBrush"] = transparent;

        // Result store shared by the footer buttons and the Escape accelerator. It stays None if
        // the dialog is hidden by any other path.
        AppDialogResult chosen = AppDialogResult.None;
        Button? primaryButton = null;
        // Setting chosen before Hide is what lets the awaited ShowAsync below return the right
        // value.
        void Finish(AppDialogResult result)
        {
            chosen = result;
            dialog.Hide();
        }

        // Two columns (a 4-pixel accent strip and the body) and two rows (scrolling content, then
        // the footer at its natural height). MaxHeight never drops below 300: a height of 420
        // gives 300, and 900 gives 700.
        var root2 = new Grid { Width = dialogWidth, MaxHeight = Math.Max(300, size.Height - 200) };
        root2.ColumnDefinitions.Add(new() { Width = new GridLength(4) });
        root2.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        root2.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });
        root2.RowDefinitions.Add(new() { Height = GridLength.Auto });

        var accent = new Border
        {
            Background = palette.AccentBrush,
            CornerRadius = new CornerRadius(2),
            Margin = new Thickness(0, 14, 0, 14)
        };
        Grid.SetColumn(accent, 0);
        Grid.SetRow(accent, 0);
        // Spans both rows so the strip runs alongside both the content and the footer.
        Grid.SetRowSpan(accent, 2);
        root2.Children.Add(accent);

        var content = new StackPanel { Padding = new Thickness(22, 22, 26, 14) };
        // Only the content row scrolls, so the footer in row 1 stays reachable when the message is
        // long.
        var scroller = new ScrollViewer
        {
            Content = content,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        Grid.SetColumn(scroller, 1);
        Grid.SetRow(scroller, 0);
        root2.Children.Add(scroller);

        var header = new Grid { ColumnSpacing = 14 };
        header.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        header.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        var icon = new Border
        {
            Width = 38,
            Height = 38,
            CornerRadius = new CornerRadius(11),
            Background = palette.SoftBrush,
            BorderBrush = palette.LineBrush,
            BorderThickness = new Thickness(1),
            Child = new FontIcon
            {
                Glyph = palette.Glyph,
                FontSize = 18,
                Foreground = palette.AccentBrush
            }
        };
        Grid.SetColumn(icon, 0);
        header.Children.Add(icon);

        var heading = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        heading.Children.Add(new TextBlock
        {
            Text = request.Title,
            FontSize = 17,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground = Solid(236, 237, 243),
            TextWrapping = TextWrapping.Wrap
        });
        // The meta line is added only when it has non-whitespace text.
        if (!string.IsNullOrWhiteSpace(request.Meta))
        {
            heading.Children.Add(new TextBlock
            {
                Text = request.Meta,
                FontSize = 12,
                Foreground = Solid(150, 156, 174),
                TextWrapping = TextWrapping.Wrap
            });
        }
        Grid.SetColumn(heading, 1);
        header.Children.Add(heading);
        content.Children.Add(header);

        // The message is selectable so users can copy it; a blank message adds nothing.
        if (!string.IsNullOrWhiteSpace(request.Message))
        {
            content.Children.Add(new TextBlock
            {
                Text = request.Message,
                Margin = new Thickness(0, 14, 0, 0),
                FontSize = 13.5,
                LineHeight = 23,
                Foreground = Solid(198, 202, 213),
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true
            });
        }

        // Detail sits behind a toggle. The rotate transform is created here so that the click
        // handler can turn the chevron.
        if (!string.IsNullOrWhiteSpace(request.Detail))
        {
            var chevron = new FontIcon
            {
                Glyph = "\uE70D",
                FontSize = 12,
                Foreground = palette.LinkBrush,
                RenderTransform = new Microsoft.UI.Xaml.Media.RotateTransform()
            };
            var toggle = new HyperlinkButton
            {
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    Children =
                    {
                        new TextBlock { Text = "技术详情", FontSize = 12.5, Foreground = palette.LinkBrush },
                        chevron
                    }
                },
                Padding = new Thickness(0, 2, 0, 2),
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Foreground = palette.LinkBrush
            };
            AutomationProperties.SetName(toggle, "技术详情");
            AutomationProperties.SetAutomationId(toggle, "AppDialogDetailToggle");
            // Starts collapsed. Its inner scroller caps the visible height at 104 pixels, so long
            // detail scrolls inside it.
            var detailBorder = new Border
            {
                Background = Solid(25, 28, 36),
                BorderBrush = Alpha(28, 255, 255, 255),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(10, 8, 10, 8),
                Margin = new Thickness(0, 8, 0, 0),
                Visibility = Visibility.Collapsed,
                Child = new ScrollViewer
                {
                    Content = new TextBlock
                    {
                        Text = request.Detail,
                        FontFamily = new FontFamily("Consolas"),
                        FontSize = 11.5,
                        Foreground = Solid(158, 165, 183),
                        TextWrapping = TextWrapping.Wrap,
                        IsTextSelectionEnabled = true
                    },
                    MaxHeight = 104,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
                }
            };
            // Each click flips the visibility and turns the chevron to 180 degrees when open, or
            // back to 0 when closed.
            toggle.Click += (_, _) =>
            {
                var open = detailBorder.Visibility != Visibility.Visible;
                detailBorder.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
                if (chevron.RenderTransform is Microsoft.UI.Xaml.Media.RotateTransform rotate)
                {
                    rotate.Angle = open ? 180 : 0;
                }
            };
            content.Children.Add(toggle);
            content.Children.Add(detailBorder);
        }

        // Hands Finish to the footer and gets back the primary button, if one was created, so it
        // can receive the first focus.
        var footer = BuildFooter(request, dangerPrimary, Finish, out primaryButton);
        Grid.SetColumn(footer, 1);
        Grid.SetRow(footer, 1);
        root2.Children.Add(footer);

        var sheet = new Border
        {
            Width = dialogWidth,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Solid(35, 38, 49),
            BorderBrush = Alpha(28, 255, 255, 255),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(16),
            Child = root2
        };

        // The host is wider than the sheet (root width minus 48, at least 320) and centres it.
        var host = new Grid { Width = Math.Max(320, size.Width - 48), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        host.Children.Add(sheet);
        dialog.Content = host;

        // Escape records Close and hides the dialog through Finish, and marks the key as handled.
        var escape = new KeyboardAccelerator { Key = VirtualKey.Escape };
        escape.Invoked += (_, args) =>
        {
            args.Handled = true;
            Finish(AppDialogResult.Close);
        };
        dialog.KeyboardAccelerators.Add(escape);
        // Focus goes to the primary button once the dialog is open; with no primary button,
        // nothing is focused here.
        dialog.Opened += (_, _) => primaryButton?.Focus(FocusState.Programmatic);

        // The dialog's built-in buttons are never given text, so this await ends when Finish, or
        // another closing path, hides the dialog.
        await dialog.ShowAsync();
        return chosen;
    }

    /// <summary>
    /// Adds the buttons in the order cancel, secondary, primary to a right-aligned row, so the
    /// primary button sits at the far right.
    /// </summary>
    private static Border BuildFooter(
        AppDialogRequest request,
        bool dangerPrimary,
        Action<AppDialogResult> finish,
        out Button? primaryButton)
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        primaryButton = null;

        // Without an explicit CloseText, only the confirmation and danger kinds get a cancel
        // button. An explicit blank text suppresses it for any kind.
        var close = request.CloseText ?? (request.Kind is AppDialogKind.Confirmation or AppDialogKind.Danger ? "取消" : null);
        if (!string.IsNullOrWhiteSpace(close))
        {
            var cancel = FooterButton(close, false, false);
            cancel.Click += (_, _) => finish(AppDialogResult.Close);
            panel.Children.Add(cancel);
        }

        var secondary = request.SecondaryText;
        var copyDetail = false;
        // With no secondary text, the notice kinds that carry detail get a copy-detail button
        // instead. For example, an error with detail and no button texts shows only the copy
        // button and the default primary.
        if (string.IsNullOrWhiteSpace(secondary) && !string.IsNullOrWhiteSpace(request.Detail) &&
            request.Kind is AppDialogKind.Info or AppDialogKind.Success or AppDialogKind.Warning or AppDialogKind.Error)
        {
            secondary = "复制详情";
            copyDetail = true;
        }
        if (!string.IsNullOrWhiteSpace(secondary))
        {
            var button = FooterButton(secondary, false, false);
            if (copyDetail)
            {
                // Copying leaves the dialog open and records no result.
                button.Click += (_, _) => CopyToClipboard(request.Detail);
            }
            else
            {
                button.Click += (_, _) => finish(AppDialogResult.Secondary);
            }
            panel.Children.Add(button);
        }

        // A null PrimaryText falls back to the kind's default label. An explicit blank string
        // leaves the dialog without a primary button, so it must be closed by cancel or Escape.
        var primary = request.PrimaryText ?? DefaultPrimary(request.Kind);
        if (!string.IsNullOrWhiteSpace(primary))
        {
            var button = FooterButton(primary, true, dangerPrimary);
            button.Click += (_, _) => finish(AppDialogResult.Primary);
            panel.Children.Add(button);
            primaryButton = button;
        }

        return new Border
        {
            BorderBrush = Alpha(20, 255, 255, 255),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(22, 14, 24, 16),
            Child = panel
        };
    }

    /// <summary>
    /// The per-button resource overrides replace the theme's state brushes, so the hover and
    /// pressed states keep this palette instead of the defaults.
    /// </summary>
    private static Button FooterButton(string text, bool primary, bool danger)
    {
        var button = new Button
        {
            Content = text,
            Height = 34,
            MinWidth = 0,
            MinHeight = 34,
            Padding = new Thickness(15, 0, 15, 0),
            CornerRadius = new CornerRadius(9),
            BorderThickness = new Thickness(1),
            FontSize = 13,
            FontWeight = primary ? Microsoft.UI.Text.FontWeights.SemiBold : Microsoft.UI.Text.FontWeights.Normal,
            VerticalAlignment = VerticalAlignment.Center
        };

        if (primary)
        {
            var foreground = danger ? Solid(43, 18, 19) : Solid(36, 31, 58);
            // Primary buttons get a vertical gradient at rest and solid brushes for hover and
            // pressed; the danger flag switches the whole set of colours.
            var normal = danger
                ? Gradient(Windows.UI.Color.FromArgb(255, 240, 113, 113), Windows.UI.Color.FromArgb(255, 221, 90, 90))
                : Gradient(Windows.UI.Color.FromArgb(255, 201, 188, 255), Windows.UI.Color.FromArgb(255, 183, 166, 249));
            var hover = danger ? Solid(247, 133, 133) : Solid(214, 204, 255);
            var pressed = danger ? Solid(221, 90, 90) : Solid(194, 179, 255);
            var border = danger ? Solid(221, 90, 90) : Alpha(230, 183, 166, 249);
            button.Background = normal;
            button.Foreground = foreground;
            button.BorderBrush = border;
            button.Resources["ButtonBackground"] = normal;
            button.Resources["ButtonBackgroundPointerOver"] = hover;
            button.Resources["ButtonBackgroundPressed"] = pressed;
            button.Resources["ButtonBackgroundDisabled"] = Alpha(85, 183, 166, 249);
            button.Resources["ButtonForeground"] = foreground;
            button.Resources["ButtonForegroundPointerOver"] = foreground;
            button.Resources["ButtonForegroundPressed"] = foreground;
            button.Resources["ButtonForegroundDisabled"] = Alpha(170, 36, 31, 58);
            button.Resources["ButtonBorderBrush"] = border;
            button.Resources["ButtonBorderBrushPointerOver"] = hover;
            button.Resources["ButtonBorderBrushPressed"] = pressed;
        }
        else
        {
            button.Background = Alpha(5, 255, 255, 255);
            button.Foreground = Solid(199, 203, 214);
            button.BorderBrush = Alpha(26, 255, 255, 255);
            button.Resources["ButtonBackground"] = Alpha(5, 255, 255, 255);
            button.Resources["ButtonBackgroundPointerOver"] = Alpha(18, 255, 255, 255);
            button.Resources["ButtonBackgroundPressed"] = Alpha(30, 255, 255, 255);
            button.Resources["ButtonForeground"] = Solid(199, 203, 214);
            button.Resources["ButtonForegroundPointerOver"] = Solid(255, 255, 255);
            button.Resources["ButtonForegroundPressed"] = Solid(255, 255, 255);
            button.Resources["ButtonBorderBrush"] = Alpha(26, 255, 255, 255);
            button.Resources["ButtonBorderBrushPointerOver"] = Alpha(46, 255, 255, 255);
            button.Resources["ButtonBorderBrushPressed"] = Alpha(46, 255, 255, 255);
        }

        return button;
    }

    /// <summary>
    /// Runs from top to bottom: the start and end points share x 0.5 while y goes from 0 to 1.
    /// </summary>
    private static LinearGradientBrush Gradient(Windows.UI.Color top, Windows.UI.Color bottom)
    {
        var brush = new LinearGradientBrush
        {
            StartPoint = new Windows.Foundation.Point(0.5, 0),
            EndPoint = new Windows.Foundation.Point(0.5, 1)
        };
        brush.GradientStops.Add(new GradientStop { Color = top, Offset = 0 });
        brush.GradientStops.Add(new GradientStop { Color = bottom, Offset = 1 });
        return brush;
    }

    /// <summary>
    /// Label for the primary button when the request sets none; any kind not listed here gets the
    /// last label.
    /// </summary>
    private static string DefaultPrimary(AppDialogKind kind) =>
        kind switch
        {
            AppDialogKind.Info or AppDialogKind.Success or AppDialogKind.Warning or AppDialogKind.Error => "知道了",
            AppDialogKind.Confirmation or AppDialogKind.Danger => "确定",
            _ => "继续"
        };

    /// <summary>
    /// Each kind maps to one RGB colour and a glyph. Error, and any kind not listed, falls through
    /// to the last entry. The link brush is the same for every kind.
    /// </summary>
    private static DialogPalette PaletteFor(AppDialogKind kind)
    {
        // The accent is opaque, the soft fill uses alpha 31 and the outline uses alpha 72, so the
        // icon's background and border are faint versions of the accent.
        static DialogPalette Make(byte r, byte g, byte b, string glyph) =>
            new(
                new SolidColorBrush(Windows.UI.Color.FromArgb(255, r, g, b)),
                new SolidColorBrush(Windows.UI.Color.FromArgb(31, r, g, b)),
                new SolidColorBrush(Windows.UI.Color.FromArgb(72, r, g, b)),
                new SolidColorBrush(Windows.UI.Color.FromArgb(255, 185, 169, 247)),
                glyph);

        return kind switch
        {
            AppDialogKind.Success => Make(52, 211, 153, "\uE930"),
            AppDialogKind.Warning => Make(251, 191, 36, "\uE7BA"),
            AppDialogKind.Info => Make(96, 165, 250, "\uE946"),
            AppDialogKind.Confirmation => Make(183, 166, 249, "\uE897"),
            AppDialogKind.Danger => Make(248, 113, 113, "\uE74D"),
            _ => Make(248, 113, 113, "\uEA39")
        };
    }

    private static SolidColorBrush Solid(byte r, byte g, byte b) =>
        new(Windows.UI.Color.FromArgb(255, r, g, b));

    /// <summary>
    /// Solid is always opaque. Alpha takes the alpha value first, in the same order as FromArgb.
    /// </summary>
    private static SolidColorBrush Alpha(byte a, byte r, byte g, byte b) =>
        new(Windows.UI.Color.FromArgb(a, r, g, b));

    /// <summary>
    /// Reports true for a dialog whose kind, title and message match one shown less than 8 seconds
    /// ago. A suppressed repeat does not refresh the time: shown at 0 s, repeated at 5 s (dropped)
    /// and at 9 s (shown, timestamp reset).
    /// </summary>
    private static bool IsRecentDuplicate(AppDialogRequest request)
    {
        var key = request.Kind + "|" + request.Title + "|" + request.Message;
        lock (RecentLock)
        {
            var now = DateTimeOffset.UtcNow;
            // Every call purges entries older than a minute, which keeps the map small. The keys
            // are copied with ToArray first, because removing entries while enumerating the
            // dictionary would throw.
            foreach (var stale in Recent.Where(pair => now - pair.Value > TimeSpan.FromMinutes(1)).Select(pair => pair.Key).ToArray())
            {
                Recent.Remove(stale);
            }
            if (Recent.TryGetValue(key, out var last) && now - last < TimeSpan.FromSeconds(8))
            {
                return true;
            }
            // Only a dialog that is actually shown records its time.
            Recent[key] = now;
            return false;
        }
    }

    /// <summary>
    /// Writes the kind, title and message, then the detail and any failure text on extra lines.
    /// Every exception is swallowed, so logging cannot interrupt the dialog flow.
    /// </summary>
    private static void Log(AppDialogRequest request, string? failure = null)
    {
        try
        {
            var text = $"[弹窗] {request.Kind} {request.Title}：{request.Message}";
            if (!string.IsNullOrWhiteSpace(request.Detail))
            {
                text += "\n" + request.Detail;
            }
            if (failure is not null)
            {
                text += "\n" + failure;
            }
            // When no logger is set, nothing is written.
            Services.Logger?.Write(text);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Blank detail is ignored. Clipboard errors are logged with their message only and are not
    /// rethrown.
    /// </summary>
    private static void CopyToClipboard(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        try
        {
            var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
            package.SetText(text);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
        }
        catch (Exception exception)
        {
            Services.Logger?.Write("复制弹窗详情失败：" + exception.Message);
        }
    }

    /// <summary>
    /// Brushes and icon glyph for one dialog kind, produced by PaletteFor and used for the accent
    /// strip, the icon and the detail link.
    /// </summary>
    private sealed record DialogPalette(
        Brush AccentBrush,
        Brush SoftBrush,
        Brush LineBrush,
        Brush LinkBrush,
        string Glyph);
}
