/*
 * Builds the detail pane for one history entry from its local job, cloud task, workflow inputs and
 * saved outputs. RenderDetail first serializes a fingerprint of everything the pane displays. If
 * _detailRefresh reports no change for the current owner and entry key, it only refreshes
 * progress. Otherwise it clears DetailPanel and DetailActions and rebuilds, in order: header
 * labels, recovery notice, image details, progress bar, input tiles, output tiles, error text and
 * action buttons. _detailProgress and _detailStage are reset on every rebuild and point only at
 * controls in the current pane.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Windows.System;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage : Page
{
    private void RenderDetail(HistoryEntry entry)
    {
        // Actions are built once so the same list feeds both the fingerprint (by text) and the
        // buttons added at the end.
        var actions = BuildTaskActions(entry);
        // The recovery message counts only for the entry being recovered, and the in-progress text
        // replaces it while _recovering. Starting or finishing recovery therefore changes the
        // fingerprint and forces a rebuild.
        var fingerprint = JsonSerializer.Serialize(new {
            entry.Title, entry.Summary, entry.Status, entry.Cost, entry.StorageText, entry.IsImage,
            RecoveryMessage = string.Equals(_recoverEntryKey, entry.Key, StringComparison.Ordinal)
                ? (_recovering ? "查询中" : _recoverMessage) : null,
            entry.Local?.Record.ImageGenerationCount, entry.Local?.Record.ImageResolution, entry.Local?.Record.RandomIdentitySummary,
            Groups = entry.Local?.MaterialGroups.Select(group => new {
                group.Label, Tiles = group.Tiles.Select(tile => tile.Path)
            }),
            Inputs = WorkflowInputsFor(entry),
            InputError = WorkflowInputError(entry),
            Outputs = entry.Outputs, CloudError = entry.Cloud?.Error ?? entry.Local?.ErrorMessage,
            Remote = entry.Cloud?.Assets.Select(asset => new { asset.Id, asset.FileName, asset.Status, asset.Error }),
            Actions = actions.Select(action => action.Text)
        });
        // The key joins _owner and entry.Key. When NeedsRebuild returns false, the existing tiles
        // are kept and only the progress controls are updated.
        if (!_detailRefresh.NeedsRebuild($"{_owner}|{entry.Key}", fingerprint))
        {
            UpdateDetailProgress();
            return;
        }
        // Cleared so a previous entry's progress controls are not updated after the pane is
        // rebuilt; they are set again only for an active local job.
        _detailProgress = null;
        _detailStage = null;
        DetailPanel.Children.Clear();
        DetailActions.Children.Clear();
        DetailPanel.Children.Add(Label(entry.Title, 20));
        var detailId = Label("任务 ID：" + entry.Id, 12);
        detailId.IsTextSelectionEnabled = true;
        DetailPanel.Children.Add(detailId);
        DetailPanel.Children.Add(Label($"{entry.Summary}\n{entry.Status} · {entry.Cost}", 12));
        DetailPanel.Children.Add(Label(entry.StorageText, 12));
        // The notice appears only for the matching entry with a non-blank message, and it goes
        // into DetailActions rather than DetailPanel.
        if (string.Equals(_recoverEntryKey, entry.Key, StringComparison.Ordinal) &&
            !string.IsNullOrWhiteSpace(_recoverMessage))
        {
            var notice = new Border
            {
                Background = new SolidColorBrush(ColorHelper.FromArgb(38, 156, 141, 246)),
                BorderBrush = new SolidColorBrush(ColorHelper.FromArgb(102, 156, 141, 246)),
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12, 9, 12, 9)
            };
            // The Auto column holds the ring and the Star column gives the message the remaining
            // width to wrap in. Without recovery in progress, column 0 stays empty.
            var content = new Grid { ColumnSpacing = 9, VerticalAlignment = VerticalAlignment.Center };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            if (_recovering)
            {
                var ring = new ProgressRing
                {
                    IsActive = true, Width = 18, Height = 18,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(ring, 0);
                content.Children.Add(ring);
            }
            var status = Label(_recoverMessage, 13);
            status.TextWrapping = TextWrapping.Wrap;
            Grid.SetColumn(status, 1);
            content.Children.Add(status);
            notice.Child = content;
            DetailActions.Children.Add(notice);
        }
        // A null resolution is displayed as 2K.
        if (entry.Local is { } localInput && entry.IsImage)
            DetailPanel.Children.Add(Label($"{localInput.Record.ImageGenerationCount} 张 · {localInput.Record.ImageResolution ?? "2K"}", 12));
        // The identity line is shown only for image entries whose identity source is AiGenerated
        // and whose summary is non-blank.
        if (entry.Local is { } identityInput && entry.IsImage &&
            identityInput.Record.ImageIdentitySource == ModelPhotoIdentitySource.AiGenerated &&
            !string.IsNullOrWhiteSpace(identityInput.Record.RandomIdentitySummary))
        {
            var identity = Label($"随机模特（AI生成）：{identityInput.Record.RandomIdentitySummary}", 13);
            identity.TextWrapping = TextWrapping.Wrap;
            DetailPanel.Children.Add(identity);
        }
        if (entry.Local is { IsActive: true } active)
        {
            _detailProgress = new ProgressBar { Value = active.Progress, IsIndeterminate = active.IsIndeterminate };
            _detailStage = Label(entry.ProgressText, 12);
            DetailPanel.Children.Add(_detailProgress);
            DetailPanel.Children.Add(_detailStage);
        }
        DetailPanel.Children.Add(Label("输入素材", 16));
        // Vertical scrolling is disabled so the grid grows inside the outer pane instead of
        // scrolling on its own.
        var self = new GridView { SelectionMode = ListViewSelectionMode.None, IsItemClickEnabled = false };
        ScrollViewer.SetVerticalScrollBarVisibility(self, ScrollBarVisibility.Disabled);
        var inputs = WorkflowInputsFor(entry);
        // Inputs come from one source in priority order: workflow inputs when non-null (even if
        // empty), then local material groups, then non-output cloud assets unless
        // HidesPublicStyleCloudInputs hides them.
        if (inputs is not null)
        {
            foreach (var material in inputs) self.Items.Add(WorkflowInputTile(entry, material));
        }
        else if (entry.Local is { } localJob)
        {
            foreach (var group in localJob.MaterialGroups)
                foreach (var tile in group.Tiles)
                    self.Items.Add(LocalTile(tile.Path, tile.IsVideo, group.Label, false, null, 0, entry, _detailPreviewGate));
        }
        else if (!HidesPublicStyleCloudInputs(entry) && entry.Cloud is { } cloud)
        {
            foreach (var asset in cloud.Assets.Where(a => !HistoryEntry.IsOutput(a)))
                self.Items.Add(RemoteTile(entry, asset, false));
        }
        DetailPanel.Children.Add(self);
        AddWorkflowInputStatus(entry);
        DetailPanel.Children.Add(Label("生成结果", 16));
        var output = new GridView { SelectionMode = ListViewSelectionMode.None };
        ScrollViewer.SetVerticalScrollBarVisibility(output, ScrollBarVisibility.Disabled);
        // localImages lists outputs that exist on disk and are image paths, and serves as the
        // viewer's browse list. FindIndex matches case-insensitively, and Math.Max turns a miss
        // (-1) into 0. Example: with existing [a.png, b.mp4, c.png], localImages is [a.png,
        // c.png], b.mp4 gets 0 and c.png gets 1.
        var localImages = entry.Outputs.Where(item => File.Exists(item) && ImageViewer.IsImagePath(item)).ToList();
        for (var index = 0; index < entry.Outputs.Count; index++)
        {
            var local = entry.Outputs[index];
            output.Items.Add(LocalTile(local, !ImageViewer.IsImagePath(local), IsLookCard(entry, local) ? "妆容 look card" : "已保存到本机", true,
                localImages, Math.Max(0, localImages.FindIndex(item => string.Equals(item, local, StringComparison.OrdinalIgnoreCase)))
                , entry, _detailPreviewGate));
        }
        // A remote output is skipped when its saved copy still exists or it matches the local
        // record. A ready asset is also skipped when local shots reach the target and are not
        // fewer than the remote outputs. Example: an image job with ImageShotTarget 0 has target
        // Math.Max(1, 0) = 1, so ShotOutputCount 1 with RemoteOutputCount 1 skips it.
        if (entry.Cloud is { } image)
            foreach (var asset in image.Assets.Where(HistoryEntry.IsOutput))
            {
                if (_saved.TryGetValue(FileKey(entry.Id, asset.Id), out var existing) && File.Exists(existing)) continue;
                if (asset.Status == "ready" && entry.Local is { } job &&
                    entry.ShotOutputCount >= (entry.IsImage ? Math.Max(1, job.ImageShotTarget) : 1) &&
                    entry.ShotOutputCount >= entry.RemoteOutputCount) continue;
                if (HistoryResultFiles.MatchesLocal(entry.Local?.Record, asset)) continue;
                output.Items.Add(RemoteTile(entry, asset, true));
            }
        DetailPanel.Children.Add(output);
        // With no tiles, a completed entry that has a cloud task gets the archiving message; every
        // other case shows entry.ResultHint.
        if (output.Items.Count == 0) DetailPanel.Children.Add(Label(
            entry.Status == "已完成" && entry.Cloud is not null
                ? "云端结果正在归档，稍后刷新即可查看。"
                : entry.ResultHint, 12));
        // The cloud error takes precedence over the local error message, and blank text is not
        // shown.
        if ((entry.Cloud?.Error ?? entry.Local?.ErrorMessage) is { } error && !string.IsNullOrWhiteSpace(error)) DetailPanel.Children.Add(Label(error, 12));
        // Buttons are appended after any recovery notice, so the notice sits first in
        // DetailActions.
        foreach (var action in actions) DetailActions.Children.Add(Action(action.Text, action.Run, action.Enabled));
    }
}
