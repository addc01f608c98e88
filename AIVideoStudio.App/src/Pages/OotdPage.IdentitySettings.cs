using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class OotdPage : Page, INotifyPropertyChanged
{
    private async void OnPickIdentityUpload(object sender, RoutedEventArgs e)
    {
        var path = await FilePickerHelpers.PickImageAsync(App.MainWindowHandle);
        if (!string.IsNullOrWhiteSpace(path))
        {
            SetIdentity(path, "上传的人物照片");
        }
    }

    private void SetIdentity(string path, string label)
    {
        // Identity is stored by content, so the chosen path may differ from the picked file.
        _identityPhotoPath = PersistIdentity(path);
        _identityLabel = label;
        _keepOriginalModel = false;
        if (SpecifiedIdentityRadio is not null)
        {
            SpecifiedIdentityRadio.IsChecked = true;
        }

        OnPropertyChanged("IdentityPhotoPath");
        OnPropertyChanged("IdentityLabel");
        OnPropertyChanged(nameof(HasIdentity));
        OnPropertyChanged(nameof(HasIdentityOrOriginal));
        NotifyQuote();
        RefreshGenerateState();
    }

    /// <summary>
    /// 身份图选中（扫库/上传）后压缩进应用数据目录，避免指向原路径——原路径是
    /// 瞬态临时文件或用户会移动的文件，当前会话的生成图不受影响，但重启后
    /// IdentityPhotoPath 会指向丢失的文件。
    /// 压缩失败回退原文件副本。
    /// </summary>
    private static string PersistIdentity(string path)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                // Empty or missing paths are returned unchanged, and nothing is written.
                return path;
            }

            var dir = Path.Combine(AppPaths.RootDirectory, "ootd", "identity");
            Directory.CreateDirectory(dir);
            // The file name comes from the first 16 hex characters of the content's SHA-256.
            // Picking the same image again therefore maps to the same stored file instead of
            // making a new copy. The whole file is read into memory to hash it.
            var hash = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))).Substring(0, 16);
            var basePath = Path.Combine(dir, $"identity-{hash}");
            var compressed = ImageCompressor.PrepareOotdInput(path, basePath, Services.Logger.Write, 2440);
            // The compressor's result is used only if it lands inside the identity directory and
            // exists. Any other returned path falls through to the plain-copy fallback.
            if (compressed.StartsWith(dir, StringComparison.OrdinalIgnoreCase) && File.Exists(compressed))
            {
                return compressed;
            }

            var fallback = basePath + Path.GetExtension(path);
            // An existing fallback with this hash already holds the same content, so it is reused
            // rather than copied over.
            if (!File.Exists(fallback))
            {
                File.Copy(path, fallback);
            }

            return fallback;
        }
        catch
        {
            // Any failure, such as I/O or permissions, keeps the original path so the selection
            // still takes effect for this session.
            return path;
        }
    }
    private void OnIdentitySourceChanged(object sender, RoutedEventArgs e)
    {
        var originalMode = OriginalModelRadio?.IsChecked == true;
        _keepOriginalModel = originalMode;
        if (originalMode)
        {
            // Keeping the source model discards any chosen identity photo, so HasIdentity becomes
            // false.
            _identityPhotoPath = "";
            _identityLabel = "沿用原图模特";
            OnPropertyChanged("IdentityPhotoPath");
            OnPropertyChanged("IdentityLabel");
            OnPropertyChanged(nameof(HasIdentity));
        }
        else if (!HasIdentity)
        {
            _identityLabel = "未选择身份";
            OnPropertyChanged("IdentityLabel");
        }

        OnPropertyChanged(nameof(HasIdentityOrOriginal));
        NotifyQuote();
        RefreshGenerateState();
    }

    private void OnInputModeChanged(object sender, RoutedEventArgs e)
    {
        string tag;
        // A missing or non-numeric Tag leaves the previous input mode index in place.
        if (sender is RadioButton rb && (tag = rb.Tag as string) is not null
            && int.TryParse(tag, out var index))
        {
            _inputModeIndex = index;
        }

        // 切出「以原图为准」时若之前选的是原图模特，回退到指定模特（只读约束）
        if (!CanKeepOriginal && OriginalModelRadio?.IsChecked == true && SpecifiedIdentityRadio is not null)
        {
            SpecifiedIdentityRadio.IsChecked = true;
        }

        OnPropertyChanged(nameof(CanKeepOriginal));
        NotifyQuote();
        RefreshGenerateState();
    }

    private void OnClearIdentity(object sender, RoutedEventArgs e)
    {
        _identityPhotoPath = "";
        _identityLabel = "未选择身份";
        _keepOriginalModel = false;
        if (SpecifiedIdentityRadio is not null)
        {
            SpecifiedIdentityRadio.IsChecked = true;
        }

        OnPropertyChanged("IdentityPhotoPath");
        OnPropertyChanged("IdentityLabel");
        OnPropertyChanged(nameof(HasIdentity));
        OnPropertyChanged(nameof(HasIdentityOrOriginal));
        NotifyQuote();
        RefreshGenerateState();
    }

    private void OnSettingChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the look count is part of the auto name. Other settings refresh just the quote and
        // the generate state.
        if (sender == LookCountBox)
        {
            ApplyAutoTaskName();
        }

        NotifyQuote();
        RefreshGenerateState();
    }

    // 任务名空置时按套数与时间自动生成（用户手动改过则不再覆盖）
    private string AutoTaskName(int count)
    {
        if (string.IsNullOrWhiteSpace(_taskNameStamp))
        {
            // The stamp is fixed on first use, at minute precision, for example "20240101-0930".
            // Changing the look count then changes only the count part, and the comparison in
            // OnTaskNameChanged still matches.
            _taskNameStamp = DateTime.Now.ToString("yyyyMMdd-HHmm");
        }

        return $"OOTD-{count}套-{_taskNameStamp}";
    }

    private void ApplyAutoTaskName(bool resetStamp = false)
    {
        if (!_taskNameAuto || TaskNameBox is null)
        {
            return;
        }

        if (resetStamp || string.IsNullOrWhiteSpace(_taskNameStamp))
        {
            _taskNameStamp = DateTime.Now.ToString("yyyyMMdd-HHmm");
        }

        // This flag stops OnTaskNameChanged from treating this programmatic write as a user edit.
        _settingTaskName = true;
        TaskNameBox.Text = AutoTaskName(SelectedLookCount);
        _settingTaskName = false;
    }

    private void OnTaskNameChanged(object sender, TextChangedEventArgs e)
    {
        if (_settingTaskName)
        {
            return;
        }

        // Auto naming stays on only while the trimmed text exactly matches the generated name for
        // the current look count. Any manual difference turns it off, and restoring the exact text
        // turns it back on.
        _taskNameAuto = string.Equals(TaskNameBox.Text.Trim(), AutoTaskName(SelectedLookCount), StringComparison.Ordinal);
    }

    private void NotifyQuote()
    {
        OnPropertyChanged(nameof(QuoteText));
        OnPropertyChanged(nameof(QuoteDetail));
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
/// <summary>
/// Non-object elements and missing properties both yield "" rather than throwing.
/// </summary>
private static string ReadString(JsonElement x, string name) { return x.ValueKind==JsonValueKind.Object && x.TryGetProperty(name,out var v) ? v.ToString() : ""; }
#if false // second copy: AppendLooksAsync (.LayoutAndRecipes.cs) removes its placeholder cards in its own loops
    private void RemovePlaceholders(ref OotdPage.PlaceholderScope scope)
    {
        foreach (var item in scope.placeholders)
        {
            Scenes.Remove(item);
        }

        // The scope's list is emptied so a later call cannot remove the same items again.
        scope.placeholders.Clear();
        RefreshGenerateState();
    }
#endif

    private static JsonElement Payload(JsonElement x) { return x.TryGetProperty("payload", out var p) ? p : default; }
    /// <summary>
    /// Both "1" and "2" count as deleted, as do "true" and "True". A missing payload or field reads
    /// as "", which means not deleted.
    /// </summary>
    private static bool IsDeleted(JsonElement x) { return new[] { "1", "2", "true", "True" }.Contains(ReadString(Payload(x), "deleted")); }
    private static string AssetType(JsonElement x) { return ReadString(Payload(x), "asset_type"); }
    private static string AssetTypeLabel(string type)=>type switch{"PRODUCT_SOURCE"=>"商品图","WEAR_REFERENCE"=>"穿着参考","DETAIL"=>"细节图","LOOK_BOARD"=>"搭配图","MODEL_PHOTO"=>"模特图",_=>"图片"};
#if false // second copy: the scene config dialog writes its lines with Row (SceneConfigButton_Click, .cs)
    private static void AddLabeledLine(string label,string value,ref OotdPage.DetailScope scope)
    {
        // Empty or whitespace values add no line at all, not even the label.
        if(string.IsNullOrWhiteSpace(value))return;
        var tb=new TextBlock{TextWrapping=Microsoft.UI.Xaml.TextWrapping.Wrap,IsTextSelectionEnabled=true};
        tb.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run{Text=label+"：",FontWeight=Microsoft.UI.Text.FontWeights.SemiBold});
        tb.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run{Text=value});
        scope.panel.Children.Add(tb);
    }
#endif
}
