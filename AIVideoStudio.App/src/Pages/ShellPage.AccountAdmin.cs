/*
 * Drives three account panels of the shell page against cloud services: managing subaccounts from
 * the parent account, changing the signed-in user's own password, and Alipay top-up with payment
 * polling. Subaccount edits go through AdmRunAsync, which locks the buttons, runs one
 * CloudAccountClient call, reports the result and then reloads the list through AdmReloadAsync.
 * That reload finds the selection again and calls ApplyAdmSelection. The state they share is
 * _admItems, _admSelected, _admAimingDeleted and _admDeleteArmed, and the list holds display
 * strings, so the chosen record is found by parsing an id back out of the text. Top-up keeps the
 * current order id, the pay URL and a cancellation source for a background poller that hands a
 * paid result back to the UI thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class ShellPage : Page
{
    // ===================================================================
    // 子账号管理 —— 父账号在这台机器上增删改子账号
    // ===================================================================
    //
    // 走的就是父账号登录令牌（CloudAccountToken）——
    // 不要用 CloudSubaccountToken（那是子账号自己的，加不了别人）。

    private async Task AdmReloadAsync()
    {
        // Reads the parent login token straight from settings; a blank token stops the reload
        // before any request and leaves the list as it was.
        var adminToken = Services.Settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(adminToken))
        {
            ShowAdmStatus("现在没有登录信息，请重新登录后再管理子账号。", isError: true);
            return;
        }

        try
        {
            var client = new CloudAccountClient(Services.HttpClient, Services.Logger.Write);
            // The deleted view has its own list call; the active view reuses the account profile
            // call and takes the subaccount list from the second element of its result tuple.
            _admItems = _admAimingDeleted
                ? await client.ListDeletedSubaccountsAsync(CloudBaseUrl, adminToken)
                : (await client.MeAsync(CloudBaseUrl, adminToken)).Item2;

            var admin = Services.Settings.CloudAccountEmail ?? string.Empty;
            AdmIntroText.Text = _admAimingDeleted
                ? $"「{admin}」下已删除的子账号（可以恢复；恢复后本人用原来的邮箱密码就能登录）。"
                : $"「{admin}」下的子账号：额度上限、启用/禁用、重命名、删除都在这里。子账号用**邮箱+密码**登录客户端，钱从主账号余额扣。";

            AdmToggleDeletedButton.Content = _admAimingDeleted ? "返回在用列表" : "显示已删除";
            // The list is bound to display strings rather than records, so every later lookup goes
            // from text back to an id and then into _admItems.
            var items = _admItems.Select(DescribeSubaccountForAdmin).ToList();
            AdmList.ItemsSource = items;
            AdmEmptyHint.Visibility = _admItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            AdmEmptyHint.Text = _admAimingDeleted
                ? "没有已删除的子账号。"
                : "还没有子账号：在下面「新建子账号」里加一个（名称 + 登录邮箱 + 密码 + 额度）。";

            // 刷新之后把之前的选中重新找回来 —— 否则一刷新就丢，用户还得重新点一遍列表。
            if (_admSelected != null)
            {
                // Matching is by Id, so a renamed or re-quoted record is still found; if the
                // record is gone from this view the selection becomes null and both sections
                // collapse.
                var again = _admItems.FirstOrDefault(s => s.Id == _admSelected.Id);
                _admSelected = again;
                // The display string to select is found by parsing ids out of the new strings,
                // since the text for the same record may have changed.
                AdmList.SelectedItem = again == null
                    ? null
                    : items.FirstOrDefault(text => ParseSubaccountId(text) == again.Id);
            }
            // After each successful read this runs, so the sections are redrawn and any armed
            // delete is cleared.
            ApplyAdmSelection();
        }
        catch (VideoStudioException ex) { ShowAdmStatus(ex.Message, isError: true); }
        catch (Exception ex) { ShowAdmStatus($"读取子账号失败：{ex.Message}", isError: true); }
    }

    /// <summary>按当前选中和列表状态，把两块操作布局刷干净：在用列表选中了就出编辑块（改名/额度/登录信息/启停/删除），
    /// 在「显示已删除」视图里选中了就只出「恢复」一块——已删除的账号不能再改，免得误以为改了还连得上。</summary>
    private void ApplyAdmSelection()
    {
        var sub = _admSelected;
        var selected = sub is not null;
        // The two sections never show together: editing appears only in the active view, restore
        // only in the deleted view, and neither appears when nothing is selected.
        AdmEditSection.Visibility = selected && !_admAimingDeleted ? Visibility.Visible : Visibility.Collapsed;
        AdmRestoreSection.Visibility = selected && _admAimingDeleted ? Visibility.Visible : Visibility.Collapsed;
        if (!selected)
        {
            // 「删除」要求连点两下确认 —— 反选的时候就把这次确认清掉，免得选 A 点一下删除、
            // 改选 B 再点一下删除，B 被误删（很容易的连点习惯）。
            _admDeleteArmed = false;
            return;
        }

        AdmSelectedTitle.Text = $"选中的子账号：{sub!.Name}" + (string.IsNullOrWhiteSpace(sub.Email)
            ? "（还没配登录邮箱 —— 它现在登不进客户端）"
            : $"（{sub.Email}）");
        AdmRenameBox.Text = sub.Name;
        // Quota is stored in cents and shown in yuan, so 1250 shows as 12.5; 0 means unlimited.
        AdmQuotaBox.Value = sub.QuotaCent / 100.0;
        AdmQianchuanBox.IsChecked = sub.Qianchuan;
        AdmEmailBox.Text = sub.Email;
        // The password box always starts blank because a blank password on save means the current
        // one is kept.
        AdmPasswordBox.Password = string.Empty;
        AdmToggleEnabledButton.Content = sub.Enabled ? "禁用" : "启用";
        AdmDeleteButton.Content = "删除";
        // Every selection change and every reload passes through here, so an armed delete
        // confirmation never carries over to another record.
        _admDeleteArmed = false;
    }

    private async void OnAdmSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectedItem is a display string or null; a null or unparsable string gives a null id
        // and clears the selection.
        var text = AdmList.SelectedItem as string;
        var id = ParseSubaccountId(text);
        _admSelected = id is null ? null : _admItems.FirstOrDefault(s => s.Id == id.Value);
        ApplyAdmSelection();
        await Task.CompletedTask;
    }

    private async void OnAdmRefresh(object sender, RoutedEventArgs e) => await AdmReloadAsync();

    private async void OnAdmToggleDeleted(object sender, RoutedEventArgs e)
    {
        // Selection is cleared before the reload so the re-selection step is skipped; a record
        // from one view is not looked for in the other.
        _admAimingDeleted = !_admAimingDeleted;
        _admSelected = null;
        AdmList.SelectedItem = null;
        await AdmReloadAsync();
    }

    private async void OnAdmCreate(object sender, RoutedEventArgs e)
    {
        var name = AdmNewName.Text.Trim();
        var email = AdmNewEmail.Text.Trim();
        var password = AdmNewPassword.Password;
        if (string.IsNullOrEmpty(name)) { ShowAdmStatus("请先填名称。", isError: true); return; }
        if (string.IsNullOrEmpty(email)) { ShowAdmStatus("请填登录邮箱 —— 子账号只用邮箱+密码登录客户端。", isError: true); return; }
        // Checks run in order: name, email, password length, then quota. The first failure is
        // shown and stops the create; the password is not trimmed, so spaces count toward its 8
        // characters.
        if (password.Length < 8) { ShowAdmStatus("登录密码至少 8 位。", isError: true); return; }

        var quotaCent = ToQuotaCent(AdmNewQuota.Value);
        if (quotaCent is null) { ShowAdmStatus("额度请填 0（不限）或一个不小于 0 的数字。", isError: true); return; }

        await AdmRunAsync("正在新建…", async client =>
        {
            var created = await client.CreateSubaccountAsync(CloudBaseUrl, AdminAccountToken, name, email, password, quotaCent.Value);
            // The new-account inputs are cleared only after the request returns; on failure they
            // stay filled for another try.
            AdmNewName.Text = AdmNewEmail.Text = AdmNewPassword.Password = string.Empty;
            AdmNewQuota.Value = 0d;
            return AdminReadyText(created, "新建");
        });
    }

    private async void OnAdmRename(object sender, RoutedEventArgs e)
    {
        // Each handler copies the selected record into a local before awaiting, so the request
        // targets that id even if the selection changes meanwhile.
        var sub = _admSelected;
        if (sub is null) { ShowAdmStatus("请先在列表里选中一个子账号。", isError: true); return; }
        var name = AdmRenameBox.Text.Trim();
        if (string.IsNullOrEmpty(name)) { ShowAdmStatus("名称不能为空。", isError: true); return; }
        // Ordinal compare after trimming: a change only in letter case counts as a new name,
        // spaces at either end do not.
        if (string.Equals(name, sub.Name, StringComparison.Ordinal)) { ShowAdmStatus("名称没有变。", isError: true); return; }

        await AdmRunAsync("正在改名…", async client =>
        {
            var info = await client.RenameSubaccountAsync(CloudBaseUrl, AdminAccountToken, sub.Id, name);
            return $"已改名为「{info.Name}」。";
        });
    }

    private async void OnAdmSaveQuota(object sender, RoutedEventArgs e)
    {
        var sub = _admSelected;
        if (sub is null) { ShowAdmStatus("请先在列表里选中一个子账号。", isError: true); return; }
        var quotaCent = ToQuotaCent(AdmQuotaBox.Value);
        if (quotaCent is null) { ShowAdmStatus("额度请填 0（不限）或一个不小于 0 的数字。", isError: true); return; }

        await AdmRunAsync("正在存额度…", async client =>
        {
            var info = await client.SetSubaccountQuotaAsync(CloudBaseUrl, AdminAccountToken, sub.Id, quotaCent.Value);
            // The message uses the quota the server returned, not the typed value; 0 reads as
            // unlimited, otherwise cents show as yuan to two places, so 1250 shows 12.50.
            return info.QuotaCent == 0
                ? $"「{info.Name}」的额度已改成不限。"
                : $"「{info.Name}」的额度已改成 {info.QuotaCent / 100.0:F2} 元。";
        });
    }

    private async void OnAdmSaveQianchuan(object sender, RoutedEventArgs e)
    {
        var sub = _admSelected;
        if (sub is null) { ShowAdmStatus("请先在列表里选中一个子账号。", isError: true); return; }

        // IsChecked is nullable; only an explicit true turns the permission on.
        var enabled = AdmQianchuanBox.IsChecked == true;
        // This save uses the entitlements client instead of AdmRunAsync, so it locks only its own
        // button and reloads only after the request returns.
        AdmQianchuanButton.IsEnabled = false;
        try
        {
            ShowAdmStatus("正在保存千川权限…", isError: false);
            // This client takes the parent token and base URL once here, where CloudAccountClient
            // takes them on each call.
            var client = new CloudEntitlementsClient(Services.HttpClient, CloudBaseUrl, AdminAccountToken, Services.Logger.Write);
            await client.SetSubaccountQianchuanAsync(sub.Id, enabled);
            ShowAdmStatus(enabled
                ? $"「{sub.Name}」现在可以进入千川素材。"
                : $"「{sub.Name}」已关闭千川素材。",
                isError: false);
            await AdmReloadAsync();
        }
        catch (Exception ex)
        {
            ShowAdmStatus($"千川权限没有保存：{ex.Message}", isError: true);
        }
        finally
        {
            AdmQianchuanButton.IsEnabled = true;
        }
    }

    private async void OnAdmSaveCredentials(object sender, RoutedEventArgs e)
    {
        var sub = _admSelected;
        if (sub is null) { ShowAdmStatus("请先在列表里选中一个子账号。", isError: true); return; }

        var email = AdmEmailBox.Text.Trim();
        var password = AdmPasswordBox.Password;
        if (string.IsNullOrEmpty(email)) { ShowAdmStatus("登录邮箱不能为空 —— 子账号只用邮箱+密码登录客户端。", isError: true); return; }
        // An empty password passes and is sent as is, matching the rule shown to the user that
        // blank leaves the password unchanged; a non-empty one needs at least 8 characters.
        if (password.Length > 0 && password.Length < 8) { ShowAdmStatus("登录密码至少 8 位（留空表示不改密码）。", isError: true); return; }

        await AdmRunAsync("正在保存登录凭据…", async client =>
        {
            var info = await client.UpdateSubaccountCredentialsAsync(CloudBaseUrl, AdminAccountToken, sub.Id, email, password);
            return AdminReadyText(info, "登录凭据");
        });
    }

    private async void OnAdmToggleEnabled(object sender, RoutedEventArgs e)
    {
        var sub = _admSelected;
        if (sub is null) { ShowAdmStatus("请先在列表里选中一个子账号。", isError: true); return; }
        // The target state is the inverse of the record as last loaded, whatever the server holds
        // now.
        var target = !sub.Enabled;

        await AdmRunAsync(target ? "正在启用…" : "正在禁用…", async client =>
        {
            await client.SetSubaccountEnabledAsync(CloudBaseUrl, AdminAccountToken, sub.Id, target);
            return target
                ? $"已启用「{sub.Name}」。"
                : $"已禁用「{sub.Name}」—— 它现在不能登录、也不能再用于生成。";
        });
    }

    private async void OnAdmDelete(object sender, RoutedEventArgs e)
    {
        var sub = _admSelected;
        if (sub is null) { ShowAdmStatus("请先在列表里选中一个子账号。", isError: true); return; }

        // 要求连点两下确认。
        if (!_admDeleteArmed)
        {
            // The first click only arms: the flag and the button label change and no request is
            // sent.
            _admDeleteArmed = true;
            AdmDeleteButton.Content = "确认删除";
            ShowAdmStatus($"再点一次「确认删除」就删掉「{sub.Name}」：它立即不能登录，计费记录保留、可以恢复。", isError: false);
            return;
        }
        // Disarms before the request, so a failed or slow delete cannot leave the next click
        // already confirmed.
        _admDeleteArmed = false;

        await AdmRunAsync("正在删除…", async client =>
        {
            await client.DeleteSubaccountAsync(CloudBaseUrl, AdminAccountToken, sub.Id);
            return $"已删除「{sub.Name}」（计费记录保留；在「显示已删除」里可以恢复）。";
        });
    }

    private async void OnAdmRestore(object sender, RoutedEventArgs e)
    {
        var sub = _admSelected;
        if (sub is null) { ShowAdmStatus("请先在列表里选中一个子账号。", isError: true); return; }

        await AdmRunAsync("正在恢复…", async client =>
        {
            await client.RestoreSubaccountAsync(CloudBaseUrl, AdminAccountToken, sub.Id);
            return $"已恢复「{sub.Name}」—— 它的邮箱密码还在，本人可以直接登录。";
        });
    }

    /// <summary>改动类操作统一走这儿：先按住按钮、报「正在…」，成功就报结果、失败报「操作失败」，
    /// 最后把按钮解开并重新拉一次列表。新建、改名、存额度都是同一个套路，没必要各写一遍。</summary>
    private async Task AdmRunAsync(string working, Func<CloudAccountClient, Task<string>> action)
    {
        // AdmSetBusy takes an enabled flag, so false locks the buttons here and the finally block
        // unlocks them whether the action succeeds or throws.
        AdmSetBusy(false);
        ShowAdmStatus(working, isError: false);
        try
        {
            var client = new CloudAccountClient(Services.HttpClient, Services.Logger.Write);
            // The action returns the success text; an exception skips it, and VideoStudioException
            // messages are shown as they are while others get a prefix.
            var ok = await action(client);
            ShowAdmStatus(ok, isError: false);
        }
        catch (VideoStudioException ex) { ShowAdmStatus(ex.Message, isError: true); }
        catch (Exception ex) { ShowAdmStatus($"操作失败：{ex.Message}", isError: true); }
        finally { AdmSetBusy(true); }

        // The reload runs after errors too, so the list shows the server state after every
        // attempt.
        await AdmReloadAsync();
    }

    private void AdmSetBusy(bool enabled)
    {
        AdmCreateButton.IsEnabled = enabled;
        AdmRenameButton.IsEnabled = enabled;
        AdmQuotaButton.IsEnabled = enabled;
        AdmCredentialsButton.IsEnabled = enabled;
        AdmToggleEnabledButton.IsEnabled = enabled;
        AdmDeleteButton.IsEnabled = enabled;
        AdmRestoreButton.IsEnabled = enabled;
        AdmRefreshButton.IsEnabled = enabled;
        AdmToggleDeletedButton.IsEnabled = enabled;
    }

    /// <summary>
    /// Mutation handlers read the parent token here; null becomes an empty string rather than an
    /// exception.
    /// </summary>
    private static string AdminAccountToken => Services.Settings.CloudAccountToken ?? string.Empty;

    /// <summary>界面上填的「元」换成账本单位「分」：空着算不限（0），负数算非法，大于 100 万元算笔误。</summary>
    private static int? ToQuotaCent(double yuan)
    {
        if (double.IsNaN(yuan)) return 0;                // 框空着 = 不限
        // The 1,000,000 yuan ceiling keeps the result at most 100,000,000 cents, well inside int.
        if (yuan < 0 || yuan > 1_000_000) return null;
        // Math.Round rounds halves to even by default: 0.125 yuan is 12.5 cents and becomes 12,
        // while 12.5 yuan becomes 1250.
        return (int)Math.Round(yuan * 100);
    }

    /// <summary>
    /// Resets both the new-account inputs and the edit inputs and hides the status line; the
    /// selection and the list are left alone.
    /// </summary>
    private void ClearSubaccountAdminInputs()
    {
        AdmNewName.Text = string.Empty;
        AdmNewEmail.Text = string.Empty;
        AdmNewPassword.Password = string.Empty;
        AdmNewQuota.Value = 0;
        AdmRenameBox.Text = string.Empty;
        AdmQuotaBox.Value = 0;
        AdmEmailBox.Text = string.Empty;
        AdmPasswordBox.Password = string.Empty;
        AdmStatus.Visibility = Visibility.Collapsed;
    }

    private void ShowAdmStatus(string text, bool isError)
    {
        AdmStatus.Text = text;
        AdmStatus.Visibility = Visibility.Visible;
        // Both brushes are looked up in the app resources on each call.
        AdmStatus.Foreground = (Brush)Application.Current.Resources[isError ? "SystemFillColorCriticalBrush" : "TextFillColorSecondaryBrush"];
    }

    // ===================================================================
    // 修改密码 —— 改自己登录账号的密码
    // ===================================================================

    private async void OnChangePassword(object sender, RoutedEventArgs e)
    {
        // Every field and the status line are cleared on each open, so text from an earlier
        // attempt never shows again.
        PwdCurrent.Password = string.Empty;
        PwdNew.Password = string.Empty;
        PwdNew2.Password = string.Empty;
        PwdStatus.Visibility = Visibility.Collapsed;
        ChangePasswordDialog.IsPrimaryButtonEnabled = true;

        var email = Services.Settings.CloudAccountEmail;
        ChangePasswordWho.Text = string.IsNullOrWhiteSpace(email)
            ? "改的是这次登录账号的密码。改完不用重新登录。"
            : $"改的是这次登录账号（{email}）的密码。改完不用重新登录。";

        await ShowDialogAsync(ChangePasswordDialog);
    }

    private async void OnChangePasswordSubmit(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Cancel is set first, so each early return keeps the dialog open with its error shown;
        // only success closes it, through Hide.
        args.Cancel = true;
        var current = PwdCurrent.Password;
        var newPassword = PwdNew.Password;

        // 客户端先把不用请求服务器就能知道的错拦掉 —— 省一次来回并且报得
        // 更干脆（「两次输入不一样」这种本地错，等一趟来回就太钝了）。
        if (string.IsNullOrEmpty(current)) { ShowPasswordStatus("请先填当前密码。", isError: true); return; }
        if (newPassword.Length < 8) { ShowPasswordStatus("新密码至少 8 位。", isError: true); return; }
        if (!string.Equals(newPassword, PwdNew2.Password, StringComparison.Ordinal))
        {
            ShowPasswordStatus("两次输入的新密码不一样。", isError: true);
            return;
        }
        // 改成和当前同一个密码没有意义 —— 这是手滑的那种错，本地先拦住。
        if (string.Equals(newPassword, current, StringComparison.Ordinal))
        {
            ShowPasswordStatus("新密码与当前密码相同，无需修改。", isError: true);
            return;
        }

        var token = Services.Settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token))
        {
            ShowPasswordStatus("现在没有登录信息，请重新登录后再改密码。", isError: true);
            return;
        }

        // 请求自己全包一层：网络真出错了至少在状态框里说一声、对话框就别死在半开着的状态。
        var deferral = args.GetDeferral();
        // The deferral taken above holds the dialog's button handling until the request ends and
        // is completed in finally on every path; the disabled primary button blocks a second
        // submit meanwhile.
        ChangePasswordDialog.IsPrimaryButtonEnabled = false;
        ShowPasswordStatus("正在提交…", isError: false);
        try
        {
            var client = new CloudAccountClient(Services.HttpClient, Services.Logger.Write);
            await client.ChangeMyPasswordAsync(CloudBaseUrl, token, current, newPassword);

            Services.Logger.Write($"账号密码已修改（{Services.Settings.CloudAccountEmail}）—— 令牌不受影响，不用重新登录。");
            ChangePasswordDialog.Hide();
            ViewModel.StatusBar = "密码已修改。下次登录请用新密码（这台机器不用重新登录）。";
        }
        catch (VideoStudioException ex)
        {
            ShowPasswordStatus(ex.Message, isError: true);
            // On error the button is enabled again so the user can correct the input and resubmit.
            ChangePasswordDialog.IsPrimaryButtonEnabled = true;
        }
        catch (Exception ex)
        {
            ShowPasswordStatus($"修改失败：{ex.Message}", isError: true);
            ChangePasswordDialog.IsPrimaryButtonEnabled = true;
        }
        finally
        {
            deferral.Complete();
        }
    }

    private void ShowPasswordStatus(string text, bool isError)
    {
        PwdStatus.Text = text;
        PwdStatus.Visibility = Visibility.Visible;
        PwdStatus.Foreground = (Brush)Application.Current.Resources[isError ? "SystemFillColorCriticalBrush" : "TextFillColorSecondaryBrush"];
    }

    // ===================================================================
    // 余额 / 充值
    // ===================================================================

    private async void OnTopUp(object sender, RoutedEventArgs e)
    {
        // Stops a second top-up dialog from opening while one is shown; the flag is cleared when
        // the dialog returns.
        if (_topUpDialogOpen) return;

        // 起一笔新单之前先收掉上一笔的一切：轮询、二维码、挂着的状态文字。
        StopTopUpPolling();
        // Order id 0 means no order has been placed; OnTopUpQuery and OnTopUpPaid test for it.
        _topUpOrderId = 0;
        HideTopUpQr();
        TopUpStatus.Text = string.Empty;

        TopUpPreset100.IsChecked = true;
        TopUpAmount.Value = 100;
        TopUpAmount.IsEnabled = false;
        TopUpDialog.IsPrimaryButtonEnabled = true;
        TopUpDialog.PrimaryButtonText = "支付宝付款";
        TopUpEnvText.Text = !CloudIdentity.IsSignedIn(Services.Settings)
            ? "请先登录云端账号再充值。"
            : "充值后余额立刻可用于生成；生成仍按原来的规则按秒/按次扣费。";

        _topUpDialogOpen = true;
        await ShowDialogAsync(TopUpDialog);
        _topUpDialogOpen = false;
    }

    private void OnTopUpPresetChanged(object sender, RoutedEventArgs e)
    {
        // Only the radio button that became checked acts; events from one that is not checked are
        // ignored.
        if (sender is not RadioButton radio || radio.IsChecked != true) return;
        if (TopUpAmount is null) return;    // 对话框还没建好就被动了一次 Checked（XAML 加载顺序）

        // Tag holds the preset amount in cents, so "3000" gives 30.0 yuan; a missing, non-numeric
        // or non-positive tag selects a custom amount, which unlocks the box and focuses it.
        var cent = int.TryParse(radio.Tag as string, out var parsed) ? parsed : 0;
        if (cent > 0)
        {
            TopUpAmount.Value = cent / 100.0;
            TopUpAmount.IsEnabled = false;   // 预设档位不用输，省得把 30 打成 3000 那种笔误
        }
        else
        {
            TopUpAmount.IsEnabled = true;
            TopUpAmount.Focus(FocusState.Programmatic);
        }
    }

    /// <summary>充值对话框刚要打开（OnTopUp）和一笔充值到账的时候用 —— 否则上一笔的二维码会留在新对话框里。</summary>
    private void HideTopUpQr()
    {
        TopUpQrPanel.Visibility = Visibility.Collapsed;
        TopUpQrImage.Source = null;
        TopUpBrowserLink.Visibility = Visibility.Collapsed;
        // The stored pay URL is cleared too, so no link from the previous order stays behind.
        _topUpPayUrl = string.Empty;
    }

    /// <summary>手动查单。args.Cancel 让对话框不关掉 —— 用户能看见查单的结果再决定关不关。</summary>
    private async void OnTopUpQuery(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        args.Cancel = true;

        var orderId = _topUpOrderId;
        if (orderId == 0)
        {
            TopUpStatus.Text = "还没下单 —— 先点「支付宝付款」。";
            return;
        }

        TopUpStatus.Text = "正在向支付宝查这一笔…";
        // Asks the pay service to sync this order; a null result counts as a failed query and the
        // dialog stays open for another try.
        var observed = await Services.Pay().SyncAsync(orderId, CancellationToken.None);
        if (observed is null)
        {
            TopUpStatus.Text = "查单失败（可能网络不通或支付环境没配好），稍后再试；只要付成功了，支付宝还会再通知我们一次。";
            return;
        }

        // A paid result goes through the same handler the poller uses.
        if (observed.Order.IsPaid) OnTopUpPaid(observed);
        else TopUpStatus.Text = $"支付宝那边还没有付款成功（状态：{observed.Order.Status}）。";
    }

    private void OnTopUpClosed(ContentDialog sender, ContentDialogClosedEventArgs args) => StopTopUpPolling();

    private void StartTopUpPolling()
    {
        // An earlier poller is stopped first, so at most one runs at a time.
        StopTopUpPolling();

        _topUpPolling = new CancellationTokenSource();
        var cancellation = _topUpPolling.Token;
        // The order id is captured now, so polling for a later order needs a new start.
        var orderId = _topUpOrderId;

        // 对话框关闭 / 停止充值轮询 / 拿到结果就收；3 秒一次，十分钟后自己停。
        _ = Task.Run(async () =>
        {
            // With a 3-second delay and a 10-minute deadline, the loop makes at most about 200
            // status calls.
            var deadline = DateTimeOffset.Now.AddMinutes(10);
            while (!cancellation.IsCancellationRequested && DateTimeOffset.Now < deadline)
            {
                try
                {
                    // The delay comes before each query and takes the token, so cancelling makes
                    // it throw OperationCanceledException and the loop ends.
                    await Task.Delay(TimeSpan.FromSeconds(3), cancellation);

                    var status = await Services.Pay().StatusAsync(orderId, cancellation);
                    if (status.Order.IsPaid)
                    {
                        // The loop runs on a thread pool thread, so the paid handler is queued
                        // onto the page's dispatcher before it touches the UI.
                        DispatcherQueue.TryEnqueue(() => OnTopUpPaid(status));
                        break;
                    }
                }
                catch (OperationCanceledException) { break; }
                catch (Exception) { /* 下一圈再试一次。 */ }
            }
        }, cancellation);
    }

    private void StopTopUpPolling()
    {
        // Does nothing when no poller is running, because both calls use null-conditional access.
        _topUpPolling?.Cancel();
        _topUpPolling?.Dispose();
        _topUpPolling = null;
    }

    private async void OnTopUpPaid(CloudPayStatus status)
    {
        StopTopUpPolling();
        HideTopUpQr();

        // 状态里没带余额时再补查一次。
        var balanceDisplay = status.BalanceDisplay;
        // The extra query runs only when the first result had no balance text and an order id is
        // still set; a failure is only logged and the message falls back to saying the balance
        // refreshes later.
        if (string.IsNullOrWhiteSpace(balanceDisplay) && _topUpOrderId != 0)
        {
            try { balanceDisplay = (await Services.Pay().StatusAsync(_topUpOrderId, CancellationToken.None)).BalanceDisplay; }
            catch (Exception ex) { Services.Logger.Write($"充值到账后补查余额失败：{ex.Message}"); }
        }

        TopUpStatus.Text = string.IsNullOrWhiteSpace(balanceDisplay)
            ? $"已到账 {status.Order.AmountDisplay}。（余额稍后会刷新）"
            : $"已到账 {status.Order.AmountDisplay}，当前余额 {balanceDisplay}。";
        TopUpDialog.PrimaryButtonText = "再充一笔";
        TopUpDialog.IsPrimaryButtonEnabled = true;

        // Asks the view model to reload account data so the balance shown elsewhere refreshes.
        ViewModel.RefreshAccountCommand.Execute(null);
    }

    private void OnSignOut(object sender, RoutedEventArgs e)
    {
        ViewModel.SignOutCommand.Execute(null);
        ViewModel.StatusBar = "已退出云端登录。下次生成前需要重新登录。";
    }
}
