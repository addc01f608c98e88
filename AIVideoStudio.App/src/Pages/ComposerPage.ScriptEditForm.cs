using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
#if false // second copy: AccessoryRemovalButton (Connect 412) opens ConfigureAccessoryRemovalAsync (.AccessoryRemoval.cs)
    /// <summary>
    /// Opens the accessory removal editor; Save writes a cloned settings object and then updates
    /// the view model.
    /// </summary>
    void ConfigureRemoval()
    {
        // A set lets each enum value be checked quickly against the saved removals.
        var removed = Services.Settings.RemovedVideoAccessories.ToHashSet();
        var controls = new List<(VideoAccessory Item, CheckBox Box)>();
        var host = new StackPanel { Spacing = 4 };
        // One checkbox per enum value, so a new accessory kind appears here without edits.
        foreach (VideoAccessory item in Enum.GetValues(typeof(VideoAccessory)))
        {
            var box = new CheckBox { Content = VideoAccessoryRemoval.DisplayName(item), IsChecked = removed.Contains(item) };
            controls.Add((item, box));
            host.Children.Add(box);
        }
        // Saved custom words are joined with the full-width comma that the header text describes.
        var custom = new TextBox { Text = string.Join("，", Services.Settings.RemovedVideoAccessoriesCustom), AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 82, Header = "一行或逗号分隔一个服装里的多个串词" };
        var error = new TextBlock { Foreground = (Brush)Application.Current.Resources["SystemFillColorCriticalBrush"], Visibility = Visibility.Collapsed };
        var dialog = new ContentDialog { Title = "视频饰品删除", PrimaryButtonText = "保存", CloseButtonText = "关闭", XamlRoot = XamlRoot, Content = new ScrollViewer { MaxHeight = 520, Content = new StackPanel { Width = 520, Spacing = 12, Children = { new TextBlock { Text = "勾选后，图生视频会在 5 处加入本地联系人级约束。未知新增饰品可在下方用串词补充；修改会写入当前配置。" }, host, custom, new TextBlock { Text = "证件也涵盖工牌、员工卡、胸牌、身份证件等常见类别。关闭单个类别前会二次确认。", Opacity = .75 }, error } } } };
        dialog.PrimaryButtonClick += (_, args) => {
            try
            {
                var selected = controls.Where(x => x.Box.IsChecked == true).Select(x => x.Item).ToList();
                var customWords = VideoAccessoryRemoval.ParseCustom(custom.Text);
                // The clone is edited and saved as a whole so the live settings stay unchanged if
                // saving throws.
                var settings = Services.CloneCurrentSettings();
                settings.RemovedVideoAccessories = selected.ToList();
                settings.RemovedVideoAccessoriesCustom = customWords.ToList();
                Services.SaveSettings(settings);
                // The view model is updated only after the save succeeds.
                ViewModel.RestoreVideoAccessoryRemoval(selected, customWords);
            }
            catch (Exception ex)
            {
                // On failure the dialog stays open with the error shown, so the user's edits are
                // not lost.
                args.Cancel = true;
                error.Text = "配置保存失败：" + ex.Message;
                error.Visibility = Visibility.Visible;
            }
        };
        // Fire and forget; all work happens in the button handler.
        _ = dialog.ShowAsync();
    }
#endif

    /// <summary>
    /// Holds the controls of the script edit dialog; Result stays null unless Save passes
    /// validation.
    /// </summary>
    sealed class ProductVideoScriptForm
    {
        public ComposerPage Owner = null!;
        public List<ProductVideoShotEditor> Editors = [];
        public TextBlock Total = null!;
        public StackPanel ShotsHost = null!;
        public Button AddShot = null!;
        public TextBox Title = null!;
        public TextBox Angle = null!;
        public TextBox Summary = null!;
        public TextBox Scene = null!;
        public ProductVideoScriptEdit? Result;
        public ContentDialog Dialog = null!;
        public TextBlock Status = null!;

        public void UpdateTotal()
        {
            // An emptied NumberBox yields NaN, which counts as 0 so the total stays a number.
            var sum = Editors.Sum(editor => double.IsNaN(editor.Seconds.Value) ? 0 : editor.Seconds.Value);
            // For example a 15 second video with shots of 4, 5 and 3 gives 12 seconds and 3 still
            // missing.
            var remaining = Owner.ProductVideo.DurationSeconds - sum;
            Total.Text = $"共 {sum:0} 秒 / {Owner.ProductVideo.DurationSeconds} 秒"
                + (remaining == 0 ? "（正好）" : remaining > 0 ? $"（还差 {remaining:0} 秒）" : $"（多了 {-remaining:0} 秒）");
        }

        public void AddShotEditor(ProductVideoShot shot)
        {
            // Each shot is limited to 2 to 8 seconds in the box.
            var seconds = new NumberBox { Header = "秒数", Value = shot.Seconds, Minimum = 2, Maximum = 8, SmallChange = 1, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact, HorizontalAlignment = HorizontalAlignment.Stretch, MinWidth = 96 };
            var editor = new ProductVideoShotEditor
            {
                Seconds = seconds,
                Visual = AuditTextField("画面", shot.VisualCn, 200, false),
                Action = AuditTextField("动作", shot.ActionCn, 200, false),
                Camera = AuditTextField("机位", shot.CameraCn, 200, false),
                Focus = AuditTextField("产品重点", shot.ProductFocusCn, 200, false),
                Dialogue = AuditTextField("台词（可为空）", shot.DialogueCn, 200, true),
                Speaker = AuditTextField("说话人", string.IsNullOrWhiteSpace(shot.SpeakerCn) ? "出镜人物" : shot.SpeakerCn, 20, false)
            };
            // The total refreshes on every change so the running sum always matches the boxes.
            seconds.ValueChanged += (_, _) => UpdateTotal();
            Editors.Add(editor);
            var panel = new StackPanel { Spacing = 6 };
            // The label uses the count after adding, so the first shot is numbered 1.
            panel.Children.Add(new TextBlock { Text = $"第 {Editors.Count} 镜", FontWeight = FontWeights.SemiBold });
            panel.Children.Add(seconds);
            panel.Children.Add(editor.Visual);
            panel.Children.Add(editor.Action);
            panel.Children.Add(editor.Camera);
            panel.Children.Add(editor.Focus);
            panel.Children.Add(editor.Dialogue);
            panel.Children.Add(editor.Speaker);
            ShotsHost.Children.Add(new Border { Padding = new(10), CornerRadius = new(8), Background = new SolidColorBrush(ColorHelper.FromArgb(20, 255, 255, 255)), Child = panel });
            UpdateTotal();
        }

        public void OnAddShotClick(object sender, RoutedEventArgs e)
        {
            // Shots are capped at 9; the button is disabled once the cap is reached.
            if (Editors.Count >= 9) return;
            AddShotEditor(new ProductVideoShot { Seconds = 3 });
            if (Editors.Count >= 9) AddShot.IsEnabled = false;
        }

        public void OnSaveClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var shots = Editors.Select((x, index) => new ProductVideoShot
                {
                    Index = index + 1,
                    Seconds = (int)Math.Round(double.IsNaN(x.Seconds.Value) ? 0 : x.Seconds.Value), VisualCn = x.Visual.Text.Trim(),
                    ActionCn = x.Action.Text.Trim(), CameraCn = x.Camera.Text.Trim(),
                    ProductFocusCn = x.Focus.Text.Trim(), DialogueCn = x.Dialogue.Text.Trim(),
                    SpeakerCn = string.IsNullOrWhiteSpace(x.Speaker.Text) ? "出镜人物" : x.Speaker.Text.Trim()
                }).ToList();
                var edit = new ProductVideoScriptEdit(Title.Text.Trim(), Angle.Text.Trim(),
                    Summary.Text.Trim(), Scene.Text.Trim(), shots, Owner.ProductVideo.DurationSeconds);
                // Validation throws on a bad script; the message goes to Status and the dialog
                // stays open with no Result.
                ProductVideoScriptRules.ValidateEdit(edit);
                Result = edit; Dialog.Hide();
            }
            catch (Exception ex) { Status.Text = ex.Message; }
        }
    }
}
