/*
 * Shows a read-only log dialog for one history job. It records the job's state, reads its log on a
 * background thread with a 220,000 limit, and shows at most the last 160,000 characters. The
 * primary button exports that job's debug package and keeps the dialog open.
 */
using System.Runtime.CompilerServices;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage : Page
{
    private async Task ShowTaskLogAsync(JobRecord job)
    {
        // This flag blocks a second dialog while one is pending. The finally block clears it, so
        // both failures and closing allow the dialog to open again.
        if (_taskLogOpen) return;
        _taskLogOpen = true;
        // The owner is captured before the await. The dialog appears only if the page is still
        // loaded and the stored and current owner both still match, so a stale read is dropped.
        var owner = _owner;
        try
        {
            var root = AppPaths.RootDirectory;
            TaskDiagnostics.RecordState(root, job);
            var content = await Task.Run(() => TaskDiagnostics.ReadLog(root, job, 220_000));
            if (!IsLoaded || owner != _owner || owner != OwnerNow()) return;
            var jobText = new TextBlock
            {
                Text = "任务号：" + job.Id,
                IsTextSelectionEnabled = true,
                TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap
            };
            // A 200,000-character log shows a notice plus its last 160,000 characters. The height
            // is the window height minus 320, kept between 160 and 390, so a 600-pixel window
            // gives 280.
            var log = new TextBox
            {
                Text = content.Length <= 160_000 ? content : "（仅显示末尾日志，完整内容请导出）\n" + content[^160_000..],
                IsReadOnly = true,
                AcceptsReturn = true,
                TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
                Height = Math.Max(160, Math.Min(390, XamlRoot.Size.Height - 320)),
                FontSize = 12
            };
            ScrollViewer.SetVerticalScrollBarVisibility(log, ScrollBarVisibility.Auto);
            var status = new TextBlock { Text = "仅导出本任务的调试记录，文件由你手动发送给管理员。", TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, FontSize = 12 };
            // The width is the window width minus 120, kept between 280 and 760.
            var panel = new StackPanel { Width = Math.Max(280, Math.Min(760, XamlRoot.Size.Width - 120)), Spacing = 12 };
            panel.Children.Add(jobText);
            panel.Children.Add(log);
            panel.Children.Add(status);
            var dialog = new ContentDialog
            {
                Title = "本地日志",
                XamlRoot = XamlRoot,
                Content = panel,
                PrimaryButtonText = "导出调试包",
                CloseButtonText = "关闭",
                RequestedTheme = RequestedTheme,
                PrimaryButtonStyle = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["PrimaryActionButtonStyle"]
            };
            dialog.Resources["ContentDialogMaxWidth"] = 880d;
            dialog.PrimaryButtonClick += async (_, args) =>
            {
                // Cancelling the click keeps the dialog open, so the status line can report the
                // export result.
                args.Cancel = true;
                try
                {
                    var saved = await BugReportService.ExportAsync(job.Id, AppPaths.RootDirectory);
                    status.Text = saved ? "诊断包已按当前任务保存，等待你手动发送给管理员。" : "已取消保存。";
                }
                catch (Exception ex)
                {
                    status.Text = "诊断包保存失败：" + ex.Message;
                }
            };
            _ = await dialog.ShowAsync();
        }
        catch (Exception ex) { ViewModel.StatusBar = "打开任务日志失败：" + ex.Message; }
        finally { _taskLogOpen = false; }
    }
}
