using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

public sealed partial class StudioPage : Page
{
    private double StageAspectRatio => _resultAspect
        ?? _vm.ImageAspectRatioIndex switch
        {
            0 => 3.0 / 4.0,
            1 => 3.0 / 4.0,
            2 => 9.0 / 16.0,
            3 => 16.0 / 9.0,
            4 => 1.0,
            5 => 4.0 / 3.0,
            6 => 4.0 / 5.0,
            _ => 3.0 / 4.0
        };

    // ---------- 生成 ----------

    private async void OnShoot(object sender, RoutedEventArgs e)
    {
        if (IsWorking || !StudioCanRun) return;
        var styles = Styles.Where(style => style.IsSelected).ToArray();
        if (styles.Length == 0)
        {
            SetStyleStatus("再选一个风格");
            return;
        }
        var client = CreateStyleClient();
        if (client is null) return;
        await ShootWithContractAsync(styles);
    }

#if false // second copy: the shoot waits for its job by id through WaitForImageJobAsync (below)
    private static async Task<JobItemViewModel> WaitForNewImageJobAsync(
        HashSet<string> before)
    {
        // Polls up to 120 times, 1.5 seconds apart, giving about 3 minutes for the submitted job
        // to show up in history and in the job list.
        for (var i = 0; i < 120; i++)
        {
            var record = await JobHistoryStore.FindNewImageJobAsync(before);
            var job = record is null
                ? null
                : AIVideoStudio.App.App.ViewModel.Jobs.FirstOrDefault(item => item.Id == record.Id);
            if (job is not null) return job;
            await Task.Delay(1_500);
        }
        throw new TaskCanceledException("提交后没有看到风格拍摄任务。");
    }
#endif

    private static async Task<JobItemViewModel> WaitForImageJobAsync(string jobId)
    {
        // 120 tries at 500 ms each gives about 60 seconds for the job to appear in the list.
        for (var i = 0; i < 120; i++)
        {
            var job = AIVideoStudio.App.App.ViewModel.Jobs.FirstOrDefault(item => item.Id == jobId);
            if (job is not null) return job;
            await Task.Delay(500);
        }
        throw new TaskCanceledException("提交后没有看到风格拍摄任务。");
    }

    private void AttachJob(JobItemViewModel job)
    {
        SelectJob(job);
    }

    private static string ShotStateFile => Path.Combine(AppPaths.RootDirectory, "studio-shot.json");

    private void RememberShotJob(JobItemViewModel job)
    {
        try
        {
            File.WriteAllText(ShotStateFile, System.Text.Json.JsonSerializer.Serialize(
                new { jobId = job.Id }));
        }
        catch (Exception ex) { Logger.Write("风格拍摄场：记住成片任务失败：" + ex.Message); }
    }

    private string? ReadShotJobId()
    {
        try
        {
            if (!File.Exists(ShotStateFile)) return null;
            using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(ShotStateFile));
            return doc.RootElement.TryGetProperty("jobId", out var value) ? value.GetString() : null;
        }
        catch (Exception ex)
        {
            Logger.Write("风格拍摄场：读取成片任务失败：" + ex.Message);
            return null;
        }
    }

    private void RestoreShotJob()
    {
        // Restoring happens only when no job is attached yet, so a job selected in this session is
        // never replaced by the saved one.
        if (_job is not null) return;
        var id = ReadShotJobId();
        if (string.IsNullOrWhiteSpace(id)) return;
        var job = App.ViewModel?.Jobs.FirstOrDefault(item => string.Equals(item.Id, id, StringComparison.Ordinal));
        // The saved id is used only if that job still exists in the job list and is an image task.
        if (job?.IsImageTask != true) return;
        RestoreShotMaterials(job);
        AttachJob(job);
        Logger.Write($"风格拍摄场：恢复上次成片任务 {job.Id}（{job.Status}）。");
    }

    private void RestoreShotMaterials(JobItemViewModel job)
    {
        // Saved materials are loaded only into an empty picker, so photos the user has already
        // chosen are kept.
        if (_vm.AllImagePaths.Count > 0) return;
        var (paths, restoredSingleOutfitTarget, restoredLookBoardTarget) =
            ResolveRestoredTargets(job, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { job.Id }, 0);
        if (paths.Length == 0) return;
        _vm.ReplaceImagePaths(paths);
        _vm.RestoreTargetKind(restoredSingleOutfitTarget, restoredLookBoardTarget);
        // Clearing the fingerprint makes the restored images count as a new material set.
        _materialFingerprint = string.Empty;
        _activeMaterial = 0;
        Logger.Write($"风格拍摄场：恢复上次拍摄素材 {paths.Length} 张（原始目标图，不使用成片）。");
    }

    // 端模特续造的成片本身不是拍摄目标：继续往前追，直到回到真正的原始目标图。
    private (string[] Paths, bool SingleOutfit, bool LookBoard) ResolveRestoredTargets(
        JobItemViewModel job,
        HashSet<string> visited,
        int depth)
    {
        var shoot = job.Record.ClientShoot;
        var single = shoot?.CompleteOutfitTarget ?? false;
        var board = shoot?.LookBoardTarget ?? false;
        var paths = new List<string>();
        foreach (var path in shoot?.ResolveTargetPaths() ?? Array.Empty<string>())
        {
            // Past four levels of recursion the output-to-source lookup stops, so a deep chain
            // ends by keeping its current paths as they are.
            var source = depth >= 4
                ? null
                : App.ViewModel?.Jobs.FirstOrDefault(item =>
                    item.Record.ClientShoot is not null &&
                    item.Record.ImageOutputPaths.Any(output => string.Equals(
                        output, path, StringComparison.OrdinalIgnoreCase)));
            // visited starts with the restored job's own id, and Add returns false for a job
            // already seen, which stops cycles between jobs that cite each other's outputs.
            if (source is not null && visited.Add(source.Id))
            {
                var parent = ResolveRestoredTargets(source, visited, depth + 1);
                paths.AddRange(parent.Paths);
                // When a path is traced back to a parent job, the parent's target kind flags take
                // the place of this job's flags, and the last traced path decides.
                single = parent.SingleOutfit;
                board = parent.LookBoard;
            }
            else paths.Add(path);
        }
        // Missing files and blank entries are dropped and duplicates are removed ignoring case,
        // and at most seven paths are kept, so the result can be empty even when the record lists
        // targets.
        var restored = paths
            .Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(7)
            .ToArray();
        return (restored, single, board);
    }

#if false // second copy: the page's job subscriptions go through TrackJob and UnsubscribeTrackedJobs (StudioPage.V2ShootJobs.cs)
    private void DetachJob()
    {
        if (_job is not null) _job.PropertyChanged -= OnJobPropertyChanged;
        _job = null;
    }
#endif

    private void OnJobPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is JobItemViewModel item) RefreshTaskChip(item);
        // The task chip is refreshed for whichever job raised the event, but the stage reacts only
        // to the attached job.
        if (sender != _job) return;
        if (e.PropertyName is not (nameof(JobItemViewModel.Status)
            or nameof(JobItemViewModel.HasOutput)
            or nameof(JobItemViewModel.IsComplete)
            or nameof(JobItemViewModel.DetailDisplay))) return;
        // Fire-and-forget: the handler cannot await, and the refresh reads _job again when it
        // runs.
        _ = RefreshFromJobAsync();
    }

    private async Task RefreshFromJobAsync()
    {
        if (_job is null) return;
        var refreshed = _job.Record.ImageOutputPaths.Where(File.Exists).ToArray();
        // The stage is redrawn only when the set of existing outputs differs from the current
        // results; an empty set never clears results already shown.
        if (refreshed.Length > 0 && !refreshed.SequenceEqual(_results, StringComparer.OrdinalIgnoreCase))
        {
            _results = refreshed;
            // Keeps the current position if it is still valid. If the new list is shorter, the
            // index is clamped to the last item, for example index 5 with 3 results becomes 2.
            _resultIndex = Math.Clamp(_resultIndex, 0, refreshed.Length - 1);
            _elapsedTimer.Stop();
            RefreshAll();
            await ShowStageImageAsync();
            return;
        }
        // When the job has finished without new outputs, the timer still stops and the existing
        // results are redrawn.
        if (!_job.IsActive)
        {
            _elapsedTimer.Stop();
            RefreshAll();
            if (_results.Count > 0) await ShowStageImageAsync();
        }
    }

    // ---------- 成片翻看 / 拖拽滑动 ----------

    private async void OnPreviousResult(object sender, RoutedEventArgs e) => await StepResultAsync(-1);

    private async void OnNextResult(object sender, RoutedEventArgs e) => await StepResultAsync(1);

    private async Task StepResultAsync(int delta)
    {
        if (_results.Count < 2) return;
        // Adding Count before the modulo keeps the result non-negative when stepping back from 0,
        // for example (0 - 1 + 4) % 4 = 3.
        _resultIndex = (_resultIndex + delta + _results.Count) % _results.Count;
        RefreshAll();
        await ShowStageImageAsync();
    }

    private TranslateTransform StageTransform()
    {
        if (StageImage.RenderTransform is TranslateTransform existing) return existing;
        var transform = new TranslateTransform();
        StageImage.RenderTransform = transform;
        return transform;
    }

    private static bool InsideButton(DependencyObject? source)
    {
        while (source is not null)
        {
            if (source is Button) return true;
            source = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(source);
        }
        return false;
    }

    private void OnStagePointerPressed(object sender, PointerRoutedEventArgs e)
    {
        if (_results.Count < 2 || IsWorking) return;
        // Presses that start on a button inside the stage go to that button and do not begin a
        // swipe.
        if (e.OriginalSource is DependencyObject source && InsideButton(source)) return;
        var point = e.GetCurrentPoint(Canvas);
        // With a mouse, only the left button starts a drag; touch and pen skip this check.
        if (e.Pointer.PointerDeviceType == Microsoft.UI.Input.PointerDeviceType.Mouse
            && !point.Properties.IsLeftButtonPressed) return;
        _stageDragging = true;
        _stageHorizontal = false;
        _stagePointerId = e.Pointer.PointerId;
        _stageDragStart = point.Position;
        _stageDragX = 0;
        StageTransform().X = 0;
    }

    private void OnStagePointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (!_stageDragging || e.Pointer.PointerId != _stagePointerId) return;
        var point = e.GetCurrentPoint(Canvas).Position;
        var deltaX = point.X - _stageDragStart.X;
        var deltaY = point.Y - _stageDragStart.Y;
        if (!_stageHorizontal)
        {
            // Movement under 12 pixels does not yet decide direction, so a tap or a small jitter
            // neither swipes nor cancels.
            if (Math.Abs(deltaX) < 12) return;
            // Unless the horizontal move is more than 1.2 times the vertical one, the gesture is
            // given up as a scroll, for example dx 30 with dy 25 stops the drag.
            if (Math.Abs(deltaX) <= Math.Abs(deltaY) * 1.2)
            {
                _stageDragging = false; // 竖向移动视为滚动
                StageTransform().X = 0;
                return;
            }
            _stageHorizontal = true;
            // Capture is taken only after a horizontal drag is confirmed, so vertical gestures
            // keep reaching the scroll container.
            Canvas.CapturePointer(e.Pointer);
        }
        _stageDragX = Math.Clamp(deltaX, -SwipeMaxOffset, SwipeMaxOffset);
        StageTransform().X = _stageDragX;
        e.Handled = true;
    }

    private async void OnStagePointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (!_stageDragging || e.Pointer.PointerId != _stagePointerId) return;
        var distance = _stageDragX;
        var horizontal = _stageHorizontal;
        _stageDragging = false;
        _stageHorizontal = false;
        Canvas.ReleasePointerCapture(e.Pointer);
        if (!horizontal)
        {
            StageTransform().X = 0;
            return;
        }
        e.Handled = true;
        if (Math.Abs(distance) < SwipeThreshold)
        {
            AnimateStageOffset(0);
            return;
        }
        // Dragging left, a negative distance, moves to the next result and dragging right moves to
        // the previous one.
        var direction = distance < 0 ? 1 : -1;
        await StepResultAsync(direction);
        // The new image starts 36 pixels off to the side it enters from and then slides back to 0.
        StageTransform().X = direction > 0 ? 36 : -36;
        AnimateStageOffset(0);
    }

    private void OnStagePointerCanceled(object sender, PointerRoutedEventArgs e)
    {
        if (!_stageDragging) return;
        _stageDragging = false;
        _stageHorizontal = false;
        Canvas.ReleasePointerCapture(e.Pointer);
        AnimateStageOffset(0);
    }

    private void OnStagePointerCaptureLost(object sender, PointerRoutedEventArgs e)
    {
        if (!_stageDragging) return;
        _stageDragging = false;
        _stageHorizontal = false;
        AnimateStageOffset(0);
    }

    private async void OnStagePointerWheelChanged(object sender, PointerRoutedEventArgs e)
    {
        if (_results.Count < 2 || IsWorking) return;
        var properties = e.GetCurrentPoint(Canvas).Properties;
        // Only the horizontal wheel changes results; the vertical wheel is left for scrolling. A
        // positive delta steps back.
        if (!properties.IsHorizontalMouseWheel || properties.MouseWheelDelta == 0) return;
        e.Handled = true;
        await StepResultAsync(properties.MouseWheelDelta > 0 ? -1 : 1);
    }

    private void AnimateStageOffset(double to)
    {
        var transform = StageTransform();
        var animation = new DoubleAnimation
        {
            To = to,
            Duration = new Duration(TimeSpan.FromMilliseconds(160)),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
        Storyboard.SetTarget(animation, transform);
        Storyboard.SetTargetProperty(animation, "X");
        var storyboard = new Storyboard();
        storyboard.Children.Add(animation);
        storyboard.Completed += (_, _) =>
        {
            if (!_stageDragging) transform.X = to;
            storyboard.Stop();
        };
        storyboard.Begin();
    }

    private void OnOpenResultFolder(object sender, RoutedEventArgs e)
    {
        // 当前成片若还在本机就优先选中它；已被整理走的话退回列表里还在的第一个。
        if (_results.Count == 0) return;
        // ElementAtOrDefault returns null instead of throwing when the index is out of range.
        var path = _results.ElementAtOrDefault(_resultIndex);
        if (path is null || !File.Exists(path))
            path = _results.FirstOrDefault(File.Exists);
        if (path is null)
        {
            HintText.Text = "成片文件不在本机了，可以在任务历史里重新查询。";
            return;
        }
        try
        {
            ShellFileLocation.Open(path);
            var message = "已在资源管理器中打开：" + Path.GetDirectoryName(path);
            HintText.Text = message;
            if (App.ViewModel is { } main) main.StatusBar = message;
        }
        catch (Exception ex)
        {
            HintText.Text = "无法打开文件夹：" + ex.Message;
            Logger.Write($"风格拍摄场打开文件夹失败（{path}）：{ex}");
        }
    }

    private async void OnStageDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // A stage path that no longer exists on disk makes the double tap do nothing.
        if (_stagePath is null || !File.Exists(_stagePath)) return;
        if (_results.Count > 1)
        {
            await ImageViewer.ShowAsync(XamlRoot, _results, _resultIndex);
            return;
        }
        await ImageViewer.ShowAsync(XamlRoot, _stagePath);
    }
}
