using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// The payment of a charged request: its page opens in the browser, and a small window waits until
/// the user says it is paid; closing that window cancels. The service decides whether it was paid.
/// </summary>
public static class PaymentWindow
{
    public static async Task PayAsync(string url, CancellationToken cancellationToken)
    {
        var paid = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var done = new Button { Content = "我已完成支付", Style = (Style)Application.Current.Resources["AccentButtonStyle"] };
        var reopen = new Button { Content = "重新打开支付页" };
        var panel = new StackPanel { Spacing = 12, Padding = new Thickness(24) };
        panel.Children.Add(new TextBlock { Text = "请在浏览器中完成支付，然后回到这里确认。关闭此窗口即取消。", TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { done, reopen } });
        var window = new Window { Title = "支付", Content = panel };
        window.AppWindow.Resize(new(480, 220));
        done.Click += (_, _) => { paid.TrySetResult(); window.Close(); };
        reopen.Click += async (_, _) => await Launcher.LaunchUriAsync(new Uri(url));
        window.Closed += (_, _) => paid.TrySetCanceled();
        using var registration = cancellationToken.Register(() => window.DispatcherQueue.TryEnqueue(window.Close));
        window.Activate();
        await Launcher.LaunchUriAsync(new Uri(url));
        await paid.Task;
    }
}
