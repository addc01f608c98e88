/*
 * Builds two modal dialogs for the composer page in code rather than in markup. The first lets the
 * user pick which garment areas a video replacement covers. Paired Checked and Unchecked handlers,
 * guarded by one shared flag, keep its check boxes consistent with each other. The choice is
 * folded into a flag value and a trimmed note on the view model only when the user applies it. The
 * second confirms the price and takes an optional note before regenerating one product-video
 * still, then reports any problem the view model flags afterwards.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using Windows.Foundation;

namespace AIVideoStudio.App.Pages
{
    public sealed partial class ComposerPage : Microsoft.UI.Xaml.Controls.Page
    {
                private async void OnPickReplacementScope(object sender, RoutedEventArgs e)
                {
                    var scope = ViewModel.ReplacementScope;
                    // Automatic is matched by equality, while each other box tests its own flag,
                    // so a stored scope holding several areas opens with several boxes checked.
                    var auto = new CheckBox { Content = "自动（按识别结果）", IsChecked = scope == VideoReplacementScope.Automatic };
                    var full = new CheckBox { Content = "整套（强制逐件替换上装、下装、内搭、鞋包配饰）", IsChecked = scope.HasFlag(VideoReplacementScope.FullSet) };
                    var top = new CheckBox { Content = "上装", IsChecked = scope.HasFlag(VideoReplacementScope.Top) };
                    var bottom = new CheckBox { Content = "下装", IsChecked = scope.HasFlag(VideoReplacementScope.Bottom) };
                    var layer = new CheckBox { Content = "内搭", IsChecked = scope.HasFlag(VideoReplacementScope.InnerWear) };
                    var shoes = new CheckBox { Content = "鞋", IsChecked = scope.HasFlag(VideoReplacementScope.Shoes) };
                    var bags = new CheckBox { Content = "包", IsChecked = scope.HasFlag(VideoReplacementScope.Bag) };
                    var accessories = new CheckBox { Content = "配饰（帽子、眼镜、首饰、腰带、围巾等）", IsChecked = scope.HasFlag(VideoReplacementScope.Accessory) };
                    var other = new CheckBox { Content = "其他 / 你想增加的内容", IsChecked = scope.HasFlag(VideoReplacementScope.Other) };
                    // The note box is enabled only while Other is checked, and holds at most 60
                    // characters.
                    var otherText = new TextBox
                    {
                        PlaceholderText = "例如：增加一个兔子耳朵的发箍（多项用逗号分隔）",
                        Text = ViewModel.ReplacementScopeOther,
                        MaxLength = 60,
                        Margin = new Thickness(28, 2, 0, 0),
                        IsEnabled = other.IsChecked == true
                    };
                    // These two handlers do not check the syncing flag, so the note box is also
                    // disabled when Other is cleared by another box's handler.
                    other.Checked += (_, _) => otherText.IsEnabled = true;
                    other.Unchecked += (_, _) => otherText.IsEnabled = false;

                    // The all array drives the handler wiring and the empty-selection check, and
                    // specificBoxes leaves out Automatic and the full set so both can be cleared
                    // in bulk.
                    var all = new[] { auto, full, top, bottom, layer, shoes, bags, accessories, other };
                    var specificBoxes = new[] { top, bottom, layer, shoes, bags, accessories, other };
                    // Every handler below captures this flag. Setting IsChecked inside a handler
                    // raises Checked or Unchecked on the other boxes, and the flag makes those
                    // nested events return at once instead of applying their own rules in a
                    // cascade.
                    var syncing = false;
                    foreach (var box in all)
                        box.Checked += (_, _) =>
                        {
                            if (syncing) return;
                            syncing = true;
                            try
                            {
                                // Automatic must stand alone, so checking it clears the full set
                                // and every specific box, Other included.
                                if (box == auto)
                                {
                                    full.IsChecked = false;
                                    foreach (var specific in specificBoxes) specific.IsChecked = false;
                                }
                                else
                                {
                                    // Checking any other box means the user is choosing by hand,
                                    // so Automatic is cleared.
                                    auto.IsChecked = false;
                                    // The full set clears every specific box but Other. Picking any
                                    // specific box but Other clears the full set, so the two are never
                                    // checked together; the full set may go with Other, as the dialog says.
                                    if (box == full)
                                    {
                                        foreach (var specific in specificBoxes.Where(specific => specific != other)) specific.IsChecked = false;
                                    }
                                    else if (box != other)
                                    {
                                        full.IsChecked = false;
                                    }
                                }
                            }
                            finally
                            {
                                syncing = false;
                            }
                        };
                    // When the last checked box is cleared, Automatic is checked again, so the
                    // dialog never ends with nothing selected. For example, with only Top checked,
                    // unchecking Top leaves no box checked and turns Automatic on. Likewise,
                    // unchecking Automatic while it stands alone checks it right back, so the user
                    // leaves Automatic only by checking another box.
                    foreach (var box in all)
                        box.Unchecked += (_, _) =>
                        {
                            if (syncing) return;
                            syncing = true;
                            try
                            {
                                if (!all.Any(item => item.IsChecked == true))
                                    auto.IsChecked = true;
                            }
                            finally
                            {
                                syncing = false;
                            }
                        };

                    // The explanation comes first, then the boxes, with the note box last and
                    // indented by its 28-unit left margin so it sits under Other.
                    var panel = new StackPanel { Spacing = 10, MaxWidth = 420 };
                    panel.Children.Add(new TextBlock { Text = "自动按系统识别处理；整套会从头顶到脚下强制逐件扫描，连帽子、眼镜、首饰、腰带、包和鞋一起替换。上装、下装、内搭、鞋、包、配饰可多选；选择和识别冲突时，以系统识别为准，不会把商品硬塞到别的部位。「其他」用来补充系统分类以外的内容：原片里有同类的就替换，没有就按你写的位置加上去；整套也可以和「其他」一起选。", TextWrapping = TextWrapping.Wrap });
                    panel.Children.Add(auto);
                    panel.Children.Add(full);
                    panel.Children.Add(top);
                    panel.Children.Add(bottom);
                    panel.Children.Add(layer);
                    panel.Children.Add(shoes);
                    panel.Children.Add(bags);
                    panel.Children.Add(accessories);
                    panel.Children.Add(other);
                    panel.Children.Add(otherText);
                    var dialog = new ContentDialog
                    {
                        XamlRoot = XamlRoot,
                        RequestedTheme = ElementTheme.Dark,
                        Title = "替换范围",
                        Content = panel,
                        PrimaryButtonText = "应用",
                        CloseButtonText = "取消",
                        DefaultButton = ContentDialogButton.Primary
                    };
                    ContentDialogResult result;
                    // A COMException from ShowAsync is treated as another dialog already being
                    // open; the user is told to close it first and the scope is left unchanged.
                    try
                    {
                        result = await dialog.ShowAsync();
                    }
                    catch (COMException)
                    {
                        App.ViewModel.StatusBar = "请先关闭当前弹窗，再设置替换范围。";
                        return;
                    }
                    // The boxes are local to this call, so cancelling discards every change made
                    // in the dialog.
                    if (result != ContentDialogResult.Primary) return;
                    // Applying with Other checked and a blank note is refused as a whole, and
                    // nothing is saved.
                    if (other.IsChecked == true && string.IsNullOrWhiteSpace(otherText.Text))
                    {
                        App.ViewModel.StatusBar = "「其他」需要填写你想增加或替换的内容，例如：增加一个兔子耳朵的发箍。";
                        return;
                    }
                    // The conditional operator binds more loosely than |, so Automatic wins alone;
                    // otherwise the checked flags are OR-ed together. For example, the full set
                    // plus Other gives FullSet | Other.
                    ViewModel.ReplacementScope = auto.IsChecked == true
                        ? VideoReplacementScope.Automatic
                        : (full.IsChecked == true ? VideoReplacementScope.FullSet : VideoReplacementScope.None)
                        | (top.IsChecked == true ? VideoReplacementScope.Top : VideoReplacementScope.None)
                        | (bottom.IsChecked == true ? VideoReplacementScope.Bottom : VideoReplacementScope.None)
                        | (layer.IsChecked == true ? VideoReplacementScope.InnerWear : VideoReplacementScope.None)
                        | (shoes.IsChecked == true ? VideoReplacementScope.Shoes : VideoReplacementScope.None)
                        | (bags.IsChecked == true ? VideoReplacementScope.Bag : VideoReplacementScope.None)
                        | (accessories.IsChecked == true ? VideoReplacementScope.Accessory : VideoReplacementScope.None)
                        | (other.IsChecked == true ? VideoReplacementScope.Other : VideoReplacementScope.None);
                    // The note is kept, trimmed, only with Other checked, and is otherwise cleared
                    // so stale text does not outlive the flag.
                    ViewModel.ReplacementScopeOther = other.IsChecked == true ? otherText.Text.Trim() : "";
                }
        #region 产品视频（写意模特静态图）

        /// <summary>
        /// Regenerates the single still whose index sits in the clicked button's Tag, after a
        /// confirmation dialog showing its cost.
        /// </summary>
        private async void OnRegenerateProductVideoImage(object sender, RoutedEventArgs e)
        {
            // The call is ignored unless the sender is a Button carrying an int Tag, or while the
            // product video view model is already busy.
            if (sender is not Button { Tag: int index } || ProductVideo.IsBusy) return;
            // ImageCent is divided as a decimal, so 150 becomes 1.50 and is shown as ¥1.50 in both
            // the message and the button.
            var cost = ProductVideo.ImageCent / 100m;
            var tb = new TextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                MinHeight = 88,
                MaxHeight = 140,
                Header = "补充说明（可空，中文即可）",
                PlaceholderText = "例如：从侧面拍，不要正对镜头；只要上半身；背景不要人群",
            };
            var panel = new StackPanel
            {
                Spacing = 10,
                MaxWidth = 520,
                Children =
                {
                    new TextBlock
                    {
                        // The index is zero-based, so index 0 is presented to the user as picture
                        // 1.
                        Text = $"第 {index + 1} 张会按 ¥{cost:0.00} 重新生成，原来那张会被替换。"
                             + Environment.NewLine
                             + "补充说明只作用于这一次重出，不会改剧本或其它镜头。",
                        TextWrapping = TextWrapping.Wrap,
                    },
                    tb,
                },
            };
            // The dialog's background and border resources are swapped for the app's own brushes
            // so it matches the rest of the dark UI.
            var dialog = new ContentDialog
            {
                Title = "重新生成这一张",
                Content = panel,
                PrimaryButtonText = $"重出 · ¥{cost:0.00}",
                CloseButtonText = "取消",
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = XamlRoot,
                RequestedTheme = ElementTheme.Dark,
                Resources =
                {
                    ["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"],
                    ["ContentDialogBorderBrush"] = Application.Current.Resources["StrokeGlassBrush"],
                },
            };
            // Only the primary button goes on; the note is passed as typed and may be empty.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
            await ProductVideo.RegenerateImageAsync(index, tb.Text);
            // Failure is read from HasProblem after the await rather than caught as an exception,
            // and ProblemText is shown in an error dialog.
            if (ProductVideo.HasProblem)
                await AppDialogs.ShowErrorAsync("重出失败", ProductVideo.ProblemText);
        }

        #endregion
    }
}
