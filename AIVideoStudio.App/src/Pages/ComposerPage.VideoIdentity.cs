/*
 * Builds a dialog that asks for a video identity image, lets the user pick one from the model
 * library or upload one, and passes the confirmed choice to the view model for assignment. Each
 * pick helper returns a path and a display name, or null when nothing usable was chosen. The
 * library helper stores a look pick in _identityLookPreview, and the library button reads it to
 * take the model name. The upload button and both dialog exits clear it. A static flag reads two
 * environment variables.
 */
namespace AIVideoStudio.App.Pages;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;

public sealed partial class ComposerPage
{
    /// <summary>
    /// Asks for an identity image in a dialog. Only a dialog confirmed with a selection from the
    /// library or an upload is assigned; every other result comes back as not accepted with an
    /// empty path.
    /// </summary>
    private async Task<VideoIdentityAnswer> RequestVideoIdentityHeadAsync(VideoIdentityRequest request)
    {
        // The body is built in code. Two text blocks are chosen by whether the request has a
        // usable legacy head and a package requirement, followed by the preview, the two buttons
        // and a closing note.
        var body = new Microsoft.UI.Xaml.Controls.StackPanel { Spacing = 10, Width = 360 };
        body.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock { Text = request.HasUsableLegacyHead ? $"“{request.SlotName}”是旧参考头像，且当前恰好只有这一张图可用为身份。" : $"“{request.SlotName}”是视频必需的紫色单身份门。", TextWrapping = TextWrapping.Wrap, LineHeight = 22 });
        body.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock { Text = request.HasPackageRequirement ? request.PackageRequirement : "请从模特库挑选或上传一张全身 SQ 身份图。保存你的选择时会再次验证格式，失败可继续选择或取消。", Foreground = Tokens.Ink(.72), FontSize = 12, TextWrapping = TextWrapping.Wrap, LineHeight = 18 });
        var preview = new Microsoft.UI.Xaml.Controls.Image { Width = 180, Height = 180, Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill };
        // The preview uses the current path when that file exists and otherwise falls back to the
        // thumbnail bytes. With neither, it stays empty.
        if (!string.IsNullOrWhiteSpace(request.CurrentPath) && System.IO.File.Exists(request.CurrentPath))
            preview.Source = new BitmapImage(new Uri(request.CurrentPath));
        else if (request.CurrentThumbnail is not null)
            preview.Source = LibraryImagePresentation.DecodeBytes(request.CurrentThumbnail);
        var previewHost = new Microsoft.UI.Xaml.Controls.Border { Width = 180, Height = 180, CornerRadius = new CornerRadius(18), BorderThickness = new Thickness(2), BorderBrush = VideoIdentitySemanticColors.Brush(), Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White), Child = preview, HorizontalAlignment = HorizontalAlignment.Center };
        body.Children.Add(previewHost);
        var pick = new Microsoft.UI.Xaml.Controls.Button { Content = "从模特库选择身份图" };
        // The click handlers write into these locals, and the check after the dialog closes reads
        // them.
        string? chosenPath = null, chosenName = null;
        // When the library pick was a look, the stored look's model name replaces the returned
        // name. After a pick, the host's child is replaced by a type badge.
        pick.Click += async (_, _) => { var selected = await PickVideoIdentityFromLibraryAsync(); if (selected is not (var path, var name)) return; chosenPath = path; chosenName = _identityLookPreview is { } picked ? picked.ModelName : name; preview.Source = new BitmapImage(new Uri(path)); var badge = LibraryImagePresentation.CreateTypeBadge(LibraryImageType.Head, name ?? "已选身份图"); previewHost.Child = badge; };
        var upload = new Microsoft.UI.Xaml.Controls.Button { Content = "上传身份图" };
        // An upload clears any look kept by an earlier library pick and resets the chosen name to
        // null.
        upload.Click += async (_, _) => { var selected = await PickUploadedVideoIdentityAsync(); if (selected is not (var path, var name)) return; _identityLookPreview = null; chosenPath = path; chosenName = null; preview.Source = new BitmapImage(new Uri(path)); var badge = LibraryImagePresentation.CreateTypeBadge(LibraryImageType.Head, name ?? "已选身份图"); previewHost.Child = badge; };
        var row = new Microsoft.UI.Xaml.Controls.StackPanel { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal, Spacing = 10 };
        row.Children.Add(pick); row.Children.Add(upload); body.Children.Add(row);
        body.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock { Text = "取消则中止提交。材料的可用项和问题仍显示在素材面板。", Foreground = Tokens.Ink(.62), FontSize = 12, TextWrapping = TextWrapping.Wrap, LineHeight = 18 });
        var confirmLabel = request.HasUsableLegacyHead ? "保存选择并当旧头像用" : "保存身份图并继续";
        // A confirmed dialog without a selection counts as a cancel.
        if (await UiResources.ChooseAsync("视频生成前需要身份图", body, confirmLabel, "取消", XamlRoot) is not Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary || string.IsNullOrWhiteSpace(chosenPath))
        {
            // Cancel, any non-primary result or a missing selection clears the look and returns
            // not accepted with an empty path.
            _identityLookPreview = null; return new VideoIdentityAnswer(false, "");
        }
        _identityLookPreview = null;
        // The view model decides the result. If it rejects the assignment, the answer is not
        // accepted with an empty path, even though a file was chosen.
        var assignment = await ViewModel.AssignVideoSingleIdentityHeadAsync(chosenPath!, chosenName!, request.SlotPurpose);
        return assignment.Accepted ? new VideoIdentityAnswer(true, chosenPath!) : new VideoIdentityAnswer(false, "");
    }

    private async Task<(string Path, string Name)?> PickUploadedVideoIdentityAsync()
    {
        var picked = await FilePickerHelpers.PickImagesCheckedAsync(WindowHandle);
        // Screening keeps only accepted paths. Only the first accepted path is used, with its file
        // name as the display name.
        var screened = ComposerViewModel.ScreenImagePaths(picked.Paths);
        // With no accepted image, the status bar shows the picker and screening problems combined,
        // or a plain notice when there are none, and null is returned.
        if (screened.Accepted.Count == 0) { var problem = DescribeProblems(picked.Problems, screened.ProblemText); App.ViewModel!.StatusBar = problem.Length > 0 ? ("形象图没有选到 —— " + problem) : ("没有选中任何图片。"); return null; }
        return (screened.Accepted[0], System.IO.Path.GetFileName(screened.Accepted[0]));
    }

    private async Task<(string Path, string Name)?> PickVideoIdentityFromLibraryAsync()
    {
        var pick = await AIVideoStudio.App.Pages.ModelLibraryPage.PickIdentityAsync(XamlRoot, true);
        // Single-identity mode is checked here and again after the async resolution, so a mode
        // change in between discards the pick.
        if (pick is null || !ViewModel.VideoIdentityIsSingle) return null;
        // A look pick is returned as is, named after its model or, when that name is blank, a
        // generic label.
        if (pick.Look is { } look) { _identityLookPreview = look; return (look.Path, string.IsNullOrWhiteSpace(look.ModelName) ? ("模特妆发图") : look.ModelName + " · 妆发图"); }
        _identityLookPreview = null;
        if (pick.Model is not { } model) return null;
        // Six-view picks use the picked path directly. Other model picks are resolved to an
        // identity path first, and a blank result gives null.
        var identity = pick.SixView ? pick.Path : await ModelLibraryIdentity.ResolveForAppAsync(model, pick.Path, default);
        return string.IsNullOrWhiteSpace(identity) || !ViewModel.VideoIdentityIsSingle ? null : (identity, model.Name);
    }

    /// <summary>
    /// The probe is on only when the probe variable is exactly "1" and the data root variable is
    /// set and not blank.
    /// </summary>
    private static bool VideoIdentityProbeEnabled => Environment.GetEnvironmentVariable("AIVIDEO_VIDEO_IDENTITY_PROBE") == "1" && !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AIVIDEO_DATA_ROOT"));
}
