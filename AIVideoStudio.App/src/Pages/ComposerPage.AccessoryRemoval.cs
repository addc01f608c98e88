/*
 * Runs three dialog flows for the composer page. An accessory-removal picker combines six fixed
 * accessories with a free-text list, validates them, and saves them through the view model. A
 * pre-submit check runs face detection on the photo backgrounds off the UI thread and asks before
 * continuing if people are found. A recommendation editor borrows an already-open host dialog,
 * swaps in its own form, and restores the dialog's title, content and close text when it finishes.
 * The editor's result comes from a TaskCompletionSource that is completed by Save, by closing the
 * dialog, or by cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// 创作页
/// </summary>
public sealed partial class ComposerPage : Page
{
    private async Task ConfigureAccessoryRemovalAsync()
    {
        // Blocks a second dialog while one is open; the finally block clears the flag so the
        // dialog can open again even after a failure.
        if (_accessoryRemovalDialogOpen) return;
        _accessoryRemovalDialogOpen = true;
        try
        {
            // Loaded into a set so that each checkbox's initial state below is a single Contains
            // lookup.
            var current = ViewModel.CaptureVideoAccessoryRemoval().ToHashSet();
            var currentCustom = ViewModel.CaptureVideoAccessoryRemovalCustom();
            var items = new[]
            {
                (VideoAccessory.Hat, "帽子"),
                (VideoAccessory.Glasses, "眼镜"),
                (VideoAccessory.Earrings, "耳饰"),
                (VideoAccessory.Necklace, "项链"),
                (VideoAccessory.Scarf, "围巾"),
                (VideoAccessory.Bag, "包")
            };
            var controls = new List<(VideoAccessory Value, CheckBox Check)>();
            var grid = new Grid { ColumnSpacing = 20, RowSpacing = 8 };
            // A 2-column by 3-row grid holds exactly the six items; a seventh item would fall into
            // an undefined row.
            for (var i = 0; i < 2; i++) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            for (var i = 0; i < 3; i++) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i];
                var check = new CheckBox { Content = item.Item2, IsChecked = current.Contains(item.Item1), MinWidth = 0 };
                // Items fill row by row: index i goes to row i/2 and column i%2, so index 3
                // (necklace) lands at row 1, column 1.
                Grid.SetRow(check, i / 2);
                Grid.SetColumn(check, i % 2);
                grid.Children.Add(check);
                controls.Add((item.Item1, check));
            }
            var custom = new TextBox
            {
                Header = "其他配饰（用顿号或逗号分隔）",
                PlaceholderText = "例如：手套、手表、腰带、鞋",
                Text = string.Join("、", currentCustom),
                MaxLength = 200,
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = false
            };
            var panel = new StackPanel { Spacing = 12 };
            panel.Children.Add(new TextBlock { Text = "可多选。只移除原视频中的配饰；有对应新商品时替换为新商品。", TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(grid);
            panel.Children.Add(custom);
            panel.Children.Add(new TextBlock { Text = "上面没有的配饰可写在“其他配饰”，会按填写的名称写入提示词。", TextWrapping = TextWrapping.Wrap, Opacity = 0.7 });
            panel.Children.Add(new TextBlock { Text = "保存后，下次自动沿用此配置。", TextWrapping = TextWrapping.Wrap, Opacity = 0.7 });
            var error = new TextBlock { TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
            panel.Children.Add(error);
            var dialog = new ContentDialog
            {
                Title = "移除配饰",
                Content = panel,
                PrimaryButtonText = "保存",
                CloseButtonText = "取消",
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = XamlRoot,
                RequestedTheme = ElementTheme.Dark
            };
            // Validation runs inside the primary-button handler; setting args.Cancel keeps the
            // dialog open so the user can correct the input.
            dialog.PrimaryButtonClick += (_, args) =>
            {
                var values = controls.Where(x => x.Check.IsChecked == true).Select(x => x.Value).ToArray();
                // Full-width and ASCII commas are turned into 、 before splitting, then entries are
                // trimmed, blanks dropped and duplicates removed; "手套, 手表，手套" becomes ["手套","手表"].
                var customValues = (custom.Text ?? "").Replace("，", "、").Replace(",", "、").Split("、").Select(x => x.Trim()).Where(x => x.Length > 0).Distinct().ToArray();
                // Rules are checked in order and only the first failure is shown: checked boxes
                // and custom words are mutually exclusive, each word has at most 12 characters,
                // and there are at most 6 words.
                if (values.Length > 0 && customValues.Length > 0) error.Text = "勾选模式和其他配饰不能同时保存，请清空其中一项";
                else if (customValues.Any(x => x.Length > 12)) error.Text = "其他配饰里的每个词都要在12个字以内";
                else if (customValues.Length > 6) error.Text = "其他配饰里的配饰不要超过6个";
                else error.Text = "";
                // A valid input sets the text to empty, so only a message set above reaches this
                // branch.
                if (!string.IsNullOrWhiteSpace(error.Text))
                {
                    error.Visibility = Visibility.Visible;
                    args.Cancel = true;
                    return;
                }
                // An empty custom list is saved as an empty string; otherwise the words are joined
                // again with 、.
                try { ViewModel.ApplyVideoAccessoryRemoval(values, customValues.Length == 0 ? "" : string.Join("、", customValues)); }
                catch (Exception ex)
                {
                    // If saving throws, the dialog stays open and shows the exception message
                    // instead of closing.
                    args.Cancel = true;
                    error.Text = "配置保存失败：" + ex.Message;
                    error.Visibility = Visibility.Visible;
                    return;
                }
                // Only a checkbox selection ticks _noInventedAccessories; a custom-only save
                // leaves it unchanged.
                if (values.Length > 0) _noInventedAccessories.IsChecked = true;
            };
            // The dialog result is not inspected because saving happens entirely in the click
            // handler.
            await dialog.ShowAsync();
        }
        catch (Exception ex) { if (App.ViewModel is { } vm) vm.StatusBar = $"移除配饰配置未打开：{ex.Message}"; }
        finally { _accessoryRemovalDialogOpen = false; }
    }

    private async Task<bool> ConfirmReferenceBackgroundHasNoPeopleAsync(CancellationToken cancellationToken)
    {
        // Product photos skip the people check and always pass.
        if (ViewModel.IsProductPhoto) return true;
        var backgrounds = EffectivePhotoBackgroundsForSubmit();
        if (backgrounds.Count == 0) return true;
        var cachePath = Path.Combine(AppPaths.RootDirectory, "cache", "reference-background-face");
        IReadOnlyList<string> withPeople;
        try
        {
            // Face classification runs on a thread-pool thread to keep the UI responsive; the
            // detection results are cached under cachePath.
            withPeople = await Task.Run(
                () => ReferenceBackgroundFaceCache.ClassifyWithFaces(CloudFaceService.DetectFaces, cachePath, backgrounds, out _),
                cancellationToken);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            // Any failure other than cancellation is logged and treated as a pass, so submission
            // continues.
            Services.Logger.Write($"背景参考人脸预检失败，继续按原有校验：{ex}");
            return true;
        }
        // With no backgrounds containing people, the method returns without showing a dialog.
        if (withPeople.Count == 0) return true;
        Services.Logger.Write($"背景参考：{withPeople.Count} 张检测到人物，提交前询问客户：" + string.Join("、", withPeople.Select(Path.GetFileName)));
        var dialog = new ContentDialog
        {
            Title = "背景图里检测到人物",
            Content = new TextBlock { Text = $"检测到 {withPeople.Count} 张背景参考里有人物。背景里的人物可能被带进成片，" +
                                              "影响人物、服装或身份一致性。建议先换成没有人的背景。是否继续提交？",
                                      TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = "继续提交",
            CloseButtonText = "取消，换背景",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot,
            RequestedTheme = Microsoft.UI.Xaml.ElementTheme.Dark,
            Resources =
            {
                ["ContentDialogMaxWidth"] = 620.0
            }
        };
        // Only "继续提交" returns true; closing or cancelling returns false and stops submission.
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    /// <summary>
    /// Returns the edited recommendation, or null if the user cancels; throws
    /// OperationCanceledException if the token fires.
    /// </summary>
    private async Task<VideoWorkflowRecommendationEdit?> CaptureEditedRecommendationAsync(VideoWorkflowRecommendationEdit original, bool sceneOnly, ContentDialog dialog, CancellationToken token)
    {
        // Each tuple holds the field header, its initial text and its maximum length; sceneOnly
        // tightens the limits on scene and action.
        var data = new[] { ("方案标题", original.Title, 80), ("方案简介", original.Summary, 600), ("拍摄场景", original.Scene, sceneOnly ? 1600 : 3000), ("动作与镜头", original.Action, sceneOnly ? 2400 : 3000), ("完整脚本", original.Script, 30000) };
        var panel = new StackPanel { Spacing = 10 };
        // The title box stays single-line with a smaller height; every other field accepts line
        // breaks.
        var boxes = data.Select(d => new TextBox { Header = d.Item1, MaxLength = d.Item3, AcceptsReturn = d.Item1 != "方案标题", TextWrapping = TextWrapping.Wrap, MinHeight = d.Item1 == "方案标题" ? 40 : 78, HorizontalAlignment = HorizontalAlignment.Stretch, Text = d.Item2 }).ToArray();
        foreach (var box in boxes) panel.Children.Add(box);
        var save = new Button { Content = "保存方案", MinHeight = 40, HorizontalAlignment = HorizontalAlignment.Stretch };
        panel.Children.Add(save);
        // RunContinuationsAsynchronously keeps the awaiting code below from running inline inside
        // the Save click or Closing handler.
        var completed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        save.Click += (_, _) => completed.TrySetResult(true);
        // Any close of the host dialog while editing counts as cancel, and is blocked so the host
        // dialog stays open and shows its content again. TrySetResult ignores this if Save already
        // completed the task.
        void OnEditCancel(ContentDialog sender, ContentDialogClosingEventArgs args) { args.Cancel = true; completed.TrySetResult(false); }
        void RefreshCommandRow()
        {
            var empty = Array.Exists(boxes, box => string.IsNullOrWhiteSpace(box.Text));
            // Indexes 2 and 3 are scene and action, matching the order of data.
            var details = $"{boxes[2].Text}\n{boxes[3].Text}";
            // Detects an explicit 4-second shot such as "4秒" or "4 s".
            var number = Regex.Match(details, @"4\s*(?:秒|s|S)");
            var sec = @"(\d+(?:\.\d+)?)\s*(?:秒|s|S)";
            // Matches a time point such as "第2秒", "1.5s处" or "每3秒" followed, within 24 characters
            // and without crossing a newline or clause punctuation, by a motion verb; "第2秒轻轻晃动"
            // counts as one hit.
            var hitTimes = Regex.Matches(details, $@"(?:第\s*{sec}\s*秒|{sec}\s*处|每\s*{sec})[^\n，、；;。]{{0,24}}(?:挂|挂耳|带|佩戴|碰撞|撞|撞击|晃动|晃|摇晃|旋转|发光|点亮)");
            // The hint picks the first case that applies: an empty field, then a 4-second shot,
            // then time-point hits, then a generic reminder.
            var alignmentHint = empty ? "\n保存时会检查是否已经明确方案标题、拍摄场景、动作与镜头和完整脚本。"
                : number.Success ? "保存时会再确认 4 秒镜头和取景/出镜是否都能画完。"
                : hitTimes.Count > 0 ? "保存时会确认镜头时长和这些时间点是否一致。"
                : "保存时会再确认镜头时长、时间点和脚本是否一致。";
            save.IsEnabled = !empty;
            save.Content = empty ? "当外框刷新后，方案内容才可保存" : "保存方案";
            // The caption is set only once the button is in a visual tree.
            if (save.XamlRoot != null) AIVideoStudio.App.Controls.GlassButton.SetCaption(save, alignmentHint);
        }
        foreach (var box in boxes)
        {
            box.TextChanged += (_, _) => RefreshCommandRow();
        }
        // The initial call makes the button state reflect the prefilled text before any edit.
        RefreshCommandRow();
        var editDialog = dialog;
        // The host dialog's content, title and close text are saved so the finally block can
        // restore them.
        var previousContent = editDialog.Content;
        var previousTitle = editDialog.Title;
        var previousClose = editDialog.CloseButtonText;
        // Cancelling the token faults the awaited task as cancelled, and the finally block still
        // restores the host dialog.
        using var registration = token.Register(() => completed.TrySetCanceled(token));
        try
        {
            editDialog.Title = "编辑方案";
            editDialog.CloseButtonText = "取消";
            editDialog.Closing += OnEditCancel;
            // Height is the window height minus 220, clamped to 240–640; a 900 height gives 640,
            // and a 400 height gives 240.
            editDialog.Content = new ScrollViewer { Content = panel, MaxHeight = Math.Max(240, Math.Min(640, (XamlRoot?.Size.Height ?? ActualHeight) - 220)) };
            if (!await completed.Task) return null;
            // The recommendation id is kept, and each field is trimmed in the order of data.
            return new VideoWorkflowRecommendationEdit(original.RecommendationId, boxes[0].Text.Trim(), boxes[1].Text.Trim(), boxes[2].Text.Trim(), boxes[3].Text.Trim(), boxes[4].Text.Trim());
        }
        finally
        {
            // The handler is removed first so the host dialog can close normally again.
            editDialog.Closing -= OnEditCancel;
            editDialog.Content = previousContent;
            editDialog.Title = previousTitle;
            editDialog.CloseButtonText = previousClose;
        }
    }
}
