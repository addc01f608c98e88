using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage : Page
{
    /// <summary>「制作 AI 模特」对话框：选一张单人正面照，确认肖像授权后生成六宫格头肩图，再保存到我的模特。</summary>
    async Task ShowPortraitStudioAsync()
    {
        PortraitPanel panel = new() { owner = this };
        // Re-entry guard. It returns before the try, so the finally never runs for a rejected call
        // and leaves _dialogOpen untouched.
        if (_picker || _dialogOpen || _busy) return;
        _dialogOpen = true;
        // Starts as null so the finally skips Cancel/Dispose if CheckSession or RestorePortrait
        // throws before the linked source exists.
        panel.panelLifetime = null;
        try
        {
            CheckSession();
            await RestorePortrait();
            // Checked again because RestorePortrait awaits, and the session may change while it is
            // suspended.
            CheckSession();
            // Linked to _portraitLifetime, so cancelling the page-level lifetime also ends this
            // panel's work. The finally both cancels and disposes it once the dialog closes.
            panel.panelLifetime = CancellationTokenSource.CreateLinkedTokenSource(_portraitLifetime.Token);
            panel.client = _portraitClient;
            panel.library = _client;
            panel.panelSession = Session;
            panel.chosen = null;
            panel.resultPath = null;
            panel.shownJob = null;
            panel.working = false;
            panel.loadingResult = false;
            panel.mode = new ComboBox { Header = "五官模式", HorizontalAlignment = HorizontalAlignment.Stretch, SelectedIndex = 0 };
            panel.mode.Items.Add("保留原脸");
            panel.mode.Items.Add("生成新五官");
            panel.appearance = new TextBox { Header = "补充外观描述（可选）", PlaceholderText = "例如：红色头发、自然卷、齐肩长度、淡妆", AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 90, MaxHeight = 160, MaxLength = 1000 };
            panel.source = new Image { Height = 150, MaxWidth = 240, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
            panel.pick = new Button { Content = "选择一张照片", HorizontalAlignment = HorizontalAlignment.Stretch };
            panel.sourceNote = new TextBlock { Text = "请上传清晰的单人正面照。", TextWrapping = TextWrapping.Wrap };
            panel.authorized = new CheckBox { Content = "我确认拥有该肖像的使用授权" };
            panel.output = new Image { MaxHeight = 270, MaxWidth = 430, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform, Visibility = Visibility.Collapsed };
            panel.openOutput = OriginalPhotoButton(panel.output);
            panel.openOutput.IsEnabled = false;
            panel.name = new TextBox { Header = "模特名字", PlaceholderText = "给新模特起个名字", MaxLength = 100 };
            panel.gender = new ComboBox { Header = "性别", HorizontalAlignment = HorizontalAlignment.Stretch };
            panel.gender.Items.Add("女");
            panel.gender.Items.Add("男");
            panel.gender.SelectedIndex = 0;
            panel.details = new StackPanel { Spacing = 10, Visibility = Visibility.Collapsed };
            panel.details.Children.Add(panel.openOutput);
            panel.avatarOutput = new Image { MaxHeight = 220, MaxWidth = 220, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Left, Visibility = Visibility.Collapsed };
            panel.avatarOutput.DoubleTapped += panel.OnAvatarDoubleTapped;
            panel.avatarStatus = new TextBlock { TextWrapping = TextWrapping.Wrap };
            panel.details.Children.Add(panel.avatarOutput);
            panel.details.Children.Add(panel.avatarStatus);
            panel.details.Children.Add(new TextBlock { Text = "双击图片查看大图，可拖动和滚轮缩放。", TextWrapping = TextWrapping.Wrap });
            panel.details.Children.Add(panel.name);
            panel.details.Children.Add(panel.gender);
            panel.save = new Button { Content = "保存到我的模特 · 不额外收费", HorizontalAlignment = HorizontalAlignment.Stretch, IsEnabled = false };
            panel.details.Children.Add(panel.save);
            panel.generate = new Button { Content = "开始制作 · 50分", HorizontalAlignment = HorizontalAlignment.Stretch, IsEnabled = false, Style = (Style)Application.Current.Resources["PrimaryActionButtonStyle"] };
            panel.message = new TextBlock { TextWrapping = TextWrapping.Wrap };
            panel.retryOutput = new Button { Content = "重新加载原图 · 不收费", MinHeight = 40, HorizontalAlignment = HorizontalAlignment.Stretch, Visibility = Visibility.Collapsed };
            // handledEventsToo is true so the double-tap still reaches the handler after the
            // button has marked the event handled.
            panel.openOutput.AddHandler(UIElement.DoubleTappedEvent, new DoubleTappedEventHandler(panel.OnOutputDoubleTapped), true);
            panel.progress = new ProgressRing { Width = 20, Height = 20, IsActive = false, HorizontalAlignment = HorizontalAlignment.Left };
            StackPanel body = new() { Spacing = 12, MaxWidth = 430 };
            body.Children.Add(new TextBlock { Text = "4K 六宫格头肩图 · 不同角度与表情 · 同一人物与妆造\n白底 · 黑色上衣 · 真实皮肤纹理 · 整张50分", TextWrapping = TextWrapping.Wrap });
            body.Children.Add(panel.pick);
            body.Children.Add(panel.source);
            body.Children.Add(panel.sourceNote);
            body.Children.Add(panel.mode);
            body.Children.Add(panel.appearance);
            body.Children.Add(new TextBlock { Text = "可描述发色、发型等外观，最多1000字。六格统一应用；保留原脸时仍保持人物五官。不填则沿用默认效果。", TextWrapping = TextWrapping.Wrap });
            body.Children.Add(new TextBlock { Text = "请确保上传照片为本人照片，或已获得照片中人物的肖像使用授权。", TextWrapping = TextWrapping.Wrap });
            body.Children.Add(panel.authorized);
            body.Children.Add(panel.generate);
            body.Children.Add(panel.progress);
            body.Children.Add(panel.message);
            body.Children.Add(panel.retryOutput);
            body.Children.Add(panel.details);
            ScrollViewer scroll = new()
            {
                Content = body,
                MaxHeight = Math.Clamp(XamlRoot.Size.Height - 210, 240, 650),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            ContentDialog box = new()
            {
                XamlRoot = XamlRoot,
                RequestedTheme = ElementTheme.Dark,
                Title = "制作 AI 模特",
                Content = scroll,
                CloseButtonText = "关闭",
            };
            // Set before ShowJob and the handlers, so job updates arriving while the dialog is
            // open reach this panel. The finally clears it so a closed panel gets no updates.
            _portraitObserver = panel.ShowJob;
            panel.retryOutput.Click += panel.RetryOutput_Click;
            panel.pick.Click += panel.Pick_Click;
            panel.mode.SelectionChanged += panel.Mode_SelectionChanged;
            panel.authorized.Checked += panel.Authorized_Checked;
            panel.authorized.Unchecked += panel.Authorized_Unchecked;
            panel.name.TextChanged += panel.Name_TextChanged;
            panel.generate.Click += panel.Generate_Click;
            panel.save.Click += panel.Save_Click;
            // Read into a local so the restore below uses one consistent job even if _portraitJob
            // is replaced meanwhile.
            ModelPortraitJob? job = _portraitJob;
            if (job is not null)
            {
                // Any IdentityMode other than "new" falls back to index 0 (keep original face).
                panel.mode.SelectedIndex = job.IdentityMode == "new" ? 1 : 0;
                panel.authorized.IsChecked = job.PortraitAuthorized;
                panel.appearance.Text = job.AppearancePrompt;
                panel.ShowJob(job);
            }
            else
            {
                panel.ShowIdle();
            }
            // Completes only when the dialog closes, so the finally below runs after the user is
            // done.
            await box.ShowAsync();
        }
        catch (Exception ex)
        {
            // This method is async void, so an exception escaping here would not reach any caller.
            // It is shown in Status instead.
            Status.Text = ex.Message;
        }
        finally
        {
            panel.panelLifetime?.Cancel();
            panel.panelLifetime?.Dispose();
            _portraitObserver = null;
            _dialogOpen = false;
        }
    }

    /// <summary>以对话框形式打开模特库的选择视图，返回选中的模特及其图片；取消时为 null。</summary>
    public static async Task<(LibraryModel Model, string Path)?> PickAsync(XamlRoot root)
    {
        PhotoPickerScope pick = new();
        pick.selection = new CancellationTokenSource();
        // Disposed after the inner finally, once the dialog has closed and the handlers no longer
        // need it.
        using (pick.selection)
        {
            pick.page = new ModelLibraryPage(true)
            {
                Height = Math.Clamp(root.Size.Height - 220, 240, 520),
                Width = Math.Clamp(root.Size.Width - 180, 300, 860),
            };
            pick.dialog = new ContentDialog
            {
                XamlRoot = root,
                RequestedTheme = ElementTheme.Dark,
                Title = "从模特库选择",
                Content = pick.page,
                PrimaryButtonText = "选用模特",
                CloseButtonText = "取消",
                IsPrimaryButtonEnabled = false,
            };
            pick.dialog.PrimaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"];
            // Raises the dialog's own width cap to fit the page. A 1200-wide root gives 1120,
            // capped to 960; a 400-wide root gives 320, raised to 360.
            pick.dialog.Resources["ContentDialogMaxWidth"] = Math.Clamp(root.Size.Width - 80, 360, 960);
            pick.page.SelectionUpdated += pick.UpdatePrimaryButton;
            pick.dialog.CloseButtonClick += pick.OnCloseButtonClick;
            // Stays null unless the primary-button handler sets it, so closing or cancelling
            // returns null.
            pick.selected = null;
            pick.dialog.PrimaryButtonClick += pick.OnPrimaryButtonClick;
            try
            {
                await pick.dialog.ShowAsync();
                return pick.selected;
            }
            finally
            {
                // The static settings event would otherwise hold a reference to this temporary
                // picker page after the dialog closes.
                Services.SettingsChanged -= pick.page.OnSettingsChanged;
                // Ends any work the picker page started under its lifetime, whether the dialog
                // returned a result or threw.
                pick.page._lifetime.Cancel();
            }
        }
    }

#if false // second copy of the model-or-look picker: PickIdentityAsync (.xaml.cs) opens ModelIdentityLookPicker
    /// <summary>同上，allowLooks 为 true 时还可以选妆发图。</summary>
    public static async Task<ModelLibraryPickResult> PickAsync(XamlRoot root, bool allowLooks)
    {
        PickResultScope pick = new();
        pick.selection = new CancellationTokenSource();
        using (pick.selection)
        {
            // Same flow as the model-only overload, but allowLooks also lets the page offer
            // styling looks, and the result type carries either kind.
            pick.page = new ModelLibraryPage(true, allowLooks)
            {
                Height = Math.Clamp(root.Size.Height - 220, 240, 520),
                Width = Math.Clamp(root.Size.Width - 180, 300, 860),
            };
            pick.dialog = new ContentDialog
            {
                XamlRoot = root,
                RequestedTheme = ElementTheme.Dark,
                Title = allowLooks ? "选择模特或妆发图" : "从模特库选择",
                Content = pick.page,
                PrimaryButtonText = "选用",
                CloseButtonText = "取消",
                IsPrimaryButtonEnabled = false,
            };
            pick.dialog.PrimaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"];
            pick.dialog.Resources["ContentDialogMaxWidth"] = Math.Clamp(root.Size.Width - 80, 360, 960);
            pick.page.SelectionUpdated += pick.UpdatePrimaryButton;
            pick.dialog.CloseButtonClick += pick.CancelClick;
            pick.selected = null;
            pick.dialog.PrimaryButtonClick += pick.StartClick;
            try
            {
                await pick.dialog.ShowAsync();
                // Null here means the dialog closed without a confirmed choice.
                return pick.selected;
            }
            finally
            {
                Services.SettingsChanged -= pick.page.OnSettingsChanged;
                pick.page._lifetime.Cancel();
            }
        }
    }
#endif
}
