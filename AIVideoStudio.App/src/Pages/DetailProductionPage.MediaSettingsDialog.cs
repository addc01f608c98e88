using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Text;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Storage;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    private async Task ShowMediaSettingsAsync()
    {
        // Reopening while a job or quote is being prepared could replace _mediaSettings under that
        // work, so the dialog is simply not shown.
        if (_busy || _quotePreparing) return;
        Directory.CreateDirectory(MediaSettingsDirectory);
        // A stored path whose file has since been deleted is treated as no logo, so the preview,
        // the save message and the hash all see null instead of a broken path.
        string? logoPath = File.Exists(_mediaSettings.LogoPath) ? _mediaSettings.LogoPath : null;
        // Position and height are carried through unchanged unless 恢复默认 resets them; this dialog
        // otherwise edits which logo is used and the footer text.
        double logoX = _mediaSettings.LogoX;
        double logoY = _mediaSettings.LogoY;
        int logoHeight = _mediaSettings.LogoHeight;
        // Holds the current upload only until Save. The stored logo is never touched while the
        // dialog is open, so Cancel leaves it exactly as it was.
        string? temporaryLogo = null;
        var secondary = UiBrush(255, 242, 243, 245);
        var tertiary = UiBrush(255, 113, 118, 127);
        var accent = UiBrush(255, 183, 166, 249);
        var success = UiBrush(255, 98, 218, 126);
        var glassFill = UiBrush(24, 130, 142, 165);
        var stroke = UiBrush(255, 67, 75, 91);
        // Logo preview — the image fills an unambiguous white/dark canvas.
        var logoPreview = new Image
        {
            Stretch = Stretch.Uniform,
            MaxWidth = 300,
            MaxHeight = 96,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = Visibility.Collapsed
        };
        var logoEmpty = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 3
        };
        logoEmpty.Children.Add(new TextBlock
        {
            Text = "PNG / JPG",
            FontSize = 11,
            Foreground = UiBrush(255, 120, 126, 136),
            HorizontalAlignment = HorizontalAlignment.Center
        });
        logoEmpty.Children.Add(new TextBlock
        {
            Text = "上传后自动扣底",
            FontSize = 11,
            Foreground = UiBrush(255, 150, 156, 166),
            HorizontalAlignment = HorizontalAlignment.Center
        });
        var logoFrame = new Grid();
        logoFrame.Children.Add(logoPreview);
        logoFrame.Children.Add(logoEmpty);
        var logoContent = new Border { Height = 118, Background = UiBrush(255, 245, 246, 248), CornerRadius = new CornerRadius(8), Child = logoFrame };
        var logoBox = new Border
        {
            Background = UiBrush(255, 21, 24, 30),
            BorderBrush = stroke,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(10),
            Child = logoContent
        };
        var logoNote = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = tertiary, FontSize = 11 };
        var upload = new Button { Content = "上传 Logo", FontSize = 12 };
        ApplyButtonStyle(upload, "GlassButtonStyle");
        var removeLogo = new Button { Content = "移除", FontSize = 12 };
        ApplyButtonStyle(removeLogo, "GlassButtonStyle");
        RefreshLogo(logoPath);
        var footerBox = new TextBox
        {
            PlaceholderText = "例如：我的品牌 · 冬日出品",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 96,
            MaxLength = 300,
            Text = _mediaSettings.FooterText ?? "",
            Background = UiBrush(255, 20, 23, 29),
            BorderBrush = stroke,
            Foreground = secondary
        };
        // The dialog's closure (MediaSettingsScope, DetailProductionPage.Closures/.MainImageEditor.cs) holds the logo being edited and runs the upload,
        // remove, save and cancel buttons; the upload clears the logo's light background as the dialog says.
        var logo = new MediaSettingsScope { page = this, logoPreview = logoPreview, logoEmpty = logoEmpty, upload = upload, logoNote = logoNote, footerBox = footerBox, logoPath = logoPath, logoX = logoX, logoY = logoY, logoHeight = logoHeight };
        upload.Click += logo.OnImportLogoClick;
        removeLogo.Click += logo.OnRemoveLogoClick;
        // A second copy of the upload and remove handlers above (MediaSettingsScope.OnImportLogoClick and OnRemoveLogoClick are built); it copies the file as it is.
#if false
        // Each upload goes to a fresh, uniquely named temp copy. The previous temp copy is deleted
        // only after the new copy is fully written, so a failed copy keeps the last good preview.
        upload.Click += async (_, _) =>
        {
            var picker = new Windows.Storage.Pickers.FileOpenPicker();
            picker.ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail;
            picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.PicturesLibrary;
            picker.FileTypeFilter.Add(".png"); picker.FileTypeFilter.Add(".jpg");
            picker.FileTypeFilter.Add(".jpeg"); picker.FileTypeFilter.Add(".webp");
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.Window!));
            var source = await picker.PickSingleFileAsync(); if (source == null) return;
            // The random name stops the preview from clashing with a file that is still open and
            // lets several uploads in one session coexist.
            var next = Path.Combine(Path.GetTempPath(), "yep-logo-" + Guid.NewGuid().ToString("N") + Path.GetExtension(source.Path));
            try
            {
                using (var input = File.OpenRead(source.Path)) using (var output = File.Create(next)) await input.CopyToAsync(output);
            }
            catch (Exception)
            {
                try { if (File.Exists(next)) File.Delete(next); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                logoNote.Text = "无法读取该图片，请换一张重试。";
                return;
            }
            if (temporaryLogo != null && File.Exists(temporaryLogo)) File.Delete(temporaryLogo);
            temporaryLogo = next; logoPath = next; RefreshLogo(logoPath);
        };
        // Removing deletes only a pending upload, never the stored logo file. Clearing logoPath is
        // what makes Save write a null logo.
        removeLogo.Click += (_, _) => { if (temporaryLogo != null && File.Exists(temporaryLogo)) File.Delete(temporaryLogo); temporaryLogo = null; logoPath = null; RefreshLogo(logoPath); };
#endif
        var reset = new Button
        {
            Content = "恢复默认",
            FontSize = 11,
            Padding = new Thickness(8, 4, 8, 4),
            CornerRadius = new CornerRadius(7),
            Background = UiBrush(0, 0, 0, 0),
            BorderThickness = new Thickness(0),
            Foreground = accent,
            FontWeight = FontWeights.SemiBold
        };
        reset.Click += logo.OnResetClick;
#if false // the footer-only reset; MediaSettingsScope.OnResetClick (DetailProductionPage.Closures.cs), which also drops the logo and resets its position and height, is built
        // This resets only the footer text. The logo has its own remove button.
        reset.Click += (_, _) => { footerBox.Text = ""; };
#endif
        // Declared after the first call above; a local function can be called before its
        // declaration. It reads logoPreview, logoEmpty and logoNote, which are all assigned before
        // that call.
        void RefreshLogo(string? path)
        {
            bool hasLogo = path != null && File.Exists(path);
            logoPreview.Visibility = hasLogo ? Visibility.Visible : Visibility.Collapsed;
            logoEmpty.Visibility = hasLogo ? Visibility.Collapsed : Visibility.Visible;
            if (hasLogo)
            {
                var image = new BitmapImage();
                // The image is loaded from a stream that is then closed, so the file is not held
                // open. That lets a later upload or Save delete the temp file or overwrite the
                // stored one.
                using (var stream = File.OpenRead(path!)) image.SetSource(stream.AsRandomAccessStream());
                logoPreview.Source = image;
                logoNote.Text = $"当前 Logo：{logoHeight}px，水印低于画幅底部 66px";
            }
            else
            {
                logoPreview.Source = null;
                logoNote.Text = "首次上传后自动扣底；之后可在承诺图里拖动调整。";
            }
        }
        var title = new TextBlock
        {
            Text = "品牌 Logo",
            FontSize = 15,
            FontWeight = FontWeights.SemiBold,
            Foreground = secondary
        };
        var autoBadge = new Border
        {
            Padding = new Thickness(7, 2, 7, 2),
            CornerRadius = new CornerRadius(5),
            Background = UiBrush(24, 98, 218, 126),
            BorderBrush = UiBrush(80, 98, 218, 126),
            BorderThickness = new Thickness(1),
            Child = new TextBlock { Text = "自动扣底 · 免费", FontSize = 10, Foreground = success }
        };
        var header = new Grid();
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.Children.Add(title);
        Grid.SetColumn(autoBadge, 1);
        header.Children.Add(autoBadge);
        var refine = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 7 };
        refine.Children.Add(upload);
        refine.Children.Add(removeLogo);
        var logoPanel = new StackPanel { Spacing = 9 };
        logoPanel.Children.Add(header);
        logoPanel.Children.Add(logoBox);
        logoPanel.Children.Add(refine);
        logoPanel.Children.Add(logoNote);
        var logoCard = new Border
        {
            Padding = new Thickness(14),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            Background = glassFill,
            BorderBrush = stroke,
            Child = logoPanel
        };
        var footerTitle = new TextBlock
        {
            Text = "结尾品牌语",
            FontSize = 15,
            FontWeight = FontWeights.SemiBold,
            Foreground = secondary
        };
        var optional = new TextBlock { Text = "可选", FontSize = 10, Foreground = tertiary, VerticalAlignment = VerticalAlignment.Center };
        var footerHead = new Grid();
        footerHead.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        footerHead.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        footerHead.Children.Add(footerTitle);
        Grid.SetColumn(optional, 1);
        footerHead.Children.Add(optional);
        var footerPanel = new StackPanel { Spacing = 8 };
        footerPanel.Children.Add(footerHead);
        footerPanel.Children.Add(footerBox);
        footerPanel.Children.Add(new TextBlock
        {
            Text = "填写后结尾显示 LOGO + 品牌语；留空使用 YEP 默认结尾。",
            TextWrapping = TextWrapping.Wrap, Foreground = tertiary, FontSize = 11
        });
        var footerCard = new Border
        {
            Padding = new Thickness(14),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            Background = glassFill,
            BorderBrush = stroke,
            Child = footerPanel
        };
        var save = new Button { Content = "保存", MinWidth = 120, MinHeight = 40 };
        ApplyButtonStyle(save, "PrimaryActionButtonStyle");
        var cancel = new Button { Content = "取消", MinWidth = 120, MinHeight = 40 };
        ApplyButtonStyle(cancel, "GlassButtonStyle");
        var buttonRow = new Grid { ColumnSpacing = 10, Margin = new Thickness(0, 4, 0, 0) };
        buttonRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        buttonRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        buttonRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        buttonRow.Children.Add(reset);
        Grid.SetColumn(save, 1);
        buttonRow.Children.Add(save);
        Grid.SetColumn(cancel, 2);
        buttonRow.Children.Add(cancel);
        var content = new StackPanel { Spacing = 12, Width = 560 };
        content.Children.Add(logoCard);
        content.Children.Add(footerCard);
        // Keep the action row outside the scroller. A vertical StackPanel gives it
        // an infinite height, which otherwise makes Width="*" columns collapse.
        var root = new Grid { RowSpacing = 14 };
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.Children.Add(new ScrollViewer
        {
            Content = content,
            MaxHeight = 520,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        });
        Grid.SetRow(buttonRow, 1);
        root.Children.Add(buttonRow);
        // Only the Save button sets this. Closing the dialog any other way counts as a cancel.
        bool saved = false;
        var dialog = new ContentDialog
        {
            Title = "品牌设置",
            Content = root,
            RequestedTheme = ElementTheme.Dark,
            XamlRoot = XamlRoot
        };
        logo.dialog = dialog;
        save.Click += logo.OnSaveClick;
        cancel.Click += logo.OnCancelClick;
        dialog.Resources["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"];
        dialog.Resources["ContentDialogCornerRadius"] = new CornerRadius(16);
        dialog.Resources["ContentDialogMaxWidth"] = 720d;
        dialog.Resources["ContentDialogMaxHeight"] = 700d;
        // ShowAsync throws COMException when another ContentDialog is already open on this
        // XamlRoot. The pending upload is then discarded, just as on cancel.
        try
        {
            await dialog.ShowAsync();
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            if (temporaryLogo != null && File.Exists(temporaryLogo)) File.Delete(temporaryLogo);
            PageStatus.Text = "已有其他弹窗打开，请先关闭后再进入品牌设置。";
            return;
        }
        (temporaryLogo, logoPath, saved, logoX, logoY, logoHeight) = (logo.temporaryLogo, logo.logoPath, logo.saved, logo.logoX, logo.logoY, logo.logoHeight);
        if (!saved)
        {
            if (temporaryLogo != null && File.Exists(temporaryLogo)) File.Delete(temporaryLogo);
            return;
        }
        // The temp file is promoted to the fixed stored path only on Save, and overwrite replaces
        // any earlier logo. Settings then point at the stored copy, never at a temp file.
        if (temporaryLogo != null)
        {
            File.Copy(temporaryLogo, StoredLogoPath, overwrite: true);
            logoPath = StoredLogoPath; File.Delete(temporaryLogo);
        }
        // UpdatedAt is set to now, which lets devices tell newer settings from older ones. The
        // hash comes from the promoted file's bytes, or is null when there is no logo.
        _mediaSettings = (_mediaSettings with
        {
            LogoPath = logoPath, LogoX = logoX, LogoY = logoY, LogoHeight = logoHeight, FooterText = footerBox.Text,
            UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            LogoSha256 = logoPath != null && File.Exists(logoPath) ? CloudDetailBrandSettingsClient.Sha256(File.ReadAllBytes(logoPath)) : null
        }).Normalized();
        // The local save happens before any cloud attempt, so a failed or skipped upload still
        // leaves the device updated.
        DetailProductionMediaSettingsStore.Save(MediaSettingsPath, _mediaSettings);
        // The status message depends on both values. No footer and no logo gives the default
        // head-and-tail text. No footer with a logo gives the logo-applied text. Any footer gives
        // the logo-plus-slogan text.
        var message = _mediaSettings.FooterText == null && logoPath == null
            ? "品牌设置已保存：使用 YEP 默认头尾。"
            : _mediaSettings.FooterText == null ? "品牌设置已保存：Logo 已应用。" : "品牌设置已保存：结尾使用 LOGO + 品牌语。";
        PageStatus.Text = message;
        // Mirror to the cloud (when signed in) so any device opens with the same brand + background.
        var brandClient = BrandSettingsClient();
        // A null client skips the sync entirely, and the local-only message stays.
        if (brandClient != null)
        {
            // Sync failure is reported in the status line, not thrown. Local settings are kept
            // either way.
            var synced = await UploadBrandSettingsToCloudAsync(brandClient, _mediaSettings, _lifetime.Token);
            PageStatus.Text = message + (synced ? " · 已同步云端。" : " · 云端同步失败，已保留本机设置，稍后重试。");
        }
        UpdateActions();
    }
}
