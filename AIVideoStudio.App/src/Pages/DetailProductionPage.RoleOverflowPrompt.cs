/*
 * Shows a modal dialog telling the user that a task's image roles exceed the template's display
 * limits, and returns the button pressed. The caller supplies which limits were exceeded and a
 * precomputed trim result. This code only displays them; applying the choice is left to the
 * caller.
 */
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Text;
using System.Net.Http;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage {
    async Task<ContentDialogResult> ResolveRoleOverflowAsync(DetailProductionFacts facts, bool detailOver, bool lookOver, int lookLimit, ProductState state, DetailProductionTemplate template, DetailProductionAutomaticRecipeBuilder.DetailProductionRoleTrimResult trim) {
        // Lookup of evidence by image id; ToDictionary throws if two roles share an ImageId.
        var roles = facts.ImageRoles.ToDictionary(role => role.ImageId, StringComparer.Ordinal);
        var counts = new List<string>();
        // Detail roles are counted through IsDetailRole against a fixed limit of 4, while look
        // roles need an exact "look" match.
        if (detailOver) counts.Add($"细节 {facts.ImageRoles.Count(role => IsDetailRole(role.Role))}/4");
        if (lookOver) counts.Add($"搭配 {facts.ImageRoles.Count(role => role.Role == "look")}/{lookLimit}");
        var panel = new StackPanel { Spacing = 10, Width = 520 };
        panel.Children.Add(new TextBlock { Text = $"「{state.TaskName}」发现图片角色超限：{string.Join("；", counts)}。", FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(new TextBlock { Text = $"{template.Name} 最多展示 4 张细节、{lookLimit} 个搭配。可以直接自动整理，也可以手动选择保留哪几张。", TextWrapping = TextWrapping.Wrap, Opacity = 0.8 });
        // The list of images to be demoted appears only when the trim would change something.
        if (trim.Demoted.Count > 0) {
            panel.Children.Add(new TextBlock { Text = "自动整理会把下面这些改为「其他资料」：", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) });
            foreach (var id in trim.Demoted) {
                // Ids missing from the facts still get listed, with empty evidence.
                var evidence = roles.TryGetValue(id, out var role) ? role.Evidence : string.Empty;
                panel.Children.Add(new TextBlock { Text = $"· {id}：{evidence}", TextWrapping = TextWrapping.Wrap, FontSize = 12, Foreground = UiBrush(255, 217, 166, 65) });
            }
        }
        panel.Children.Add(new TextBlock { Text = "只改图片角色，不会重新分析，也不会重复收分析费。", TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = 0.7 });
        // The primary label names both limits only when both are exceeded. XamlRoot ties the
        // dialog to this page's window.
        var dialog = new ContentDialog {
            Title = "图片角色超限", Content = panel, PrimaryButtonText = detailOver && lookOver ? $"自动整理（细节 4 / 搭配 {lookLimit}）" : "自动保留 4 张", SecondaryButtonText = "手动修改", CloseButtonText = "取消", DefaultButton = ContentDialogButton.Primary, RequestedTheme = ElementTheme.Dark,
            XamlRoot = XamlRoot
        };
        // These overrides restyle only this dialog, widening its max width to 640 so the 520-wide
        // panel fits.
        dialog.Resources["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"];
        dialog.Resources["ContentDialogCornerRadius"] = new CornerRadius(16);
        dialog.Resources["ContentDialogMaxWidth"] = 640d;
        return await dialog.ShowAsync();
    }
}
