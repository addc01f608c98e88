/*
 * Builds a library card either from a model or from an existing grooming preview, exposing display
 * text, menu visibility and a photo for binding. A preview card wraps the preview in a placeholder
 * model, takes its photo from the thumbnail cache when a cached file exists, and announces photo
 * changes through PropertyChanged.
 */
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Shared;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage : Page
{
}

public sealed partial class ModelLibraryCard : System.ComponentModel.INotifyPropertyChanged
{
    private bool _hideMenu;

    public LibraryModel Model { get; private set; } = null!;

    public void SetModel(LibraryModel model)
    {
        Model = model;
    }

    private Microsoft.UI.Xaml.Media.ImageSource? _photo;
    public AIVideoStudio.App.Platform.ModelGroomingPreview? Look { get; }
    public bool IsLook => Look != null;

    /// <summary>用服务器已有的妆发图直接建卡片：不再新建模特、不再触发生成。</summary>
    public ModelLibraryCard(AIVideoStudio.App.Platform.ModelGroomingPreview look)
        : this(new LibraryModel(look.ModelId,
            string.IsNullOrWhiteSpace(look.ModelName) ? "模特妆发图" : $"{look.ModelName} · 妆发图",
            "FEMALE", look.Sha256, "image/jpeg", false, "PRIVATE",
            null, null, 0, null, null, null, null, 0, 0), true)
    {
        Look = look;
        // Only a thumbnail already cached at width 512 is used; a null path leaves Photo unset
        // here.
        var cached = AIVideoStudio.App.Platform.ModelThumbnailCache.CachedPath(look.Path, 512);
        if (cached != null)
        {
            // A failed URI or bitmap creation is swallowed, so the card just shows no photo.
            try
            {
                Photo = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(cached)) { DecodePixelWidth = 512 };
            }
            catch { }
        }
    }
    public bool LookLoading { get; set; }
    public bool PhotoLoading { get; set; }
    public string Name => Model.Name;
    /// <summary>
    /// Preview cards get a fixed label; otherwise any gender except MALE reads as female, and the
    /// head profile check wins over IsDigitalHuman.
    /// </summary>
    public string GenderLabel => IsLook ? "妆发 Look 图" : (Model.Gender == "MALE" ? "男" : "女") + (Model.Profile == "digital-human-head-v1" ? " · 头肩数字人" : Model.IsDigitalHuman ? " · 完整数字人" : "");
    public Visibility MenuVisibility => _hideMenu ? Visibility.Collapsed : Visibility.Visible;
    public Microsoft.UI.Xaml.Media.ImageSource? Photo
    {
        get => _photo;
        set
        {
            _photo = value;
            // Only Photo raises change notification; the other properties here raise none.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Photo)));
        }
    }
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
}
