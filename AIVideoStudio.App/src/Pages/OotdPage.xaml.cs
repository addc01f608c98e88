/*
 * Runs a WinUI page where the user collects outfit asset images, an identity photo, background
 * music and an optional reference motion video, then plans looks, renders scene images and turns
 * the selected ones into videos. The bound Assets and Scenes collections feed the UI. A
 * CollectionChanged handler wired in the constructor keeps the preview selection and generate
 * state in step with Assets. Price text comes from QuoteNumbers, which reads the current control
 * values. The Loaded handler restores the saved project once, re-shows video progress on later
 * loads and starts any queued scene generation. Setting changes are persisted through SaveProject.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class OotdPage : Page, INotifyPropertyChanged
{
    private bool _catalogPicking;
    /// <summary>
    /// Denominator of AssetCountText, so three assets render as "3/10".
    /// </summary>
    private const int MaxAssets = 10;

    public ObservableCollection<OotdAssetItem> Assets { get; } = new();
    public ObservableCollection<OotdSceneCard> Scenes { get; } = new();
    private string _identityPhotoPath = "";
    private string _identityLabel = "未选择身份";
    /// <summary>
    /// Modes 2 and 3 allow keeping the original model. Mode 3 combined with keep-original reuses
    /// existing scenes and drops the image charge.
    /// </summary>
    private bool _keepOriginalModel; private int _inputModeIndex;
    private OotdAssetItem? _selectedAsset;
    private bool _planning;
    private CancellationTokenSource? _planCts;
    private JsonObject? _currentRecipe;
    private OotdNovelty? _currentNovelty; private bool _sceneGenerating;
    private bool _videoGenerating;
    private int _videoDone;
    private int _videoSelectedTotal;
    private JobRecord? _videoHistoryJob;
    /// <summary>
    /// The Loaded handler turns its count into the 1-based scene numbers it generates, so three
    /// plans queue scenes 1, 2 and 3.
    /// </summary>
    private IReadOnlyList<OotdPlan> _currentPlans = Array.Empty<OotdPlan>();
    private IReadOnlyList<OotdSceneCard> _videoRunCards = Array.Empty<OotdSceneCard>();
    /// <summary>
    /// Uses a case-insensitive comparer so file paths that differ only in letter case count as the
    /// same path.
    /// </summary>
    private HashSet<string> _videoBaselinePaths = new(StringComparer.OrdinalIgnoreCase);
    private CancellationTokenSource? _sceneCts;
    private CancellationTokenSource? _videoCts;
    private JobRecord? _historyJob;
    private string _sceneDirectory = "";
    /// <summary>
    /// _restored makes RestoreProject run on the first Loaded only. _pendingSceneGeneration defers
    /// scene rendering until the page is loaded again.
    /// </summary>
    private bool _restored, _pendingSceneGeneration;
    private bool _sceneConfigDialogOpen;
    private bool _isActive = true;
    private bool _settingTaskName;
    private bool _taskNameAuto = true;
    private string _taskNameStamp = "";
    private readonly List<OotdMusicPlanner.Track> _musicTracks = new();
    private bool _musicEnabled = true;
    private string _musicTrackId = "";
    /// <summary>
    /// Set while the music controls are filled in code, so their change handlers skip overwriting
    /// _musicTrackId and calling SaveProject.
    /// </summary>
    private bool _musicLoading;
    private string _referenceVideoPath = "";

    public event PropertyChangedEventHandler? PropertyChanged;

    public string AssetCountText => $"{Assets.Count}/{MaxAssets}";
    public string PreviewPath => _selectedAsset?.Path ?? "";
    public bool HasPreview => _selectedAsset != null;
    public string IdentityPhotoPath => _identityPhotoPath;
    public string IdentityLabel => _identityLabel;
    public bool HasIdentity => !string.IsNullOrWhiteSpace(_identityPhotoPath);
    public bool HasIdentityOrOriginal => HasIdentity || _keepOriginalModel;

    private string PlanningIdentityPath
    {
        get
        {
            // An explicit identity photo wins. Otherwise, with keep-original on, the first asset
            // stands in as the identity, and with neither the result is empty.
            if (!string.IsNullOrWhiteSpace(_identityPhotoPath)) return _identityPhotoPath;
            return _keepOriginalModel && Assets.Count > 0 ? Assets[0].Path : "";
        }
    }

    private bool UseExistingScenes => _inputModeIndex == 3 && _keepOriginalModel;
    public bool CanKeepOriginal => _inputModeIndex is 2 or 3;

    public string QuoteText
    {
        get
        {
            var (seconds, rate, looks, _, _, imageCost) = QuoteNumbers();
            // A rate of 160 marks the 1080P choice. For example, 2 selected videos × 5s × 160 =
            // 1600, shown as ¥16.00.
            var resolution = rate == 160 ? "1080P" : "720P";
            var ready = Scenes.Where(card => card.HasImage).ToList();
            if (ready.Count == 0)
                return imageCost != 0 ? $"搭配图 {looks} 张 = ¥{imageCost / 100m:0.00}" : "使用已有场景图 · 无出图费";
            var selected = ready.Count(card => card.IsSelected);
            return selected != 0
                ? $"视频 {selected} 条 × {seconds}s · {resolution} = ¥{selected * seconds * rate / 100m:0.00}"
                : "勾选搭配图后出视频";
        }
    }

    public string QuoteDetail
    {
        get
        {
            var (seconds, rate, looks, _, videoCost, imageCost) = QuoteNumbers();
            var resolution = rate == 160 ? "1080P" : "720P";
            var ready = Scenes.Where(card => card.HasImage).ToList();
            if (ready.Count == 0)
            {
                // Before any image exists, the estimate covers every planned look. For example, 4
                // looks × 50 gives ¥2.00 for images.
                return "搭配方案：Qwen 自动生成，不额外收费\n"
                    + (imageCost == 0 ? "搭配图：使用已有场景图，0 张 = ¥0.00\n" : $"搭配图：{looks} 张 × ¥0.50 = ¥{imageCost / 100m:0.00}\n")
                    + $"视频：出图后勾选再出，{looks} 条 × {seconds}s × {resolution} ≈ ¥{videoCost / 100m:0.00}";
            }
            var selected = ready.Count(card => card.IsSelected);
            return $"已生成 {ready.Count} 张搭配图；勾选 {selected} 条视频，预计 ¥{selected * seconds * rate / 100m:0.00}\n"
                + "视频按秒计费，提交前会再次确认总价。";
        }
    }

    /// <summary>
    /// All amounts are in hundredths of a yuan, and callers divide by 100m for display. Video costs
    /// 120 per second at 720P and 160 at 1080P, and each image costs 50. For example, 3 looks × 5s
    /// × 120 = 1800 (¥18.00) for video and 3 × 1 × 50 = 150 (¥1.50) for images. A missing
    /// ResolutionBox counts as index 0, which is 720P.
    /// </summary>
    private (int Seconds, int Rate, int Looks, int ImageFactor, int VideoCost, int ImageCost) QuoteNumbers()
    {
        var seconds = SelectedDuration;
        var rate = (ResolutionBox?.SelectedIndex ?? 0) == 1 ? 160 : 120;
        var looks = SelectedLookCount;
        var imageFactor = _inputModeIndex == 3 && _keepOriginalModel ? 0 : 1;
        return (seconds, rate, looks, imageFactor, looks * seconds * rate, looks * imageFactor * 50);
    }

    public OotdPage()
    {
        // With caching on, the page instance and its fields survive navigation, so Loaded fires
        // again on return. That is why _restored tells the first load apart from later ones.
        NavigationCacheMode = Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Enabled;
        InitializeComponent();
        ApplyAutoTaskName(resetStamp: true);
        Assets.CollectionChanged += (_, _) =>
        {
            // Keeps a valid preview: if the selected asset was removed, the first remaining one is
            // selected, or nothing when the list is empty.
            if (_selectedAsset == null || !Assets.Contains(_selectedAsset)) SelectAsset(Assets.FirstOrDefault());
            OnPropertyChanged(nameof(AssetCountText));
            OnPropertyChanged(nameof(PreviewPath));
            OnPropertyChanged(nameof(HasPreview));
            RefreshGenerateState();
        };
        // Unloading only clears the flag. Running generation tasks and the cached state are left
        // in place.
        Unloaded += (_, _) => _isActive = false;
        OotdSceneList.ItemsSource = Scenes;
        LoadMusicLibrary();
        UpdateReferenceVideoUi();
        Loaded += (_, _) =>
        {
            _isActive = true;
            if (!_restored) { _restored = true; RestoreProject(); }
            else ResumeVideoProgressUi();
            if (_pendingSceneGeneration && _currentPlans.Count > 0)
            {
                _pendingSceneGeneration = false;
                // Discards the task so the handler returns at once. Every planned scene is
                // regenerated in order.
                _ = GenerateSceneImagesAsync(Enumerable.Range(1, _currentPlans.Count).ToList());
            }
        };
        RefreshGenerateState();
    }

    private static string MusicManifestPath => Path.Combine(AppPaths.RootDirectory, "ootd", "music", "music.json");

    private void ResumeVideoProgressUi()
    {
        if (!_videoGenerating) return;
        OotdScenePanel.Visibility = Visibility.Visible;
        OotdSceneProgress.Visibility = Visibility.Visible;
        // Math.Max keeps the maximum at least 1 when no videos are selected. The bar stays
        // indeterminate until the first video completes.
        OotdSceneProgress.Maximum = Math.Max(1, _videoSelectedTotal);
        OotdSceneProgress.IsIndeterminate = _videoDone == 0;
        OotdSceneProgress.Value = _videoDone;
        OotdSceneSummary.Text = _videoDone == 0 ? $"正在生成 0/{_videoSelectedTotal} 条视频…" : $"正在生成视频，已完成 {_videoDone}/{_videoSelectedTotal} 条…";
        RefreshGenerateState();
    }

    private void LoadMusicLibrary()
    {
        _musicTracks.Clear();
        try
        {
            // Tracks whose audio file is missing are skipped. If reading the manifest throws, the
            // error is logged and any tracks added before the failure remain.
            foreach (var track in OotdMusicPlanner.LoadManifest(MusicManifestPath).Where(track => File.Exists(track.FilePath)))
                _musicTracks.Add(track);
        }
        catch (Exception ex) { Services.Logger.Write("[OOTD music] 读取曲库失败：" + ex.Message); }

        _musicLoading = true;
        MusicTrackBox.Items.Clear();
        // Index 0 is the automatic choice, and its empty Tag matches an empty _musicTrackId.
        MusicTrackBox.Items.Add(new ComboBoxItem { Content = "自动匹配", Tag = "" });
        foreach (var track in _musicTracks)
            MusicTrackBox.Items.Add(new ComboBoxItem { Content = $"{track.Title} · {track.Bpm:0} BPM", Tag = track.Id });
        _musicLoading = false;
        MusicEnabledBox.IsEnabled = _musicTracks.Count > 0;
        MusicTrackBox.IsEnabled = _musicTracks.Count > 0;
        // With an empty library, music is forced off and the hint shows the manifest path that was
        // searched.
        if (_musicTracks.Count == 0)
        {
            _musicEnabled = false;
            MusicEnabledBox.IsChecked = false;
            MusicHint.Text = "未找到曲库：" + MusicManifestPath;
            return;
        }
        ApplyMusicSelectionToUi();
    }

    private void ApplyMusicSelectionToUi()
    {
        _musicLoading = true;
        MusicEnabledBox.IsChecked = _musicEnabled && _musicTracks.Count > 0;
        var selectedIndex = 0;
        if (!string.IsNullOrWhiteSpace(_musicTrackId))
        {
            // Starts at 1 to skip the automatic item. An id with no matching item leaves the
            // selection at automatic.
            for (var index = 1; index < MusicTrackBox.Items.Count; index++)
            {
                if (MusicTrackBox.Items[index] is ComboBoxItem item && item.Tag is string tag && tag == _musicTrackId) { selectedIndex = index; break; }
            }
        }
        MusicTrackBox.SelectedIndex = MusicTrackBox.Items.Count > 0 ? selectedIndex : -1;
        _musicLoading = false;
        UpdateMusicHint();
    }

    private void UpdateMusicHint()
    {
        if (_musicTracks.Count == 0) { MusicHint.Text = "未找到曲库：" + MusicManifestPath; return; }
        if (!_musicEnabled) { MusicHint.Text = "保留模型音轨"; return; }
        var selected = _musicTracks.FirstOrDefault(item => item.Id == _musicTrackId);
        MusicHint.Text = selected == null ? $"自动匹配 · 曲库 {_musicTracks.Count} 首" : $"{selected.Title} · {selected.Bpm:0} BPM";
    }

    private OotdMusicPlanner.Track? ResolveMusicTrack(OotdSceneCard card, int seconds)
    {
        // Returns null when music is off, the library is empty or no recipe has been planned yet,
        // so the model's own audio track is kept.
        if (!_musicEnabled || _musicTracks.Count == 0 || _currentRecipe == null) return null;
        if (!string.IsNullOrWhiteSpace(_musicTrackId))
        {
            var selected = _musicTracks.FirstOrDefault(track => track.Id == _musicTrackId);
            // The chosen track is used if its duration is unknown (zero or less) or if its start
            // offset plus the clip length fits, with 0.05s of slack. For example, start 20 plus 5
            // seconds against a 25-second track passes. Otherwise selection falls through to
            // matching by the recipe's scene and format for this card.
            if (selected != null && (selected.DurationSeconds <= 0 || OotdMusicPlanner.StartFor(selected, seconds) + seconds <= selected.DurationSeconds + 0.05))
                return selected;
        }
        var formatId = OotdVideoPlanner.FormatIdFor(_currentRecipe, card.Number);
        var sceneId = OotdVideoPlanner.SceneIdFor(_currentRecipe, card.Number);
        return OotdMusicPlanner.SelectTrack(_musicTracks, sceneId, formatId, card.Number, seconds);
    }

    private void OnMusicSettingChanged(object sender, RoutedEventArgs e)
    {
        if (_musicLoading) return;
        _musicEnabled = MusicEnabledBox.IsChecked == true && _musicTracks.Count > 0;
        // The track id is only refreshed while music is enabled, so turning music off keeps the
        // previous choice for when it is turned back on.
        if (_musicEnabled && MusicTrackBox.SelectedItem is ComboBoxItem item && item.Tag is string tag) _musicTrackId = tag;
        UpdateMusicHint();
        SaveProject();
    }

    private void OnMusicTrackChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_musicLoading) return;
        // Any item without a string Tag resets the choice to automatic.
        _musicTrackId = MusicTrackBox.SelectedItem is ComboBoxItem { Tag: string tag } ? tag : "";
        UpdateMusicHint();
        SaveProject();
    }

    private void OnOpenMusicFolder(object sender, RoutedEventArgs e)
    {
        var folder = Path.GetDirectoryName(MusicManifestPath) ?? "";
        // Creates the folder first so Explorer has something to open even before a library exists.
        // The quotes keep paths with spaces intact.
        Directory.CreateDirectory(folder);
        Process.Start(new ProcessStartInfo { FileName = "explorer.exe", Arguments = "\"" + folder + "\"", UseShellExecute = true });
        Status("音乐目录：" + folder + "。放入音乐后运行 tools/ootd_music_import.py 生成 manifest。");
    }

    private async void OnPickReferenceVideo(object sender, RoutedEventArgs e)
    {
        // Changing the motion reference is refused while videos are being generated.
        if (_videoGenerating) { Status("视频生成中，完成后再更换参考动作视频。"); return; }
        try
        {
            var path = await FilePickerHelpers.PickVideoAsync(App.MainWindowHandle);
            // A cancelled picker yields an empty path and leaves the current reference untouched.
            if (string.IsNullOrWhiteSpace(path)) return;
            _referenceVideoPath = path;
            UpdateReferenceVideoUi();
            SaveProject();
            Status("已选择参考动作视频：" + Path.GetFileName(path));
        }
        catch (Exception ex) { Status("选择参考视频失败：" + ex.Message); }
    }

    private void OnClearReferenceVideo(object sender, RoutedEventArgs e)
    {
        _referenceVideoPath = "";
        UpdateReferenceVideoUi();
        SaveProject();
        Status("已清除参考动作视频。");
    }

    private void UpdateReferenceVideoUi()
    {
        // Returns early when the button control is not available.
        if (ReferenceVideoButton == null) return;
        // A stored path whose file no longer exists is shown as no reference, but the path itself
        // is kept.
        var hasReference = !string.IsNullOrWhiteSpace(_referenceVideoPath) && File.Exists(_referenceVideoPath);
        ReferenceVideoButton.Content = hasReference ? "更换参考动作视频" : "选择参考动作视频（选填）";
        ClearReferenceVideoButton.Visibility = hasReference ? Visibility.Visible : Visibility.Collapsed;
        ReferenceVideoHint.Text = hasReference ? Path.GetFileName(_referenceVideoPath) : "不加参考视频时按文字动作线生成";
    }
}
