using System.Collections.Concurrent;
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class OotdPage : Page, INotifyPropertyChanged
{
#if false // second copies of the lambdas the page's methods hold (OotdPage.cs, .LayoutAndRecipes/.3/.4.xaml.cs)
    private static string DescribeLook(string id) => id + " " + OotdPlanner.Describe(id);

    private static bool IsSelectedWithImage(OotdSceneCard card) => card.HasImage && card.IsSelected;
#endif

    private static string AssetPath(OotdAssetItem item) => item.Path;

    private static void LogVideoPrompt(string message) => Logger.Write("[OOTD video-prompt] " + message);

    private static void LogVideo(string message) => Logger.Write("[OOTD video] " + message);

#if false // second copies of the lambdas the page's methods hold (OotdPage.cs, .LayoutAndRecipes/.3/.4.xaml.cs)
    private static bool CanResumeVideo(OotdSceneCard card) => card.CanResumeVideo;
#endif

    private static void LogVideoResume(string message) => Logger.Write("[OOTD video-resume] " + message);

#if false // second copies of the lambdas the page's methods hold (OotdPage.cs, .LayoutAndRecipes/.3/.4.xaml.cs)
    private static string StorageFilePath(Windows.Storage.StorageFile file) => file.Path;
#endif

    private static bool HasPath(string path) => !string.IsNullOrWhiteSpace(path);

    private sealed class SceneGenerationRun
    {
        public OotdPage Page = null!;
        public SemaphoreSlim Gate = null!;
        public CancellationTokenSource Cancellation = null!;
        public int Completed;
        public int Count;
        public JsonObject Recipe = null!;
        public string IdentityPath = "";
        public List<string> SkuPaths = [];
        public string SceneDirectory = "";

#if false // second copies of the lambdas the page's methods hold (OotdPage.cs, .LayoutAndRecipes/.3/.4.xaml.cs)
        public bool IsOutOfRange(int index) => index < 1 || index > Page.Scenes.Count;

        public bool IsNotSkipped(int index) => !Page.IsSkippedLookNumber(index);

        public bool IsSkipped(OotdSceneCard card) => Page.IsSkippedLookNumber(card.Number);
#endif

        public async Task GenerateLookAsync(int lookIndex)
        {
            try
            {
                // If the wait is cancelled the gate was never taken, so this returns before the
                // finally that releases it; moving it inside would over-release the semaphore.
                await Gate.WaitAsync(Cancellation.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            try
            {
                // Look numbers are 1-based, the same range IsOutOfRange accepts, so look 1 maps to
                // Scenes[0].
                var card = Page.Scenes[lookIndex - 1];
                Page.DispatcherQueue.TryEnqueue(() =>
                {
                    card.Status = "生成中…";
                    // Completed is written by other looks through Interlocked, so it is read with
                    // Volatile here rather than as a plain field.
                    Page.OotdSceneSummary.Text = $"正在出图，已完成 {Volatile.Read(ref Completed)}/{Count} 张…";
                });
                var result = await OotdSceneGenerator.GenerateLookAsync(
                    Recipe,
                    lookIndex,
                    IdentityPath,
                    SkuPaths,
                    SceneDirectory,
                    null,
                    Cancellation.Token,
                    Page._inputModeIndex is >= 1 and <= 3,
                    Page._inputModeIndex == 3);
                // Interlocked keeps the count exact when several looks finish at once. The
                // captured value is what the queued UI update shows, so late updates cannot show a
                // stale count.
                var done = Interlocked.Increment(ref Completed);
                Page.DispatcherQueue.TryEnqueue(() =>
                {
                    card.Path = result.Path;
                    card.Status = "已出图";
                    Page.OotdSceneProgress.IsIndeterminate = false;
                    Page.OotdSceneProgress.Value = done;
                    Page.OotdSceneSummary.Text = $"正在出图，已完成 {done}/{Count} 张…";
                    Page.SaveProject();
                });
            }
            catch (OperationCanceledException)
            {
                Page.DispatcherQueue.TryEnqueue(() => Page.Scenes[lookIndex - 1].Status = "已取消");
            }
            catch (Exception ex)
            {
                Page.DispatcherQueue.TryEnqueue(() => Page.Scenes[lookIndex - 1].Status = "失败：" + ex.Message);
            }
            finally
            {
                Gate.Release();
            }
        }
    }

    private sealed class VideoGenerationRun
    {
        public SemaphoreSlim Gate = null!;
        public CancellationTokenSource Cancellation = null!;
        public OotdPage Page = null!;
        public int Seconds;
        public string SceneDirectory = "";
        public string Tier = "";
        public List<string> SkuPaths = [];
        public int CompletedCount;
        public List<OotdSceneCard> Selected = [];
        public ConcurrentQueue<string> Failures = new();
    }

    private sealed class VideoGenerationItem
    {
        public OotdSceneCard Card = null!;
        public VideoGenerationRun Run = null!;

        public void MarkGenerating() => Card.VideoStatus = "生成中…";

        public void MarkCanceled() => Card.VideoStatus = "已取消";

        public void ApplyVideo(string path, int done)
        {
            Card.VideoPath = path;
            Card.VideoStatus = "";
            // The card is deselected so that a later run will not generate a video for this look
            // again.
            Card.IsSelected = false;
            Run.Page._videoDone = done;
            Run.Page.OotdSceneProgress.IsIndeterminate = false;
            Run.Page.OotdSceneProgress.Value = done;
            Run.Page.OotdSceneSummary.Text = $"正在生成视频，已完成 {done}/{Run.Selected.Count} 条…";
            Run.Page.SaveProject();
        }

        public void MarkPending(OotdVideoGenerationException ex)
        {
            // These identifiers are kept so a later resume can query the same remote task instead
            // of starting a new one.
            Card.VideoTaskId = ex.TaskId ?? "";
            Card.VideoUsageId = ex.UsageId;
            Card.VideoJobId = ex.JobId ?? "";
            Card.VideoLineId = ex.LineId;
            Card.VideoSeconds = Run.Seconds;
            Card.VideoTier = Run.Tier;
            Card.VideoStatus = "结果待确认（可续查）";
            Run.Page.SaveProject();
            Run.Page.RefreshGenerateState();
        }

        public void MarkFailed(Exception ex) => Card.VideoStatus = "失败：" + ex.Message;
    }

    private sealed class VideoResumeRun
    {
        public SemaphoreSlim Gate = null!;
        public CancellationTokenSource Cancellation = null!;
        public OotdPage Page = null!;
        public int Seconds;
        public string Tier = "";
        public int Completed;
        public List<OotdSceneCard> Resumable = [];
        public ConcurrentQueue<string> Failures = new();
    }

    private sealed class VideoResumeItem
    {
        public OotdSceneCard Card = null!;
        public VideoResumeRun Run = null!;

        public void MarkCanceled() => Card.VideoStatus = "续查已取消";

        public void ApplyVideo(string path, int done)
        {
            Card.VideoPath = path;
            // Once the file exists, the pending-task identifiers are cleared along with the
            // status.
            Card.VideoTaskId = "";
            Card.VideoUsageId = 0L;
            Card.VideoJobId = "";
            Card.VideoLineId = "";
            Card.VideoStatus = "";
            Run.Page._videoDone = done;
            Run.Page.OotdSceneProgress.IsIndeterminate = false;
            Run.Page.OotdSceneProgress.Value = done;
            Run.Page.OotdSceneSummary.Text = $"正在续查视频，已完成 {done}/{Run.Resumable.Count} 条…";
            Run.Page.SaveProject();
            Run.Page.RefreshGenerateState();
        }

        public void MarkStillPending(OotdVideoGenerationException ex)
        {
            // A still-pending reply may omit identifiers. A null id or a usage id of 0 or less
            // keeps the stored value, but LineId is always overwritten.
            Card.VideoTaskId = ex.TaskId ?? Card.VideoTaskId;
            Card.VideoUsageId = ex.UsageId > 0L ? ex.UsageId : Card.VideoUsageId;
            Card.VideoJobId = ex.JobId ?? Card.VideoJobId;
            Card.VideoLineId = ex.LineId;
            Card.VideoStatus = "仍待确认（可续查）";
            Run.Page.SaveProject();
            Run.Page.RefreshGenerateState();
        }

        public void MarkFailed(Exception ex) => Card.VideoStatus = "续查失败：" + ex.Message;
    }

#if false // second copy of a card's video: the card's 播放视频 button plays it (OnPlayVideo, .VideoProjectAssets.cs) and its 打开文件夹 opens its folder (OnOpenVideoFolder); no card template has a player
    private sealed class VideoCardPlayer
    {
        public MediaPlayerElement Player = null!;
        public OotdSceneCard Card = null!;

        public void ConfigureTransportControls()
        {
            // A zero minimum width lets the compact controls fit inside narrow cards.
            Player.Resources["MediaTransportControlsMinWidth"] = 0d;
            var controls = Player.TransportControls;
            // TransportControls can be null here. Player_Loaded calls this again once the element
            // is loaded.
            if (controls is null)
            {
                return;
            }
            controls.IsCompact = true;
            controls.IsZoomButtonVisible = false;
            controls.IsSeekBarVisible = true;
        }

        public void Player_Loaded(object sender, RoutedEventArgs e) => ConfigureTransportControls();

        public void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShellFileLocation.Open(Card.VideoPath);
            }
            catch (Exception ex)
            {
                Logger.Write("OOTD 打开搭配视频文件夹失败：" + ex.Message);
                Status("打开文件夹失败：" + ex.Message);
            }
        }
    }
#endif

    private sealed class ProductPickerSession
    {
        public CancellationTokenSource Lifetime = null!;
        public string Token = "";
        public SemaphoreSlim Gate = null!;
        public CancellationTokenSource Previews = null!;

        public void ThrowIfStale()
        {
            Lifetime.Token.ThrowIfCancellationRequested();
            // A different cloud token means the account changed while the picker was open.
            // Throwing OperationCanceledException lets every caller's cancel handler drop the work
            // silently.
            if (Token != Settings.CloudAccountToken)
            {
                throw new OperationCanceledException("账号已切换，请重新选择。");
            }
        }

#if false // second copy: closing the picker (its 取消) stops its work in Pick_Closed (.ProductPicker.cs)
        public void CancelLifetime(object sender, RoutedEventArgs e) => Lifetime.Cancel();
#endif
    }

    private sealed partial class ProductPicker
    {
        public ComboBox Group = null!;
        public ComboBox Style = null!;
        public string Root = "";
        public CloudGarmentClient Client = null!;
        public TextBlock StatusText = null!;
        public CancellationTokenSource? StyleRequest;
        public bool ChangingStyle;
        public ListView Products = null!;
        public TextBox Search = null!;
        public List<JsonElement> AllProducts = [];
        public Grid Layout = null!;
        public bool Loading;
        public int LoadVersion;
        public CancellationTokenSource? ProductsRequest;
        public int Offset;
        public List<JsonElement> Records = [];
        public GridView Assets = null!;
        public string Garment = "";
        public int SelectionEpoch;
        public ContentDialog Dialog = null!;
        public Button MoreProducts = null!;
        public CancellationTokenSource? SearchRequest;
        public ProductPickerSession Session = null!;

        public string SelectedGroupId() => (Group.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

        public string SelectedStyleKey() => (Style.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

        public async Task LoadThumbnailAsync(Image image, string gid, JsonElement? record, CancellationToken ct)
        {
            // Release only if WaitAsync actually acquired the gate. A cancelled wait must not
            // release a slot held by another thumbnail.
            var entered = false;
            try
            {
                await Session.Gate.WaitAsync(ct);
                entered = true;
                Session.ThrowIfStale();
                var recordId = record.HasValue ? ReadString(record.Value, "record_id") : null;
                // The key combines group, record (or "cover" when no record is given) and the
                // image sha256, so a changed image gets a new cache file instead of reusing the
                // old one.
                var key = gid + "-" + (recordId ?? "cover") + "-" + (record.HasValue ? ReadString(Payload(record.Value), "sha256") : "");
                var path = Path.Combine(Root, "thumbs", key + ".jpg");
                if (!File.Exists(path))
                {
                    var bytes = await Client.DownloadThumbnailAsync(gid, recordId, ct);
                    await GarmentVideoOutput.WriteAsync(path, bytes, ct);
                }
                // Check again after the download, because the picker may have closed or the
                // account may have changed while it ran.
                ct.ThrowIfCancellationRequested();
                Session.ThrowIfStale();
                // Any failure, including cancellation, is swallowed below and leaves the image
                // empty rather than failing the whole list.
                image.Source = await LocalBitmap.LoadAsync(path, 320, ct);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                if (entered)
                {
                    Session.Gate.Release();
                }
            }
        }

        public async Task LoadGroupsAsync()
        {
            try
            {
                var groups = await Client.ListAsync("garment-groups", Session.Previews.Token);
                Session.ThrowIfStale();
                foreach (var item in groups)
                {
                    Group.Items.Add(new ComboBoxItem { Content = ReadString(item, "name"), Tag = ReadString(item, "group_id") });
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                StatusText.Text = "商品分组读取失败：" + ex.Message;
            }
        }

        public async Task LoadStylesAsync(string groupId)
        {
            // Only the latest style request may fill the list, so any earlier one is cancelled
            // first.
            StyleRequest?.Cancel();
            StyleRequest = null;
            // The flag is set while the items are rebuilt, so selection-change handlers that check
            // ChangingStyle can skip the resets made here.
            ChangingStyle = true;
            Style.Items.Clear();
            // The empty tag stands for "no style filter" and is always the first entry.
            Style.Items.Add(new ComboBoxItem { Content = "全部风格", Tag = "" });
            Style.SelectedIndex = 0;
            Style.IsEnabled = groupId.Length > 0;
            ChangingStyle = false;
            if (groupId.Length == 0)
            {
                return;
            }
            using var current = CancellationTokenSource.CreateLinkedTokenSource(Session.Previews.Token);
            StyleRequest = current;
            // The request is linked to the picker's preview lifetime and also times out after 30
            // seconds.
            current.CancelAfter(TimeSpan.FromSeconds(30));
            try
            {
                var styles = await Client.GetOutfitCatalogStylesAsync(groupId, current.Token);
                Session.ThrowIfStale();
                current.Token.ThrowIfCancellationRequested();
                // The user may have picked another group while this was loading, so the result is
                // discarded rather than mixed into the newer group's list.
                if (groupId != SelectedGroupId())
                {
                    return;
                }
                foreach (var item in styles)
                {
                    Style.Items.Add(new ComboBoxItem
                    {
                        Content = ReadString(item, "name") + " · " + ReadString(item, "product_count") + "款",
                        Tag = ReadString(item, "style_key")
                    });
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                if (groupId == SelectedGroupId())
                {
                    StatusText.Text = "风格筛选读取失败：" + ex.Message;
                }
            }
            finally
            {
                // A newer call may already have replaced StyleRequest, so it is cleared only if it
                // still points at this request.
                if (ReferenceEquals(StyleRequest, current))
                {
                    StyleRequest = null;
                }
                // Re-enable only for the group still shown, so a finished stale request does not
                // touch the current group's control.
                if (groupId == SelectedGroupId())
                {
                    Style.IsEnabled = true;
                }
            }
        }

        public void RenderProducts()
        {
            Products.Items.Clear();
            var query = Search.Text.Trim();
            foreach (var product in AllProducts.Where(product => MatchesQuery(product, query)))
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
                var image = new Image { Width = 44, Height = 54, Stretch = Stretch.Uniform };
                row.Children.Add(image);
                row.Children.Add(new TextBlock
                {
                    Text = ReadString(product, "name"),
                    MaxWidth = Math.Max(70, Layout.Width / 2.8 - 80),
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center
                });
                var item = new ListViewItem { Content = row, Tag = product };
                Products.Items.Add(item);
                // Thumbnails start when a row is loaded, not when it is created, so building the
                // list does not trigger downloads.
                item.Loaded += (_, _) => LoadRowThumbnail(image, product);
            }
        }
    }
}
