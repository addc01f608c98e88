/*
 * Builds two transient overlays for the composer page from code rather than markup. The first
 * shows a script card's full details in a scrollable dialog and can select the script, via the
 * product video view model, if it isn't already selected. The second waits for the page to load,
 * then focuses and outlines the entry control that matches a release feature and anchors a
 * teaching tip to it. The field `_releaseFeatureTip` holds the open tip so that a newer call can
 * close it, and its Closed handler undoes the outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;
using AIVideoStudio.Core.Services;
using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// 剧本详情弹窗：展示核心主张、概述、统一场景与逐镜内容；剧本尚未选中时可在弹窗里直接选中。
    /// </summary>
    private async Task ShowScriptDetailsAsync(ProductVideoScriptCard card)
    {
        var script = card.Script;
        // Takes the available width minus 120 and clamps it to 320–720. For example, a 1000-wide
        // root gives 880, capped at 720, and a 400-wide root gives 280, raised to 320.
        var width = Math.Max(320d, Math.Min(720d, (XamlRoot is null ? ActualWidth : XamlRoot.Size.Width) - 120d));
        var body = new StackPanel { Spacing = 8, Width = width };
        body.Children.Add(EyebrowLabel("核心主张"));
        body.Children.Add(ScriptDetailText(script.Angle));
        body.Children.Add(EyebrowLabel("概述"));
        body.Children.Add(ScriptDetailText(script.VideoSummaryCn));
        body.Children.Add(EyebrowLabel("统一场景"));
        body.Children.Add(ScriptDetailText(script.SceneCn));
        // The header counts the shots and sums their seconds, so three 5-second shots read "3 镜 ·
        // 15 秒".
        body.Children.Add(EyebrowLabel($"镜头（{script.Shots.Count} 镜 · {script.Shots.Sum(shot => shot.Seconds)} 秒）"));
        foreach (var shot in script.Shots)
        {
            var shotPanel = new StackPanel { Spacing = 3 };
            shotPanel.Children.Add(new TextBlock
            {
                Text = $"第 {shot.Index} 镜 · {shot.Seconds} 秒",
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                FontSize = 12.5
            });
            shotPanel.Children.Add(ScriptDetailText("画面：" + shot.VisualCn));
            shotPanel.Children.Add(ScriptDetailText("动作：" + shot.ActionCn));
            shotPanel.Children.Add(ScriptDetailText("机位：" + shot.CameraCn));
            shotPanel.Children.Add(ScriptDetailText("产品重点：" + shot.ProductFocusCn));
            // A blank speaker falls back to a generic on-camera label, and blank dialogue shows a
            // "none" placeholder instead of an empty line.
            var speaker = string.IsNullOrWhiteSpace(shot.SpeakerCn) ? "出镜人物" : shot.SpeakerCn;
            shotPanel.Children.Add(ScriptDetailText("台词（" + speaker + "）：" + (string.IsNullOrWhiteSpace(shot.DialogueCn) ? "（无）" : shot.DialogueCn)));
            body.Children.Add(new Border
            {
                Padding = new Thickness(10),
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(20, 255, 255, 255)),
                Child = shotPanel
            });
        }

        // The price is held in cents and shown as yuan with two decimals, so 990 displays as
        // ¥9.90. A null primary text hides the button when the card is already selected.
        var priceCent = ProductVideo.ScriptChooseCent;
        var dialog = new ContentDialog
        {
            Title = script.Title,
            XamlRoot = XamlRoot,
            CloseButtonText = "关闭",
            PrimaryButtonText = card.IsSelected ? null : $"选中这个剧本 · ¥{(decimal)priceCent / 100m:0.00}",
            DefaultButton = ContentDialogButton.Close,
            RequestedTheme = ElementTheme.Dark,
            Content = new ScrollViewer
            {
                Content = body,
                MaxHeight = Math.Max(280d, Math.Min(640d, (XamlRoot is null ? ActualHeight : XamlRoot.Size.Height) - 180d)),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            }
        };
        // Raises the dialog's width cap so that a body up to 720 wide, plus padding, fits without
        // clipping.
        dialog.Resources["ContentDialogMaxWidth"] = 780d;

        // IsSelected is checked again after the dialog closes, so a card selected while the dialog
        // was open isn't chosen twice.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary || card.IsSelected) return;

        await ProductVideo.ChooseScriptAsync(card, default);
        // Failure is reported through HasProblem and ProblemText rather than by an exception.
        if (ProductVideo.HasProblem)
        {
            await Task.Delay(200);     // 等详情弹窗关掉，避免 ContentDialog 并存异常
            await AIVideoStudio.App.Controls.AppDialogs.ShowErrorAsync("选中失败", ProductVideo.ProblemText, null, null, null);
        }
    }

    /// <summary>
    /// 玩法说明 TeachingTip：把焦点带到对应的入口（复刻参考视频 / 配饰去除 / 原始流程），
    /// 给入口描边高亮，并弹出材料、步骤、示例与注意事项；提示关闭后还原入口原来的边框。
    /// </summary>
    private async Task ShowReleaseFeatureTipAsync(ReleaseFeature feature)
    {
        // If the page isn't loaded yet, waits for Loaded for up to 3 seconds. On timeout it
        // unsubscribes and shows no tip at all.
        if (!IsLoaded)
        {
            var ready = new TaskCompletionSource();
            RoutedEventHandler loaded = null;
            loaded = (_, _) =>
            {
                Loaded -= loaded;
                ready.TrySetResult();
            };
            Loaded += loaded;
            if (await Task.WhenAny(ready.Task, Task.Delay(3000)) != ready.Task)
            {
                Loaded -= loaded;
                return;
            }
        }

        // The accessories feature targets the reference-mode choice while accessory removal is
        // hidden, and the accessory button otherwise. Every other feature targets the original
        // workflow button.
        var accessories = feature.Id == "accessories";
        var needsReferenceMode = accessories && !ViewModel.ShowVideoAccessoryRemoval;
        Control target = needsReferenceMode
            ? ReferenceEditModeChoice
            : accessories ? AccessoryRemovalButton : OriginalWorkflowButton;
        _releaseFeatureMode = accessories ? null : feature.Id;
        // Closing the previous tip runs its Closed handler, which restores that tip's target
        // border.
        if (_releaseFeatureTip != null) _releaseFeatureTip.IsOpen = false;

        target.StartBringIntoView();
        target.Focus(FocusState.Programmatic);
        // The pause lets the scroll into view settle. Loaded state is checked again because the
        // page may have unloaded during the wait.
        await Task.Delay(250);
        if (!IsLoaded) return;

        var panel = new StackPanel { Spacing = 8, MaxWidth = 380 };
        foreach (var text in new[] { feature.Materials, feature.Steps, feature.Example, feature.Note })
        {
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });
        }

        // The tip height is the root height minus 250, clamped to 120–350. Without a root, 600 is
        // assumed, giving 350.
        var tip = new TeachingTip
        {
            Target = target,
            Title = feature.Title,
            IsLightDismissEnabled = true,
            CloseButtonContent = "知道了",
            ActionButtonContent = needsReferenceMode ? "切换到复刻参考视频" : accessories ? "打开配饰设置" : "打开玩法设置",
            Content = new ScrollViewer
            {
                Content = panel,
                MaxHeight = Math.Max(120d, Math.Min(350d, (XamlRoot is null ? 600d : XamlRoot.Size.Height) - 250d))
            }
        };
        target.Resources["ReleaseFeatureTip"] = tip;
        _releaseFeatureTip = tip;

        // ReadLocalValue yields UnsetValue when no local value exists, so the close handler can
        // clear the property instead of pinning a style value.
        var oldBrush = target.ReadLocalValue(Control.BorderBrushProperty);
        var oldThickness = target.ReadLocalValue(Control.BorderThicknessProperty);
        target.BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 171, 139, 251));
        target.BorderThickness = new Thickness(2);

        tip.ActionButtonClick += (_, _) =>
        {
            tip.IsOpen = false;
            target.Focus(FocusState.Programmatic);
        };
        // Closing the tip on Unloaded ensures the Closed handler still restores the border and
        // releases the field.
        RoutedEventHandler closeOnUnload = (_, _) => tip.IsOpen = false;
        Unloaded += closeOnUnload;
        tip.Closed += (_, _) =>
        {
            Unloaded -= closeOnUnload;
            if (oldBrush == DependencyProperty.UnsetValue) target.ClearValue(Control.BorderBrushProperty);
            else target.SetValue(Control.BorderBrushProperty, oldBrush);
            if (oldThickness == DependencyProperty.UnsetValue) target.ClearValue(Control.BorderThicknessProperty);
            else target.SetValue(Control.BorderThicknessProperty, oldThickness);
            target.Resources.Remove("ReleaseFeatureTip");
            // The field is cleared only if it still points to this tip, since a newer call may
            // already have replaced it.
            if (_releaseFeatureTip == tip) _releaseFeatureTip = null;
        };
        tip.IsOpen = true;
    }
}
