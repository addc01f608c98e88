/*
 * Builds the product-video script edit dialog. EditProductVideoScriptAsync fills a
 * ProductVideoScriptForm with text fields holding the script's current values and one editor per
 * existing shot. It wires the form's own add-shot and save handlers to the buttons, stacks
 * everything in a scrolling ContentDialog, and awaits it before reading the form's Result.
 * ScriptDetailText makes wrapped, selectable, dimmed text for the details view.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The product-video script dialogs' builders: the edit form and the text pieces of the details view.
public sealed partial class ComposerPage
{
    /// <summary>The edited script when saved and valid; null when closed.</summary>
    private async Task<ProductVideoScriptEdit?> EditProductVideoScriptAsync(ProductVideoScript script)
    {
        var form = new ProductVideoScriptForm
        {
            Owner = this,
            Title = AuditTextField("标题", script.Title, 40, false),
            Angle = AuditTextField("核心主张", script.Angle, 200, true),
            Summary = AuditTextField("概述", script.VideoSummaryCn, 400, true),
            Scene = AuditTextField("统一场景", script.SceneCn, 300, true),
            ShotsHost = new StackPanel { Spacing = 8 },
            Total = new TextBlock { FontWeight = FontWeights.SemiBold },
            Status = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["SystemFillColorCriticalBrush"] },
            AddShot = new Button { Content = "添加一镜" },
        };
        foreach (var shot in script.Shots) form.AddShotEditor(shot);
        // Adding shots is capped at nine, so a script that already has nine or more shots opens
        // with the button disabled.
        form.AddShot.IsEnabled = form.Editors.Count < 9;
        form.AddShot.Click += form.OnAddShotClick;
        var save = new Button { Content = "保存", Style = (Style)Application.Current.Resources["AccentButtonStyle"] };
        save.Click += form.OnSaveClick;
        var body = new StackPanel { Spacing = 8, Width = 560 };
        // The order of this array is the on-screen order, from the top fields down to the save
        // button.
        foreach (var part in new UIElement[] { form.Title, form.Angle, form.Summary, form.Scene, form.Total, form.ShotsHost, form.AddShot, form.Status, save })
            body.Children.Add(part);
        form.Dialog = new ContentDialog
        {
            Title = "编辑剧本",
            XamlRoot = XamlRoot,
            CloseButtonText = "取消",
            Content = new ScrollViewer { Content = body, MaxHeight = 640, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
        };
        // Raises this dialog's width cap so the 560-wide body is not squeezed by the default
        // limit.
        form.Dialog.Resources["ContentDialogMaxWidth"] = 640d;
        await form.Dialog.ShowAsync();
        return form.Result;
    }

    /// <summary>
    /// Null text shows as an empty block.
    /// </summary>
    private static TextBlock ScriptDetailText(string? text) =>
        new() { Text = text ?? "", TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true, Opacity = 0.85 };
}
