/*
 * Imports blank garment images in bulk from a local folder into the cloud print service, alongside
 * the small JSON, UI and request helpers the page uses. ImportBlankBatchAsync lets the user pick a
 * folder, scans it behind a progress dialog, preselects analyzable images and opens a review for a
 * BlankImportSession. That session is stored statically and tagged with the current Session
 * string. SaveBlankStylesInSessionAsync uploads each color's front and optional back image through
 * UploadBlankImageAsync, then posts one "blanks" record per style. Run, Api and DialogAction call
 * Check so that work stops when the account changes or the page lifetime is cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using AIVideoStudio.App;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page {
    /// <summary>
    /// Stops ImportBlankBatchAsync from running twice at once; the finally block always clears it.
    /// </summary>
    private bool _blankImportBusy;
    /// <summary>
    /// Static, so an import in progress outlives this page instance; _blankImportIdentity records
    /// the endpoint and token that the session belongs to.
    /// </summary>
    private static BlankImportSession? _blankImportSession;
    private static string? _blankImportIdentity;
    private ContentDialog? _blankImportDialog;
    private DispatcherTimer? _blankImportTimer;
    private CloudPrintCenterClient _client = null!;
    private bool _busy;
    private bool _canDevelop;
    private bool _canManage;
    private bool _canLSize;
    private bool _canPrintBrands;
    private bool _canReferenceAnalysis;
    private JsonElement _blank;
    private JsonElement _design;
    private JsonElement _style;
    private double _center;
    private string? _pendingJob;
    private JsonElement _quote;
    private bool _canDesignTrash;
    private bool _designLibraryOpen;
    private int _editVersion;
    private int _cleanVersion;
    private long _workbenchEpoch;
    private bool _invalidLayoutInput;
    private bool _compareFaces;
    private PrintPlacementEditor? _activePlacement;
    private DispatcherTimer? _responsiveTimer;
    private async Task ImportBlankBatchAsync() {
        if (_blankImportBusy || _life.IsCancellationRequested) return;
        _blankImportBusy = true;
        try {
            // A session left by a different endpoint or token is stopped if it is still running,
            // otherwise disposed, and is dropped either way before anything else happens.
            if (_blankImportSession is not null && _blankImportIdentity != Session) {
                if (_blankImportSession.Running) _blankImportSession.Stop(); else _blankImportSession.Dispose();
                _blankImportSession = null;
                _blankImportIdentity = null;
            }
            // A session that is still kept is resumed rather than restarted. A completed one is
            // disposed and the page data reloaded; any other phase reopens its review.
            if (_blankImportSession is { } existing) {
                if (existing.Phase == BlankImportPhase.Completed) {
                    existing.Dispose();
                    _blankImportSession = null;
                    _blankImportIdentity = null;
                    await Reload();
                    Render();
                    return;
                }
                await ShowBlankImportReviewAsync(existing);
                return;
            }
            _notice.Message = "正在打开导入目录选择器…";
            _notice.Severity = InfoBarSeverity.Informational;
            _notice.IsOpen = true;
            var folder = await AIVideoStudio.App.Platform.FilePickerHelpers.PickFolderAsync(App.MainWindowHandle);
            // The picker is awaited, so the account may have changed or the page closed meanwhile;
            // Check throws in that case and the catch blocks handle it.
            Check();
            if (folder is null) return;
            var plan = await ScanBlankDirectoryWithProgressAsync(folder);
            Check();
            // An empty scan becomes an error notice through the general catch below.
            if (plan.Styles.Count == 0) throw new InvalidOperationException("没有识别到可导入的图片组。");
            // Each image starts selected only if SupplierImportPolicy accepts it, and a style
            // starts selected if at least one of its images does. For example, a style whose
            // images are all rejected starts unselected.
            foreach (var style in plan.Styles) {
                foreach (var image in style.Images) {
                    image.Selected = SupplierImportPolicy.IsAnalyzable(image);
                }
                style.Selected = style.Images.Any(image => image.Selected);
            }
            var session = new BlankImportSession(plan);
            _blankImportSession = session;
            _blankImportIdentity = Session;
            await ShowBlankImportReviewAsync(session);
        } catch (OperationCanceledException) {
            if (!_life.IsCancellationRequested) {
                _notice.Message = "导入已停止，未保存新的胚衫。";
                _notice.Severity = InfoBarSeverity.Informational;
                _notice.IsOpen = true;
            }
        } catch (Exception exception) {
            _notice.Message = exception.Message;
            _notice.Severity = InfoBarSeverity.Error;
            _notice.IsOpen = true;
            Services.Logger.Write("印花胚衫批量导入失败：" + exception);
        } finally { _blankImportBusy = false; }
    }
    private async Task<SupplierImportPlan> ScanBlankDirectoryWithProgressAsync(string folder) {
        var status = new TextBlock { Text = "正在准备扫描…", TextWrapping = TextWrapping.Wrap, MinWidth = 320 };
        var detail = new TextBlock {
            Text = "先读取文件列表并按子目录区分款式，扫描完成后才会进入选择页面。",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12
        };
        var progress = new ProgressBar { IsIndeterminate = true, Minimum = 0, Maximum = 1, Height = 6 };
        var content = new StackPanel { Spacing = 10 };
        content.Children.Add(progress);
        content.Children.Add(status);
        content.Children.Add(detail);
        var dialog = new ContentDialog {
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
            Title = "批量导入胚衫 · 扫描资料",
            Content = content,
            CloseButtonText = "取消",
            SecondaryButtonText = "停止扫描",
            IsSecondaryButtonEnabled = true,
            DefaultButton = ContentDialogButton.None
        };
        // Width is the window width minus 32, clamped to 360–700. A 1000-wide root gives min(700,
        // 968) = 700, and a 300-wide root gives max(360, 268) = 360.
        dialog.Resources["ContentDialogMaxWidth"] = Math.Min(700, Math.Max(360, XamlRoot.Size.Width - 32));
        dialog.Resources["ContentDialogMaxHeight"] = Math.Max(260, XamlRoot.Size.Height - 32);
        // Linked to the page lifetime, so closing the page also cancels the scan, as do the
        // dialog's stop and close actions.
        using var shutdown = CancellationTokenSource.CreateLinkedTokenSource(_life.Token);
        // The scan waits until the dialog has opened, so the later Hide acts on a shown dialog.
        // RunContinuationsAsynchronously keeps the scan from continuing inside the Opened handler.
        var opened = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var finished = false;
        dialog.Opened += (_, _) => opened.TrySetResult();
        // Setting args.Cancel keeps the dialog open while the scan winds down; the cancelled token
        // then ends the Task.Run and lands in the catch.
        dialog.SecondaryButtonClick += (_, args) => {
            args.Cancel = true;
            shutdown.Cancel();
            status.Text = "正在停止扫描…";
            detail.Text = "已发现的文件不会写入云端。";
        };
        // Closing the dialog by any route before the scan finishes cancels it. finished is set
        // before the code's own Hide, so that Hide does not trigger a cancel.
        dialog.Closed += (_, _) => { if (!finished) shutdown.Cancel(); };
        var shown = dialog.ShowAsync().AsTask();
        try {
            await opened.Task;
            var result = await Task.Run(() => {
                // A folder with subdirectories goes to ScanLight, which the dialog text describes
                // as one style per subdirectory; a flat folder goes to ScanSingleLight.
                var hasSubdirectories = Directory.EnumerateDirectories(folder).Any();
                // Progress comes from the worker thread, so the text updates are queued onto the
                // UI dispatcher.
                Action<SupplierImportScanProgress> onProgress = scan => DispatcherQueue.TryEnqueue(() => {
                    status.Text = $"已扫描 {scan.Files} 个文件 · 发现 {scan.Styles} 款";
                    detail.Text = string.IsNullOrWhiteSpace(scan.CurrentPath) ? "" : "当前：" + Path.GetFileName(scan.CurrentPath);
                });
                return hasSubdirectories
                    ? SupplierImportPlan.ScanLight(folder, onProgress, shutdown.Token)
                    : SupplierImportPlan.ScanSingleLight(folder, onProgress, shutdown.Token);
            }, shutdown.Token);
            finished = true;
            status.Text = $"扫描完成：{result.Styles.Count} 款 · {result.Styles.Sum(style => style.Images.Count)} 张图片";
            detail.Text = "正在打开核对页面，请选择需要分析的款式和图片。";
            // Yields once so the dispatcher can run queued work before the dialog is hidden.
            await Task.Yield();
            if (!shown.IsCompleted) dialog.Hide();
            await shown;
            return result;
        } catch {
            finished = true;
            if (!shown.IsCompleted) dialog.Hide();
            try { await shown; } catch (InvalidOperationException) { }
            throw;
        }
    }
    /// <summary>
    /// Styles are handled one after another, and each is posted right after its own uploads. An
    /// exception stops the loop, but styles already posted stay saved.
    /// </summary>
    private static async Task SaveBlankStylesInSessionAsync(CloudPrintCenterClient client, IReadOnlyList<SupplierImportStyle> styles, BlankImportSession session, CancellationToken ct) {
        var plans = styles.Select(BlankImportWorkflow.ColorVariants).ToArray();
        for (var index = 0; index < styles.Count; index++) {
            var style = styles[index];
            var variants = plans[index];
            // One step per front image plus one per back. For example, three colors with one back
            // image give 1 + 1 + 2 = 4.
            var totalSteps = variants.Sum(variant => variant.Back is null ? 1 : 2);
            var completedSteps = 0;
            var variantNodes = new JsonArray();
            foreach (var variant in variants) {
                session.Update(new(style.StyleNo, index + 1, styles.Count, completedSteps, totalSteps, Path.GetFileName(variant.Front.Path), $"正在上传{variant.Color}正面图"));
                // A missing or empty "id" in the upload response means there is no file to
                // reference, so the whole import stops here.
                var front = Text(await UploadBlankImageAsync(client, variant.Front.Path, ct), "id");
                if (front.Length == 0) throw new InvalidOperationException($"款式 {style.StyleNo} 的{variant.Color}正面图上传失败，服务器未返回文件标识。");
                completedSteps++;
                // An empty Length falls back to "M" for the variant size, while "sizes" in the
                // body keeps the raw value.
                var variantNode = new JsonObject {
                    ["color"] = variant.Color,
                    ["size"] = style.Length.Length > 0 ? style.Length : "M",
                    ["front"] = new JsonObject { ["file_id"] = front }
                };
                if (variant.Back is not null) {
                    session.Update(new(style.StyleNo, index + 1, styles.Count, completedSteps, totalSteps, Path.GetFileName(variant.Back.Path), $"正在上传{variant.Color}背面图"));
                    var back = Text(await UploadBlankImageAsync(client, variant.Back.Path, ct), "id");
                    if (back.Length == 0) throw new InvalidOperationException($"款式 {style.StyleNo} 的{variant.Color}背面图上传失败，服务器未返回文件标识。");
                    completedSteps++;
                    variantNode["back"] = new JsonObject { ["file_id"] = back };
                }
                variantNodes.Add(variantNode);
            }
            var body = new JsonObject {
                ["name"] = style.Name.Length > 0 ? style.Name : style.StyleNo,
                ["code"] = style.StyleNo,
                ["fabric"] = style.Composition,
                ["sizes"] = style.Length,
                ["target_scope"] = style.TargetScope,
                ["variants"] = variantNodes
            };
            // Progress shows all steps done before the "blanks" POST, which carries every variant
            // of the style in one request.
            session.Update(new(style.StyleNo, index + 1, styles.Count, completedSteps, totalSteps, "", $"正在保存 {variants.Count} 个颜色的胚衫资料"));
            await client.SendAsync("blanks", HttpMethod.Post, body, ct);
        }
    }
    /// <summary>
    /// Returns "" both for a non-object element and for a missing key, so callers test Length
    /// rather than null.
    /// </summary>
    private static string Text(JsonElement element, string key) => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out var value) ? value.ToString() : "";
    private static NumberBox Number(string label, double value, double min = 0, double max = 10000) => new() { Header = label, Value = value, Minimum = min, Maximum = max, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact, HorizontalAlignment = HorizontalAlignment.Stretch };
    /// <summary>
    /// Parses with the invariant culture so "1.5" reads the same in every locale; anything
    /// unparsable, or null, gives the fallback.
    /// </summary>
    private static double N(JsonNode? n, double fallback = 0) => double.TryParse(n?.ToString(), System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : fallback;
    private static double NE(JsonElement e, string k, double fallback = 0) => double.TryParse(S(e, k), System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : fallback;
    private static double Num(JsonElement e) => double.TryParse(e.ToString(), System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;
    private static ComboBox Select(string label, params string[] options) { var box = new ComboBox { Header = label, HorizontalAlignment = HorizontalAlignment.Stretch }; foreach (var item in options) box.Items.Add(item); box.SelectedIndex = 0; return box; }
    /// <summary>
    /// Unlike Action, this skips Run: there is no busy lock or input blocking, and errors show the
    /// message without changing the notice Severity.
    /// </summary>
    private Button DialogAction(string text, Func<Task> work) {
        var button = new Button { Content = text, MinHeight = 38 };
        button.Click += async (_, _) => {
            try { Check(); await work(); }
            catch (Exception exception) { _notice.Message = exception.Message; _notice.IsOpen = true; }
        };
        return button;
    }
    /// <summary>
    /// Picks the main account token or the subaccount token as CloudIdentity decides; a missing
    /// token becomes "".
    /// </summary>
    private static string Token => AIVideoStudio.Core.Services.CloudIdentity.IsUsingMainAccount(Services.Settings) ? Services.Settings.CloudAccountToken ?? "" : Services.Settings.CloudSubaccountToken ?? "";
    /// <summary>
    /// The AIVIDEO_CLOUD_BASE_URL environment variable, when set, overrides the configured base
    /// URL.
    /// </summary>
    private static string Endpoint => Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl;
    /// <summary>
    /// The identity string compared by Check and by the import session. A change to either the
    /// endpoint or the token makes it differ.
    /// </summary>
    private static string Session => Endpoint + "\n" + Token;
    private static string S(JsonElement e, string k) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(k, out var v) ? v.ToString() : "";
    /// <summary>
    /// Returns default(JsonElement), whose ValueKind is Undefined, when there is no payload; S, A
    /// and Text treat that as empty.
    /// </summary>
    private static JsonElement P(JsonElement e) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty("payload", out var v) ? v : default;
    /// <summary>
    /// Any non-array value, or a missing key, gives an empty array instead of throwing.
    /// </summary>
    private static JsonElement[] A(JsonElement e, string k) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToArray() : [];
    private static TextBlock Label(string text, double size = 14) => new() { Text = text, FontSize = size, TextWrapping = TextWrapping.Wrap };
    private static TextBox Field(string header, string value = "") => new() { Header = header, Text = value, HorizontalAlignment = HorizontalAlignment.Stretch };
    private static StackPanel Stack(params UIElement[] items) { var panel = new StackPanel { Spacing = 12 }; foreach (var item in items) panel.Children.Add(item); return panel; }
    private static ScrollViewer Scroll(UIElement child) => new() { Content = child, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    /// <summary>
    /// The primary style is applied only if the application resource exists and is a Style; clicks
    /// go through Run.
    /// </summary>
    private Button Action(string text, Func<Task> action, bool primary = false) {
        var button = new Button { Content = text, MinHeight = 38 };
        if (primary && Application.Current.Resources.TryGetValue("PrimaryActionButtonStyle", out var style) && style is Style buttonStyle) button.Style = buttonStyle;
        button.Click += async (_, _) => await Run(action);
        return button;
    }
    /// <summary>
    /// _session is the identity this page loaded with. A mismatch throws before the lifetime token
    /// is checked, so an account switch reports its own message.
    /// </summary>
    private void Check() { if (Session != _session) throw new InvalidOperationException("账号已切换，请重新进入印花中心。"); _life.Token.ThrowIfCancellationRequested(); }
    /// <summary>
    /// While _busy is set, further clicks return at once. The body and footer stop taking input
    /// until the finally restores them, and Check runs on both sides of the work.
    /// </summary>
    private async Task Run(Func<Task> work) {
        if (_busy) return; _busy = true; _progress.IsActive = true; _body.IsHitTestVisible = false; _footer.IsHitTestVisible = false;
        try { Check(); await work(); Check(); }
        catch (OperationCanceledException) { }
        catch (Exception exception) { if (!_life.IsCancellationRequested) { _notice.Message = exception.Message; _notice.Severity = InfoBarSeverity.Error; _notice.IsOpen = true; Services.Logger.Write("印花中心：" + exception.Message); } }
        finally { _busy = false; _progress.IsActive = false; _body.IsHitTestVisible = true; _footer.IsHitTestVisible = true; }
    }
    /// <summary>
    /// With no explicit method, a missing body means GET and any body means POST. L-size routes are
    /// refused before any request when _canLSize is false.
    /// </summary>
    private async Task<JsonElement> Api(string route, object? body = null, HttpMethod? method = null) {
        Check();
        if ((route.StartsWith("blanks/l-size", StringComparison.Ordinal) || route == "styles/l-size") && !_canLSize)
            throw new InvalidOperationException("运行后台尚未启用L码实测标定，请更新配套后台后保存。尺寸不会按旧接口保存。");
        var result = await _client.SendAsync(route, method ?? (body is null ? HttpMethod.Get : HttpMethod.Post), body, _life.Token);
        Check(); return result;
    }
    /// <summary>
    /// Each upload uses its own GUID folder under the temp path. If that folder cannot be created,
    /// it falls back to a folder beside the application.
    /// </summary>
    private static async Task<JsonElement> UploadBlankImageAsync(CloudPrintCenterClient client, string path, CancellationToken ct) {
        var directory = Path.Combine(Path.GetTempPath(), "AVIDEO-print-center-upload", Guid.NewGuid().ToString("N"));
        try {
            try { Directory.CreateDirectory(directory); }
            catch (IOException) {
                directory = Path.Combine(AppContext.BaseDirectory, ".print-center-upload", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(directory);
            } catch (UnauthorizedAccessException) {
                directory = Path.Combine(AppContext.BaseDirectory, ".print-center-upload", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(directory);
            }
            // The compressed copy is written inside the per-upload folder, and the finally deletes
            // that folder whether or not the upload succeeds, ignoring deletion errors.
            var compact = ImageCompressor.PrepareForPrintCenter(path, Path.Combine(directory, "base"), 1080);
            return await client.UploadAsync(compact, ct);
        } finally {
            try { if (Directory.Exists(directory)) Directory.Delete(directory, true); }
            catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
