using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Microsoft.UI.Xaml.Controls.Page, Microsoft.UI.Xaml.Markup.IComponentConnector
{
#if false // another form of the video batch's asset import: Submit_Click (.VideoBatchSubmit.cs) copies each unit's inputs itself
    private sealed partial class VideoBatchAssetImport
    {
        internal void ImportJobAssets()
        {
            // Self-directed records import from their own work directory; all other records go
            // through the job store with the pair's paths and video, the video length limit and no
            // timestamp repair.
            if (record.IsSelfDirectedVideo)
            {
                SelfDirectedVideo.ImportAssets(record, record.WorkDirectory);
            }
            else
            {
                Services.JobStore.ImportAssets(record, unit.pair.Unit.Paths, unit.pair.VideoPath, null, unit.batch.limits.VideoMaxSeconds, unitAppearance, null, VideoTimestampRepairMode.None, null);
            }
        }
    }
#endif

#if false // the closure of the keep link in AskVideoIdentityAsync (.VideoIdentityChoice.cs), which sets keepChosen and hides the dialog itself
    private sealed class KeepIdentityChoice
    {
        public bool keepChosen;
        public ContentDialog dialog;

        public KeepIdentityChoice()
        {
        }

        /// <summary>
        /// Records that Keep was chosen before closing the dialog, so the caller can tell it apart
        /// from other ways the dialog was dismissed.
        /// </summary>
        internal void OnKeepClicked(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            keepChosen = true;
            dialog?.Hide();
        }
    }
#endif

    private sealed partial class VideoWorkflowSession
    {
        public TaskCompletionSource returned;

        public ComposerPage page;

        public TextBlock previewHint;

        public string endpoint;

        public string token;

        public CancellationTokenSource lifetime;

        public JsonElement current;

        public ComboBox mode;

        public List<WorkflowMaterial> supplements;

        public List<WorkflowMaterial> materials;

        public Dictionary<string, double> durationCache;

        public ComboBox secondsChoice;

        public JsonElement initialQuote;

        public ComboBox audioMode;

        public ComboBox voiceChoice;

        public Button backgroundPick;

        public Button useCurrentImages;

        public Button reference;

        public TextBlock materialSummary;

        public string previewKey;

        public Windows.Media.Playback.MediaPlayer previewMedia;

        public MediaPlayerElement videoPreview;

        public TextBlock materialHint;

        public StackPanel materialThumbnails;

        public bool working;

        public HashSet<string> excludedImages;

        public ScrollViewer materialGallery;

        public TextBlock status;

        public Brush normalStatusBrush;

        public Button[] buttons;

        public bool needsRecovery;

        public Control[] inputs;

        public bool draftDirty;

        public bool voicesLoading;

        public Button refreshVoices;

        public TextBlock audioHint;

        public string audioUnavailable;

        public Button generate;

        public Dictionary<string, VideoWorkflowRecommendationEdit> editedRecommendations;

        public bool recommendationEditingAvailable;

        public Button recommend;

        public bool workflowV2Available;

        public TextBox theme;

        public Button recover;

        public Button cancel;

        public ComboBox saved;

        public TextBlock retryPriceHint;

        public bool rendering;

        public string draftKey;

        public TextBlock recommendationEmpty;

        public StackPanel choices;

        public StackPanel suggestionPanel;

        public StackPanel resultLinks;

        public Windows.Media.Playback.MediaPlayer resultMedia;

        public string resultPreviewKey;

        public MediaPlayerElement resultPreview;

        public bool editorOpen;

        public ContentDialog dialog;

        public ScrollViewer workflowContent;

        public TextBlock shootingSummary;

        public CloudVideoWorkflowClient client;

        public Dictionary<string, WorkflowMaterial> uploadedPaths;

        public int quoteVersion;

        public StackPanel panel;

        public VideoAnalysisProgress analysisProgress;

        public HashSet<string> readyProviders;

        public Grid layout;

        public ContentDialog sharedDialog;

        public Microsoft.UI.Dispatching.DispatcherQueueHandler previewFailedHandler;

        public Func<Task> cachedStep1;

        public Func<Task> cachedStep2;

        public Func<Task> cachedStep3;

        public Func<Task> cachedStep4;

        public Func<Task> cachedStep5;

        public Func<Task> cachedStep6;

        public Func<Task> cachedStep7;

        public Func<Task> cachedStep8;

        public Func<Task> cachedStep9;

        public Func<JsonElement, bool> cachedFilter;

        public Func<Task> cachedStep10;

        public VideoWorkflowSession()
        {
        }

        internal void OnReturnClicked(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            // TrySetResult lets the return button and the dialog's closed event both finish the
            // wait; whichever comes second does nothing.
            returned.TrySetResult();
        }

        internal void OnDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
        {
            returned.TrySetResult();
        }

        /// <summary>
        /// Media failures can arrive off the UI thread, so the hint is updated through the page's
        /// dispatcher. The handler delegate is created once and reused.
        /// </summary>
        internal void OnPreviewFailed(Windows.Media.Playback.MediaPlayer a, Windows.Media.Playback.MediaPlayerFailedEventArgs b)
        {
            page.DispatcherQueue.TryEnqueue(previewFailedHandler ?? (previewFailedHandler = new Microsoft.UI.Dispatching.DispatcherQueueHandler(ShowPreviewFailure)));
        }

        internal void ShowPreviewFailure()
        {
            previewHint.Text = "预览暂时无法播放，请重新选择有效视频。";
            previewHint.Visibility = Visibility.Visible;
        }

        internal string WorkflowId()
        {
            return WorkflowText(current, "workflowId");
        }

        internal int Revision()
        {
            int result = default(int);
            // A missing or non-integer revision reads as 0.
            if (!int.TryParse(WorkflowText(current, "revision"), out result))
            {
                return 0;
            }
            return result;
        }

        internal string SelectedMode()
        {
            // A deselected mode box (index -1) is treated as the first mode.
            return WorkflowModes[Math.Max(0, mode.SelectedIndex)];
        }

        internal bool IsCompactRemake()
        {
            return SelectedMode() == "remake" && WorkflowText(WorkflowField(current, "constraints"), "promptStyle") == "compact_talking_remake_v1";
        }

        internal bool HasBackgroundImage()
        {
            if (!(SelectedMode() == "background"))
            {
                return false;
            }
            // A background picked in this dialog is checked before one already in the workflow's
            // materials; either counts, but only in background mode.
            if (!supplements.Any((WorkflowMaterial x) => x.Role == "background"))
            {
                return materials.Any((WorkflowMaterial x) => x.Role == "background");
            }
            return true;
        }

        internal double GetDurationSeconds(string path)
        {
            // A blank or missing path gives 0, which callers treat as an unknown length.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return 0.0;
            }
            MediaInfo info;
            // For the page's current video, the duration already loaded into its media info is
            // used when it is positive, which avoids probing the file again.
            if (string.Equals(path, page.ViewModel.Video.Path, StringComparison.OrdinalIgnoreCase))
            {
                info = page.ViewModel.Video.Info;
                if (info != null && info.DurationSeconds > 0.0)
                {
                    return info.DurationSeconds;
                }
            }
            // The cache key joins the path with the file's last write time in ticks, so an
            // overwritten file gets a new key and its duration is read again instead of coming
            // from the cache.
            string key = path + ":" + File.GetLastWriteTimeUtc(path).Ticks;
            double value;
            // A duration is probed at most once per path and write time; a probe result of zero is
            // cached too and is not retried.
            return durationCache.TryGetValue(key, out value) ? value : (durationCache[key] = Services.VideoFrames.GetDurationSeconds(path));
        }

        /// <summary>
        /// Output length rules: extend uses the chosen seconds, or 5 when nothing with an int tag
        /// is selected; other modes use the workflow's integer durationSeconds, and only without it
        /// is the length derived from the reference or current video.
        /// </summary>
        internal int OutputSeconds()
        {
            if (SelectedMode() == "extend")
            {
                if (secondsChoice.SelectedItem is ComboBoxItem comboBoxItem && comboBoxItem.Tag is int result)
                {
                    return result;
                }
                return 5;
            }
            JsonElement element = WorkflowField(current, "durationSeconds");
            if (element.ValueKind == JsonValueKind.Number && element.TryGetInt32(out var value))
            {
                return value;
            }
            string path = supplements.FirstOrDefault((WorkflowMaterial x) => x.Role == "reference_video")?.LocalPath ?? page.ViewModel.Video.Path;
            double durationSeconds = GetDurationSeconds(path);
            // The derived length comes from the mode and the source duration, with 5 and 4 passed
            // as the fallback and lower values.
            return VideoWorkflowInputs.OutputSeconds(SelectedMode(), durationSeconds, 5, 4);
        }

        /// <summary>
        /// Same account only when both the token and the endpoint still match. The subaccount token
        /// wins when it is set, and the endpoint comes from the environment variable before the
        /// settings.
        /// </summary>
        internal bool IsSameAccount()
        {
            if (!(token != (string.IsNullOrWhiteSpace(Services.Settings.CloudSubaccountToken) ? Services.Settings.CloudAccountToken : Services.Settings.CloudSubaccountToken)))
            {
                return endpoint == (Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl);
            }
            return false;
        }

        internal string ReplaceWireAliases(string text)
        {
            JsonElement element = WorkflowField(current, "materials");
            if (element.ValueKind == JsonValueKind.Array)
            {
                // Aliases are replaced longest first, so an alias that contains a shorter one is
                // swapped whole before the shorter alias can split it; with "m1" and "m12", "m12"
                // goes first.
                foreach (JsonElement item in from x in element.EnumerateArray()
                                             orderby WorkflowText(x, "wireAlias").Length descending
                                             select x)
                {
                    string text2 = WorkflowText(item, "wireAlias");
                    // A material with no wire alias is skipped, because replacing an empty string
                    // would fail or match everywhere.
                    if (text2.Length != 0)
                    {
                        string newValue = WorkflowText(item, "role") switch
                        {
                            "identity" => "当前人物",
                            "outfit" => "服装图",
                            "product" => "商品图",
                            "end_frame" => "结尾画面",
                            "background" => "背景图",
                            "continuation_video" => "原片末段",
                            "reference_video" => "参考视频",
                            _ => "参考素材",
                        };
                        // The replacement is ordinal, so an alias matches only with exactly the
                        // same characters and case.
                        text = text.Replace(text2, newValue, StringComparison.Ordinal);
                    }
                }
            }
            return text;
        }

        internal JsonElement CurrentQuote()
        {
            // When the workflow carries no quote object, the quote given when the dialog opened is
            // used.
            if (WorkflowField(current, "quote").ValueKind != JsonValueKind.Object)
            {
                return initialQuote;
            }
            return WorkflowField(current, "quote");
        }

        internal string FormatPrice(string key)
        {
            if (!WorkflowJsonNumbers.TryGetDoubleSafe(WorkflowField(CurrentQuote(), key), out var value))
            {
                return "待确认费用";
            }
            // Quote values are in cents, so 1250 shows as ¥12.50.
            return $"¥{value / 100.0:0.00}";
        }

        internal int? AudioCent()
        {
            // Index 0 of the audio mode means no narration, so there is no audio charge.
            if (audioMode.SelectedIndex == 0)
            {
                return 0;
            }
            JsonElement narration = WorkflowField(current, "narration");
            // Narration costs nothing again when audio already succeeded with the same voice and
            // provider now selected; a change to either brings back the quoted audio price.
            if (WorkflowText(WorkflowField(current, "audio"), "state") == "succeeded" && voiceChoice.SelectedItem is ComboBoxItem comboBoxItem && comboBoxItem.Tag is JsonElement jsonElement && WorkflowText(jsonElement, "voiceId") == WorkflowText(narration, "voiceId") && WorkflowText(jsonElement, "providerId") == WorkflowText(narration, "providerId"))
            {
                return 0;
            }
            JsonElement element = WorkflowField(CurrentQuote(), "audioCent");
            if (element.ValueKind != JsonValueKind.Number || !element.TryGetInt32(out var value))
            {
                // Null means the quote has no integer audio price yet; this is different from a
                // cost of 0.
                return null;
            }
            return value;
        }

        internal void RefreshMaterials()
        {
            // A numeric durationSeconds from the workflow, even a fractional one, takes
            // precedence; otherwise the whole-second output length is used, and it is printed
            // rounded with "0".
            double num = (WorkflowJsonNumbers.TryGetDoubleSafe(WorkflowField(current, "durationSeconds"), out var value) ? value : ((double)OutputSeconds()));
            bool flag = SelectedMode() == "extend";
            // In background mode the dialog's own background pick wins over a background that came
            // with the workflow.
            WorkflowMaterial workflowMaterial = ((!(SelectedMode() == "background")) ? null : (supplements.FirstOrDefault((WorkflowMaterial x) => x.Role == "background") ?? materials.FirstOrDefault((WorkflowMaterial x) => x.Role == "background")));
            WorkflowMaterial workflowMaterial2 = materials.FirstOrDefault((WorkflowMaterial x) => x.Role == "prefix_video");
            backgroundPick.Visibility = ((SelectedMode() == "background") ? Visibility.Visible : Visibility.Collapsed);
            secondsChoice.Visibility = (flag ? Visibility.Visible : Visibility.Collapsed);
            WorkflowMaterial workflowMaterial3 = materials.FirstOrDefault((WorkflowMaterial x) => x.Role == "reference_video");
            useCurrentImages.Visibility = ((flag && page.ViewModel.AllImagePaths.Any()) ? Visibility.Visible : Visibility.Collapsed);
            reference.Content = "更换视频";
            // Extend previews the prefix video and other modes the reference video; without a
            // chosen material with a local file the current video file is used when it exists.
            WorkflowMaterial workflowMaterial4 = (flag ? workflowMaterial2 : workflowMaterial3);
            string text = workflowMaterial4?.LocalPath;
            if (string.IsNullOrWhiteSpace(text) && File.Exists(page.ViewModel.Video.Path))
            {
                text = page.ViewModel.Video.Path;
            }
            double num2 = GetDurationSeconds(text);
            // Worked example for extend: a 12.3 s source plus 5 new seconds reads as 12.3 + 5 =
            // 17.3 s. When the source duration is 0 the sum line is left out.
            materialSummary.Text = flag ? $"续写当前视频，新增 {num:0} 秒。" + ((num2 > 0.0) ? $"\n原片 {num2:0.#} 秒 ＋ 新增 {num:0} 秒 ＝ {num2 + num:0.#} 秒。" : "") : "沿用当前人物和商品。" + ((num2 > 0.0) ? $"参考 {num2:0.#} 秒 → 本次生成 {num:0} 秒。" : "请选择当前视频。");
            if (workflowMaterial != null)
            {
                materialSummary.Text += "\n已指定背景图：本次分析只出 1 套锁定方案。";
            }
            string text2 = (((!string.IsNullOrWhiteSpace(text) && File.Exists(text)) ? Path.GetFullPath(text) : ""));
            // The player is rebuilt only when the resolved full path changes, so repeated
            // refreshes do not restart playback. An empty key means there is no playable file.
            if (text2 != previewKey)
            {
                // Playback is paused and the source cleared before the key is updated, so a failed
                // load below leaves the preview empty rather than showing the old clip.
                previewMedia.Pause();
                previewMedia.Source = null;
                previewKey = text2;
                if (text2.Length > 0)
                {
                    try
                    {
                        previewMedia.Source = Windows.Media.Core.MediaSource.CreateFromUri(FileUri(text2));
                    }
                    catch
                    {
                        previewHint.Text = "预览暂时无法播放，请重新选择有效视频。";
                    }
                }
            }
            // The video element and the hint are always shown opposite each other, depending on
            // whether a source was set.
            videoPreview.Visibility = ((previewMedia.Source == null) ? Visibility.Collapsed : Visibility.Visible);
            previewHint.Visibility = ((previewMedia.Source == null) ? Visibility.Visible : Visibility.Collapsed);
            materialHint.Text = (flag ? "沿用原片人物、服装和场景，自动准备尾帧与末段动作，推荐 3 套后续方案。可补充同款服装正反面图片。" : ((SelectedMode() == "remake") ? "参考原视频的讲解内容和说话节奏，按当前人物与商品推荐三套口播方案。本次不超过 15 秒，生成时使用所选音色对口型。" : ((!(SelectedMode() == "background")) ? "保留关键动作和镜头，推荐 3 个合理背景。视频超过 15 秒时，先确认截取前 15 秒；原视频保留。" : ((workflowMaterial != null) ? "已指定背景图：整条片子的场景锁定这张图，分析只出 1 套方案；原片动作、镜头和接触关系保留。" : "保留关键动作和镜头，推荐 3 个合理背景。可上传一张背景图，整条片子的场景锁定它，分析只出 1 套方案。"))));
            materialThumbnails.Children.Clear();
            if (workflowMaterial != null)
            {
                StackPanel stackPanel = new StackPanel
                {
                    Spacing = 4.0
                };
                string localPath = workflowMaterial.LocalPath;
                if (localPath != null && File.Exists(localPath))
                {
                    Image backgroundImage = new Image
                    {
                        Width = 64.0,
                        Height = 74.0,
                        Stretch = Stretch.Uniform
                    };
                    AsyncImage.SetPath(backgroundImage, localPath);
                    stackPanel.Children.Add(backgroundImage);
                }
                else
                {
                    stackPanel.Children.Add(new Border
                    {
                        Width = 64.0,
                        Height = 74.0,
                        BorderThickness = new Thickness(1.0),
                        Child = new TextBlock
                        {
                            Text = "背景图\n已保存",
                            FontSize = 11.0,
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    });
                }
                stackPanel.Children.Add(ComposerPage.ThumbnailCaption("背景图"));
                Button button = new Button
                {
                    Content = "移除",
                    FontSize = 11.0,
                    Padding = new Thickness(4.0, 2.0, 4.0, 2.0),
                    IsEnabled = !working
                };
                // Clicks are ignored while work is running. This repeats the disabled state,
                // because a button built before the work started may still be enabled.
                button.Click += delegate
                {
                    if (!working)
                    {
                        // The background is removed from both lists, since either one alone would
                        // still make the background count as chosen.
                        supplements.RemoveAll(delegate (WorkflowMaterial x)
                        {
                            return x.Role == "background";
                        });
                        materials.RemoveAll(delegate (WorkflowMaterial x)
                        {
                            return x.Role == "background";
                        });
                        OnMaterialsChanged();
                    }
                };
                stackPanel.Children.Add(button);
                materialThumbnails.Children.Add(stackPanel);
            }
            // The current person image is shown only outside extend mode, only when the video uses
            // the specified model, and only while the user has not removed it. It has no remove
            // button.
            if (!flag && page.ViewModel.VideoUsesSpecifiedModel && File.Exists(page.ViewModel.AppearanceImage.Path) && !excludedImages.Contains(page.ViewModel.AppearanceImage.Path))
            {
                Image appearanceImage = new Image
                {
                    Width = 64.0,
                    Height = 74.0,
                    Stretch = Stretch.Uniform
                };
                AsyncImage.SetPath(appearanceImage, page.ViewModel.AppearanceImage.Path);
                StackPanel stackPanel2 = new StackPanel
                {
                    Spacing = 4.0
                };
                stackPanel2.Children.Add(appearanceImage);
                stackPanel2.Children.Add(ComposerPage.ThumbnailCaption("当前人物"));
                materialThumbnails.Children.Add(stackPanel2);
            }
            // Extend lists only outfit and product pictures added in this dialog; other modes also
            // list the page's images and product images. Missing and removed files are dropped,
            // and duplicates are merged without regard to case.
            foreach (string imagePath in (from x in (flag ? supplements.Where((WorkflowMaterial x) => x.Role == "outfit" || x.Role == "product").Select((WorkflowMaterial x) => x.LocalPath) : page.ViewModel.AllImagePaths.Concat<string>(page.ViewModel.ProductImages.Select((LocalImageItem x) => x.Path)).Concat(supplements.Where((WorkflowMaterial x) => x.Role == "outfit" || x.Role == "product").Select((WorkflowMaterial x) => x.LocalPath)))
                                          where x != null && File.Exists(x) && !excludedImages.Contains(x)
                                          select x).Distinct<string>(StringComparer.OrdinalIgnoreCase))
            {
                Image thumbnail = new Image
                {
                    Width = 64.0,
                    Height = 74.0,
                    Stretch = Stretch.Uniform
                };
                AsyncImage.SetPath(thumbnail, imagePath);
                Button button2 = new Button
                {
                    Content = "移除",
                    FontSize = 11.0,
                    Padding = new Thickness(4.0, 2.0, 4.0, 2.0),
                    IsEnabled = !working
                };
                button2.Click += delegate
                {
                    if (!working)
                    {
                        // Removing an image records it as excluded, so it stays hidden even when
                        // it comes from the page's own image lists, and also drops any
                        // dialog-added copy with the same path.
                        excludedImages.Add(imagePath);
                        supplements.RemoveAll((WorkflowMaterial x) => x.LocalPath == imagePath);
                        OnMaterialsChanged();
                    }
                };
                StackPanel stackPanel3 = new StackPanel
                {
                    Spacing = 4.0
                };
                stackPanel3.Children.Add(thumbnail);
                stackPanel3.Children.Add(button2);
                materialThumbnails.Children.Add(stackPanel3);
            }
            // The gallery is hidden when no thumbnail was added.
            materialGallery.Visibility = ((materialThumbnails.Children.Count > 0) ? Visibility.Visible : Visibility.Collapsed);
        }

#if false // second copy: the 移除 button under the background thumbnail (above) removes it with its own delegate
        internal void OnRemoveBackground(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            if (!working)
            {
                supplements.RemoveAll((WorkflowMaterial x) => x.Role == "background");
                materials.RemoveAll((WorkflowMaterial x) => x.Role == "background");
                OnMaterialsChanged();
            }
        }
#endif

#if false // second copy: the thumbnails (above) filter the included images inline
        /// <summary>
        /// An image counts only when its path is set, the file exists and the user has not removed
        /// it.
        /// </summary>
        internal bool IsIncludedImage(string x)
        {
            if (x != null && File.Exists(x))
            {
                return !excludedImages.Contains(x);
            }
            return false;
        }
#endif
    }
}
