/*
 * Builds two lists in code from the view model held in _model: a column of account buttons and a
 * column of job rows. RenderMembers rebuilds the account column from scratch, but only when a JSON
 * signature of the accounts and the selected id differs from the previous call's. RenderJobs keeps
 * rows between calls, keyed by account id and job id. It reuses a row whose serialized job is
 * unchanged, replaces one that changed, drops rows no longer listed, and then moves rows into the
 * list's order. Clicking an account awaits ShowTasks, clicking a job awaits SelectTask, and job
 * thumbnails are queued to load after their rows exist.
 */
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Windows.UI;
using Windows.UI.Text;
namespace AIVideoStudio.App.Pages;

public sealed partial class SubaccountsPage : Page
{
    private void RenderMembers()
    {
        // The selected id is part of the signature, so changing only the selection still forces a
        // full rebuild, which is what repaints the highlight.
        var signature = JsonSerializer.Serialize(new { Accounts = _model.Accounts.Select(a => a.Data), Selected = _model.Selected?.Data.Id });
        if (_membersRendered == signature) return;
        _membersRendered = signature;
        MembersPanel.Children.Clear();
        // The count comes from Total, not from how many rows are shown, and the noun switches when
        // GlobalTasks is set.
        MembersHeaderCount.Text = $"{_model.Total} 个{(_model.GlobalTasks ? "账号" : "子账号")}";
        var rowIndex = 0;
        foreach (var row in _model.Accounts)
        {
            var account = row.Data;
            var selected = _model.Selected?.Data.Id == account.Id;
            var cell = new Grid { ColumnSpacing = 10, Padding = new Thickness(9, 13, 9, 13) };
            cell.ColumnDefinitions.Add(new() { Width = new(38) });
            cell.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
            var avatar = new Grid { Width = 36, Height = 36 };
            // rowIndex increments after it is read, so rows 0, 2, 4 get the first colour and rows
            // 1, 3, 5 the second.
            avatar.Children.Add(new Ellipse { Fill = Brush(rowIndex++ % 2 == 0 ? "#8C6AF0" : "#627BEA") });
            // A null, empty or whitespace name shows "?"; otherwise the avatar shows the name's
            // first character.
            avatar.Children.Add(new TextBlock { Text = string.IsNullOrWhiteSpace(account.Name) ? "?" : account.Name[..1], HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontSize = 17 });
            Cell(cell, avatar, 0);
            var lines = new StackPanel { Spacing = 5 };
            var header = new Grid();
            header.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            Cell(header, Text(account.Name, 16, null, true), 0);
            // In global mode the account with id 0 gets no label. Otherwise the deleted view
            // labels every row as deleted, and other views show enabled or disabled. The colour
            // follows Enabled in every case, including deleted rows.
            Cell(header, Text(_model.GlobalTasks && account.Id == 0 ? "" : _model.Deleted ? "已删除" : account.Enabled ? "● 已启用" : "● 已禁用", 11,
                account.Enabled ? Green : Muted), 1);
            lines.Children.Add(header);
            lines.Children.Add(Text(account.Email, 12, Muted));
            Cell(cell, lines, 1);
            var button = new Button
            {
                Content = cell,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Padding = new(0),
                Background = Brush(selected ? "#343047" : "#21252B"),
                BorderThickness = new(selected ? 3 : 0, 0, 0, 0),
                BorderBrush = Purple,
                CornerRadius = new(6),
            };
            button.Click += async (_, _) => await ShowTasks(row);
            MembersPanel.Children.Add(button);
            // Selected rows get no divider line after them, which leaves their left accent border
            // to mark them.
            if (!selected)
            {
                MembersPanel.Children.Add(new Border { Height = 1, Background = Brush("#323842"), Margin = new(8, 0, 8, 0) });
            }
        }
    }
    /// <summary>
    /// Main-identity jobs show the email with a main-account tag, and other jobs show the
    /// subaccount name followed by the email.
    /// </summary>
    private static string JobOwner(CloudManagedJob job) => job.IsMainIdentity
        ? $"{job.AccountEmail} · 主账号"
        : $"{job.SubaccountName} · {job.AccountEmail}";

    private void RenderJobs()
    {
        TasksTitle.Text = _model.Selected is { } account ? $"{account.Data.Name}的任务" : "任务记录";
        TasksCount.Text = $"共 {_model.JobTotal} 个任务";
        JobPagingText.Text = $"第 {_model.JobPage} 页";
        // Previous is enabled only after page 1, while Next relies on the model's HasJobNext.
        JobPreviousButton.IsEnabled = _model.JobPage > 1;
        JobNextButton.IsEnabled = _model.HasJobNext;
        // Keys combine account id and job id, so equal job ids under different accounts stay
        // separate rows.
        var currentKeys = _model.Jobs.Select(j => $"{j.Data.AccountId}|{j.Data.JobId}").ToHashSet();
        // The stale keys are copied to an array first, because removing entries from the
        // dictionary while enumerating it would throw.
        foreach (var key in _jobRows.Keys.Where(k => !currentKeys.Contains(k)).ToArray())
        {
            JobsPanel.Children.Remove(_jobRows[key].Row);
            _jobRows.Remove(key);
        }
        // Job rows are buttons, so any bare TextBlock in the panel is an earlier empty-list
        // message. Removing it on every call keeps such messages from piling up.
        foreach (var stale in JobsPanel.Children.OfType<TextBlock>().ToArray())
        {
            JobsPanel.Children.Remove(stale);
        }
        if (_model.Jobs.Count == 0) JobsPanel.Children.Add(new TextBlock { Text = "暂无符合条件的任务。", Foreground = Muted, Margin = new(8, 20, 8, 0) });
        foreach (var item in _model.Jobs)
        {
            var key = $"{item.Data.AccountId}|{item.Data.JobId}";
            var signature = JsonSerializer.Serialize(item.Data);
            // Selection is not part of the signature, so an unchanged row is only restyled and is
            // not rebuilt.
            if (_jobRows.TryGetValue(key, out var existing) && existing.Signature == signature)
            {
                StyleJobSelection(existing.Row, item.Data);
                continue;
            }
            // When the key is missing, existing is the default tuple with a null Row. When the key
            // exists but the signature changed, the old button is removed before its replacement
            // is built.
            if (existing.Row is not null) JobsPanel.Children.Remove(existing.Row);
            var job = item.Data;
            // In global mode the account id must also match, because job ids are only paired with
            // accounts there.
            var selected = _model.Detail?.JobId == job.JobId && (!_model.GlobalTasks || _model.Detail?.AccountId == job.AccountId);
            var root = new Grid { ColumnSpacing = 12, Padding = new(10, 12, 10, 12), MinHeight = 82 };
            root.ColumnDefinitions.Add(new() { Width = new(52) });
            root.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
            root.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            // A TaskKind of "image" gets one glyph and every other kind gets another; preview is
            // the empty image that the queued load fills.
            var thumb = ThumbnailBox(job.TaskKind == "image" ? "\uEB9F" : "\uE714", 52, 55, out var preview);
            Cell(root, thumb, 0);
            var info = new StackPanel { Spacing = 9, VerticalAlignment = VerticalAlignment.Center };
            var jobTitle = Text(job.Title, 16, null, true);
            ToolTipService.SetToolTip(jobTitle, job.Title);
            info.Children.Add(jobTitle);
            if (_model.GlobalTasks) info.Children.Add(Text(JobOwner(job), 12, Muted));
            info.Children.Add(Text($"{SubaccountManagementViewModel.Time(job.CreatedAt)}  |  {Kind(job.TaskKind)}", 12, Muted));
            Cell(root, info, 1);
            var status = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 14, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
            status.Children.Add(Badge(JobStatus(job.Status), Complete(job.Status)));
            var meta = new StackPanel { Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
            meta.Children.Add(Text("¥" + Money(job.BilledCent), 13));
            // The extra small line under the price appears only for these four status values.
            if (job.Status is "running" or "生成中" or "云端排队" or "上传素材") meta.Children.Add(Text("任务占用", 10, Muted));
            status.Children.Add(meta);
            Cell(root, status, 2);
            var button = new Button
            {
                Content = root,
                Padding = new(0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Background = Brush(selected ? "#343146" : "#21252B"),
                BorderBrush = selected ? Purple : Brush("#353A44"),
                BorderThickness = new(selected ? 1 : 0, selected ? 1 : 0, selected ? 1 : 0, 1),
                CornerRadius = new(selected ? 6 : 0),
                Tag = job,
            };
            button.Click += async (_, _) => await SelectTask(item);
            JobsPanel.Children.Add(button);
            // The signature is stored so that the next call can detect whether this job changed.
            _jobRows[key] = (signature, button);
            // The thumbnail loads later and is given the job list's current generation, so that a
            // load begun before the list was read again can be recognised.
            QueuePoster(preview, ct => LoadJobThumbnail(job, preview, _model.WorkGeneration, ct));
        }
        // Reused rows keep their old positions and new rows are appended, so this pass moves every
        // row to its list index. For example, a panel of [A, B] with a new list of [B, A] moves B
        // to index 0, which leaves A at index 1.
        for (var index = 0; index < _model.Jobs.Count; index++)
        {
            var job = _model.Jobs[index].Data;
            var row = _jobRows[$"{job.AccountId}|{job.JobId}"].Row;
            if (JobsPanel.Children.IndexOf(row) != index)
            {
                JobsPanel.Children.Remove(row);
                JobsPanel.Children.Insert(index, row);
            }
        }
    }
    /// <summary>
    /// The image is layered above the icon and has no source yet, so the icon shows until a load
    /// sets one; UniformToFill then crops the picture to fill the box.
    /// </summary>
    private static Grid ThumbnailBox(string glyph, double width, double height, out Image image)
    {
        var box = new Grid { Width = width, Height = height, Background = Brush("#303640"), CornerRadius = new CornerRadius(5) };
        box.Children.Add(new FontIcon { Glyph = glyph, Foreground = Muted, FontSize = 23 });
        image = new Image { Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill };
        box.Children.Add(image);
        return box;
    }
}
