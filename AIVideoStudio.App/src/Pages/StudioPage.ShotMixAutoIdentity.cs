/*
 * Handles two StudioPage tasks: the shot-mix button opens a dialog and writes the chosen mix, walk
 * and height back to the view model, while automatic identity resolution waits briefly and then
 * picks the person source. When automatic matching is pinned it applies the auto model; otherwise
 * it checks the uploaded images for faces. Each branch then refreshes the UI, and a cancelled
 * token ends the work silently.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Pages;

public sealed partial class StudioPage : Page
{
    /// <summary>打开拍摄角度组合对话框；确认后把组合、走位与机位高度写回视图模型，取消则不改动。</summary>
    private async void ShotMixButton_Click(object sender, RoutedEventArgs e)
    {
        // A missing or unparseable stored mix falls back to Auto, so the dialog always opens with
        // a value.
        PhotoAngleMix current = PhotoAngleMix.TryParse(ViewModel.PhotoShotMix, out var parsed) ? parsed : PhotoAngleMix.Auto;
        var result = await ShotMixDialog.ShowAsync(XamlRoot, current, ViewModel.PhotoShotWalk, ViewModel.PhotoShotHeight, message => App.ViewModel.StatusBar = message);
        // A null result means the dialog was cancelled, so nothing is written.
        if (result is not { } picked) return;
        // The mix is stored as a serialized string that TryParse reads back the next time the
        // dialog opens.
        ViewModel.PhotoShotMix = picked.Item1.Serialize();
        ViewModel.PhotoShotWalk = picked.Item2;
        ViewModel.PhotoShotHeight = picked.Item3;
    }

    /// <summary>自动人物模式：稍等片刻后按素材里有没有人脸决定人物来源。
    /// 用户已固定自动匹配时直接自动选模特；有人脸 → 沿用上传图；没有人脸 → 拍摄时从公用模特库选择。</summary>
    private async Task AutoResolveIdentityAsync(CancellationToken ct)
    {
        try
        {
            // Cancelling during this wait throws OperationCanceledException, which the empty catch
            // below absorbs.
            await Task.Delay(280, ct);
            // Checked again because auto mode may have been switched off during the delay.
            if (ct.IsCancellationRequested || !_identityAuto) return;

            if (_identityPinned)
            {
                Services.Logger.Write("风格拍摄场：人物按用户选择的自动匹配（不看素材里有没有脸）。");
                await ApplyAutoModelAsync(true);
                return;
            }

            IReadOnlyList<string> paths = _vm.AllImagePaths;
            bool facesAvailable = HeadCrop.Faces != null;
            // With no images the result is null rather than false; GetValueOrDefault treats null
            // as no face, so empty materials take the no-face path.
            _materialsHaveFace = paths.Count == 0 ? null : await MaterialsHaveFaceAsync(paths);
            // The recorded flag is true only when the face detector exists and faces were found.
            RecordGuidanceMaterialIdentity(paths, facesAvailable && _materialsHaveFace.GetValueOrDefault());

            if (_materialsHaveFace.GetValueOrDefault())
            {
                Services.Logger.Write("风格拍摄场：素材里检测到人脸 → 人物沿用上传图，不再从模特库选。");
                _vm.ImageIdentityModeIndex = 0;
                _vm.ClearAppearanceImage();
                _vm.SetIdentityLookActive(false);
                _autoModelName = null;
                _identityModel = null;
                _identityLookPreview = null;
                _identityMessage = null;
                _identityPreference = "outfit";
                _identityFallbackModel = false;
                RefreshAll();
                return;
            }

            Services.Logger.Write("风格拍摄场：素材没有检测到人脸 → 拍摄时从公用模特库选择，不自动配人。");
            // Unlike the face branch, this leaves the identity look state and the stored identity
            // model untouched.
            _vm.ImageIdentityModeIndex = 0;
            _vm.ClearAppearanceImage();
            _autoModelName = null;
            _identityPreference = "auto";
            _identityMessage = "点击拍摄时从公用模特库选择人物";
            RefreshAll();
        }
        catch (OperationCanceledException)
        {
        }
    }
}
