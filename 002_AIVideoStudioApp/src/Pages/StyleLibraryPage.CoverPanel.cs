using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

// The cover panel (ShowCoverAndPublishAsync): its steps on the page, and the gated thumbnail load.
public sealed partial class StyleLibraryPage : Page
{
    // The cover shown in the panel's result frame.
    readonly Image _coverImage = new() { Stretch = Stretch.Uniform, MaxHeight = 480 };
    string? _selectedCoverImagePath;
    Task<string>? _restoredCover;

    static class Photo
    {
        // One image file, or null when the picker is cancelled; the title labels its pick button.
        public static async Task<string?> PickAsync(string title, string[] types)
        {
            var picker = new FileOpenPicker { CommitButtonText = title, ViewMode = PickerViewMode.Thumbnail };
            foreach (var type in types) picker.FileTypeFilter.Add(type);
            InitializeWithWindow.Initialize(picker, App.MainWindowHandle);
            return (await picker.PickSingleFileAsync())?.Path;
        }
    }

    // The model the style's cover was last made with in this run.
    LibraryModel? GetStyleModel(StyleLibraryStyle style) =>
        _coverJobs.TryGetValue(style.StyleId, out var job) ? job.Model : null;

    // A generation still under way for the style takes the panel over until it ends.
    bool RestoreCoverJob(string styleId, Task<string> job)
    {
        _restoredCover = job;
        CoverStatus.Text = "正在按当前款式和模特生成封面海报…";
        CoverGenerate.IsEnabled = false;
        return true;
    }

    // Shows the poster the restored generation makes, once it is done.
    async Task ChooseArtworkAsync()
    {
        if (_restoredCover is not { } job) return;
        var styleId = _selected?.StyleId;
        try
        {
            var path = await job;
            if (_selected?.StyleId != styleId) return;
            ShowCover(await LocalBitmap.LoadAsync(path, 900, _lifetime.Token));
            CoverStatus.Text = "封面海报已生成。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { CoverStatus.Text = "封面生成失败：" + ex.Message; }
        finally { _restoredCover = null; CoverGenerate.IsEnabled = true; }
    }

    async Task LoadImportedCoverPreviewAsync(StyleCover cover)
    {
        if (_client is not { } client || _selected is not { } style) return;
        try { ShowCover(await LocalBitmap.LoadAsync(await client.CoverAsync(style.StyleId, cover, _lifetime.Token), 900, _lifetime.Token)); }
        catch (OperationCanceledException) { }
        catch (Exception ex) { CoverStatus.Text = "封面读取失败：" + ex.Message; }
    }

    void ShowCover(ImageSource source)
    {
        _coverImage.Source = source;
        CoverResultFrame.Child = _coverImage;
        CoverResultFrame.Visibility = Visibility.Visible;
    }

    // A thumbnail loaded through the gate; a failed load leaves the image empty.
    async Task LoadThumbnail(Image image, Func<Task<string>> load, int size, SemaphoreSlim gate)
    {
        try
        {
            await gate.WaitAsync(_lifetime.Token);
            try { image.Source = await LocalBitmap.LoadAsync(await load(), size, _lifetime.Token); }
            finally { gate.Release(); }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Services.Logger.Write("封面：缩略图读取失败：" + ex.Message); }
    }
}
