using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    /// <summary>
    /// Edits a recommended plan inside the open dialog (a second ContentDialog cannot open over it):
    /// the dialog's content is swapped for the editor and put back afterwards. Null when cancelled,
    /// closed or left unchanged.
    /// </summary>
    private async Task<VideoWorkflowRecommendationEdit?> EditOriginalPlanAsync(ContentDialog dialog,
        VideoWorkflowRecommendationEdit plan, CancellationToken ct, bool showSavedConfirmation)
    {
        TextBox Field(string header, string text, bool multiline) => new()
        {
            Header = header, Text = text, AcceptsReturn = multiline,
            TextWrapping = multiline ? TextWrapping.Wrap : TextWrapping.NoWrap, MinHeight = multiline ? 96 : 0,
        };
        var title = Field("方案标题", plan.Title, false);
        var summary = Field("摘要", plan.Summary, true);
        var scene = Field("场景", plan.Scene, true);
        var action = Field("动作", plan.Action, true);
        var script = Field("完整脚本", plan.Script, true);
        var hint = new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.8 };
        var save = new Button { Content = "保存方案", Style = (Style)Application.Current.Resources["AccentButtonStyle"] };
        var cancel = new Button { Content = "返回" };
        var editor = new StackPanel { Spacing = 10 };
        foreach (var field in new[] { title, summary, scene, action, script }) editor.Children.Add(field);
        editor.Children.Add(hint);
        editor.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { save, cancel } });

        var result = new TaskCompletionSource<VideoWorkflowRecommendationEdit?>(TaskCreationOptions.RunContinuationsAsynchronously);
        save.Click += async (_, _) =>
        {
            var edited = plan with { Title = title.Text.Trim(), Summary = summary.Text.Trim(), Scene = scene.Text.Trim(), Action = action.Text.Trim(), Script = script.Text.Trim() };
            if (!edited.HasContent) { hint.Text = "方案内容不能全部为空。"; return; }
            if (showSavedConfirmation)
            {
                save.IsEnabled = cancel.IsEnabled = false;
                hint.Text = "方案已保存。";
                await Task.Delay(600);
            }
            result.TrySetResult(edited == plan ? null : edited);
        };
        cancel.Click += (_, _) => result.TrySetResult(null);
        void OnClosed(ContentDialog sender, ContentDialogClosedEventArgs args) => result.TrySetResult(null);

        var original = dialog.Content;
        dialog.Content = new ScrollViewer { Content = editor };
        dialog.Closed += OnClosed;
        using var registration = ct.Register(() => result.TrySetCanceled(ct));
        try
        {
            return await result.Task;
        }
        finally
        {
            dialog.Closed -= OnClosed;
            dialog.Content = original;
        }
    }
}
