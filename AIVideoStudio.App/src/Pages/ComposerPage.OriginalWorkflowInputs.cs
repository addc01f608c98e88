/*
 * Gathers the reference materials and settings for a video workflow and applies the chosen model
 * recommendation to the studio view model. Each click handler hands its action to
 * RunWorkflowActionAsync. Image and video picks update the view model and the shared supplements
 * list, and each pick then calls RefreshWorkflowSupplements. Applying a recommendation may send
 * PATCH requests for a pending edit and for narration, replacing current through
 * ApplyWorkflowState. It then refuses to continue if the quoted prices changed during those
 * requests, and hides the dialog only after the view model accepts the workflow.
 */
using AIVideoStudio.Core.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private sealed partial class VideoWorkflowSession {
    /// <summary>
    /// Each handler awaits the action through RunWorkflowActionAsync, so exceptions thrown by the
    /// actions below propagate into that call.
    /// </summary>
    private async void AddProduct_Click(object sender, RoutedEventArgs e) => await RunWorkflowActionAsync(AddProductAsync);

    private async void AddExistingImages_Click(object sender, RoutedEventArgs e) => await RunWorkflowActionAsync(AddExistingImagesAsync);

    private async void PickReferenceVideo_Click(object sender, RoutedEventArgs e) => await RunWorkflowActionAsync(PickReferenceVideoAsync);

    private async void ApplySelectedRecommendation_Click(object? sender, RoutedEventArgs? e) => await RunWorkflowActionAsync(ApplySelectedRecommendationAsync);

    private async Task AddProductAsync()
    {
        var result = await PickMediaFilesAsync(false);
        // With nothing picked, any reported problems are joined with spaces and shown, otherwise a
        // default message.
        if (result.Paths.Count == 0) { status.Text = result.Problems.Count > 0 ? string.Join(" ", result.Problems) : "没有选中图片。"; return; }
        var path = result.Paths[0];
        // The first image becomes the outfit image; once any image exists, the picked file is
        // appended as a product image, and the supplement role follows the same choice.
        var alreadyAdded = studio.ViewModel.AllImagePaths.Any();
        var addResult = alreadyAdded ? studio.ViewModel.AppendProductImagePathsDetailed((IReadOnlyList<string>)[path]) : studio.ViewModel.AppendImagePathsDetailed((IReadOnlyList<string>)[path]);
        if (!addResult.AnythingAccepted)
        {
            status.Text = studio.ViewModel.DescribeImagePick("图片未添加，请检查数量或文件。");
            return;
        }
        // Clears a previous exclusion so a re-added path is used again.
        excludedImages.Remove(path);
        supplements.Add(await ProcessWorkflowMaterialAsync(path, alreadyAdded ? "product" : "outfit"));
        RefreshWorkflowSupplements();
    }

    private async Task AddExistingImagesAsync()
    {
        // Files missing from disk are skipped, and paths already in supplements are not checked
        // for repeats.
        foreach (var path in studio.ViewModel.AllImagePaths) if (File.Exists(path)) supplements.Add(await ProcessWorkflowMaterialAsync(path, "outfit"));
        foreach (var image in studio.ViewModel.ProductImages) if (File.Exists(image.Path)) supplements.Add(await ProcessWorkflowMaterialAsync(image.Path, "product"));
        RefreshWorkflowSupplements();
    }

    private async Task PickReferenceVideoAsync()
    {
        var result = await PickMediaFilesAsync(true);
        if (result.Paths.Count == 0) { status.Text = result.Problems.Count > 0 ? string.Join(" ", result.Problems) : "没有选中视频。"; return; }
        // The trim prompt is swapped in only for this check, and the finally block restores the
        // previous handler even when the check fails or throws.
        var previousPrompt = studio.ViewModel.ReferenceVideoTrimPromptRequested;
        studio.ViewModel.ReferenceVideoTrimPromptRequested = PromptReferenceVideoTrimAsync;
        try
        {
            if (!await studio.SetVideoPathAndCheckAsync(result.Paths[0]))
            {
                status.Text = "参考视频未选入；如超过 15 秒，请同意截取前 15 秒。";
                return;
            }
        }
        finally
        {
            studio.ViewModel.ReferenceVideoTrimPromptRequested = previousPrompt;
        }
        // Once the new video is accepted, older video-role supplements are dropped and
        // recommendations are reloaded for it.
        supplements.RemoveAll(x => x.Role == "video");
        RefreshWorkflowSupplements();
        await LoadWorkflowRecommendationsAsync();
    }

    private async Task ApplySelectedRecommendationAsync()
    {
        if (draftDirty || !VideoWorkflowPresentation.CanGenerate(current))
            throw new InvalidOperationException("请先取得并选择已通过检查的模型建议。");
        // Prices are captured before any PATCH so a server-side change can be caught later: a
        // captured 1200 cents against a new quote of 1350 throws at the check below.
        var preservedCent = CurrentPriceCent("videoCent");
        int? selectedAudioCent = null;
        // Index 0 means no audio, 1 narration and 2 native, matching the mapping to the audio
        // string below.
        if (audioMode.SelectedIndex > 0)
            selectedAudioCent = SelectedAudioPriceCent() ?? throw new InvalidOperationException("配音报价尚未准备好。");
        var edit = editedRecommendations.TryGetValue(WorkflowText(current, "selectedRecommendationId"), out var edited) ? edited : null;
        if (edit is not null)
        {
            if (!recommendationEditingAvailable)
                throw new InvalidOperationException("后台尚未启用方案编辑生成。");
            ApplyWorkflowState(await WorkflowRequestAsync("", new { revision = WorkflowRevision(), recommendationEdit = edit }, HttpMethod.Patch), true);
        }
        // Checked again because the edit PATCH replaces current and may leave it not generatable.
        if (draftDirty || !VideoWorkflowPresentation.CanGenerate(current))
            throw new InvalidOperationException("请先取得并选择已通过检查的模型建议。");
        var audio = audioMode.SelectedIndex == 2 ? "native" : (audioMode.SelectedIndex == 1 ? "narration" : "none");
        if (audioMode.SelectedIndex > 0
            || WorkflowText(WorkflowField(current, "narration"), "deliveryMode") == "native")
        {
            var narrationField = WorkflowField(current, "narration");
            // The narration object is copied with cloned elements so its values stay valid after
            // current is replaced.
            var narration = narrationField.ValueKind == JsonValueKind.Object
                ? narrationField.EnumerateObject().ToDictionary(x => x.Name, x => (object)x.Value.Clone())
                : new Dictionary<string, object>();
            if (audioMode.SelectedIndex > 0)
            {
                if (voiceChoice.SelectedItem is not ComboBoxItem { Tag: JsonElement voice })
                    throw new InvalidOperationException("当前没有可用的已验证音色。");
                narration["providerId"] = WorkflowText(voice, "providerId");
                narration["voiceId"] = WorkflowText(voice, "voiceId");
                narration["voiceKind"] = WorkflowText(voice, "voiceKind");
            }
            narration["deliveryMode"] = audio == "native" ? "native" : "narration";
            // Sent only when audio is chosen or the server narration is already native, with the
            // voice fields taken from the selected item's JSON tag.
            ApplyWorkflowState(await WorkflowRequestAsync("", new { revision = WorkflowRevision(), narration }, HttpMethod.Patch), true);
        }
        if (!WorkflowJsonNumbers.TryGetDoubleSafe(WorkflowField(WorkflowQuote(), "videoCent"), out var updatedCent) || updatedCent != preservedCent
            || selectedAudioCent.HasValue && SelectedAudioPriceCent() != selectedAudioCent)
            throw new InvalidOperationException("制作报价已更新，请查看新费用后再生成。");
        // Stops before committing if the page lifetime was cancelled during the awaits.
        lifetime.Token.ThrowIfCancellationRequested();
        studio.ViewModel.ApplyVideoWorkflow(current, audio, selectedAudioCent, edit);
        dialog.Hide();
    }
    }
}
