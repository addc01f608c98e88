/*
 * Code-behind for the settings page. It binds to the app's shared settings view model, or to a new
 * one when none exists. Its handlers pick folders, schedule or cancel a move of the data directory
 * through AppPaths.DataLocation, store default options from radio buttons, switch between a
 * one-column and a two-column layout, and open dialogs. In the constructor, ViewModel is assigned
 * before InitializeComponent, and UpdateDataLocationStatus runs after it, because that method
 * writes to named controls.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class SettingsPage : Page
{
    public SettingsPage()
    {
        // Falls back to a fresh SettingsViewModel when App.ViewModel or its Settings is null, so
        // ViewModel is never null.
        ViewModel = App.ViewModel?.Settings ?? new SettingsViewModel();
        // Required caching keeps this page instance when it is navigated back to, so the
        // constructor's setup is not repeated.
        NavigationCacheMode = NavigationCacheMode.Required;
        InitializeComponent();
        UpdateDataLocationStatus();
        // The preview card appears only when the variable is exactly "1"; any other value, or no
        // variable, collapses it.
        DialogPreviewCard.Visibility = Environment.GetEnvironmentVariable("AIVIDEO_DIALOG_PREVIEW") == "1"
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    public SettingsViewModel ViewModel { get; }
    /// <summary>
    /// Each read either returns the app's composer or builds a new one with a callback that ignores
    /// jobs, so fallback instances are not shared between reads.
    /// </summary>
    public ComposerViewModel FramingComposer =>
        App.ViewModel?.Composer ?? new ComposerViewModel((JobRecord _) => { }, null, null);

    private async void OnShowReleaseIntro(object sender, RoutedEventArgs e)
    {
        await ReleaseIntroDialog.ShowAsync(XamlRoot);
    }

    private async void OnEditFramingMix(object sender, RoutedEventArgs e)
    {
        // Unlike FramingComposer, this handler gives up without opening the dialog when the app
        // has no composer.
        if (App.ViewModel?.Composer is not { } composer) return;
        await FramingMixDialog.ShowAsync(XamlRoot, composer);
    }

    private async void OnPhotoFinish(object sender, RoutedEventArgs e)
    {
        await PhotoFinishDialog.ShowAsync(XamlRoot);
    }
    
    private async void OnPreviewDialogError(object sender, RoutedEventArgs e)
    {
        await AppDialogs.ShowErrorAsync(
            "任务没有成功",
            "余额不足，本次没有提交生成。已冻结的预授权会自动释放，不需要重复提交。",
            "requestId: 7f3c2a91-4d18-4e0b-9c55-0f7a91b3d6e2\nstatus: 402 insufficient_balance\nendpoint: POST /cloud/image-jobs",
            "拍照任务 · 现在",
            null
        );
    }

    private async void OnPreviewDialogWarning(object sender, RoutedEventArgs e)
    {
        await AppDialogs.ShowWarningAsync(
            "有 3 张图片没有加入",
            "本次只加入了前 6 张，未加入的图片仍在原文件夹里，可以移除部分素材后重新添加。",
            "未加入：IMG_2041.JPG、IMG_2042.JPG、IMG_2043.JPG",
            "输入素材 · 最多 6 张"
        );
    }

    private async void OnPreviewDialogSuccess(object sender, RoutedEventArgs e)
    {
        await AppDialogs.ShowSuccessAsync(
            "已保存到本机",
            "新增 2 张图片，可在任务历史里继续查看。",
            "输出目录：D:\\AIVideoStudio\\图片任务\\拍照任务 10-24 00:51",
            "任务历史 · 刚刚"
        );
    }

    private async void OnPreviewDialogInfo(object sender, RoutedEventArgs e)
    {
        await AppDialogs.ShowInfoAsync(
            "正在后台继续生成",
            "关闭这个窗口不会停止任务，完成后会自动保存到本机。",
            "任务 ID：qahistoryviewer0000000000000001\n查询间隔：60 秒\n自动查询窗口：60 分钟",
            "图片任务 · 已用 12 秒"
        );
    }

    private async void OnPreviewDialogConfirm(object sender, RoutedEventArgs e)
    {
        // The fifth argument is false here and true in OnPreviewDialogDanger; the confirmation
        // result is ignored in both.
        await AppDialogs.ConfirmAsync(
            "放弃这次修改？",
            "关闭后，本次选择的素材和参数不会保留。",
            "放弃修改",
            "取消",
            false,
            null,
            "拍照片 · 未保存"
        );
    }

    private async void OnPreviewDialogDanger(object sender, RoutedEventArgs e)
    {
        await AppDialogs.ConfirmAsync(
            "移入回收站？",
            "这条风格和它的分析结果会移入回收站，一周内可以恢复。",
            "移入回收站",
            "取消",
            true,
            null,
            "风格库 · ACE"
        );
    }

    private async void OnPreviewDialogMulti(object sender, RoutedEventArgs e)
    {
        // Builds the request directly to get primary, secondary and close buttons; the awaited
        // result is unused.
        await AppDialogs.ShowAsync(new AppDialogRequest
        {
            Kind = AppDialogKind.Action,
            Title = "这一步没有完成",
            Meta = "商品匹配分析 · 14:32",
            Message = "上游返回超时，已经自动重试 1 次。可以直接重试，或先查看日志确认原因。",
            Detail = "requestId: a91cd0f2-5b77-4c1a-9d2e-3b7c1f0a6e11\nstatus: 504 gateway_timeout\nretry: 1/3",
            PrimaryText = "重试",
            SecondaryText = "查看日志",
            CloseText = "关闭"
        });
    }

    /// <summary>
    /// An explicit message wins. Otherwise a pending root produces the migration notice, and no
    /// pending root falls back to DataLocationError or "". Example: message null, PendingRoot null,
    /// error null gives "", so the status is collapsed. The cancel button is shown only while a
    /// move is pending.
    /// </summary>
    private void UpdateDataLocationStatus(string? message = null)
    {
        try
        {
            var pending = AppPaths.DataLocation.PendingRoot;
            DataLocationStatus.Text = message ?? (pending is null
                ? AppPaths.DataLocationError ?? ""
                : $"下次启动时迁移到：{pending}。正在运行的任务继续使用当前目录。");
            DataLocationStatus.Visibility = string.IsNullOrEmpty(DataLocationStatus.Text) ? Visibility.Collapsed : Visibility.Visible;
            CancelDataLocationButton.Visibility = pending is null ? Visibility.Collapsed : Visibility.Visible;
        }
        catch (Exception ex)
        {
            // On failure the cancel button's visibility is left as it was.
            DataLocationStatus.Text = "数据位置配置读取失败：" + ex.Message;
            DataLocationStatus.Visibility = Visibility.Visible;
        }
    }

    private async void OnPickDataDirectory(object sender, RoutedEventArgs e)
    {
        // Disabled so a second picker cannot open while one is awaited; the finally block
        // re-enables it, even after an early return.
        ChangeDataLocationButton.IsEnabled = false;
        try
        {
            var target = await FilePickerHelpers.PickFolderAsync(App.MainWindowHandle);
            if (target is null) return;

            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = "更改数据位置",
                Content = $"新位置：{target}\n\n请选择空文件夹。下次启动时复制设置、任务记录和本地素材，完成后使用新位置；原目录保留备份。当前任务不会中断。",
                PrimaryButtonText = "下次启动迁移",
                CloseButtonText = "取消",
                DefaultButton = ContentDialogButton.Primary
            };
            // Any result other than Primary, such as Close, abandons the change.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

            // Only records the move from the current root. The status refresh then reads
            // PendingRoot to show the notice and the cancel button.
            AppPaths.DataLocation.Schedule(AppPaths.RootDirectory, target);
            UpdateDataLocationStatus();
        }
        catch (Exception ex)
        {
            // Failures from the picker, the dialog or Schedule all end up in the status line and
            // the log.
            UpdateDataLocationStatus("无法更改数据位置：" + ex.Message);
            Services.Logger.Write("更改数据位置失败：" + ex.Message);
        }
        finally
        {
            ChangeDataLocationButton.IsEnabled = true;
        }
    }

    private void OnCancelDataDirectory(object sender, RoutedEventArgs e)
    {
        try
        {
            AppPaths.DataLocation.Cancel();
            // This message replaces the pending or error text, but the cancel button still follows
            // PendingRoot.
            UpdateDataLocationStatus("已取消更改，继续使用当前目录。");
        }
        catch (Exception ex)
        {
            UpdateDataLocationStatus("取消更改失败：" + ex.Message);
        }
    }

    private void OnDefaultOptionChecked(object sender, RoutedEventArgs e)
    {
        // One handler serves four radio groups. It skips unchecked senders, tags that are missing
        // or not strings, and tags that are not integers. Example: Tag "2" in VideoResSeg sets
        // VideoResolutionIndex to 2. Unknown group names change nothing.
        if (sender is not RadioButton { IsChecked: true, Tag: string tag } rb
            || !int.TryParse(tag, out var value)) return;

        switch (rb.GroupName)
        {
            case "DefaultModeSeg": ViewModel.DefaultModeIndex = value; break;
            case "VideoResSeg": ViewModel.VideoResolutionIndex = value; break;
            case "ImageResSeg": ViewModel.ImageResolutionIndex = value; break;
            case "PhotoStyleSeg": ViewModel.PhotoStyleIndex = value; break;
        }
    }

    private void OnSettingsColumnsSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // At 1040 or wider, the second column takes star width and the panel moves to column 1,
        // row 0. Below that, the column shrinks to zero and the panel stacks in row 1 of column 0.
        var wide = e.NewSize.Width >= 1040;
        SettingsSecondaryColumn.Width = wide ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        Grid.SetColumn(SettingsSecondaryPanel, wide ? 1 : 0);
        Grid.SetRow(SettingsSecondaryPanel, wide ? 0 : 1);
    }

    private async void OnPickOutputDirectory(object sender, RoutedEventArgs e)
    {
        var folder = await FilePickerHelpers.PickFolderAsync(App.MainWindowHandle);
        // A cancelled picker returns null and leaves the setting untouched.
        if (folder is not null)
        {
            ViewModel.OutputDirectory = folder;
            ViewModel.SaveOutputDirectory();
        }
    }

    private void OnOutputDirectoryLostFocus(object sender, RoutedEventArgs e)
    {
        // Saves OutputDirectory when the control loses focus, so edits made without the picker are
        // also persisted.
        ViewModel.SaveOutputDirectory();
    }

    private void OnOpenGuide(object sender, RoutedEventArgs e)
    {
        // Navigation is skipped when App.ViewModel is null, but the status text is shown either
        // way.
        App.ViewModel?.RequestNavigation("guided-help");
        GuideStatusText.Text = "已打开客户端操作引导，可跟着操作或先免费演练。";
        GuideStatusText.Visibility = Visibility.Visible;
    }
}
