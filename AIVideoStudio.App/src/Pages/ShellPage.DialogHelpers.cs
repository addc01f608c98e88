using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Windows.Storage.Streams;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ShellPage : Page, IComponentConnector
{
    /// <summary>Show an informational dialog; logs the message if it cannot be displayed (never throws).</summary>
    private async Task ShowDialogAsync(ContentDialog dialog)
    {
        try
        {
            var dq = DispatcherQueue;
            // Off the UI thread, the call is queued back onto it and returns at once. The caller's
            // await then finishes before the dialog actually shows.
            if (dq is not null && !dq.HasThreadAccess)
            {
                // A refused enqueue is only logged, keeping the rule that this method never
                // throws.
                if (!dq.TryEnqueue(async () => await ShowDialogAsync(dialog)))
                    Logger.Write($"显示对话框「{dialog.Title}」失败：回不到 UI 线程（TryEnqueue 被拒）。");
                return;
            }
            if (_dialogOpen)
            {
                // 同一时刻只允许一个对话框：第二个 ShowAsync 会因为第一个还在显示而抛错。
                Logger.Write($"已经有一个对话框在显示，忽略这次「{dialog.Title}」");
                return;
            }
            // The flag is set before the first await, so a second call on the UI thread sees it.
            // The finally clears it even when ShowAsync throws.
            _dialogOpen = true;
            try
            {
                // A dialog needs a XamlRoot. The page's own root is tried first, then its
                // content's.
                dialog.XamlRoot ??= XamlRoot ?? Content?.XamlRoot;
                if (dialog.XamlRoot is null)
                {
                    Logger.Write($"显示对话框「{dialog.Title}」失败：拿不到 XamlRoot（页面还没挂进可视树），" +
                                 $"这次提示只写进了日志。");
                    return;
                }
                await dialog.ShowAsync();
            }
            finally { _dialogOpen = false; }
        }
        catch (Exception ex)
        {
            Logger.Write($"显示对话框「{dialog.Title}」失败：{ex}");
        }
    }

    private async void OnOpenCloudAccount(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (!ViewModel.IsSignedIn)
        {
            await ShowCloudLoginDialogAsync(register: false);
            // Check again, because the login dialog can close without signing in.
            if (!ViewModel.IsSignedIn) return; // 用户没点成功就关掉了
        }
        ViewModel.RefreshAccountCommand.Execute(null);
        // The flyout is opened by hand only after the account refresh is started.
        if (sender is Button { Flyout: MenuFlyout flyout })
            flyout.ShowAt((FrameworkElement)sender);
    }

#if false // second copies: OnAdmCreate and OnAdmSaveCredentials (ShellPage.AccountAdmin.cs) create a subaccount and save its sign-in
    private async Task<string> CreateSubaccountWithClientAsync(CloudAccountClient client, string name, int? quotaCent, string email, string password)
    {
        var created = (await client.CreateSubaccountAsync(CloudBaseUrl, AdminAccountToken, name, quotaCent.Value, CancellationToken.None, email, password)).Item1;
        AdmNewName.Text = string.Empty;
        AdmNewEmail.Text = string.Empty;
        AdmNewPassword.Password = string.Empty;
        AdmNewQuota.Value = 0d;
        return $"已新建子账号「{created.Name}」——把登录邮箱 {created.Email} 和密码告诉本人，他就能登录客户端了。";
    }

    private async Task<string> SaveSubaccountCredentialsWithClientAsync(CloudAccountClient client, CloudSubaccountInfo sub, string email, string password)
    {
        // An empty password is sent as null.
        var saved = await client.SetSubaccountCredentialsAsync(CloudBaseUrl, AdminAccountToken, sub.Id, email, string.IsNullOrEmpty(password) ? null : password, CancellationToken.None);
        AdmPasswordBox.Password = string.Empty;
        return $"「{saved.Name}」的登录凭据已保存（邮箱 {saved.Email}）——本人用它登录客户端。";
    }
#endif

    private async void OnTopUpPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Cancelling keeps the dialog open after the primary click, so the status text, QR code
        // and payment polling stay visible. Every path below leaves the dialog up.
        args.Cancel = true;
        var amountCent = TopUpAmountCent;
        if (amountCent <= 0)
        {
            TopUpStatus.Text = "请填一个 1 元以上的金额。";
            return;
        }
        // This blocks a second order while one is being placed. Only the failure paths turn the
        // button back on, so it stays off while a placed order is being polled.
        TopUpDialog.IsPrimaryButtonEnabled = false;
        HideTopUpQr();
        TopUpStatus.Text = "正在向云端下单…";

        try
        {
            var creation = await Services.Pay().CreateAsync(amountCent, CancellationToken.None);

            // These are kept for OpenTopUpInBrowser to reuse after the dialog's first click.
            _topUpOrderId = creation.Order.OrderId;
            _topUpPayUrl  = creation.PayUrl;
            var timeoutExpress = creation.TimeoutExpress;
            // The sandbox note is prefixed to every hint, or is empty outside sandbox.
            var sandboxNote    = creation.Sandbox ? "这是沙箱环境：只能用沙箱版支付宝 App 扫（真实支付宝扫不了），也不会扣真钱。" : string.Empty;
            // The "precreate" channel means the QR code opens the Alipay app directly, so no
            // browser checkout is launched.
            var useOwnQrCode   = string.Equals(creation.Channel, "precreate", StringComparison.OrdinalIgnoreCase);

            // 能唤起支付宝就别只放一个二维码。
            var launched = false;
            if (!useOwnQrCode && !string.IsNullOrWhiteSpace(creation.PayUrl))
            {
                TopUpStatus.Text = "正在打开支付宝收银台…";
                try { launched = await Windows.System.Launcher.LaunchUriAsync(new Uri(creation.PayUrl)); }
                catch (Exception ex) { Logger.Write($"打开收银台失败：{ex.Message}"); }
            }

            if (useOwnQrCode)
            {
                TopUpQrHint.Text = $"{sandboxNote}用手机支付宝「扫一扫」下方二维码，会直接打开支付宝 App 付款（不是网页版）。订单 {timeoutExpress} 内有效；付款完成后这个窗口会自动变成「已到账」，不用手动点。";
                TopUpStatus.Text = creation.Sandbox ? "请用沙箱版支付宝扫下方二维码付款。" : "请用手机支付宝扫一扫下方二维码，直接打开支付宝 App 付款。";
            }
            else if (launched)
            {
                TopUpQrHint.Text = $"{sandboxNote}已在浏览器里尝试打开支付宝收银台。如果浏览器没有弹出，可以扫下方的兜底二维码（手机上会打开网页收银台，需要登录并输入支付密码），或点上面的链接重试。订单 {timeoutExpress} 内有效；付款完成后这个窗口会自动变成「已到账」，不用手动点。";
                TopUpStatus.Text = "已尝试打开收银台；如果浏览器没有弹出，请扫下方二维码或点链接重试。";
            }
            else
            {
                TopUpQrHint.Text = $"{sandboxNote}浏览器没能自动打开。可以扫下方的兜底二维码（手机上会打开网页收银台，需要登录并输入支付密码），或点上面的链接重试。订单 {timeoutExpress} 内有效。";
                TopUpStatus.Text = creation.Sandbox ? "浏览器没能自动打开：扫上面的码，用沙箱买家账号付。" : "浏览器没能自动打开，可点「在浏览器里打开收银台」重试。";
            }

            try
            {
                var png = await Services.Pay().QrPngAsync(creation.Order.OrderId, CancellationToken.None);
                TopUpQrImage.Source = await ToBitmapAsync(png);
                TopUpQrPanel.Visibility = Visibility.Visible;
                // The browser link shows only when there is a checkout URL and the channel is not
                // precreate, in both the success and failure branches.
                TopUpBrowserLink.Visibility = useOwnQrCode || string.IsNullOrWhiteSpace(creation.PayUrl) ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception ex)
            {
                Logger.Write($"充值二维码生成失败：{ex.Message}");
                TopUpQrPanel.Visibility = Visibility.Collapsed;
                TopUpQrImage.Source = null;
                TopUpBrowserLink.Visibility = useOwnQrCode || string.IsNullOrWhiteSpace(creation.PayUrl) ? Visibility.Collapsed : Visibility.Visible;
            }

            // Polling starts even if the QR image failed, since the order already exists.
            StartTopUpPolling();
        }
        catch (VideoStudioException ex)
        {
            TopUpStatus.Text = ex.Message;
            TopUpDialog.IsPrimaryButtonEnabled = true;
        }
        catch (Exception ex)
        {
            TopUpStatus.Text = $"下单失败：{ex.Message}";
            TopUpDialog.IsPrimaryButtonEnabled = true;
        }
    }

    /// <summary>「没打开收银台？在浏览器里打开」。</summary>
    private async void OpenTopUpInBrowser(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_topUpPayUrl))
        {
            TopUpStatus.Text = "还没有可打开的收银台，请先点「支付宝付款」。";
            return;
        }
        var ok = await Windows.System.Launcher.LaunchUriAsync(new Uri(_topUpPayUrl));
        if (!ok)
            TopUpStatus.Text = "浏览器没能打开，请把二维码给对方扫，或用「我已付好，查一下」确认。";
    }

    private static async Task<BitmapImage> ToBitmapAsync(byte[] png)
    {
        var stream = new InMemoryRandomAccessStream();
        var writer = new DataWriter(stream);
        writer.WriteBytes(png);
        await writer.StoreAsync();
        await writer.FlushAsync();
        // The stream is detached before the writer is disposed, so disposing the writer does not
        // close the stream the bitmap still reads.
        writer.DetachStream();
        writer.Dispose();
        // Writing leaves the position at the end, so it is rewound or the bitmap would read
        // nothing.
        stream.Seek(0);
        var bitmap = new BitmapImage();
        await bitmap.SetSourceAsync(stream);
        return bitmap;
    }
}
