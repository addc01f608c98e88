/*
 * Drives cloud account sign-in from the shell page: a single dialog with a login section and a
 * register section, the settings writes that follow a successful request, and the navigation items
 * whose visibility depends on the saved identity. The in-memory fields _cloudAccountToken and
 * _cloudAccountEmail are cleared whenever the dialog opens and filled once a request succeeds. The
 * identity helpers read those fields first and fall back to saved settings.
 * SyncDouyinNavVisibility re-derives which menu items show from those settings and moves the user
 * back to the composer page when the page they are on becomes hidden.
 */
using System.Diagnostics;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class ShellPage : Page
{
    // ------------------------------------------------------------------ 账号（云端）
    //
    // 对着云端后台的 /api/account 接口：
    //   POST /api/account/login     —— body {email, password}
    //   POST /api/account/register  —— body {email, password, inviteCode, clientIp}

    private void OnCloudSessionExpired()
    {
        // token 失效可能发生在读数据的后台线程里；只有 UI 线程能摆弄控件。
        DispatcherQueue.TryEnqueue(async () =>
        {
            // In desktop proxy mode, a login dialog is not offered; the user only gets an error
            // banner and must restart the desktop side to sign in again.
            if (Services.Settings.AccessMode == AppAccessMode.DesktopProxy)
            {
                ViewModel.StatusBar = "登录态失效，请退出桌面板重新登录后再用。";
                ShowTransientWarning(
                    "登录态失效",
                    "桌面板连续几次向服务器换取 token 都被拒绝 —— 多半是账号被禁用或者\n"
                    + "登录态吊销。请退出桌面板重新登录；配置和额度不会受影响，账号恢复后原样复用。",
                    InfoBarSeverity.Error);
                return;
            }
            // In any other access mode, an expired session simply reopens the login form.
            await ShowCloudLoginDialogAsync(register: false);
        });
    }

    private async System.Threading.Tasks.Task ShowCloudLoginDialogAsync(bool register = false)
    {
        // Only one dialog is shown at a time, so a session expiry during another dialog does
        // nothing rather than stacking a second one.
        if (_dialogOpen)
        {
            return;
        }
        // Clearing these means the identity helpers fall back to saved settings until a new login
        // or registration succeeds.
        _cloudAccountToken = string.Empty;
        _cloudAccountEmail = string.Empty;
        var settings = Services.Settings;
        DlgEmail.Text = CloudIdentity.LoginEmailPrefill(settings);
        DlgPassword.Password = string.Empty;
        DlgRegAgreementText.Text = UserAgreement.Text;
        DlgRegAgreementPanel.Visibility = Visibility.Collapsed;
        DlgRegAgreementToggle.Content = "查看《用户协议》";
        // The agreement box is pre-ticked only when opening straight into register mode; in login
        // mode its previous state is left alone.
        if (register)
        {
            DlgRegAgree.IsChecked = true;
        }
        SectionLogin.Visibility = register ? Visibility.Collapsed : Visibility.Visible;
        SectionRegister.Visibility = register ? Visibility.Visible : Visibility.Collapsed;
        DlgStatus.Visibility = Visibility.Collapsed;
        CloudLoginDialog.PrimaryButtonText = register ? "注册并登录" : "登录";
        CloudLoginDialog.IsPrimaryButtonEnabled = true;
        await ShowDialogAsync(CloudLoginDialog);
    }

    /// <summary>
    /// Handles the primary button for both forms; which request runs depends only on which section
    /// is currently visible.
    /// </summary>
    private async void OnCloudDialogSubmit(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // 登录 / 注册要联网 —— 先不让弹窗自己关掉，失败时才能留在原地改。
        args.Cancel = true;
        // The deferral holds the button click open across the awaited request; completing it in
        // finally keeps the dialog responsive even if the request throws.
        var deferral = args.GetDeferral();
        try
        {
            if (SectionRegister.Visibility == Visibility.Visible)
            {
                await RegisterCloudAccountAsync();
            }
            else
            {
                await LoginCloudAccountAsync();
            }
        }
        finally
        {
            deferral.Complete();
        }
    }

    /// <summary>云端登录 —— 以主账号进来，余额直接扣；邮箱若挂着子账号则落到子账号身份。</summary>
    private async System.Threading.Tasks.Task LoginCloudAccountAsync()
    {
        // An empty email or password stops here with an inline message and no network call.
        var baseUrl = CloudBaseUrl;
        var email = DlgEmail.Text.Trim();
        var password = DlgPassword.Password;
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            ShowDialogStatus("邮箱和密码都要填。", isError: true);
            return;
        }

        // Disabling the button for the duration keeps a second click from sending a parallel
        // login; finally re-enables it on every path.
        CloudLoginDialog.IsPrimaryButtonEnabled = false;
        ShowDialogStatus("正在登录云端…", isError: false);
        try
        {
            var result = await new CloudAccountClient(Services.HttpClient, Services.Logger.Write)
                .LoginAsync(baseUrl, email, password, CancellationToken.None);
            var account = result.Account;
            var token = result.Token;

            _cloudAccountToken = token;
            _cloudAccountEmail = account.Email;

            // Settings are saved here before the identity step, which clones the current settings
            // again and so builds on these token, email and main-account id values.
            var settings = Services.CloneCurrentSettings();
            settings.CloudAccountToken = token;
            settings.CloudAccountEmail = account.Email;
            settings.CloudMainAccountId = account.Id;
            Services.SaveSettings(settings);
            DlgPassword.Password = string.Empty;

            // A subaccount result needs both the kind flag and a non-null subaccount; otherwise
            // the login is treated as a main-account login.
            if (result.Kind == CloudPrincipalKind.Subaccount && result.Subaccount != null)
            {
                // The login token fills both the main-token position (via _cloudAccountToken, just
                // set) and the sub-token argument.
                FinishLoginWith(result.Subaccount, token);
                ShowDialogStatus($"已以子账号「{result.Subaccount.Name}」登录，额度使用主账号 {account.Email} 的余额。", isError: false);
                CloudLoginDialog.Hide();
                ViewModel.StatusBar = $"已登录子账号「{result.Subaccount.Name}」（主账号 {account.Email} 的余额）";
            }
            else
            {
                ApplyMainAccountIdentity();
                CloudLoginDialog.Hide();
                ViewModel.StatusBar = "已以主账号 " + account.Email + " 登录（余额直接扣）。";
            }
        }
        catch (Exception ex)
        {
            // Any exception, whether network or server rejection, keeps the dialog open with the
            // message so the user can correct and retry.
            ShowDialogStatus("登录失败：" + ex.Message, isError: true);
        }
        finally
        {
            CloudLoginDialog.IsPrimaryButtonEnabled = true;
        }
    }

    /// <summary>切到注册表单 —— 登录区整块收掉，协议默认勾上、正文收起。</summary>
    private void OnSwitchToRegister(object sender, RoutedEventArgs e)
    {
        SectionLogin.Visibility = Visibility.Collapsed;
        SectionRegister.Visibility = Visibility.Visible;
        CloudLoginDialog.PrimaryButtonText = "注册并登录";
        DlgRegAgree.IsChecked = true;
        DlgRegAgreementPanel.Visibility = Visibility.Collapsed;
        DlgRegAgreementToggle.Content = "查看《用户协议》";
        DlgStatus.Visibility = Visibility.Collapsed;
    }

    /// <summary>切回登录表单 —— 注册区整块收掉，免得两张脸叠在一个弹窗里。</summary>
    private void OnSwitchToLogin(object sender, RoutedEventArgs e)
    {
        SectionRegister.Visibility = Visibility.Collapsed;
        SectionLogin.Visibility = Visibility.Visible;
        CloudLoginDialog.PrimaryButtonText = "登录";
        DlgStatus.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// 「《用户协议》」文字按钮：展开 / 收起协议正文。
    /// </summary>
    private void OnToggleRegistrationAgreement(object sender, RoutedEventArgs e)
    {
        // Toggles based on the current state: collapsed becomes visible with the label "收起", and
        // visible becomes collapsed with "查看".
        var expand = DlgRegAgreementPanel.Visibility != Visibility.Visible;
        DlgRegAgreementPanel.Visibility = expand ? Visibility.Visible : Visibility.Collapsed;
        DlgRegAgreementToggle.Content = expand ? "收起《用户协议》" : "查看《用户协议》";
    }

    /// <summary>常驻底部的「用户协议」入口 —— 与账号窗是两个独立弹窗。</summary>
    private async void OnShowUserAgreement(object sender, RoutedEventArgs e)
    {
        UserAgreementDialogText.Text = UserAgreement.Text;
        await ShowDialogAsync(UserAgreementDialog);
    }

    /// <summary>
    /// 注册 —— 对着 /api/account/register。
    /// 客户端能做的校验就这么多：格式、两次密码、邀请码非空、勾选同意。
    /// </summary>
    private async System.Threading.Tasks.Task RegisterCloudAccountAsync()
    {
        var baseUrl = CloudBaseUrl;
        var email = DlgRegEmail.Text.Trim();
        var password = DlgRegPassword.Password;
        var confirm = DlgRegConfirm.Password;
        var invite = DlgRegInvite.Text.Trim();
        // Only a rough shape check: "a@b" passes, while "@b", "a@" and "ab" are rejected; the
        // server remains the real judge.
        if (!email.Contains('@') || email.StartsWith('@') || email.EndsWith('@'))
        {
            ShowDialogStatus("邮箱格式不对。", isError: true);
            return;
        }
        // Counts characters, so any 8-character string passes regardless of content.
        if (password.Length < 8)
        {
            ShowDialogStatus("密码至少 8 位。", isError: true);
            return;
        }
        if (password != confirm)
        {
            ShowDialogStatus("两次输入的密码不一样。", isError: true);
            return;
        }
        if (string.IsNullOrWhiteSpace(invite))
        {
            ShowDialogStatus("要填邀请码 —— 找管理员要一个。", isError: true);
            return;
        }
        // IsChecked is nullable, so an indeterminate state is also treated as not agreed.
        if (DlgRegAgree.IsChecked != true)
        {
            // 人多半还没看协议 —— 把它摊开，别只甩一句话叫人回去找。
            DlgRegAgreementPanel.Visibility = Visibility.Visible;
            DlgRegAgreementToggle.Content = "收起《用户协议》";
            ShowDialogStatus("请先阅读并勾选同意《用户协议》。", isError: true);
            return;
        }

        // Same guard as login: the button stays disabled until the request settles, then finally
        // turns it back on.
        CloudLoginDialog.IsPrimaryButtonEnabled = false;
        ShowDialogStatus("正在注册…", isError: false);
        try
        {
            var result = await new CloudAccountClient(Services.HttpClient, Services.Logger.Write)
                .RegisterAsync(baseUrl, email, password, invite,
                    string.Empty, CancellationToken.None);
            var account = result.Account;
            var token = result.Token;

            Services.Logger.Write($"注册：{email} 已勾选同意《用户协议》v1.0。");
            // 注册即登录。
            _cloudAccountToken = token;
            _cloudAccountEmail = account.Email;
            // Registration writes the same three settings as a main-account login, so a fresh
            // account behaves as signed in immediately.
            var settings = Services.CloneCurrentSettings();
            settings.CloudAccountToken = token;
            settings.CloudAccountEmail = account.Email;
            settings.CloudMainAccountId = account.Id;
            Services.SaveSettings(settings);
            // All password boxes in both sections are cleared so nothing typed lingers if the
            // dialog is reopened.
            DlgPassword.Password = string.Empty;
            DlgRegPassword.Password = string.Empty;
            DlgRegConfirm.Password = string.Empty;

            ApplyMainAccountIdentity();
            CloudLoginDialog.Hide();
            ViewModel.StatusBar = "注册成功，已以主账号 " + account.Email + " 登录。初始余额 0 元 —— 请让管理员充值后即可生成。";
        }
        catch (Exception ex)
        {
            // The full exception goes to the log while the dialog shows only its message.
            Services.Logger.Write($"注册失败（{email}）：{ex}");
            ShowDialogStatus("注册失败：" + ex.Message, isError: true);
        }
        finally
        {
            CloudLoginDialog.IsPrimaryButtonEnabled = true;
        }
    }

    // ------------------------------------------------------------------ 子账号管理
    //
    /// <summary>把主账号身份写进设置。</summary>
    private void ApplyMainAccountIdentity()
    {
        // Prefers the token from the login that just happened; when the in-memory field is blank
        // it reuses the saved token, or an empty string when none is saved.
        var token = !string.IsNullOrWhiteSpace(_cloudAccountToken)
            ? _cloudAccountToken
            : Services.Settings.CloudAccountToken ?? string.Empty;
        var email = string.IsNullOrWhiteSpace(_cloudAccountEmail)
            ? Services.Settings.CloudAccountEmail
            : _cloudAccountEmail;
        var settings = Services.CloneCurrentSettings();
        CloudIdentity.ApplyMainAccount(settings, token, email);
        Services.SaveSettings(settings);
    }

    /// <summary>
    /// Builds the one-line label that ParseSubaccountId later reads back, so the "[id]" prefix must
    /// stay first.
    /// </summary>
    private static string DescribeSubaccountForAdmin(CloudSubaccountInfo sub)
    {
        // Zero quota means unlimited; otherwise cents become yuan, e.g. QuotaCent 1500 and
        // SpentCent 250 give "额度 15.00 元，已用 2.50 元".
        var quota = sub.QuotaCent == 0 ? "额度不限" : $"额度 {sub.QuotaCent / 100.0:F2} 元，已用 {sub.SpentCent / 100.0:F2} 元";
        // The remaining part appears only when RemainingCent has a value.
        var remaining = sub.RemainingCent is { } remainCent ? $"，剩余 {remainCent / 100.0:F2} 元" : string.Empty;
        var flags = new List<string>();
        if (!sub.Enabled)
        {
            flags.Add("已禁用");
        }
        if (string.IsNullOrWhiteSpace(sub.Email))
        {
            flags.Add("未配登录邮箱");
        }
        var tail = flags.Count == 0 ? string.Empty : "（" + string.Join("，", flags) + "）";
        // Example output: "[3] name —— 额度不限（已禁用，未配登录邮箱）" for a disabled, unlimited subaccount with
        // no email.
        return $"[{sub.Id}] {sub.Name} —— {quota}{remaining}{tail}";
    }

    /// <summary>从「[12] 名字 —— …」这种格式里取出子账号 Id。</summary>
    private static int? ParseSubaccountId(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        // Trace "[12] name": close is 3, so Substring(1, 2) gives "12" and the result is 12; "[]x"
        // has close 1 and returns null.
        var close = text.IndexOf(']');
        if (text[0] != '[' || close < 2)
        {
            return null;
        }
        // Non-numeric content between the brackets, such as "[ab]", also yields null.
        return int.TryParse(text.Substring(1, close - 1), out var id) ? id : null;
    }

    /// <summary>收尾：把子账号登录后的身份写进设置。</summary>
    private void FinishLoginWith(CloudSubaccountInfo sub, string subToken)
    {
        // Resolves the main-account token and email the same way as ApplyMainAccountIdentity, then
        // records them alongside the subaccount's id, name, token and email.
        var token = !string.IsNullOrWhiteSpace(_cloudAccountToken)
            ? _cloudAccountToken
            : Services.Settings.CloudAccountToken ?? string.Empty;
        var email = string.IsNullOrWhiteSpace(_cloudAccountEmail)
            ? Services.Settings.CloudAccountEmail
            : _cloudAccountEmail;
        var settings = Services.CloneCurrentSettings();
        CloudIdentity.ApplySubaccount(settings, token, email, sub.Id, sub.Name, subToken, sub.Email);
        Services.SaveSettings(settings);

    }

    private void ShowDialogStatus(string text, bool isError)
    {
        DlgStatus.Text = text;
        DlgStatus.Visibility = Visibility.Visible;
        // Picks a theme brush by resource key, so the status text follows light and dark themes:
        // critical colour for errors, secondary text colour otherwise.
        DlgStatus.Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources[
            isError ? "SystemFillColorCriticalBrush" : "TextFillColorSecondaryBrush"];
    }

    /// <summary>
    /// Recomputes every permission-gated menu item from the saved settings and moves away from any
    /// page the user may no longer see.
    /// </summary>
    private void SyncDouyinNavVisibility()
    {
        var member = CloudAdmin.CanUsePrintCenter(Services.Settings);
        PrintCenterNavItem.Visibility = member ? Visibility.Visible : Visibility.Collapsed;
        VipNavSeparator.Visibility = member ? Visibility.Visible : Visibility.Collapsed;
        VipNavHeader.Visibility = member ? Visibility.Visible : Visibility.Collapsed;
        if (!member)
        {
            // The check covers both the selected menu item and the page actually in the frame,
            // since either can point at the print center.
            if (Nav.SelectedItem == PrintCenterNavItem
                || ContentFrame.CurrentSourcePageType == typeof(PrintCenterPage))
            {
                SelectByTag("composer");
            }
        }

        var admin = CloudAdmin.CanUseVideoDownload(Services.Settings);
        DouyinNavItem.Visibility = admin ? Visibility.Visible : Visibility.Collapsed;
        AccountAccessItem.Visibility = CloudAdmin.IsSignedInAsAdmin(Services.Settings)
            ? Visibility.Visible : Visibility.Collapsed;

        ApplyQianchuanNavVisibility();
        // Fire-and-forget: the current cached permission is applied now, and the refresh applies
        // again once it completes.
        _ = RefreshQianchuanAccessAsync();

        var owner = CloudAdmin.IsSignedInAsOwner(Services.Settings);
        // Despite the variable name, this tests whether the main account is in use, and it
        // controls the subaccount management entry.
        var sub = CloudIdentity.IsUsingMainAccount(Services.Settings);
        OwnerTasksNavItem.Visibility = owner ? Visibility.Visible : Visibility.Collapsed;
        SubaccountsNavItem.Visibility = sub ? Visibility.Visible : Visibility.Collapsed;
        ManageNavHeader.Visibility = owner || sub ? Visibility.Visible : Visibility.Collapsed;
        if (ContentFrame.CurrentSourcePageType == typeof(SubaccountsPage))
        {
            // 子账号页会话无效时切回创作页。
            var subPage = ContentFrame.Content as SubaccountsPage;
            // Navigates the frame directly instead of using SelectByTag, so it does not depend on
            // the sign-in check there.
            if (subPage is null || !subPage.IsSessionValid) ContentFrame.Navigate(typeof(ComposerPage));
        }

        if (!admin && Nav.SelectedItem == DouyinNavItem)
        {
            SelectByTag("composer");
        }
    }

    /// <summary>按千川权限决定是否展示「千川素材」，无权限时切回创作页。</summary>
    private void ApplyQianchuanNavVisibility()
    {
        var allowed = QianchuanAccess.Allowed;
        QianchuanNavItem.Visibility = allowed ? Visibility.Visible : Visibility.Collapsed;
        if (!allowed)
        {
            if (Nav.SelectedItem == QianchuanNavItem
                || ContentFrame.CurrentSourcePageType == typeof(QianchuanMaterialPage))
            {
                SelectByTag("composer");
            }
        }
    }

    private async System.Threading.Tasks.Task RefreshQianchuanAccessAsync()
    {
        // Each call takes a new version number; after the await, only the newest call that is
        // still on a loaded page updates the menu, so a slower, older refresh cannot overwrite a
        // newer result.
        var version = ++_qianchuanAccessVersion;
        await QianchuanAccess.RefreshAsync(false, CancellationToken.None);
        if (version != _qianchuanAccessVersion || !IsLoaded)
        {
            return;
        }
        ApplyQianchuanNavVisibility();
    }

    /// <summary>
    /// Does nothing when client sign-in is not satisfied; only top-level MenuItems are searched,
    /// and a tag with no match leaves the selection unchanged.
    /// </summary>
    private void SelectByTag(string tag)
    {
        if (!RequireClientSignIn())
        {
            return;
        }
        // 「composer」在图像模式下指向「拍照」，否则指向「拍视频」。
        if (tag == "composer")
        {
            // Maps the generic "composer" tag to the concrete shooting page for the current mode.
            tag = ViewModel.Composer.IsImageMode ? "shoot-photo" : "shoot-video";
        }
        foreach (var item in Nav.MenuItems)
        {
            if (item is NavigationViewItem nvi && nvi.Tag is string t && t == tag)
            {
                Nav.SelectedItem = nvi;
                return;
            }
        }
    }


    private void OnOpenOutput(object sender, RoutedEventArgs e)
    {
        if (!RequireClientSignIn())
        {
            return;
        }
        try
        {
            var folder = App.ResolveOutputDirectory();
            // The folder is quoted so paths containing spaces reach explorer as one argument; any
            // failure, including resolving the directory, ends up on the status bar.
            Process.Start(new ProcessStartInfo("explorer.exe", "\"" + folder + "\"") { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            ViewModel.StatusBar = "无法打开输出目录：" + ex.Message;
        }
    }
}
