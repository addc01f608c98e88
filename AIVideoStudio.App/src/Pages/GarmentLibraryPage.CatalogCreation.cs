using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using BitmapImage = Microsoft.UI.Xaml.Media.Imaging.BitmapImage;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
#if false // second copy: ResolveProductGroupAsync (.GroupActions.cs) resolves the picked or new group
    private async Task<string> ResolveGroupIdAsync(ComboBox picker, TextBox newName)
    {
        // A missing selection or a missing Tag counts as "NEW", so an empty picker always goes
        // down the create path.
        var selected = (picker.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "NEW";
        if (selected != "NEW")
        {
            return selected;
        }
        if (string.IsNullOrWhiteSpace(newName.Text))
        {
            throw new InvalidOperationException("请填写分组名称，例如2026AW-1。");
        }
        var group = await _client!.CreateGroupAsync(newName.Text.Trim(), _lifetime.Token);
        // Runs after the await so that a change of identity during the request stops here, before
        // the shared group list is touched.
        CheckIdentity();
        // Drops any entry with the same group_id before adding, so re-creating a known group
        // replaces it instead of duplicating it.
        _productGroups.RemoveAll(g => Text(g, "group_id") == Text(group, "group_id"));
        _productGroups.Add(group);
        RenderGroupFilter();
        return Text(group, "group_id");
    }
#endif

    private async Task SaveBoardToStyleLibraryAsync(string sourceStyle, string board, Button button)
    {
        var client = new CloudStyleLibraryClient(
            Services.HttpClient,
            Services.Settings.CloudBaseUrl,
            Services.Settings.CloudAccountToken ?? "",
            Path.Combine(AppPaths.RootDirectory, "style-library-cache"));
        // Only styles holding fewer than 20 photos are offered as "add to existing" targets, so a
        // full style never appears in the list.
        var styles = (await client.ListAsync(_lifetime.Token)).Where(s => s.Photos.Count < 20).ToArray();
        CheckIdentity();
        var source = _records.FirstOrDefault(r => Id(r) == sourceStyle);
        var name = new TextBox
        {
            Header = "风格名称",
            Text = source.ValueKind == JsonValueKind.Object ? Text(Payload(source), "name") : "收藏的搭配风格",
            MaxLength = 100
        };
        var mode = new ComboBox { Header = "保存方式", HorizontalAlignment = HorizontalAlignment.Stretch };
        mode.Items.Add("新建风格");
        mode.Items.Add("加入已有风格");
        mode.SelectedIndex = 0;
        var existing = new ComboBox { Header = "选择已有风格", HorizontalAlignment = HorizontalAlignment.Stretch, Visibility = Visibility.Collapsed };
        foreach (var style in styles) { existing.Items.Add($"{style.Name} · {style.Photos.Count} 张参考图"); }
        if (styles.Length > 0) { existing.SelectedIndex = 0; }
        StackPanel panel = new() { Width = StyleGalleryMinColumnWidth, Spacing = 12 };
        if (_images.TryGetValue(board, out var boardImage))
        {
            panel.Children.Add(new Image { Source = boardImage, Height = 150, Stretch = Stretch.Uniform });
        }
        panel.Children.Add(mode);
        panel.Children.Add(name);
        panel.Children.Add(existing);
        panel.Children.Add(new TextBlock
        {
            Text = "免费保存当前这张搭配图，主账号及子账号共享。需要详细分析时，在风格库点击「提取风格」，每次共20分。加入新照片后需重新分析整组风格。",
            TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = 0.75
        });
        ContentDialog dialog = new()
        {
            Title = "收藏到风格库", Content = panel, PrimaryButtonText = "取消",
            SecondaryButtonText = "保存到风格库", DefaultButton = ContentDialogButton.Secondary,
            RequestedTheme = ElementTheme.Dark, SecondaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
            XamlRoot = XamlRoot
        };
        mode.SelectionChanged += (_, _) =>
        {
            existing.Visibility = mode.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
            UpdateStyleDialogState();
        };
        name.TextChanged += (_, _) => UpdateStyleDialogState();
        existing.SelectionChanged += (_, _) => UpdateStyleDialogState();
        UpdateStyleDialogState();
        dialog.SecondaryButtonClick += async (d, e) =>
        {
            // Cancelling keeps the dialog open while the save runs, so a failed save leaves the
            // user's input in place; it closes only after SaveBoardStyleAsync completes.
            e.Cancel = true;
            // Disabling the dialog blocks a second click from starting a parallel save; the
            // finally block re-enables it even after an error.
            d.IsEnabled = false;
            try
            {
                // Indexes into the same filtered array that filled the combo box, so the combo
                // index and the style stay aligned; ElementAtOrDefault yields null for index -1
                // when no style exists.
                var target = mode.SelectedIndex == 1 ? styles.ElementAtOrDefault(existing.SelectedIndex) : null;
                await SaveBoardStyleAsync(client, target, name.Text.Trim(), sourceStyle, board, button);
                d.Hide();
            }
            catch (Exception ex) { await ShowErrorAsync(ex); }
            finally { d.IsEnabled = true; }
        };
        await dialog.ShowAsync();

        void UpdateStyleDialogState()
        {
            var currentStyle = styles.ElementAtOrDefault(existing.SelectedIndex);
            if (mode.SelectedIndex == 0)
            {
                dialog.SecondaryButtonText = "保存到风格库";
                dialog.IsSecondaryButtonEnabled = !string.IsNullOrWhiteSpace(name.Text);
            }
            else
            {
                var existingName = currentStyle?.Name ?? "";
                // Names of 10 characters or fewer are shown in the button text; longer ones fall
                // back to a generic label. An empty name (no selection) still fits, but the button
                // is then disabled.
                dialog.SecondaryButtonText = existingName.Length <= 10 ?
                    $"收藏到{existingName}" : "收藏到该风格";
                // With no existing style selected, saving is blocked rather than falling through
                // to creating a new style.
                dialog.IsSecondaryButtonEnabled = currentStyle is not null;
            }
        }
    }

    private async Task<List<JsonElement>> CreateNewCatalogFromPhotosAsync(
        List<JsonElement> records,
        string name,
        string garment)
    {
        var originals = CatalogOriginals(records);
        if (originals.Length == 0)
        {
            throw new InvalidOperationException($"{name}没有可用参考图。");
        }

        var cover = GarmentMaterialPresentation.SelectCover(originals);
        var selection = new CatalogSelection();
        // When the catalog is for the current garment and a color is picked, the first primary
        // original of that color replaces the default cover; if none matches, the fallback below
        // applies.
        if (garment == _garment &&
            ProductColorChoice.SelectedItem is ComboBoxItem colorItem &&
            colorItem.Tag is string[] colors)
        {
            selection.currentColor = colors;
            cover = originals.FirstOrDefault(selection.IsCurrentPrimary);
        }
        // A default JsonElement has ValueKind Undefined, which is how "no match" shows up from
        // FirstOrDefault on JsonElement.
        if (cover.ValueKind != JsonValueKind.Object)
        {
            cover = originals.FirstOrDefault(IsPrimaryMaterial);
        }
        if (cover.ValueKind != JsonValueKind.Object)
        {
            throw new InvalidOperationException($"{name}没有可用正面主图，请先补充资料。");
        }
        var selected = new[] { cover };
        // With three or fewer originals the cover alone is used and no picker is shown.
        if (originals.Length > 3)
        {
            var panel = new StackPanel { Spacing = 8 };
            panel.Children.Add(new TextBlock
            {
                Text = "默认使用正面主图。可补选同色背面或关键细节，最多3张。",
                TextWrapping = TextWrapping.Wrap
            });
            var checks = new List<(CheckBox Check, JsonElement Material)>();
            foreach (var material in originals)
            {
                var image = new Image { Width = 80, Height = 80, Stretch = Stretch.Uniform };
                var path = await CachedThumbnailFileAsync(_client, _scope, garment, material, _lifetime.Token);
                image.Source = new BitmapImage(new Uri(path)) { DecodePixelWidth = 160 };
                var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
                row.Children.Add(image);
                row.Children.Add(new TextBlock
                {
                    Text = GarmentMaterialPresentation.Label(GarmentMaterialPresentation.DisplayType(
                        Text(Payload(material), "asset_type"), Id(material),
                        Text(Payload(material), "source_view"),
                        Text(Payload(material), "source_material_type"))) + " · " +
                        string.Join(" / ", AttributeArray(Payload(material), "source_color_names").Select(c => c.GetString() ?? "")),
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center
                });
                var check = new CheckBox
                {
                    Content = row,
                    IsChecked = Id(material) == Id(cover)
                };
                checks.Add((check, material));
                panel.Children.Add(check);
            }
            var dialog = new ContentDialog
            {
                Title = $"{name} · 选择参考资料",
                Content = new ScrollViewer { Content = panel, MaxHeight = 400 },
                PrimaryButtonText = "取消", SecondaryButtonText = "使用选中资料",
                XamlRoot = XamlRoot
            };
            void Refresh()
            {
                foreach (var (check, _) in checks)
                {
                    // Once three boxes are checked, only checked boxes stay enabled, which
                    // enforces the limit of three while still allowing unchecking.
                    check.IsEnabled = check.IsChecked == true || checks.Count(c => c.Check.IsChecked == true) < 3;
                }
                // Confirming needs at least one checked reference that is primary material.
                dialog.IsSecondaryButtonEnabled = checks.Any(c => c.Check.IsChecked == true && IsPrimaryMaterial(c.Material));
            }
            foreach (var (check, _) in checks) { check.Checked += (_, _) => Refresh(); check.Unchecked += (_, _) => Refresh(); }
            Refresh();
            if (await dialog.ShowAsync() != ContentDialogResult.Secondary)
            {
                // Any result other than the secondary button, including closing the dialog,
                // cancels the whole catalog creation.
                throw new OperationCanceledException();
            }
            // The cover may be unchecked as long as another primary reference stays checked.
            selected = checks.Where(x => x.Check.IsChecked == true).Select(x => x.Material).ToArray();
        }
        selection.ids = selected.Select(Id).ToHashSet();
        // The chosen references and their prepared copies, which PrepareGarmentReferencesAsync
        // uploads or reuses.
        return records.Where(selection.IsSelectedOrPrepared).ToList();
    }
}
