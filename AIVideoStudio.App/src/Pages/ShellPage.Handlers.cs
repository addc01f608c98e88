/*
 * Builds the result text after a subaccount is created or its login changed, and floats a
 * temporary InfoBar over the guidance workspace that closes itself.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class ShellPage : Page
{
    /// <summary>新建子账号、改登录凭据之后报的结果：说清它现在能不能用邮箱+密码登录客户端。</summary>
    private static string AdminReadyText(CloudSubaccountInfo info, string action) =>
        !string.IsNullOrWhiteSpace(info.Email) && info.HasPassword
            ? $"{action}成功：「{info.Name}」现在可以用 {info.Email} 和密码登录客户端。"
            : $"{action}成功，但「{info.Name}」还没配好登录邮箱和密码 —— 它现在登不进客户端。";

    /// <summary>在内容区顶上浮出一条提示，不占对话框的位置；过一会儿自己收起，也可以手动关掉。</summary>
    private async void ShowTransientWarning(string title, string message, InfoBarSeverity severity)
    {
        var bar = new InfoBar
        {
            Title = title,
            Message = message,
            Severity = severity,
            IsOpen = true,
            VerticalAlignment = VerticalAlignment.Top,
        };
        // Spanning both columns and raising the z-index lets the bar lie over the workspace
        // content instead of taking a grid cell.
        Grid.SetColumnSpan(bar, 2);
        Canvas.SetZIndex(bar, 1);
        // The bar is removed from the grid on close, whether the user dismisses it or the timer
        // below closes it.
        bar.Closed += (_, _) => GuidanceWorkspace.Children.Remove(bar);
        GuidanceWorkspace.Children.Add(bar);
        // After 15 seconds the bar is closed, which runs the removal hooked above.
        await Task.Delay(TimeSpan.FromSeconds(15));
        bar.IsOpen = false;
    }
}
