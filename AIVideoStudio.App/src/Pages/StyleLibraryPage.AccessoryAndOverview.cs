using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    async void DeleteAccessory(StyleLibraryClient client, StyleLibraryStyle style, StyleLibraryItem item, int version, CancellationToken ct)
    {
        // A newer detail load bumps _detailVersion, so a request from a stale detail view is
        // dropped before any dialog opens.
        if (ct.IsCancellationRequested || version != _detailVersion) return;
        try
        {
            var result = await Dialog("删除搭配品",
                Text($"从「{style.Name}」删除「{item.Name}」？\n删除后不能再用于拍摄；已复用到其他风格的同一件也会移除。已生成图片不受影响。", 14),
                "删除").ShowAsync();
            if (result != ContentDialogResult.Primary) return;
            CheckSession();
            var updated = await client.DeleteStyleItemAsync(style.StyleId, item.ItemId, ct);
            // Re-checked after every await because the session can end while the call is pending;
            // the shown catch blocks turn that into a status message or silence.
            CheckSession();
            UpdateStyle(updated);
            // The accessory list is refetched instead of edited locally because the deletion also
            // removes the same item where it was reused in other styles.
            _items = await client.AccessoriesAsync(ct);
            CheckSession();
            await ShowDetailSafe();
            Status.Text = "搭配品已删除。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Status.Text = ex.Message;
        }
    }

    static Func<Task<string>> AccessoryPhotoLoader(StyleLibraryClient client, StyleLibraryItem item, CancellationToken ct)
        => () => client.AccessoryPhotoAsync(item, true, ct);

#if false // second copy of the choice tracking: the detail's 设置图片用途 (ReferenceRoleDialog, StyleLibraryPage.DetailView.cs) saves only a non-empty choice
    static void TrackChoices(ContentDialog dialog, (string Key, CheckBox Box)[] choices)
    {
        void RefreshConfirm()
            => dialog.IsSecondaryButtonEnabled = choices.Any(choice => choice.Box.IsChecked.GetValueOrDefault());
        RoutedEventHandler onChecked = (_, _) => RefreshConfirm();
        RoutedEventHandler onUnchecked = (_, _) => RefreshConfirm();
        foreach (var choice in choices)
        {
            choice.Box.Checked += onChecked;
            choice.Box.Unchecked += onUnchecked;
        }
        // Sets the initial state, so the confirm button stays disabled until at least one box is
        // ticked; an empty choice array leaves it disabled for good.
        RefreshConfirm();
    }
#endif

#if false // second copies of overview parts: AddAnalysisOverview (StyleLibraryPage.AnalysisOverview.cs) builds its headlines, layout, shape picker and notes itself
    static void AddOverviewHeadline(StackPanel headlines, string label, string shortText, string fullText)
    {
        var text = OverviewText(label + " · " + shortText, 13, 1, false);
        ToolTipService.SetToolTip(text, fullText);
        headlines.Children.Add(text);
    }

    static bool ShapeShowsPhoto(StyleOverviewSilhouette shape, StyleLibraryPhoto current)
        => shape.PhotoIds.Contains(current.PhotoId);

#endif

    static bool RecipeShowsPhoto(StyleOverviewRecipe recipe, StyleLibraryPhoto current)
        => recipe.PhotoId == current.PhotoId;

#if false // second copies of overview parts (AddAnalysisOverview, StyleLibraryPage.AnalysisOverview.cs)
    static void KeepOverviewResponsive(Grid hero, StackPanel previews, StackPanel headlines)
    {
        hero.SizeChanged += (_, _) =>
        {
            // Below 420 pixels wide the previews drop to a second row and the headlines span both
            // columns; at 420 or more they sit side by side.
            bool narrow = hero.ActualWidth < 420;
            Grid.SetRow(previews, narrow ? 1 : 0);
            Grid.SetColumn(previews, narrow ? 0 : 1);
            Grid.SetColumnSpan(headlines, narrow ? 2 : 1);
        };
    }

    FrameworkElement OverviewNoteModule(StyleLibraryStyle style, StyleOverviewNote note, int version, CancellationToken ct)
    {
        var module = OverviewModule(note.Label);
        module.Children.Add(OverviewNote(style, note, version, ct, false));
        return module;
    }

    void AttachShapePicker(ComboBox picker, StackPanel shapeContent, StyleLibraryStyle style, int version, CancellationToken ct)
    {
        void RenderShape()
        {
            // A selection that is not a silhouette item keeps the previous content instead of
            // clearing it.
            if (picker.SelectedItem is not ComboBoxItem { Tag: StyleOverviewSilhouette shape }) return;
            shapeContent.Children.Clear();
            var rail = new Grid { ColumnSpacing = 4 };
            for (int index = 1; index <= 5; index++)
            {
                rail.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                var cell = new StackPanel { Spacing = 3 };
                cell.Children.Add(new Border
                {
                    Height = 10, CornerRadius = new CornerRadius(2),
                    Background = OverviewBrush(shape.VolumeLevel is int value && index <= value
                        ? "BrandAccentBrush" : "StrokeStrongBrush"),
                });
                cell.Children.Add(OverviewText(index.ToString(), 11, 1, false));
                Grid.SetColumn(cell, index - 1);
                rail.Children.Add(cell);
            }
            AutomationProperties.SetName(rail, "相对视觉体积，1至5；当前" + (shape.VolumeLevel?.ToString() ?? "未知"));
            shapeContent.Children.Add(rail);
            shapeContent.Children.Add(OverviewText("1–5相对视觉体积，不是衣物尺寸", 11, 1, false));
            var lengthText = OverviewText("长度 · " + shape.Length + "\n堆积 · " + shape.Stacking, 13, 2, false);
            ToolTipService.SetToolTip(lengthText, shape.FullText);
            shapeContent.Children.Add(lengthText);
            shapeContent.Children.Add(OverviewSources(style, shape.PhotoIds, version, ct));
        }
        picker.SelectionChanged += (_, _) => RenderShape();
        // Rendered once up front so the initial selection shows before any SelectionChanged fires.
        RenderShape();
    }
#endif
}
