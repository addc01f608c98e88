using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage
{
    private sealed partial class BrandManager
    {
        public InfoBar status;
        public string editingId;
        public string logoId;
        public TextBox name;
        public TextBox brandText;
        public ComboBox style;
        public ComboBox strength;
        public CheckBox isDefault;
        public Border logoPreview;
        public StackPanel editor;
        public Button save;
        public PrintCenterPage page;
        public List<JsonElement> items;
        public StackPanel list;
        public string deleteId;

        /// <summary>
        /// An empty message closes the info bar; any text opens it with the given severity.
        /// </summary>
        internal void SetStatus(string text, InfoBarSeverity severity = InfoBarSeverity.Informational)
        {
            status.Message = text;
            status.Severity = severity;
            status.IsOpen = text.Length > 0;
        }

        /// <summary>
        /// Returns the editor to the new-brand state: no id or logo, first style, medium strength,
        /// not default, hidden.
        /// </summary>
        internal void ResetEditor()
        {
            editingId = logoId = ""; name.Text = brandText.Text = ""; style.SelectedIndex = 0; strength.SelectedIndex = 1; isDefault.IsChecked = false; logoPreview.Child = Label("未上传", 11); editor.Visibility = Visibility.Collapsed;
            save.Content = "保存品牌";
        }

        internal void Edit(JsonElement brand)
        {
            editingId = S(brand, "id"); logoId = S(brand, "logo_file_id"); name.Text = S(brand, "name"); brandText.Text = S(brand, "brand_text");
            logoPreview.Child = logoId.Length > 0 ? page.Photo(logoId, 64, null) : Label("未上传", 11);
            // Unknown or missing style and strength values fall back to index 0 instead of leaving
            // -1 selected.
            style.SelectedIndex = Math.Max(0, Array.IndexOf(new[] { "follow", "warp", "handmade", "deconstruct" }, S(brand, "deformation_style")));
            strength.SelectedIndex = Math.Max(0, Array.IndexOf(new[] { "light", "medium", "deep" }, S(brand, "deformation_strength")));
            // is_default is compared against the text "True", so it only checks when S yields
            // exactly that string.
            isDefault.IsChecked = S(brand, "is_default") == "True";
            save.Content = "保存修改";
            editor.Visibility = Visibility.Visible;
        }

        internal void Render()
        {
            list.Children.Clear();
            foreach (var brand in items)
            {
                var id = S(brand, "id"); var file = S(brand, "logo_file_id");
                var meta = Label(S(brand, "name"), 15);
                // Any strength other than light or deep is shown as medium, matching the editor's
                // default.
                var detail = Quiet((S(brand, "brand_text").Length > 0 ? S(brand, "brand_text") + " · " : "") + "变形：" + (S(brand, "deformation_strength") == "light" ? "轻" : S(brand, "deformation_strength") == "deep" ? "深" : "中"), 11);
                var body = new StackPanel { Spacing = 4, Children = { meta, detail }, VerticalAlignment = VerticalAlignment.Center };
                // Delete only marks this brand for confirmation and reloads; the actual delete
                // happens from the confirm button.
                Button edit = page.Action("编辑", () => { Edit(brand); return Task.CompletedTask; }, false), del = page.Action("删除", () => { deleteId = id; return LoadAsync(); }, false);
                var tools = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
                if (deleteId == id)
                {
                    tools.Children.Add(Quiet("确认删除？", 11));
                    // After the server delete succeeds the pending id is cleared and the list
                    // reloaded from the server.
                    tools.Children.Add(page.Action("确认", () => DeleteBrand(id), true));
                    tools.Children.Add(page.Action("取消", CancelDelete, false));
                }
                else
                {
                    if (S(brand, "is_default") == "True") tools.Children.Add(new Border { Background = Ink(52, 46, 72), CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 1, 6, 1), Child = new TextBlock { Text = "默认", FontSize = 10, Foreground = Accent } });
                    tools.Children.Add(edit); tools.Children.Add(del);
                }
                list.Children.Add(SurfaceCard(Row((LogoThumb(file), -1), (body, 1), (tools, -1)), 10));
            }
            // At most three brands per series; the add button is disabled once three are listed.
            var add = new Button { Content = $"添加品牌（{items.Count}/3）", MinHeight = 36, IsEnabled = items.Count < 3 };
            add.Click += AddClicked;
            list.Children.Add(add);
        }

        internal Task CancelDelete()
        {
            deleteId = "";
            Render();
            return Task.CompletedTask;
        }

        internal void AddClicked(object sender, RoutedEventArgs e)
        {
            // Reset first so a brand that was being edited is not overwritten by the new entry.
            ResetEditor();
            editor.Visibility = Visibility.Visible;
        }

        internal FrameworkElement LogoThumb(string file)
        {
            var thumb = new Border { Width = 48, Height = 48, Background = Ink(32, 32, 36), BorderBrush = Line, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6) };
            thumb.Child = file.Length > 0 ? page.Photo(file, 40, null) : Label("无", 10);
            return thumb;
        }

        // Second copies of the logo pick and cancel handlers that AddBrand (PrintCenterPage.BrandDialog.cs) hooks, which are built.
#if false
        internal async void UploadClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = await FilePickerHelpers.PickImageAsync(App.MainWindowHandle); if (path == null) return;
                // The uploaded logo only updates the editor; the brand keeps its old logo until
                // saved.
                var result = await page._client.UploadAsync(path, page._life.Token); page.Check(); logoId = S(result, "id"); logoPreview.Child = page.Photo(logoId, 64, null);
                SetStatus("Logo 已上传，尚未保存品牌。", InfoBarSeverity.Success);
            }
            catch (Exception ex) { SetStatus(ex.Message, InfoBarSeverity.Error); }
        }

        internal void CancelClicked(object sender, RoutedEventArgs e)
        {
            ResetEditor();
        }
#endif

        internal async void DialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs e)
        {
            // Reloads the brand list every time the dialog opens.
            await LoadAsync();
        }
    }
}
