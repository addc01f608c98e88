using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// 一批真实拖放带来的文件，按「落在哪张卡片上」分派。
    /// 优先级永远是：先认卡片，后看扩展名。
    /// 这样「模特图」卡片收视频会被直接退回、告诉你该拖进「参考视频」，不会再出现
    /// 「视频没显示在右边、模特图里还多了一个视频」这种串槽。
    /// 两个入口共用这一处，不各写一遍，免得行为漂移。
    /// </summary>
    private async Task HandleFilesDroppedAsync(IReadOnlyList<string> files, int clientX, int clientY)
    {
        // The slot name decides the route before any extension check, so a file of the wrong kind
        // for the card is rejected there instead of slipping into another slot; an empty string
        // means no card was hit.
        var slot = HitTestSlot(clientX, clientY);
        LogDrag($"WM_DROPFILES 路由：落点=({clientX},{clientY}) 命中=\"{slot}\" " +
                $"文件={files.Count} 个" + (files.Count == 0 ? "" : "（" + string.Join("、", files.Take(5).Select(Path.GetFileName)) + "）"));
        // 原创短片使用独立素材槽位，不能继续走传统图片/参考视频分派。
        if (slot.Length > 0 && files.Count > 0 && ViewModel.IsProductVideo)
        {
            switch (slot)
            {
                case "原创短片资料": DropProductVideoMaterials(files); return;
                case "原创短片产品图": DropProductVideoImages(files); return;
                case "产品图":
                // In product-video mode the detail and model cards both feed the product-video
                // image list, not their usual slots.
                case "模特图": DropProductVideoImages(files); return;
                case "模特形象图": DropProductVideoIdentity(files); return;
                case "参考视频": DropProductVideoReference(files); return;
            }
        }
        if (slot.Length > 0 && files.Count > 0)
        {
            switch (slot)
            {
                case "模特形象图":
                    // 图生图只认单张模特形象图；多套合集/多人同框时放进来也沿用各张原图里已识别的人物。
                    if (!ViewModel.IsImageMode && !ViewModel.VideoIdentityIsSingle)
                    {
                        App.ViewModel.StatusBar = "多套合集和多人同框沿用各张原图人物。";
                        break;
                    }
                    var portraits = FilterByExtension(files, ImageExtensions);
                    if (portraits.Count == 0) { App.ViewModel.StatusBar = Reject("模特形象图", "图片（jpg/png/bmp/webp）", files); break; }
                    var portraitScreen = ScreenDropped(portraits);
                    if (portraitScreen.Accepted.Count == 0) { App.ViewModel.StatusBar = "拖进来的图没有加进来 —— " + portraitScreen.ProblemText; break; }
                    // Clearing the cached look preview and style identity model before setting the
                    // new portrait stops a stale identity from the previous image being reused.
                    _identityLookPreview = null;
                    _styleIdentityModel = null;
                    ViewModel.SetIdentityLookActive(true);
                    // Only the first accepted portrait is used; the slot holds one image and each
                    // drop replaces it.
                    ViewModel.SetAppearanceImagePath(portraitScreen.Accepted[0]);
                    // Index 1 switches the identity mode to use the dropped portrait, for images
                    // or for video depending on the current mode.
                    if (ViewModel.IsImageMode) ViewModel.ImageIdentityModeIndex = 1;
                    else ViewModel.VideoIdentityIndex = 1;
                    LogDrag("  → 设定「模特形象图」：" + Path.GetFileName(portraitScreen.Accepted[0]) + "（单选替换）");
                    App.ViewModel.StatusBar = "已拖入模特形象图：" + Path.GetFileName(portraitScreen.Accepted[0])
                                              + AppendProblem(portraitScreen.ProblemText);
                    break;
                case "参考视频":
                    var clips = FilterByExtension(files, VideoExtensions);
                    if (clips.Count == 0) { App.ViewModel.StatusBar = Reject("参考视频", "视频（mp4/mov/mkv/webm）", files); break; }
                    // If setting or checking the clip fails, the method stops without a success
                    // message; only the first clip in the drop is taken.
                    if (!await SetVideoPathAndCheckAsync(clips[0])) break;
                    LogDrag("  → 设定「参考视频」：" + Path.GetFileName(clips[0]) + "（单选替换）");
                    App.ViewModel.StatusBar = "已拖入参考视频：" + Path.GetFileName(clips[0]);
                    break;
                case "LIVE 参考图":
                    var liveImages = FilterByExtension(files, ImageExtensions);
                    if (liveImages.Count == 0) { App.ViewModel.StatusBar = Reject("LIVE 参考图", "图片（jpg/png/bmp/webp）", files); break; }
                    // The capacity check runs before screening so a full list reports "full"
                    // rather than spending time reading files.
                    if (!LiveVideo.CanAdd) { App.ViewModel.StatusBar = $"参考图已满（最多 {5} 张），先移除不需要的再拖。"; break; }
                    var liveScreen = ScreenDropped(liveImages);
                    if (liveScreen.Accepted.Count == 0) { App.ViewModel.StatusBar = "拖进来的图没有加进来 —— " + liveScreen.ProblemText; break; }
                    // AddPaths returns how many were actually added; zero means every accepted
                    // image was already present, which gets its own message below.
                    var liveAdded = LiveVideo.AddPaths(liveScreen.Accepted);
                    // Adding tiles can change the card's height, so the workspace layout is
                    // resized afterwards.
                    QueueWorkspaceResize();
                    LogDrag($"  → 加入 LIVE 参考图 {liveAdded} 张（{LiveVideo.CountText}）");
                    App.ViewModel.StatusBar = liveAdded > 0
                        ? $"已拖入 {liveAdded} 张 LIVE 参考图（{LiveVideo.CountText}）。" + AppendProblem(liveScreen.ProblemText)
                        : "这些图片已经在参考图里了，没有重复加入。";
                    break;
                case "产品图":
                    // This check comes before any file is read, so a batch of images never lands
                    // in a product slot that is invalid for batch video.
                    if (!ViewModel.IsImageMode && !ViewModel.IsVideoSingle)
                    {
                        // 细节/配件图只服务于单套视频。必须在读取文件前拦截，避免批量图片落到让
                        // Agent 卡死的非法产品槽位里。
                        App.ViewModel.StatusBar = "细节图仅用于单套视频；请将完整人物穿搭图拖入第一栏。";
                        break;
                    }
                    var products = FilterByExtension(files, ImageExtensions);
                    if (products.Count == 0) { App.ViewModel.StatusBar = Reject("产品图", "图片（jpg/png/bmp/webp）", files); break; }
                    var productScreen = ScreenDropped(products);
                    if (productScreen.Accepted.Count == 0) { App.ViewModel.StatusBar = "拖进来的图没有加进来 —— " + productScreen.ProblemText; break; }
                    var productResult = ViewModel.AppendProductImagePathsDetailed(productScreen.Accepted);
                    LogDrag($"  → 追加进「产品图」：收下 {productResult.Accepted} 张、超限丢 {productResult.DroppedByLimit} 张、读不到 {productResult.Unreadable.Count} 张");
                    App.ViewModel.StatusBar = $"已拖入 {productResult.Accepted} 张产品图。{ViewModel.ImageCountText}"
                                              + AppendProblem(DescribeProblems(productResult.Unreadable, productScreen.ProblemText));
                    break;
                case "参考模特图":
                    // A photo style and ordinary photography references cannot coexist; the style
                    // must be removed first.
                    if (ViewModel.HasPhotoStyleReference)
                    {
                        App.ViewModel.StatusBar = "风格模式下不能添加普通摄影参考图；请先移除风格。";
                        break;
                    }
                    var styles = FilterByExtension(files, ImageExtensions);
                    if (styles.Count == 0) { App.ViewModel.StatusBar = Reject("参考模特图", "图片（jpg/png/bmp/webp）", files); break; }
                    var styleScreen = ScreenDropped(styles);
                    if (styleScreen.Accepted.Count == 0) { App.ViewModel.StatusBar = "拖进来的图没有加进来 —— " + styleScreen.ProblemText; break; }
                    var styleResult = ViewModel.AppendStyleReferenceImagePathsDetailed(styleScreen.Accepted);
                    LogDrag($"  → 追加进「参考模特图」：收下 {styleResult.Accepted} 张、超限丢 {styleResult.DroppedByLimit} 张、" +
                            $"读不到 {styleResult.Unreadable.Count} 张（上限 {20}）");
                    App.ViewModel.StatusBar = $"已拖入 {styleResult.Accepted} 张参考模特图（决定这一组照片怎么拍）。" +
                                              ViewModel.StyleReferenceImageCountText
                                              + AppendProblem(DescribeProblems(styleResult.Unreadable, styleScreen.ProblemText));
                    break;
                case "模特图":
                    var images = FilterByExtension(files, ImageExtensions);
                    if (images.Count == 0) { App.ViewModel.StatusBar = Reject("模特图", "图片（jpg/png/bmp/webp）", files); break; }
                    var imageScreen = ScreenDropped(images);
                    if (imageScreen.Accepted.Count == 0) { App.ViewModel.StatusBar = "拖进来的图没有加进来 —— " + imageScreen.ProblemText; break; }
                    var appended = ViewModel.AppendImagePathsDetailed(imageScreen.Accepted);
                    LogDrag($"  → 追加进「模特图」：收下 {appended.Accepted} 张、超限丢 {appended.DroppedByLimit} 张、读不到 {appended.Unreadable.Count} 张");
                    App.ViewModel.StatusBar = $"已拖入 {appended.Accepted} 张模特图。{ViewModel.ImageCountText}"
                                              + AppendProblem(DescribeProblems(appended.Unreadable, imageScreen.ProblemText));
                    break;
            }
            // Once any card was hit, the drop is finished here even when the switch matched no
            // case, so the fallback below never mixes in.
            return;
        }
        // 兜底：没命中任何卡片（比如落在卡片之间的空隙）。按「图片/视频」拆到两栏，仍然安全。
        var imagesFallback = files.Where(f => ImageExtensions.Any(x => string.Equals(x, Path.GetExtension(f), StringComparison.OrdinalIgnoreCase))).ToList();
        var videos = files.Where(f => VideoExtensions.Any(x => string.Equals(x, Path.GetExtension(f), StringComparison.OrdinalIgnoreCase))).ToList();
        LogDrag($"  兜底（没命中卡片）：图片 {imagesFallback.Count} 个、视频 {videos.Count} 个");
        // The video is set first; if it fails, the images in the same drop are skipped as well.
        if (videos.Count > 0)
        {
            if (!await SetVideoPathAndCheckAsync(videos[0])) return;
        }
        if (imagesFallback.Count > 0)
        {
            // Unlike the card paths, an empty screening result still goes to the append call and
            // reports zero added.
            var imageScreen = ScreenDropped(imagesFallback);
            var appended = ViewModel.AppendImagePathsDetailed(imageScreen.Accepted);
            App.ViewModel.StatusBar = $"没落在某个卡片上，按类型放进了模特图：{appended.Accepted} 张。{ViewModel.ImageCountText}"
                                      + AppendProblem(DescribeProblems(appended.Unreadable, imageScreen.ProblemText));
        }
        else if (videos.Count > 0)
        {
            App.ViewModel.StatusBar = "没落在某个卡片上，按类型放进了参考视频：" + Path.GetFileName(videos[0]);
        }
        else if (files.Count > 0)
        {
            // Reached only when no file had a known image or video extension; an empty drop sets
            // no message.
            App.ViewModel.StatusBar = "拖进来的文件类型不支持：图片请用 jpg/png/bmp/webp，视频请用 mp4/mov/mkv。";
        }
    }

    /// <summary>
    /// 把一次拖放的客户区像素坐标换算成这几张卡片之一。
    /// 先用 <see cref="Microsoft.UI.Xaml.Media.VisualTreeHelper"/> 问 WinUI 现成的命中结果，
    /// 不可用时再手算卡片矩形。
    /// WM_DROPFILES 只给客户区坐标、未缩放，先除以 <c>RasterizationScale</c> 换成逻辑像素。
    /// </summary>
    private string HitTestSlot(int clientX, int clientY)
    {
        // RasterizationScale converts raw client pixels to logical pixels; for example, at 150% a
        // drop at x=300 becomes 200. A missing or non-positive scale is treated as 1.0.
        var scale = Content?.XamlRoot?.RasterizationScale ?? 1.0;
        if (scale <= 0) scale = 1.0;
        var logicalX = clientX / scale;
        var logicalY = clientY / scale;

        // Each card list must use the same slot names as the switch cases in
        // HandleFilesDroppedAsync, or drops on that card fall through unrouted.
        var cards = ViewModel.IsProductVideo
            ? new (string Name, FrameworkElement? Element)[]
            {
                ("原创短片资料", ProductVideoMaterialsDrop), ("原创短片产品图", ProductVideoImagesDrop),
                ("产品图", VideoClothingBorder), ("模特形象图", AppearanceCard), ("参考视频", VideoCard),
            }
            : new (string Name, FrameworkElement? Element)[]
            {
                ("产品图", ViewModel.IsImageMode ? ImageDetailCard : ProductCard),
                ("模特图", ViewModel.IsImageMode ? ImageClothingCard : VideoClothingBorder),
                ("模特形象图", ViewModel.IsImageMode ? ImageIdentityCard : AppearanceCard),
                ("参考模特图", ViewModel.IsImageMode ? ImagePhotographyCard : null),
                (ViewModel.IsLiveVideo ? "LIVE 参考图" : "参考视频", VideoCard),
            };

        // 主路径：WinUI 自己的命中测试。传入的点是逻辑像素（与 UIElement 的布局坐标同一坐标系），
        // 从命中的元素沿父链往上找，碰到哪张卡片就是哪张。
        try
        {
            if (Content != null)
            {
                var hostPoint = new Windows.Foundation.Point(logicalX, logicalY);
                foreach (var hit in Microsoft.UI.Xaml.Media.VisualTreeHelper.FindElementsInHostCoordinates(hostPoint, Content))
                {
                    // Walking up the parent chain lets a hit on a child control, such as an image
                    // inside a card, resolve to the enclosing card.
                    for (DependencyObject? node = hit; node != null; node = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(node))
                    {
                        foreach (var card in cards)
                        {
                            if (card.Element != null && ReferenceEquals(node, card.Element))
                            {
                                LogDrag($"  命中测试（VisualTreeHelper）：({logicalX:F0},{logicalY:F0}) → {card.Name}");
                                return card.Name;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogDrag($"  命中测试（VisualTreeHelper）不可用：{ex.GetType().Name}: {ex.Message}（改用手算矩形）");
        }

        // 兜底：把卡片的布局矩形变换到根坐标再判命中；宽或高为 0 的卡片（没显示出来）直接跳过。
        foreach (var card in cards)
        {
            if (card.Element == null) continue;
            // Cards with zero width or height are not laid out, for example when collapsed, so
            // they can never match.
            if (card.Element.ActualWidth <= 0 || card.Element.ActualHeight <= 0) continue;
            var bounds = card.Element.TransformToVisual(null)
                .TransformBounds(new Windows.Foundation.Rect(0, 0, card.Element.ActualWidth, card.Element.ActualHeight));
            // Edges are inclusive on both sides, and the first card in list order wins if
            // rectangles touch.
            if (logicalX >= bounds.X && logicalX <= bounds.X + bounds.Width &&
                logicalY >= bounds.Y && logicalY <= bounds.Y + bounds.Height)
            {
                LogDrag($"  命中测试（手算矩形）：({logicalX:F0},{logicalY:F0}) → {card.Name}");
                return card.Name;
            }
        }
        LogDrag($"  命中测试失败：({logicalX:F0},{logicalY:F0})（scale={scale:F2}）不在这五张卡里");
        return string.Empty;
    }

    /// <summary>按扩展名挑出本栏能用的文件；一个都挑不出来就说清楚这栏该放什么。</summary>
    private static List<string> FilterByExtension(IReadOnlyList<string> files, string[] extensions) =>
        files.Where(f => extensions.Any(x => string.Equals(x, Path.GetExtension(f), StringComparison.OrdinalIgnoreCase))).ToList();

    /// <summary>拖进来的东西全不属于这一栏时给出的提示：这栏只收什么、进来的都是什么。</summary>
    private static string Reject(string slot, string wanted, IReadOnlyList<string> files)
    {
        // Only the first five distinct extensions, compared without case, are shown, to keep the
        // message short.
        var kinds = files.Select(path => Path.GetExtension(path)).Where(extension => !string.IsNullOrWhiteSpace(extension))
            .Distinct(StringComparer.OrdinalIgnoreCase).Take(5).ToArray();
        var got = kinds.Length == 0 ? string.Empty : "（" + string.Join("、", kinds) + "）";
        return $"「{slot}」只收{wanted}：这次拖进来的 {files.Count} 个{got} 都不是，已忽略。";
    }

    /// <summary>把一批原始拖放路径筛成可用文件，并把读不到的那些抄回状态栏 —— 别让人摸不着头脑。</summary>
    private static (List<string> Accepted, string ProblemText) ScreenDropped(IReadOnlyList<string> files)
    {
        var screening = ComposerViewModel.ScreenImagePaths(files);
        return (screening.Accepted.ToList(), screening.ProblemText);
    }

    /// <summary>
    /// 以管理员身份运行时，Windows 会拒收「普通权限」应用的拖放。启动时提示一次。
    /// 这是最容易误判成「拖放坏了」的一个原因，所以在这里提前讲清楚。
    /// </summary>
    private void WarnIfElevated()
    {
        try
        {
            // Any failure in the role check is swallowed so startup carries on without the
            // warning.
            using var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(identity);
            if (principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
                App.ViewModel.StatusBar = "⚠ 当前以管理员身份运行：Windows 不允许把文件拖进管理员窗口，请用「选择图片」按钮，或关掉后用普通方式重新打开。";
        }
        catch (Exception) { /* 查不到权限就不提示，别影响主流程 */ }
    }

#if false // second copy: OnRemovePhotoClothing and OnRemovePhotoClothingTile (.WorkspacePreviews.cs, .WorkspaceLayout.cs; Connect 206) remove the model image
    private void OnClearImage(object sender, RoutedEventArgs e)
    {
        RememberImageSet();
        ViewModel.RemovePrimaryImage();
        App.ViewModel.StatusBar = ViewModel.Image.HasFile ? "已移除这张，后面的图自动顶上了（Ctrl+Z 撤销）。" : "已移除模特图（Ctrl+Z 撤销）。";
    }
#endif

    private void OnClearVideo(object sender, RoutedEventArgs e)
    {
        if (ViewModel.IsVideoBatch)
        {
            // 套图批量模式：清的是勾选搭配共用的那一段参考视频，预览一并还原为占位。
            ViewModel.SetVideoBatchReference(null);
            ClearBatchReferencePreview();
            App.ViewModel.StatusBar = "已清除勾选搭配的参考视频。";
            return;
        }
        ViewModel.SetVideoPath(null);
        ClearReferenceVideoList();
        App.ViewModel.StatusBar = "已清空参考视频。";
    }

#if false // second copy of a tile tap no markup has: the 选择图片 buttons (Connect 202, 225) open OnPickImage
    /// <summary>
    /// 槽位是「卡片」不是「按钮」：点到已有的图不会把它清空。
    /// 加号卡片或还没有图的槽位响应这次点击去选图；已经有图的话一律忽略（移除走左上角的 ✕）。
    /// </summary>
    private void OnImageTileTapped(object sender, TappedRoutedEventArgs e)
    {
        // Clicking an existing image never clears or replaces it; only add tiles or empty slots
        // open the picker.
        if (!IsAddTile(sender) && ViewModel.Image.HasFile) return;
        OnPickImage(this, new RoutedEventArgs());
    }
#endif

    /// <summary>双击卡片里的图看原图。</summary>
    private void OnOpenTileFile(object sender, DoubleTappedRoutedEventArgs e)
    {
        var path = (sender as FrameworkElement)?.DataContext switch
        {
            ExtraImageSlot slot => slot.Path,
            LocalImageItem item1 => item1.Path,
            _ => null
        };
        OpenWithShell(path);
    }

#if false // second copy: OnZoomPhotoIdentity and OnZoomVideoIdentity (Connect 61, 303) open the appearance image
    private void OnOpenAppearanceFile(object sender, DoubleTappedRoutedEventArgs e)
    {
        OpenWithShell(ViewModel.AppearanceImage.Path);
    }
#endif

    private void OnOpenVideoFile(object sender, DoubleTappedRoutedEventArgs e)
    {
        OpenWithShell(ViewModel.Video.Path);
    }

    private void OpenWithShell(string? path)
    {
        // Missing or blank paths are ignored silently; images open in the in-app viewer and other
        // files go to the shell.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return;
        if (Controls.ImageViewer.IsImagePath(path))
        {
            _ = Controls.ImageViewer.ShowAsync(XamlRoot, path);
            return;
        }
        try
        {
            // UseShellExecute lets Windows open the file with its associated application.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Services.Logger?.Write($"双击打开素材失败（不影响生成）：{ex.GetType().Name}: {ex.Message}");
        }
    }

#if false // second copy of a tile tap no markup has: the buttons of Connect 57 and 309 open OnPickAppearanceImage
    /// <summary>形象卡片：还没有形象图时点开选择器。</summary>
    private void OnAppearanceTileTapped(object sender, TappedRoutedEventArgs e)
    {
        if (ViewModel.HasAppearanceImage) return;
        OnPickAppearanceImage(this, new RoutedEventArgs());
    }
#endif

#if false // second copy of a tile tap no markup has: PhotoDetailsButton (Connect) opens OnPickProductImages
    private void OnProductTileTapped(object sender, TappedRoutedEventArgs e)
    {
        OnPickProductImages(this, new RoutedEventArgs());
    }
#endif

#if false // second copy of a tile tap no markup has: the buttons of Connect 7 and 142 open OnPickStyleReferenceImages
    /// <summary>参考模特图卡片：点开选择器。</summary>
    private void OnStyleTileTapped(object sender, TappedRoutedEventArgs e)
    {
        OnPickStyleReferenceImages(this, new RoutedEventArgs());
    }
#endif

#if false // second copy of a tile tap no markup has: the button of Connect 394 opens OnPickVideo
    private void OnVideoTileTapped(object sender, TappedRoutedEventArgs e)
    {
        if (ViewModel.Video.HasFile) return;

        OnPickVideo(this, new RoutedEventArgs());
    }
#endif

#if false // only the tile taps above read a tile's Tag="add"; no element carries it
    /// <summary>判断一次点击是不是落在「添加类」卡片上（卡片自己打的 Tag="add"）。</summary>
    private static bool IsAddTile(object sender) => (sender as FrameworkElement)?.Tag is "add";
#endif

    private async void OnEditFramingMix(object sender, RoutedEventArgs e)
    {
        await FramingMixDialog.ShowAsync(XamlRoot, ViewModel);
    }

    /// <summary>
    /// 展开固定操作台时，排到渲染之后把展开体及其内容滚入可见区，避免用户找不到被顶开的设置。
    /// </summary>
    private void OnFixedActionsExpanding(Expander sender, ExpanderExpandingEventArgs args)
    {
        // The work is queued on the dispatcher so it runs after the expanded content is laid out;
        // doing it during the expanding event would measure the collapsed size.
        DispatcherQueue.TryEnqueue(() =>
        {
            sender.StartBringIntoView(new BringIntoViewOptions
            {
                AnimationDesired = true,
                VerticalAlignmentRatio = 0
            });
            if (sender.Content is FrameworkElement content)
            {
                content.StartBringIntoView(new BringIntoViewOptions
                {
                    AnimationDesired = true,
                    VerticalAlignmentRatio = 0
                });
            }
        });
    }
}
