using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.IO;
using static AIVideoStudio.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace AIVideoStudio.App.Pages;
public sealed partial class PrintCenterPage : Page
{
    // Steps of the AI print workspace (its closure class GenerateDialogState, .GenerateDialogState.cs).
    sealed partial class GenerateDialogState
    {
    private async Task RefreshRecentAsync()
    {
        // Skips overlapping refreshes; the flag is reset in finally even on error.
        if (recentBusy) return;
        recentBusy = true;
        refresh.IsEnabled = false;
        try
        {
            var response = await page.Api("jobs");
            var jobs = A(response, "items");
            // Clears the pending job only once the list reports it as succeeded or failed, so a
            // still running job keeps its request.
            if (page._pendingJob is not null && jobs.Any(j => S(j, "id") == page._pendingJob && S(j,"status") is "succeeded" or "failed"))
            { page._pendingJob = null; page._pendingRequest = ""; }
            RenderPrintJobs(jobs);
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) { SetStatus("生成记录加载失败：" + exception.Message, InfoBarSeverity.Error); }
        finally { recentBusy = false; refresh.IsEnabled = !busy; }
    }

    private async Task OpenJobAsync(JsonElement job)
    {
        // Opening is ignored without a dialog or while another open is running; busy also disables
        // other commands until finally.
        if (dialog is null || usingJob) return; usingJob = true; busy = true; Sync();
        try
        {
            SetStatus("正在读取生成结果…", InfoBarSeverity.Informational);
            var jobValue = await page.Api("jobs/" + S(job,"id"));
            // The page may close during the await; nothing on it is touched afterwards.
            if (closed) return;
            var result = jobValue.TryField("result");
            if (S(result,"status")=="trashed") throw new InvalidOperationException("此印花已移入回收站，请先从素材管理恢复。");
            // When design trash is supported the design record replaces the job result, so a
            // design trashed after the job ran is caught too.
            if (page._canDesignTrash) { var designValue = await page.Api("designs/" + Uri.EscapeDataString(S(result,"id"))); result = designValue; if(!UsableDesign(result))throw new InvalidOperationException("此印花已移入回收站，请先恢复。"); }
            if (closed) return;
            use=result;
            dialog.Hide();
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) { if(!closed)SetStatus(exception.Message, InfoBarSeverity.Error); }
        finally { usingJob=false; busy=false; if(!closed)Sync(); }
    }

    // Second copies of the handlers RenderPrintJobs, RenderReferences and RenderBrands (PrintCenterPage.GenerateDialogViews.cs, .GenerateDialogState.cs) hook inline.
#if false
    private RoutedEventHandler OpenJobHandler(JsonElement job) => async (_, _) => await OpenJobAsync(job);

    private void RemoveReference(string id)
    {
        references.Remove(id);
        RenderReferences(); ResetAnalysis();
    }

    private void PickBrand(string id, CheckBox check)
    {
        // At most three brands; a fourth tick is undone on the checkbox itself.
        if (selectedBrands.Count >= 3 && !selectedBrands.Contains(id)) { check.IsChecked = false; SetStatus("最多选择 3 个品牌。", InfoBarSeverity.Warning); return; }
        selectedBrands.Add(id); brandHint.Text = $"已选 {selectedBrands.Count} / 3 个品牌，每个品牌生成 1 张。"; RenderBrands(); Sync();
    }

    private void UnpickBrand(string id)
    {
        selectedBrands.Remove(id); brandHint.Text = $"已选 {selectedBrands.Count} / 3 个品牌，每个品牌生成 1 张。"; RenderBrands(); Sync();
    }
#endif
    }

    // A second copy of the batch's items, which Generate (PrintCenterPage.GenerateDialogRequests.cs) builds in the fields the print service takes.
#if false
    private static IEnumerable<object> BrandEntries(IEnumerable<string> ids, string style, string strength) =>
        ids.Select(id => new { id, style, strength });
#endif

    /// <summary>
    /// An epoch of 0 skips the epoch check; the colour and blank must still match the current ones,
    /// and a cancelled page lifetime always rejects the preview.
    /// </summary>
    private bool PreviewIsCurrent(long epoch, string color, string blankId) =>
        !_life.IsCancellationRequested && (epoch == 0 || epoch == _workbenchEpoch) &&
        color == _previewColor && blankId == S(_blank, "id");

    private static IEnumerable<double> ScalePoints(IEnumerable<JsonElement> points, double scaleX, double scaleY) =>
        points.Select((x, index) => x.GetDouble() * (index % 2 == 0 ? scaleX : scaleY));

    // Second copies of the recommendation dialog's row choice and blank lookup, which Recommend (PrintCenterPage.RecheckHints.cs) makes with its own locals.
#if false
    private bool IsSelectedBlank(JsonElement blank) => S(blank, "id") == S(selected, "blank_id");

    private RoutedEventHandler SelectRowHandler(JsonElement row) => (_, _) => selected = row;
#endif

    private async void VisualProbeOpened(ContentDialog dialog, string label, string output)
    {
        // Waits for the dialog layout to settle before measuring.
        await Task.Delay(1200);
        var probe = label + "-" + App.Window.AppWindow.Size.Width;
        if (Environment.GetEnvironmentVariable("AIVIDEO_PRINT_VISUAL_QA") == "1")
            await SaveVisualProbeImageAsync(dialog, output, probe);
        try
        {
            var content = dialog.Content as FrameworkElement;
            var path = Path.Combine(output, probe + "-geometry.json");
            var geometry = new
            {
                windowWidth = App.Window.AppWindow.Size.Width,
                windowHeight = App.Window.AppWindow.Size.Height,
                rootWidth = XamlRoot?.Size.Width,
                rootHeight = XamlRoot?.Size.Height,
                dialogWidth = dialog.ActualWidth,
                dialogHeight = dialog.ActualHeight,
                contentWidth = content?.ActualWidth,
                contentHeight = content?.ActualHeight,
                contentDesiredHeight = content?.DesiredSize.Height
            };
            await File.WriteAllTextAsync(path, JsonSerializer.Serialize(geometry, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { }
        await File.WriteAllTextAsync(Path.Combine(output, "ready.txt"), probe);
        // Waits up to about 10 seconds (100 × 100 ms) for the harness's continue file, then closes
        // anyway.
        for (var i = 0; i < 100 && !File.Exists(Path.Combine(output, probe + ".continue")); i++)
            await Task.Delay(100);
        // The tag lets the close handler tell a probe close from a user close.
        dialog.Tag = "probe-close";
        dialog.Hide();
    }

    // A second copy of the footer's 取消, which shows the blanks (Footer, PrintCenterPage.cs).
#if false
    private Task ShowBlanks() => Show("blanks");
#endif

    private bool IsPreviewColor(BlankColorOption option) => option.Color == _previewColor;

    private bool IsMissingColor(string color) => !options.Any(option => option.Color == color);

    private void UpdateDevelopmentStatus()
    {
        status.Text = "未保存 · " + (_side == "front" ? "正面" : "背面");
        if (undoButton is not null) undoButton.IsEnabled = _editUndo.Count > 0;
        if (redoButton is not null) redoButton.IsEnabled = _editRedo.Count > 0;
    }

    private void SetLayout(double w, double o, double c)
    {
        // Suppresses ApplyLayoutInput while the boxes and sliders are written, so a programmatic
        // update does not record an undo step or feed the editor again.
        updating = true;
        width.Value = w;
        offset.Value = o;
        center.Value = c;
        widthSlider.Value = w;
        offsetSlider.Value = o;
        updating = false;
        // Backing fields are assigned only after the controls, so they always hold the values the
        // editor accepted, which SaveFace then stores for the current face.
        _width = w;
        _offset = o;
        _center = c;
        SaveFace();
    }

    private void ApplyLayoutInput()
    {
        if (updating) return;
        // Any non-finite value stops the edit before RememberEdit, so no undo entry or editor call
        // is made for invalid input.
        _invalidLayoutInput = !double.IsFinite(width.Value) || !double.IsFinite(offset.Value) || !double.IsFinite(center.Value);
        if (_invalidLayoutInput)
        {
            status.Text = "请填写有效的尺寸与位置数值，再保存。";
            return;
        }
        var requested = (Width: width.Value, Offset: offset.Value, Center: center.Value);
        RememberEdit();
        // The request is read from the boxes before SetLayout overwrites them, so it must be
        // captured on the line above for the clamp comparison.
        editor.Parameters(width.Value, offset.Value, center.Value, true);
        SetLayout(editor.WidthCm, editor.OffsetCm, editor.CenterCm);
        ChangedDevelopment();
        UpdateDevelopmentStatus();
        // The editor may clamp the request to the printable area; a difference above 0.001 cm from
        // what was typed means clamping happened, e.g. a requested width of 40 returned as 30.
        if (Math.Abs(_width - requested.Width) > 0.001 || Math.Abs(_offset - requested.Offset) > 0.001 || Math.Abs(_center - requested.Center) > 0.001)
            status.Text = "已按可印区限制位置或尺寸；可撤销恢复。";
    }

    private void LayoutValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs e) => ApplyLayoutInput();

    private void WidthSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (!updating) width.Value = widthSlider.Value;
    }

    private void OffsetSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (!updating) offset.Value = offsetSlider.Value;
    }

    private void EditorLayoutChanged(double w, double o, double c)
    {
        // Ignores layout callbacks from an editor session older than the current workbench epoch.
        if (epoch != _workbenchEpoch) return;
        SetLayout(w, o, c);
        ChangedDevelopment();
        UpdateDevelopmentStatus();
    }

    private Task SelectAllColors()
    {
        RememberEdit();
        foreach (var option in options) _colors.Add(option.Color);
        ChangedDevelopment();
        Render();
        return Task.CompletedTask;
    }

    private Task SelectPreviewColorOnly()
    {
        RememberEdit();
        _colors.Clear();
        _colors.Add(_previewColor);
        ChangedDevelopment();
        Render();
        return Task.CompletedTask;
    }

    private Task RestoreFrontFace()
    {
        RestoreFace("front");
        return Task.CompletedTask;
    }

    private Task RestoreBackFace()
    {
        RestoreFace("back");
        return Task.CompletedTask;
    }

    private Task RestoreOppositeFace()
    {
        RestoreFace(opposite);
        return Task.CompletedTask;
    }

    private Task UndoEdit() => UndoDevelopment(false);

    private Task RedoEdit() => UndoDevelopment(true);

    private void ChangeZoom(object sender, SelectionChangedEventArgs e)
    {
        if (zoom.SelectedIndex == 0)
        {
            editor.FitView();
            return;
        }
        // Index 0 is fit-to-view; indices 1 to 3 map to 1.5×, 2× and 3×, so the array's first
        // entry is never used.
        editor.Zoom(new[] { 1d, 1.5, 2d, 3d }[zoom.SelectedIndex]);
    }

    private void ShowCompareFaces(object sender, RoutedEventArgs e)
    {
        _compareFaces = true;
        Render();
    }

    private void HideCompareFaces(object sender, RoutedEventArgs e)
    {
        _compareFaces = false;
        Render();
    }

    private void ChangeProcess(object sender, SelectionChangedEventArgs e)
    {
        RememberEdit();
        _process = process.SelectedIndex == 0 ? "light" : "dark";
        ChangedDevelopment();
        SaveFace();
        UpdateDevelopmentStatus();
    }

    private Task ResetSideView()
    {
        // Goes through the NumberBox change event, so the reset is recorded and clamped like a
        // typed value.
        center.Value = 0;
        return Task.CompletedTask;
    }

    private Task ResetLayout()
    {
        updating = true;
        // The defaults are written with updating set, then applied once, so a reset makes a single
        // undo step and goes through the same clamping.
        width.Value = 24;
        offset.Value = 8;
        center.Value = 0;
        updating = false;
        ApplyLayoutInput();
        return Task.CompletedTask;
    }

    private void NameChanged(object sender, TextChangedEventArgs e)
    {
        RememberEdit();
        _styleName = name.Text;
        ChangedDevelopment();
        UpdateDevelopmentStatus();
    }

    private void CodeChanged(object sender, TextChangedEventArgs e)
    {
        RememberEdit();
        _styleCode = code.Text;
        ChangedDevelopment();
        UpdateDevelopmentStatus();
    }
}
