using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

// The cover panel (ShowCoverAndPublishAsync) and the cover dialog (EditStyleCover): the steps they
// share on the page.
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

    static class TemplateText
    {
        // A cover the service can stand behind: one that carries its image's hash.
        public static bool HasUsableCover(StyleLibraryStyle style) => style.Cover is { Sha256.Length: 64 };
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

    Task LoadCoverPreviewAsync() =>
        _selected?.Cover is { } cover ? LoadImportedCoverPreviewAsync(cover) : Task.CompletedTask;

    void ShowCover(ImageSource source)
    {
        _coverImage.Source = source;
        CoverResultFrame.Child = _coverImage;
        CoverResultFrame.Visibility = Visibility.Visible;
    }

    // The panel's buttons follow what the shown style's cover step may do now.
    void UpdateButtons()
    {
        if (_selected is not { } style) return;
        var decision = StyleCoverDecision.Evaluate(style);
        CoverGenerate.IsEnabled = decision.CanGenerate && !_coverGenerationRunning;
        CoverPublish.IsEnabled = decision.CanPublish;
    }

    // The status line follows the shown style's cover job.
    void UpdateCoverProgress()
    {
        if (_selected is { } style && _coverJobs.TryGetValue(style.StyleId, out var job) && job.Status.Length > 0)
            Status.Text = job.Running ? $"{job.Status}（{fhg(job)} 秒）" : job.Status;
        UpdateButtons();
    }

    // A cover change of a style, kept as its finished cover job so that the panel and the dialog
    // both pick up the new copy.
    async void RunCoverJob(Func<Task<StyleLibraryStyle>> change)
    {
        if (_coverGenerationRunning) { Status.Text = "封面正在生成，请稍后再改。"; return; }
        try
        {
            var updated = await change();
            CheckSession();
            _coverJobs[updated.StyleId] = new CoverJobState(true, "封面已更新。", CoverPhase.Done, DateTimeOffset.Now, updated);
            if (_selected?.StyleId == updated.StyleId) { _selected = updated; UpdateStyle(updated); }
            Status.Text = "封面已更新。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "封面没有更新：" + ex.Message; }
        finally { NotifyCoverJobChanged(); }
    }

    // The service takes one cover change, clearing; the stored style must still pass `usable`.
    async Task<StyleLibraryStyle> MutateTargetStyleCoverAsync(StyleLibraryStyle style,
        Func<StyleLibraryStyle, StyleLibraryStyle> change, Func<StyleLibraryStyle, bool> usable)
    {
        var client = _client ?? throw new InvalidOperationException("风格库尚未加载。");
        var stored = await client.GetStyleAsync(style.StyleId, _lifetime.Token);
        if (!usable(stored)) throw new InvalidOperationException("这个风格已经没有可用的封面。");
        return change(stored).Cover is null ? await client.ClearCoverAsync(style.StyleId, _lifetime.Token) : stored;
    }

    async Task<StyleLibraryStyle> UploadTargetStyleCoverAsync(StyleLibraryStyle style)
    {
        var client = _client ?? throw new InvalidOperationException("风格库尚未加载。");
        var picked = await FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, true);
        CheckSession();
        if (picked.Paths.Count == 0) throw new OperationCanceledException(picked.Problems.FirstOrDefault() ?? "没有选择封面图片。");
        return await client.UploadCoverAsync(style.StyleId, picked.Paths[0], _lifetime.Token);
    }

    async void SetPublic(StyleLibraryStyle style, bool publish)
    {
        if (_client is not { } client) return;
        try
        {
            if (publish && style.Cover is null) { Status.Text = "请先设置封面，再发布公共风格。"; return; }
            if (publish) Status.Text = $"已发布公共风格「{(await client.PublishAsync(style.StyleId, _lifetime.Token)).DisplayTitle}」。";
            else { await client.UnpublishAsync(style.StyleId, _lifetime.Token); Status.Text = "已取消发布。"; }
            CheckSession();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = (publish ? "发布失败：" : "取消发布失败：") + ex.Message; }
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
