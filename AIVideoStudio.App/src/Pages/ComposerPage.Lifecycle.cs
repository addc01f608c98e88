/*
 * Loaded hooks the page to window-level file drops, starts the submission-feedback timer and
 * attaches two view-model property handlers plus the long-video workspace; Unloaded detaches the
 * drop hook and both property handlers and stops the timer. The remaining handlers read from and
 * write to the same view model directly.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace AIVideoStudio.App.Pages;

// The page's Loaded/Unloaded and the photo-settings handlers that its Connect wires.
public sealed partial class ComposerPage
{
    private void OnComposerLoaded(object sender, RoutedEventArgs e)
    {
        // The page is cached, so it loads again on every visit: each hook is removed before it is added.
        if (!_dropSubscribed)
        {
            // The flag keeps the window event to a single subscription even if Loaded runs twice
            // without an Unloaded in between.
            WindowDropTarget.FilesDropped += OnFilesDroppedFromWindow;
            _dropSubscribed = true;
        }
        _submissionFeedbackTimer.Tick -= OnSubmissionFeedbackTimerTick;
        _submissionFeedbackTimer.Tick += OnSubmissionFeedbackTimerTick;
        _submissionFeedbackTimer.Start();
        ViewModel.PropertyChanged -= OnVideoWorkspacePropertyChanged;
        ViewModel.PropertyChanged += OnVideoWorkspacePropertyChanged;
        ViewModel.PropertyChanged -= OnWorkspaceMaterialsChanged;
        ViewModel.PropertyChanged += OnWorkspaceMaterialsChanged;
        HookLongVideoWorkspace();
    }

    private void OnComposerUnloaded(object sender, RoutedEventArgs e)
    {
        if (_dropSubscribed)
        {
            WindowDropTarget.FilesDropped -= OnFilesDroppedFromWindow;
            _dropSubscribed = false;
        }
        _submissionFeedbackTimer.Stop();
        ViewModel.PropertyChanged -= OnVideoWorkspacePropertyChanged;
        ViewModel.PropertyChanged -= OnWorkspaceMaterialsChanged;
    }

    /// <summary>
    /// A drop carrying no files is ignored; otherwise the files and window client coordinates go on
    /// to the drop routing.
    /// </summary>
    private async void OnFilesDroppedFromWindow(IReadOnlyList<string> files, int clientX, int clientY)
    {
        if (files.Count > 0) await HandleFilesDroppedAsync(files, clientX, clientY);
    }

    private void OnPhotoPoseControlsSizeChanged(object sender, SizeChangedEventArgs e) => QueueWorkspaceResize();

    private async void OnEditShotMix(object sender, RoutedEventArgs e)
    {
        // A stored mix that fails to parse falls back to Auto; a cancelled dialog changes nothing.
        var current = PhotoAngleMix.TryParse(ViewModel.PhotoShotMix, out var parsed) ? parsed : PhotoAngleMix.Auto;
        if (await ShotMixDialog.ShowAsync(XamlRoot, current, ViewModel.PhotoShotWalk, ViewModel.PhotoShotHeight,
                message => App.ViewModel.StatusBar = message) is not { } picked) return;
        // The mix is stored serialized, so the next open reads it back through TryParse.
        ViewModel.PhotoShotMix = picked.Mix.Serialize();
        ViewModel.PhotoShotWalk = picked.Walk;
        ViewModel.PhotoShotHeight = picked.Height;
    }

    private async void OnEditPhotoTextCompanions(object sender, RoutedEventArgs e)
    {
        var text = await InputDialog.ShowAsync(XamlRoot, "文字搭配", "每行一句，会作为照片里的文字元素；留空则不加。",
            ViewModel.PhotoTextCompanions, 500, true, _ => true);
        // A null result means the dialog was cancelled; an empty or whitespace entry trims to
        // empty and clears the companions.
        if (text is not null) ViewModel.PhotoTextCompanions = text.Trim();
    }

    private void OnPickBuyerShowPhotoBatch(object sender, RoutedEventArgs e) => ImportPhotoBatches();

    private void OnClearBuyerShowPhotoBatch(object sender, RoutedEventArgs e)
    {
        // The pending buyer show, its batches and its fixed action paths are cleared together.
        ViewModel.PendingBuyerShow = null;
        ViewModel.BuyerShowPhotoBatches = null;
        ViewModel.BuyerShowFixedActionPaths = null;
    }

    private void OnOpenBuyerShowPreview(object sender, DoubleTappedRoutedEventArgs e)
    {
        // Only an element whose Tag holds a string path opens; any other sender does nothing.
        if (sender is FrameworkElement { Tag: string path }) OpenWithShell(path);
    }
}
