using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// Picks what a style's reference photo is used for. The photo's roles in force start ticked; roles
/// the service set aside for this photo are named below the list.
/// </summary>
public sealed class ReferenceRoleDialog : ContentDialog
{
    private static readonly (string Role, string Label)[] Known =
    [
        ("outfit", "穿搭"),
        ("item", "单品"),
        ("mood", "摄影氛围"),
        ("layout", "版式"),
    ];

    private readonly List<(string Role, CheckBox Box)> _boxes = [];

    public ReferenceRoleDialog(IEnumerable<string> effectiveRoles, IEnumerable<string> ignoredRoles)
    {
        var effective = effectiveRoles.ToHashSet(StringComparer.Ordinal);
        var panel = new StackPanel { Spacing = 8 };
        // Roles in force that the list does not name (such as the hero roles) are offered too, so
        // saving does not drop them unseen.
        foreach (var (role, label) in Known.Concat(effective.Where(role => Known.All(known => known.Role != role)).Select(role => (role, role))))
        {
            var box = new CheckBox { Content = label, IsChecked = effective.Contains(role) };
            _boxes.Add((role, box));
            panel.Children.Add(box);
        }
        var ignored = ignoredRoles.Select(role => Known.FirstOrDefault(known => known.Role == role).Label ?? role).ToArray();
        if (ignored.Length > 0)
            panel.Children.Add(new TextBlock { Text = "已忽略：" + string.Join("、", ignored), FontSize = 12, Opacity = 0.72, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(new TextBlock { Text = "原照片不会被修改；生成时只借鉴勾选的用途。", FontSize = 12, Opacity = 0.72, TextWrapping = TextWrapping.Wrap });
        Title = "设置图片用途";
        Content = panel;
        PrimaryButtonText = "保存";
        CloseButtonText = "取消";
        DefaultButton = ContentDialogButton.Primary;
    }

    /// <summary>The ticked roles, in the list's order; empty when none is ticked.</summary>
    public IReadOnlyList<string> Roles => _boxes.Where(entry => entry.Box.IsChecked == true).Select(entry => entry.Role).ToArray();
}
