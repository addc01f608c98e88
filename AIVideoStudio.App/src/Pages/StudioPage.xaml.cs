/*
 * Takes in product material images for the styled shoot and decides which model's identity a shot
 * uses. Dropped files are screened, trimmed to the remaining room and appended to the view model,
 * then automatic identity resolution is restarted. The identity choice lives in shared fields
 * (_identityPreference, _identityChoiceMade, _identityAuto, _identityPinned,
 * _identityFallbackModel) together with the view model's ImageIdentityModeIndex and appearance
 * image. Each handler rewrites these fields as a set and then calls RefreshAll or
 * RefreshIdentityLine, so the identity line matches the stored state. EnsureIdentityForShotAsync
 * is the last check before a shot: it keeps an explicit choice, switches to the person in the
 * materials when a face is confirmed there, or opens the model library. Cloud clients are built
 * from the account token and base URL, and a change of session clears the style reference cache
 * and reloads the styles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// 风格拍摄场。
///
/// 一张照片条：左边挑模板，右边传素材、选人物、点拍摄。
/// </summary>
public sealed partial class StudioPage : Page
{
    /// <summary>
    /// 拖进商品素材。文件合并进同一份素材。
    /// 拍摄按下去之后不接受，免得正在拍的这一轮被悄悄换了底片。
    /// </summary>
    private async Task AcceptDroppedFilesAsync(IReadOnlyList<string> files)
    {
        // An empty list also returns at once, with no status message.
        if (_vm.IsSubmitting || files.Count == 0) return;

        // Screening splits the input into Accepted paths and a ProblemText; only Accepted paths
        // continue, and ProblemText is shown only when nothing at all was accepted.
        var screened = ComposerViewModel.ScreenImagePaths(files);
        if (screened.Accepted.Count == 0)
        {
            // 一张能用的都没留下。明明白白告诉用户为什么，而不是静悄悄地不响应——
            // 那样用户会反复拖、反复什么都不发生。
            App.ViewModel.StatusBar = screened.ProblemText is { Length: > 0 } problem
                ? $"拖进来的文件用不了 —— {problem}"
                : "拖进来的文件里没有可用的图片。";
            return;
        }

        // 还剩多少空位。
        int room = MaterialRoom;
        // When there is no free room the whole drop is refused with a message and nothing is
        // appended.
        if (room <= 0)
        {
            App.ViewModel.StatusBar = $"风格拍摄场最多 {7} 张素材，请先移除不用的再添加。";
            return;
        }

        // Take keeps the first accepted paths in screened order; for example, 5 accepted with room
        // 3 appends 3 and counts an overflow of 2.
        var toAppend = screened.Accepted.Take(room).ToArray();
        int overflow = screened.Accepted.Count - toAppend.Length;

        // The view model can refuse further paths by its own limit (DroppedByLimit) and skip paths
        // it already holds, so result.Accepted counts only what was really added; 0 means every
        // path was already present.
        var result = _vm.AppendImagePathsDetailed(toAppend);
        // The material set has just changed, so the stored fingerprint is reset to empty.
        _materialFingerprint = string.Empty;
        if (result.Accepted > 0)
        {
            // Points the active material at the first newly appended image: with 4 paths in total
            // after 2 were added, the index becomes 2. Max keeps it at 0 or above.
            _activeMaterial = System.Math.Max(0, _vm.AllImagePaths.Count - result.Accepted);
        }
        // The order matters: the UI is refreshed before the stage image is shown, and identity
        // resolution is scheduled last so it sees the new materials. It only runs in auto mode.
        RefreshAll();
        await ShowStageImageAsync();
        ScheduleIdentityResolve();

        // Both kinds of loss are reported together: 1 refused by the view model plus 2 over the
        // page's room gives 3.
        int dropped = result.DroppedByLimit + overflow;
        var extra = dropped > 0 ? $"，另外 {dropped} 张放不下（最多 {7} 张）" : string.Empty;
        App.ViewModel.StatusBar = result.Accepted == 0
            ? "这些图都已经在素材里了。"
            : $"已拖入 {result.Accepted} 张素材{extra}。{(result.Accepted > 1 ? "它们会当作同一件商品的不同角度理解。" : string.Empty)}";

        Services.Logger.Write($"风格拍摄场：拖入 {files.Count} 个文件，收下 {result.Accepted} 张，超限 {result.DroppedByLimit} 张。");
    }

    // —— 哪个模特的人物流程：照片路径级（历史）→ 指定模特 → 上传素材图 —— 与批量一致

    void OnUseOutfitIdentity(object sender, RoutedEventArgs e)
    {
        // Mode 0 means the person in the material images. This is an explicit choice that is
        // neither auto nor pinned, and it clears any look, model or six-view selection.
        _identityPreference = "outfit";
        _identityChoiceMade = true;
        _identityAuto = false;
        _identityPinned = false;
        _identityMessage = null;
        _vm.ImageIdentityModeIndex = 0;
        _vm.SetIdentityLookActive(false);
        _identityModel = null;
        _identityLookPreview = null;
        _identitySixViewPath = null;
        RefreshAll();
        App.ViewModel.StatusBar = "人物沿用素材图里的人物。";
    }

    void OnUseRandomIdentity(object sender, RoutedEventArgs e)
    {
        // Mode 3 is pinned and clears the appearance image. EnsureIdentityForShotAsync returns
        // true at once for mode 3, so no picker opens when a shot is taken.
        _identityPreference = "random";
        _identityChoiceMade = true;
        _identityAuto = false;
        _identityPinned = true;
        _identityMessage = "按本任务档案生成，同一任务固定同一人；不生成额外身份肖像。";
        _vm.ImageIdentityModeIndex = 3;
        _vm.ClearAppearanceImage();
        _vm.SetIdentityLookActive(false);
        _identityModel = null;
        _identityLookPreview = null;
        _identitySixViewPath = null;
        RefreshAll();
        App.ViewModel.StatusBar = "随机模特：按任务档案生成，同一任务固定同一人。";
    }

    async void OnPickLookIdentity(object sender, RoutedEventArgs e)
    {
        // This is an async void event handler, so every failure is caught here and sent to the log
        // and status bar instead of escaping.
        try
        {
            var picked = await ModelLibraryPage.PickLookAsync(XamlRoot);
            // A null result means the dialog was cancelled, and the current identity is left as it
            // was.
            if (picked == null) return;
            _identityLookPreview = picked;
            _identityModel = null;
            _vm.SetIdentityLookActive(true);
            _identityAuto = false;
            _identityPinned = false;
            _identityMessage = null;
            _vm.ImageIdentityModeIndex = 1;
            // When the model name is blank, a generic label is used instead.
            _vm.SetAppearanceImagePath(picked.Path, string.IsNullOrWhiteSpace(picked.ModelName) ? "模特妆发图" : $"{picked.ModelName} · 妆发图");
            RefreshAll();
            App.ViewModel.StatusBar = "已选择模特妆发图；本次拍摄直接使用这张图的脸、发型和妆容。";
        }
        catch (Exception exception)
        {
            Services.Logger.Write("风格拍摄场选择妆发图失败：" + exception.Message);
            App.ViewModel.StatusBar = exception.Message;
        }
    }

    async void OnPickLibraryModel(object sender, RoutedEventArgs e)
    {
        try
        {
            var picked = await ModelLibraryPage.PickIdentityAsync(XamlRoot, allowLooks: true);
            if (picked == null) return;
            // A picked look is applied the same way as in OnPickLookIdentity; a picked model goes
            // through ApplyPickedModelAsync instead.
            if (picked.Look is { } look)
            {
                _identityLookPreview = look;
                _identityModel = null;
                _vm.SetIdentityLookActive(true);
                _identityAuto = false;
                _identityPinned = false;
                _identityMessage = null;
                _vm.ImageIdentityModeIndex = 1;
                _vm.SetAppearanceImagePath(look.Path, string.IsNullOrWhiteSpace(look.ModelName) ? "模特妆发图" : $"{look.ModelName} · 妆发图");
                RefreshAll();
                App.ViewModel.StatusBar = "已选择模特妆发图；本次拍摄直接使用这张图的脸、发型和妆容。";
                return;
            }

            if (picked.Model is { } selectedModel)
                await ApplyPickedModelAsync((selectedModel, picked.Path, picked.SixView));
        }
        catch (Exception exception)
        {
            Services.Logger.Write("风格拍摄场选择模特失败：" + exception.Message);
            App.ViewModel.StatusBar = exception.Message;
        }
    }

    bool TryGetShell(out ShellPage shell)
    {
        // Callers must check the return value: shell is only a placeholder when no ShellPage
        // ancestor is found.
        shell = null!;
        DependencyObject? current = this;
        // Walks up the visual tree from this page until a ShellPage is found; a page that is not
        // attached to a shell reaches the top and returns false.
        while (current != null)
        {
            if (current is ShellPage page) { shell = page; return true; }
            current = VisualTreeHelper.GetParent(current);
        }
        return false;
    }

    void OnOpenAdvanced(object sender, RoutedEventArgs e)
    {
        if (TryGetShell(out var shell))
            shell.ShowPhotoWorkspace();
    }

    void OnOpenStyleLibrary(object sender, RoutedEventArgs e)
    {
        if (TryGetShell(out var shell))
            shell.ShowStyleLibrary();
    }

    CloudModelLibraryClient? CreateModelClient()
    {
        var token = Services.Settings.CloudAccountToken;
        // With no account token, null is returned, and callers treat that as signed out. The base
        // URL comes from the environment variable first, then settings, then a built-in default.
        if (string.IsNullOrWhiteSpace(token)) return null;

        string url = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ??
                     Services.Settings.CloudBaseUrl ?? "https://cloud.studio-host.example:18444/cloud";
        return new CloudModelLibraryClient(Services.HttpClient, url, token,
            Path.Combine(AppPaths.RootDirectory, "model-cache"));
    }

    /// <summary>
    /// 按任务 ImageIdentityModeIndex 归一化身份选择。
    /// </summary>
    void InitializeIdentitySource()
    {
        // Mode 2 is not kept: it is converted to mode 0 and the appearance image is cleared.
        if (_vm.ImageIdentityModeIndex == 2)
        {
            _vm.ImageIdentityModeIndex = 0;
            _vm.ClearAppearanceImage();
        }

        // An earlier explicit choice wins; only the "auto" preference turns on both auto and
        // pinned.
        if (_identityChoiceMade)
        {
            _identityAuto = _identityPreference == "auto";
            _identityPinned = _identityAuto;
            return;
        }

        // 已带回的指定模特 → 视为手动指定；否则按风格自动匹配
        if (_vm.ImageIdentityModeIndex == 1 && _vm.HasAppearanceImage && _autoModelName is null)
        {
            _identityPreference = "library";
            _identityChoiceMade = true;
            _identityAuto = false;
            _identityPinned = false;
            return;
        }

        // The default is auto, but not pinned and with no choice recorded, so the shot check may
        // still replace the identity with the person in the materials.
        _identityPreference = "auto";
        _identityAuto = true;
        _identityPinned = false;
    }

    void OnUseAutoIdentity(object sender, RoutedEventArgs e)
    {
        _identityPreference = "auto";
        _identityChoiceMade = true;
        _identityAuto = true;
        // 用户主动点「按风格自动匹配」：直接拿当前风格选一个模特。
        _identityPinned = true;
        _identityMessage = null;
        RefreshIdentityLine();
        // force bypasses the _identityAuto check. The task is not awaited, and its failures are
        // handled inside ApplyAutoModelAsync.
        _ = ApplyAutoModelAsync(force: true);
    }

    /// <summary>
    /// 换风格后，给「自动匹配」一个机会换一个更贴的模特。
    ///
    /// 只在自动模式下生效，正在匹配时不重复发起。
    /// </summary>
    void RefreshAutoIdentityForStyle()
    {
        // This also skips while a match is already in progress, so a style change does not start a
        // second one.
        if (!_identityAuto || _identityBusy) return;
        ScheduleIdentityResolve();
    }

    void ScheduleIdentityResolve()
    {
        if (!_identityAuto)
        {
            return;
        }

        // Cancels and releases the previous run's source before replacing it, so a superseded
        // resolve sees its token cancelled and only the latest source stays in the field.
        _identityResolveCts?.Cancel();
        _identityResolveCts?.Dispose();
        var cts = new CancellationTokenSource();
        _identityResolveCts = cts;
        _ = AutoResolveIdentityAsync(cts.Token);
    }

    /// <summary>
    /// 拍摄入口的最后一道身份闸门。
    /// 幂等：人物已明确绑定 natural 图或已拉起过模特库时直接返回。
    /// </summary>
    async Task<bool> EnsureIdentityForShotAsync(IReadOnlyList<string>? materialPaths = null)
    {
        // 随机模特不需要任何人物图
        if (_vm.ImageIdentityModeIndex == 3)
        {
            return true;
        }

        // An existing appearance image is kept only when it came from a library choice or was
        // pinned, and was not picked as a fallback. A fallback pick goes on to the face check,
        // where a confirmed face in the materials can replace it.
        if (_vm.ImageIdentityModeIndex == 1 && _vm.HasAppearanceImage
            && !string.IsNullOrWhiteSpace(_vm.AppearanceImage.Path))
        {
            if (_identityPreference == "library" || _identityPinned)
            {
                if (!_identityFallbackModel)
                {
                    return true;
                }
            }
        }

        // At most the first six materials are checked; with no materials the shot goes ahead
        // unchanged.
        var paths = (materialPaths ?? _vm.AllImagePaths).Take(6).ToArray();
        if (paths.Length == 0)
        {
            return true;
        }

        var hasFace = await MaterialsHaveFaceAsync(paths);
        // RefreshIdentityLine reads this stored result to suggest choosing a model when no face
        // was found.
        _materialsHaveFace = hasFace;
        if (hasFace)
        {
            var outfit = ModelPhotoBatchSettings.FindOutfitIdentity(paths);
            // The person is confirmed only when the outfit path that was found is detected again
            // when checked on its own.
            var confirmed = outfit is not null && ModelPhotoBatchSettings.FindOutfitIdentity([outfit]) is not null;
            Services.Logger.Write($"风格拍摄场：身份判定 hasFace=true, outfitIdentity={(outfit is null ? "null" : Path.GetFileName(outfit))}, confirmed={confirmed}。");

            if (confirmed)
            {
                _resolvedOutfitIdentity = outfit;
                // Switches to the person in the materials only when the current model was a
                // fallback pick, or when no choice was made and nothing is pinned; otherwise the
                // explicit choice is kept and the shot still proceeds.
                if (_identityFallbackModel || (!_identityChoiceMade && !_identityPinned))
                {
                    _vm.ImageIdentityModeIndex = 0;
                    _vm.ClearAppearanceImage();
                    _vm.SetIdentityLookActive(false);
                    _autoModelName = null;
                    _identityModel = null;
                    _identityLookPreview = null;
                    _identityMessage = null;
                    _identityPreference = "outfit";
                    _identityChoiceMade = false;
                    _identityPinned = false;
                    _identityFallbackModel = false;
                    RefreshAll();
                }
                return true;
            }

            Services.Logger.Write("风格拍摄场：素材检测到疑似人脸但没有可用身份，拍摄前弹出公用模特库。");
        }

        if (_identityFallbackModel && _vm.HasAppearanceImage
            && !string.IsNullOrWhiteSpace(_vm.AppearanceImage.Path))
        {
            // 已经挑过模特一次，沿用，别每轮都重开弹窗
            return true;
        }

        Services.Logger.Write("风格拍摄场：拍摄前弹出公用模特库选择人物。");
        // Cancelling the picker returns false, which stops the shot.
        var picked = await ModelLibraryPage.PickIdentityAsync(XamlRoot, allowLooks: true);
        if (picked == null)
        {
            App.ViewModel.StatusBar = "已取消拍摄：没有选择人物。";
            return false;
        }

        if (picked.Look is { } look)
        {
            _identityLookPreview = look;
            _identityModel = null;
            _vm.SetIdentityLookActive(true);
            _identityAuto = false;
            _identityPinned = false;
            _identityMessage = null;
            _vm.ImageIdentityModeIndex = 1;
            _vm.SetAppearanceImagePath(look.Path, string.IsNullOrWhiteSpace(look.ModelName) ? "模特妆发图" : $"{look.ModelName} · 妆发图");
            RefreshAll();
            App.ViewModel.StatusBar = "已选择模特妆发图；本次拍摄直接使用这张图的脸、发型和妆容。";
            return true;
        }

        if (picked.Model is { } selectedModel)
            await ApplyPickedModelAsync((selectedModel, picked.Path, picked.SixView), fallback: true);

        return true;
    }

    static Task<string?> IdentityModelPathAsync(
        CloudModelLibraryClient? client,
        LibraryModel model,
        string? modelPhotoPath,
        CancellationToken ct)
        => ModelLibraryIdentity.ResolveAsync(client, model, modelPhotoPath, ct);

    /// <summary>
    /// 人工挑选统一成「正脸展示图」+ 已加载库模型。
    /// </summary>
    async Task ApplyPickedModelAsync((LibraryModel model, string path, bool sixView) selected, bool fallback = false)
    {
        _identityPreference = "library";
        _identityChoiceMade = true;
        _identityFallbackModel = fallback;
        _identityAuto = false;
        _identityPinned = false;
        _identityMessage = null;

        var client = CreateModelClient();
        // A six-view pick, or having no cloud client, uses the picked path as it is; otherwise the
        // identity image is resolved through ModelLibraryIdentity.
        var identityPath = selected.sixView || client is null
            ? selected.path
            : await IdentityModelPathAsync(client, selected.model, selected.path, CancellationToken.None);

        _identityModel = selected.model;
        _identityLookPreview = null;
        _identitySixViewPath = selected.sixView ? identityPath : null;
        _vm.SetIdentityLookActive(true);
        _vm.ImageIdentityModeIndex = 1;
        _vm.SetAppearanceImagePath(identityPath, selected.model.Name);

        // Grooming sync failures are only logged; the model stays selected either way.
        if (client is not null)
        {
            try
            {
                await ModelGroomingStore.SyncAsync(client, selected.model, Services.Logger.Write);
                await ModelGroomingPreviewStore.SyncAsync(client, selected.model, Services.Logger.Write);
            }
            catch (Exception exception)
            {
                Services.Logger.Write("模特妆发：选择模特时同步失败：" + exception.Message);
            }
        }

        RefreshAll();
        App.ViewModel.StatusBar = $"已选用模特「{selected.model.Name}」。";
    }

    /// <summary>
    /// 用最终送给上游的素材判断：有没有出现过人脸。
    /// 这段逻辑只能在素材图现场判断，不能依赖调用方可能留下的旧状态字段。
    /// </summary>
    static async Task<bool> MaterialsHaveFaceAsync(IReadOnlyList<string> paths)
    {
        // Without a face locator this reports no face, so EnsureIdentityForShotAsync then goes on
        // to the model picker.
        if (HeadCrop.Faces is not { } locator) return false;

        // 最多检测三轮，两轮之间稍等片刻再重试
        for (int attempt = 0; attempt < 3; attempt++)
        {
            // 检测放到线程池，免得卡住 UI 线程
            bool found = await Task.Run(() =>
            {
                foreach (var path in paths)
                {
                    // The first image with any located face ends the pass; an image that throws is
                    // skipped.
                    try { if (locator.Locate(path).Count > 0) return true; }
                    catch { /* 这一张图解不开、或者误识别，换下一张 */ }
                }
                return false;
            });
            if (found) return true;
            if (attempt < 2)
            {
                await Task.Delay(150);
            }
        }
        return false;
    }

    async Task ApplyAutoModelAsync(bool force)
    {
        // 拍摄路径必须能以「显式强制」绕过 _identityAuto；自动后台解析仍要求它为 true
        if ((!force && !_identityAuto) || _identityBusy || _vm.IsSubmitting) return;

        var client = CreateModelClient();
        if (client is null)
        {
            // 还没登录，拿不到公用模特库
            _identityAuto = false;
            _identityMessage = "登录后可按风格自动匹配模特";
            RefreshIdentityLine();
            return;
        }
        // An automatic match replaces any earlier fallback pick, so the flag is cleared.
        _identityFallbackModel = false;

        _identityBusy = true;
        RefreshIdentityLine();
        try
        {
            var models = await LoadPublicModelsAsync(client, CancellationToken.None);
            if (models.Count == 0)
            {
                // 模特库暂时就是空的——退回图里的人物，这轮照常拍
                _identityAuto = false;
                _identityMessage = "公用模特库还没有模特，可从模特库上传";
                Services.Logger.Write("风格拍摄场：公用模特库为空，人物退回图片人物。");
                return;
            }

            // The choice depends on the currently selected style tile and the model list.
            var picked = PickModelForStyle(models, SelectedStyle);
            var path = await IdentityModelPathAsync(client, picked, null, CancellationToken.None);

            _vm.ImageIdentityModeIndex = 1;
            _vm.SetAppearanceImagePath(path, picked.Name);
            _identityModel = picked;
            _autoModelName = picked.Name;
            _identityMessage = null;

            Services.Logger.Write($"风格拍摄场：按风格自动匹配模特 {picked.Name}（{picked.Gender}）。");
            RefreshAll();
        }
        catch (Exception exception)
        {
            // 自动匹配失败不该把创作流程堵死：退回图里的人物，照样可以拍
            _identityAuto = false;
            _identityMessage = "自动匹配失败，可手动选择模特";
            Services.Logger.Write($"风格拍摄场自动匹配模特失败：{exception}");
            App.ViewModel.StatusBar = "按风格匹配模特失败，可以从模特库手动选一个。";
        }
        finally
        {
            // Runs on every exit, including the early return for an empty library and failures, so
            // the busy flag never stays set.
            _identityBusy = false;
            RefreshIdentityLine();
        }
    }

    async Task<List<LibraryModel>> LoadPublicModelsAsync(CloudModelLibraryClient client, CancellationToken ct)
    {
        // Only a non-empty list is cached; an empty result is fetched again next time.
        if (_publicModels is { Count: > 0 }) return _publicModels;
        _publicModels = await client.ListForAutomaticSelectionAsync(ct);
        return _publicModels;
    }

    void RefreshIdentityLine()
    {
        IdentityAutoItem.IsChecked = _identityPreference == "auto";
        IdentityLibraryItem.IsChecked = _identityPreference == "library";
        IdentityOutfitItem.IsChecked = _identityPreference == "outfit";
        IdentityRandomItem.IsChecked = _identityPreference == "random";

        // Branches are checked in this order: busy, random, auto with no model yet, an appearance
        // image in mode 1, and then the fallback text.
        if (_identityBusy)
        {
            IdentityValue.Text = "自动匹配";
            IdentitySub.Text = "正在按风格匹配模特…";
            return;
        }

        // 随机模特
        if (_vm.ImageIdentityModeIndex == 3)
        {
            IdentityValue.Text = "随机模特（AI生成）";
            IdentitySub.Text = string.IsNullOrEmpty(_identityMessage)
                ? "按任务档案生成，同一任务固定同一人"
                : _identityMessage;
            return;
        }

        // 自动匹配还没选出模特时，先说明拍摄时再选
        if (_identityPreference == "auto" && (_vm.ImageIdentityModeIndex != 1 || !_vm.HasAppearanceImage))
        {
            IdentityValue.Text = "未选择模特";
            IdentitySub.Text = string.IsNullOrEmpty(_identityMessage)
                ? "点击拍摄时从公用模特库选择"
                : _identityMessage;
            return;
        }

        if (_vm.ImageIdentityModeIndex == 1 && _vm.HasAppearanceImage)
        {
            // 这一行写的是「本次拍摄会真正用到什么」。
            IdentityValue.Text = (_identityAuto ? "自动匹配 · " : "指定模特 · ") + _vm.ImageIdentitySummary;
            IdentitySub.Text = _identityAuto
                ? (SelectedStyleName is { Length: > 0 } nm
                        ? $"按「{nm}」从公用模特库匹配"
                        : "从公用模特库匹配")
                : "从模特库选择";
        }
        else
        {
            IdentityValue.Text = _vm.ImageIdentitySummary;
            var localIdentityText = _identityMessage;
            // _materialsHaveFace == false is true only after a check actually found no face; while
            // it is still unchecked, the default text is shown.
            IdentitySub.Text = !string.IsNullOrEmpty(localIdentityText) ? localIdentityText
                : _vm.ImageIdentityModeIndex == 2 ? "跟随摄影参考人物"
                : _materialsHaveFace == false ? "图里没检测到人脸，建议指定模特"
                : "使用上传图里的人脸与发型";
        }
    }

    static LibraryModel PickModelForStyle(IReadOnlyList<LibraryModel> models, StudioStyleTile? style)
    {
        var sourceText = BuildStyleText(style);
        // The id passed to the matcher is the style id, else the public id, else "default".
        var styleId = style?.Style?.StyleId ?? style?.Public?.PublicId ?? "default";
        return PublicModelMatcher.Pick(models, sourceText, styleId);
    }

    static string BuildStyleText(StudioStyleTile? style)
    {
        var sourceStyle = style?.Style;
        if (sourceStyle is null)
        {
            return string.Empty;
        }

        // style is not null here, because sourceStyle was read from it.
        return style!.Name + "\n" + style.Summary + "\n" + sourceStyle.Analysis.GetRawText();
    }

    CloudStyleLibraryClient? CreateStyleClient()
    {
        var token = Services.Settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token)) return null;

        string url = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ??
                     Services.Settings.CloudBaseUrl ?? "https://cloud.studio-host.example:18444/cloud";
        return new CloudStyleLibraryClient(Services.HttpClient, url, token,
            Path.Combine(AppPaths.RootDirectory, "style-library-cache"));
    }

    CancellationToken ApplyToken
    {
        get
        {
            // 还没有、或上一个已被取消时，换一个新的 CTS
            if (_applyCts is null || _applyCts.IsCancellationRequested)
            {
                _applyCts?.Dispose();
                _applyCts = new CancellationTokenSource();
            }
            return _applyCts.Token;
        }
    }

    /// <summary>状态行。空串 = 没有东西要说，整行收起。</summary>
    void SetStyleStatus(string text)
    {
        StyleStatus.Text = text;
        StyleStatus.Visibility = string.IsNullOrWhiteSpace(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    void OnRefreshStyles(object sender, RoutedEventArgs e) => LoadStylesAsync(forceRefresh: true);

    /// <summary>
    /// 登录态或服务地址变了就清掉模板缓存重拉。
    /// </summary>
    void OnStyleSessionChanged()
    {
        // A null token is treated as empty, so two signed-out checks compare as equal.
        var token = Services.Settings.CloudAccountToken ?? "";
        var url = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
                  ?? Services.Settings.CloudBaseUrl
                  ?? "https://cloud.studio-host.example:18444/cloud";

        // An unchanged token and URL return early, leaving the cache and loaded styles alone.
        if (string.Equals(token, _styleSessionToken, StringComparison.Ordinal) &&
            string.Equals(url, _styleSessionUrl, StringComparison.Ordinal))
        {
            return;
        }
        _styleSessionToken = token;
        _styleSessionUrl = url;

        // 登录/退出会话更替 → 同一款底片可能变了，必须重新拆一次。
        // 清掉整张缓存，免得上一个会话还是被它用着。
        _styleReferenceCache.Clear();

        // 重新加载放到 UI 线程队列里执行。
        DispatcherQueue.TryEnqueue(() => LoadStylesAsync(forceRefresh: true));
    }
}
