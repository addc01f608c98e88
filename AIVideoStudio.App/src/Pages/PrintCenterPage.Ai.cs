/*
 * Builds and runs the AI print workbench dialog. The user writes a description, adds up to six
 * reference images, can pay for an analysis of them, picks brands and deformation settings, gets a
 * quote and submits a generation. Every control is a local, and the handlers are closures that
 * share local state: the reference list, the busy flags, the current quote, the analysis id and a
 * closed flag set when the dialog closes. Because of that, each async handler checks closed again
 * after every await before it touches the UI. Analysis goes gate, then a quote fallback, then a
 * confirmation flyout, then analyze. Generation sends one single-job request, or one batch request
 * when two or more brands are selected, and passes the response to adoption helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Input;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using System.Security.Cryptography;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

// AI 印花生成窗口：描述 → 参考图（可分析）→ 风格变形与品牌 → 选价格 → 生成。
public sealed partial class PrintCenterPage
{
    /// <summary>
    /// Caps the reference list. The add handler stops reading files at this count, and the hint
    /// under the tiles shows it as the denominator.
    /// </summary>
    private const int MainReferenceLimit = 6; // 主参考图最多 6 张

    /// <summary>
    /// Returns only after ShowAsync completes, which means the method stays suspended for the whole
    /// time the dialog is open.
    /// </summary>
    private async Task<JsonElement> Show()
    {
        var use = default(JsonElement);
        // Order matters. In single-job replica mode, references[0] is sent as primaryImageUrl and
        // the full list as primaryImageUris.
        var references = new List<string>(); // 主参考图 data URI，按顺序；第一张用于生成
        var brands = new List<JsonElement>();
        // Brand ids are compared ordinally. The number of selected ids decides between a batch
        // request (two or more) and a single request (zero or one).
        var selectedBrands = new HashSet<string>(StringComparer.Ordinal);
        // True when either capability flag is off. In that case the mode selector, analysis button
        // and brands card are hidden, and generate skips its staleness checks.
        bool legacy = !_canPrintBrands || !_canReferenceAnalysis;
        // 收集参数
        var name = Field("印花名称", "");
        var prompt = Field("描述你想要的印花（越具体越好）", "");
        prompt.AcceptsReturn = true; prompt.TextWrapping = TextWrapping.Wrap; prompt.MinHeight = 96; prompt.MaxLength = 3000;
        prompt.PlaceholderText = "例如：复古植物插画，暖金与墨绿配色，细线描边，适合印在浅色T恤正面";
        var mode = new ComboBox { Header = "生成模式", HorizontalAlignment = HorizontalAlignment.Stretch };
        mode.Items.Add("复刻模式 · 提取参考印花"); mode.Items.Add("创新模式 · 重新设计"); mode.SelectedIndex = 0;
        var brandsPanel = new StackPanel { Spacing = 6 };
        var brandHint = Quiet("正在加载品牌…");
        var analysisBody = new StackPanel { Spacing = 4 };
        var analysisCard = SurfaceCard(analysisBody, 12);
        analysisCard.Visibility = Visibility.Collapsed;
        var analysisButton = new Button { Content = "分析参考图（¥0.20）", MinHeight = 34 };
        var deformStyle = Select("变形方式", ["贴合版式", "沿花型", "手绘做旧", "解构重组"]);
        var deformStrength = Select("变形强度", ["轻融合", "中融合", "深融合"]); deformStrength.SelectedIndex = 1;
        var theme = Field("开发主题（可选）", "");
        var direction = Field("风格方向（可选）", "");
        var craft = Field("工艺要求（可选）", "");
        var price = Label("正在获取报价…", 15); price.FontWeight = FontWeights.SemiBold;
        var status = new InfoBar { IsOpen = false, IsClosable = true, Severity = InfoBarSeverity.Informational };
        var priceRefresh = new Button { Content = "刷新报价", MinHeight = 32, FontSize = 12 };
        var generateButton = new Button { Content = "生成", MinHeight = 42 };
        if (Application.Current.Resources.TryGetValue("PrimaryActionButtonStyle", out var generateStyle)
            && generateStyle is Style generatePrimaryStyle)
        {
            generateButton.Style = generatePrimaryStyle;
        }
        generateButton.IsEnabled = false;

        // 最近 / 进行中生成记录的刷新按钮。
        var refresh = new Button { Content = "刷新", MinHeight = 30, FontSize = 12 };
        var addRef = new Button
        {
            Width = 72, Height = 72, Padding = new Thickness(0),
            Content = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Spacing = 2,
                Children = { Label("＋", 20), Quiet("添加", 10) },
            },
        };
        ToolTipService.SetToolTip(addRef, "可一次选择多张；最多 6 张，超出部分自动忽略");
        var refTiles = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var refHint = Quiet($"已选 0 / {MainReferenceLimit} 张 · {(legacy ? "第一张用于生成" : "第一张用于分析")}，可一次多选");

        // 底部生成记录，独立滚动。
        var recentList = new StackPanel { Spacing = 8 };
        var usageHint = Quiet("生成成功后点「使用」，即可放到衣服上预览。");
        recentList.Children.Add(Quiet("正在加载生成记录…"));
        var recentCard = SurfaceCard(Stack(Row((Label("生成结果", 15), 1), (refresh, -1)), usageHint,
            new ScrollViewer { Content = recentList, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 200 }), 14);

        ContentDialog? dialog = null;
        // Guards against re-entry for add, analyze, price refresh and generate, so only one of
        // these runs at a time.
        var busy = false; // 那些一次性操作占用的忙态
        // Kept apart from busy so that the records list can still refresh while a generation is
        // being submitted.
        var recentBusy = false; // 生成记录刷新占用的忙态；与上面分离，避免互相拦截
        var usingJob = false;
        var batchRunning = false; // 多作业提交中：逐个串行，按钮自锁
        var closed = false;
        var quote = default(JsonElement);
        var analysisId = "";
        // -1 means no exact analysis price is known. It is set by the gate or quote lookup and
        // reset when analysis fails.
        var analysisCent = -1;

        // Any prompt edit enables the generate button again, even after a run disabled it, and
        // recomputes the analysis and pending state.
        prompt.TextChanged += (_, _) => { generateButton.IsEnabled = true; UpdateAnalysisTokenState(); UpdatePending(); };
        addRef.Click += async (_, _) =>
        {
            // Returns at once when another operation is running or the list already holds
            // MainReferenceLimit images, so the picker never opens in those cases.
            if (busy || batchRunning || references.Count >= MainReferenceLimit) return;
            addRef.IsEnabled = false;
            var (uris, _) = await PanelFilePickers.OpenMultipleImagesAsync(XamlRoot);
            // Turns the button back on as soon as the picker returns, before the files are read;
            // finally does the same after reading, unless the dialog has closed by then.
            if (!closed) addRef.IsEnabled = true;
            byte[]? lifeline = null;
            var added = 0;
            try
            {
                foreach (var uri in uris)
                {
                    var data = await uri.ReadWithRetryAsync();
                    // Skips unreadable, empty and oversized files. The limit is 8 * 1024 * 1024 =
                    // 8,388,608 bytes, so a 9 MB photo is silently ignored.
                    if (data is null || data.Length == 0 || data.Length > 8 * 1024 * 1024) continue;
                    if (!SniffImage(data).HasValue) continue; // 非图片文件跳过
                    // Holds the bytes of the first accepted image from this pick. They become
                    // _lifeline, which innovation mode needs and sends as its fallback data URI.
                    lifeline ??= data;
                    references.Add(DataUri(data)); added++;
                    // Stops at the cap. With 4 images already listed and 5 valid files picked,
                    // only the first 2 are added and the rest are ignored.
                    if (references.Count >= MainReferenceLimit) break;
                }
                // After a late close, the images are already in the local list, but the shared
                // field and the tiles are not updated.
                if (closed) return;
                // A pick that adds nothing keeps the previous _lifeline instead of clearing it.
                _lifeline = lifeline ?? _lifeline;
                // Any new image invalidates the previous analysis, so replica generation cannot
                // send an analysisId that was made for a different image set.
                if (added > 0) analysisId = ""; // 参考集变了，上次分析失效
                RefreshRefTiles(); UpdateAnalysisTokenState(); UpdatePending();
            }
            finally
            {
                if (!closed) addRef.IsEnabled = true;
            }
        };
        analysisButton.Click += async (_, _) =>
        {
            if (busy) return;
            // The gate, quote and analyze calls all use this one request, so the price shown and
            // the analysis performed refer to the same image list.
            var req = new { productType = "primary", imageUris = references };
            // Tries the gate endpoint first. If its quote has no billed analysis amount, the quote
            // endpoint is asked instead. If that also yields none, the handler returns without
            // showing the flyout, so nothing is charged.
            var (_, gateJson) = await _client.PrintRawAsync("/v2/studio/print/gate", req);
            int estimated;
            if (gateJson.HasValue && PrintCenterPage.TryQuote(gateJson.Value, out var gateQuote)
                && PrintCenterPage.BilledAnalysisCent(gateQuote) is int billedCent)
            {
                analysisCent = billedCent;
                estimated = billedCent;
            }
            else
            {
                var (_, quoteJson) = await _client.PrintRawAsync("/v2/studio/print/quote", req);
                if (quoteJson is not { } quoteSnapshot || !PrintCenterPage.TryQuote(quoteSnapshot, out var currentQuote)
                    || PrintCenterPage.BilledAnalysisCent(currentQuote) is not int exactCent) return;
                // Fills both fields: estimated goes into the flyout text, and analysisCent is kept
                // for the token state.
                estimated = analysisCent = exactCent;
            }
            UpdateAnalysisTokenState();
            // Turns the flyout buttons into an awaitable result. TrySetResult keeps only the first
            // outcome: Continue sets true, and the false from the Closed event that Hide then
            // raises is ignored.
            var confirm = new TaskCompletionSource<bool>();
            var go = new Button { Content = "继续" };
            var cancel = new Button { Content = "取消" };
            var alert = new Flyout
            {
                Content = new StackPanel
                {
                    Spacing = 8,
                    Children = { Label("分析参考图", 14), Quiet($"将按 {FormatMoney(estimated)} 执行预扣，失败或网络异常会自动退款，并释放中央积分锁。"), go, cancel }
                }
            };
            go.Click += (_, _) => { confirm.TrySetResult(true); alert.Hide(); };
            cancel.Click += (_, _) => alert.Hide();
            alert.Closed += (_, _) => confirm.TrySetResult(false);
            alert.ShowAt(analysisButton);
            // Anything but the continue button cancels before the busy flag is set, so nothing is
            // charged.
            if (!await confirm.Task) return;
            // Sets the busy flag only after confirmation, so cancelling leaves no lock behind. The
            // old button content is saved so finally can restore it.
            busy = true; analysisButton.IsEnabled = false; var old = analysisButton.Content; analysisButton.Content = "分析中…";
            try
            {
                var (_, j) = await _client.PrintRawAsync("/v2/studio/print/analyze", req);
                if (closed) return;
                // With no response at all, the analysis price is cleared and a failure note
                // replaces the analysis card content.
                if (!j.HasValue) { analysisCent = -1; UpdateAnalysisTokenState(); analysisBody.Children.Clear(); analysisBody.Children.Add(Quiet("调分析服务失败了，先关掉工作台看看输出面板的日志。")); UpdatePending(); }
                else
                {
                    var root2 = j.Value;
                    // Falls back to an empty id when the response has no string analysisId.
                    // Replica generation sends whatever value is stored here.
                    analysisId = root2.TryGetProperty("analysisId", out var a) && a.ValueKind == JsonValueKind.String ? a.GetString()! : "";
                    if (root2.TryGetProperty("quote", out var qa) && PrintCenterPage.TryQuote(qa, out var analysisQuote))
                    {
                        // The quote returned with the analysis replaces the current one, so
                        // generate then uses its productType and valuationItemId.
                        quote = qa;
                        analysisCent = PrintCenterPage.BilledAnalysisCent(analysisQuote) ?? -1;
                    }
                    else analysisCent = -1;
                    bool ok = root2.TryGetProperty("success", out var s) && JsonBool(s);
                    analysisBody.Children.Clear();
                    analysisBody.Children.Add(Label(ok ? "参考图分析完成" : "分析未完成", 14));
                    if (ok && root2.TryGetProperty("reusable_elements", out var re) && re.ValueKind == JsonValueKind.Array)
                        analysisBody.Children.Add(Quiet("可复用元素：" + string.Join("、", re.EnumerateArray().Select(JsonStr))));
                    if (ok && root2.TryGetProperty("style_analysis", out var sa)) analysisBody.Children.Add(Quiet("风格方向：" + sa.ToString()));
                    if (!ok) analysisBody.Children.Add(Quiet(root2.TryGetProperty("message", out var m) ? m.ToString() : root2.ToString()));
                    // The bar opens only on failure, but Severity is set to Error either way.
                    // Later messages through this bar keep Error unless a handler sets another
                    // severity, as the batch path does with Warning.
                    status.IsOpen = !ok; status.Severity = InfoBarSeverity.Error;
                    if (!ok) status.Message = root2.TryGetProperty("message", out var m2) ? m2.ToString() : "分析未完成";
                    // Refreshes the quote afterwards only when the refresh button is currently
                    // enabled.
                    if (priceRefresh.IsEnabled) await RefreshQuoteAsync();
                }
            }
            finally
            {
                // Clears busy even after a close, while the controls are restored only if the
                // dialog is still open.
                busy = false; if (!closed) { analysisButton.IsEnabled = true; analysisButton.Content = old; UpdateAnalysisTokenState(); UpdatePending(); }
            }
        };
        priceRefresh.Click += async (_, _) =>
        {
            // Ignored while another operation runs or when the cloud client reports the user as
            // signed out.
            if (busy || _client.GetCloudStatus().Status == CloudAuthStatus.SignedOut) return;
            await RefreshQuoteAsync();
            if (!closed) UpdatePending();
        };
        generateButton.Click += async (_, _) =>
        {
            // usingJob and batchRunning block this button as well as busy, so a second submission
            // cannot start while one is being adopted.
            if (busy || usingJob || batchRunning || closed) return;
            // Reads the balance from the credits text field. Text that is not an integer, or a
            // negative number, stops submission before any request is made.
            if (_client.GetCloudStatus().Status == CloudAuthStatus.SignedOut || !int.TryParse(credits.Text, out var cred) || cred < 0)
            {
                status.Message = "登录状态不同步，或输入的积分余额无效";
                status.IsOpen = true;
                return;
            }
            // The 5-credit minimum is checked only when the brands capability is off.
            if (!_canPrintBrands && cred < 5)
            {
                status.Message = "积分不足";
                status.IsOpen = true;
                return;
            }
            if (prompt.Text.Length == 0)
            {
                status.Message = "这个模型没有开启：必须先写清印花描述才能生成";
                status.IsOpen = true;
                return;
            }
            // Mode index 0 is replica mode, which needs at least one reference. This check is also
            // why references[0] is safe to read further down.
            if (mode.SelectedIndex == 0 && references.Count == 0)
            {
                status.Message = "「复刻模式」需要至少一张参考图，请先添加参考图或切换到「创新模式」";
                status.IsOpen = true;
                return;
            }
            // Stale analysis or brand state blocks submission only in non-legacy mode. The message
            // prefers the reference mismatch when both are stale.
            if (!legacy && (refStale || brandStale))
            {
                status.Message = refStale ? "参考图集与分析结果已不一致，请重新分析" : "参考图或变形参数已变化，请重新选择品牌";
                status.IsOpen = true;
                return;
            }
            // The single-job request reads productType and valuationItemId from the quote, so it
            // must already be a loaded JSON object.
            if (quote.ValueKind != JsonValueKind.Object)
            {
                status.Message = "请等报价加载出来再试";
                status.IsOpen = true;
                return;
            }
            // Clears the ids and fallback URI left by the previous run before the new result is
            // adopted.
            _lastBillableItemId = "";
            _lastFallbackItemId = "";
            _lastFallbackDataUri = "";
            status.IsOpen = false;
            // Locks the workbench for the whole submission. finally decides whether it stays
            // locked.
            busy = true; generateButton.IsEnabled = false; SetWorkbenchLocked(true);
            // Shows a pending placeholder card right away, and clears timings, while the request
            // is in flight.
            ShowCards("主图", "キービジュアル", new { brandId = "", imageUrl = "", serviceTier = "", model = "", source = "pending", success = false, operations = new List<object>(), error = new { message = "订单提交中" }, creditCharge = (object?)null, createdAt = (object?)null, updatedAt = (object?)null }); UpdateTimings(default(JsonElement));
            try
            {
                // Mode index 0 maps to source 1 (replica); any other mode maps to source 2
                // (innovation).
                var source = mode.SelectedIndex == 0 ? 1 : 2;
                // These rechecks throw inside the try, so their messages reach the status bar
                // through the catch below while finally still unlocks.
                if (!legacy && source == 1 && refStale) throw new InvalidOperationException("参考图集与分析结果已不一致，请重新分析");
                // Brand staleness is tolerated only for replica mode with no brand selected.
                if (!legacy && brandStale && !(source == 1 && selectedBrands.Count == 0)) throw new InvalidOperationException("参考图或变形参数已变化，请重新选择品牌");
                // Innovation mode needs the stored first image, because it is sent as the fallback
                // data URI.
                if (source == 2 && _lifeline is null) throw new InvalidOperationException("请先添加参考图");
                int[] jobIndices;
                object request;
                // Two or more selected brands produce one batch request; zero or one produce a
                // single-job request.
                if (selectedBrands.Count >= 2)
                {
                    // Keeps the order of the brands list, not the click order. jobIndices maps
                    // each batch result position back to its entry in brands, so failures can be
                    // named.
                    var selected = brands.Where(b => b.TryGetProperty("brandId", out var id) && selectedBrands.Contains(id.ToString())).ToList();
                    jobIndices = selected.Select(b => brands.IndexOf(b)).ToArray();
                    // Holds the fields shared by every brand job. Each job differs only in the
                    // brandId listed below.
                    object template = new
                    {
                        name = name.Text, prompt = prompt.Text, source,
                        primaryImageUris = source == 1 ? references : [], analysisId = source == 1 ? analysisId : null,
                        deform = new { style = deformStyle.SelectedItem?.ToString() ?? "贴合版式", strength = deformStrength.SelectedItem?.ToString() ?? "中融合" },
                        effect = new { theme = theme.Text, direction = direction.Text, craft = craft.Text }
                    };
                    // 18 random bytes encode to exactly 24 Base64 characters with no padding.
                    // Swapping + and / makes the key URL-safe, and TrimEnd has nothing to remove
                    // at this length.
                    var crypto = new RNGCryptoServiceProvider();
                    var rawKey = new byte[18];
                    crypto.GetBytes(rawKey);
                    var batchKey = Convert.ToBase64String(rawKey)
                        .Replace('+', '-').Replace('/', '_').TrimEnd('=');
                    request = new
                    {
                        batch = true, batchRequestKey = batchKey, template,
                        brands = selected.Select(b => new { brandId = b.GetProperty("brandId").GetString() }).ToArray(),
                        rawBodyLimitBytes = 8 * 1024 * 1024,
                        keepAlive = true
                    };
                }
                else
                {
                    // When nothing is selected, FirstOrDefault yields an undefined JsonElement.
                    // jobIndices then becomes [-1] and brandId is sent as null.
                    var selected = brands.Where(b => b.TryGetProperty("brandId", out var id) && selectedBrands.Contains(id.ToString())).FirstOrDefault();
                    jobIndices = [selected.ValueKind == JsonValueKind.Object ? brands.IndexOf(selected) : -1];
                    request = new
                    {
                        name = name.Text, prompt = prompt.Text, source,
                        primaryImageUrl = source == 1 ? references[0] : null,
                        primaryImageUris = source == 1 ? references : [],
                        analysisId = source == 1 ? analysisId : null,
                        brandId = selected.ValueKind == JsonValueKind.Object && selected.TryGetProperty("brandId", out var brandIdValue) ? brandIdValue.GetString() : null,
                        deform = new { style = deformStyle.SelectedItem?.ToString() ?? "贴合版式", strength = deformStrength.SelectedItem?.ToString() ?? "中融合" },
                        effect = new { theme = theme.Text, direction = direction.Text, craft = craft.Text },
                        dynamicQuote = new { productType = quote.GetProperty("productType").GetString(), valuationItemId = quote.GetProperty("valuationItemId").GetString() },
                        sceneImageSource = source == 2 ? "fallback_data_uri" : null,
                        fallbackImageUri = source == 2 ? _lifeline is null ? null : DataUri(_lifeline) : null
                    };
                }
                // Both paths post to the same endpoint; the request shape tells the server whether
                // it is a batch.
                var (_, j) = await _client.PrintRawAsync("/v2/studio/print/generate", request);
                if (closed) return;
                // Re-parses the response into a document this handler owns. using disposes it when
                // the handler ends, so job must not be kept beyond this block.
                using var jobDocument = j is { } jobSnapshot ? JsonDocument.Parse(jobSnapshot.GetRawText()) : null;
                var job = jobDocument?.RootElement ?? default;
                // A batch property in the response selects the per-brand result handling below.
                if (j.HasValue && job.TryGetProperty("batch", out _))
                {
                    var results = job.GetProperty("results").EnumerateArray().ToArray();
                    var succeeded = new List<string>();
                    var failed = new List<string>();
                    var confirmed = new List<bool>();
                    // A result counts as submitted only when it carries a non-blank job id.
                    // Everything else is reported with its brand name.
                    foreach (var result in results)
                    {
                        if (result.TryGetProperty("job", out var submittedJob)
                            && submittedJob.TryGetProperty("id", out var submittedJobId)
                            && !string.IsNullOrWhiteSpace(submittedJobId.GetString()))
                        {
                            succeeded.Add(submittedJobId.GetString()!);
                            confirmed.Add(true);
                        }
                        else
                        {
                            var index = Array.IndexOf(results, result);
                            // Looks up the brand through jobIndices. Without a matching brand, the
                            // base-image label is used instead.
                            var brand = index >= 0 && index < jobIndices.Length && jobIndices[index] >= 0 ? brands[jobIndices[index]] : default;
                            var brandName = brand.ValueKind == JsonValueKind.Object && brand.TryGetProperty("name", out var brandNameValue)
                                ? brandNameValue.GetString() ?? "未命名品牌" : "底图";
                            failed.Add(brandName + "：" + (result.TryGetProperty("errorText", out var errorText) && errorText.ValueKind == JsonValueKind.String
                                ? errorText.GetString() ?? "提交失败" : "网络异常，未确认是否提交"));
                            // The confirmed flag is false only when transportError is true,
                            // meaning it is unknown whether the server accepted that job.
                            confirmed.Add(!result.TryGetProperty("transportError", out var transportError)
                                || transportError.ValueKind != JsonValueKind.True);
                        }
                    }
                    // Set before adoption; the generate guard checks it on later clicks.
                    usingJob = true;
                    await AdoptBatchJobsAsync(succeeded, confirmed, failed, job.GetProperty("creditChargedTotal").GetInt32());
                    if (failed.Count > 0)
                    {
                        // Shows at most two failures and adds an ellipsis when there are more.
                        // With 3 failures, two are listed followed by "…".
                        status.Message = "多作业提交出错：" + string.Join("；", failed.Take(2)) + (failed.Count > 2 ? "…" : "");
                        status.Severity = InfoBarSeverity.Warning;
                        status.IsOpen = true;
                    }
                    // Reloads the balance after a batch, whose charge total was just passed to
                    // adoption.
                    await RefreshCreditsAsync();
                }
                else
                {
                    // The single-job path adopts a response when there is one; otherwise it shows
                    // a failure card in place of the pending one.
                    if (j.HasValue) await AdoptGenerationResultAsync(j.Value);
                    else { ShowCards("主图", "キービジュアル", new { brandId = "", imageUrl = "", serviceTier = "", model = "", source = "pending", success = false, operations = new List<object>(), error = new { message = "调生图服务失败了，先关掉工作台看看输出面板的日志。" }, creditCharge = (object?)null, createdAt = (object?)null, updatedAt = (object?)null }); UpdateTimings(default(JsonElement)); }
                }
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is caught here, which covers the rechecks thrown
                // above.
                if (!closed)
                {
                    status.Message = ex.Message;
                    status.IsOpen = true;
                }
            }
            finally
            {
                // Cleared before the close check so a closed dialog does not leave the flag set.
                busy = false;
                if (!closed)
                {
                    // Recomputes the brand and generate availability from the backend flags. The
                    // workbench stays locked while a restored in-flight item exists.
                    if (!_brandsEnabled) { brandsPanel.IsEnabled = false; brandHint.Text = "后台暂未开启品牌变形"; }
                    generateButton.IsEnabled = _brandsEnabled && _referenceAnalysisEnabled && RestoredInFlightItem.Length == 0 && _printEnabled;
                    SetWorkbenchLocked(RestoredInFlightItem.Length > 0);
                }
            }
        };
        refresh.Click += async (_, _) =>
        {
            // Has its own guard, so a second refresh click is dropped while one is still loading.
            if (recentBusy) return;
            recentBusy = true;
            try
            {
                // Decides the "in progress" label. It matches pending, pending_, queued, queuing
                // and submitted.
                const string martPendingPattern = @"^(pending_?|queued|queuing|submitted)$";
                // Used only for muted items. Plain pending does not match this pattern, but
                // pending_generation does.
                const string pingPendingPattern = @"^(pending_generation|queued|queuing|submitted)$";
                // Asks only for pending harajuku_print jobs, up to _recentLoadLimit of them.
                var (_, jobs) = await _client.PrintRawAsync($"/v2/studio/print/jobs?printType=harajuku_print&status=pending&limit={_recentLoadLimit}");
                if (closed) return;
                recentList.Children.Clear();
                var loadedVisible = false;
                if (jobs.HasValue && jobs.Value.TryGetProperty("jobs", out var arr) && arr.ValueKind == JsonValueKind.Array)
                {
                    // Shows only jobs whose item_id is among the restored in-flight items and not
                    // among the restored items without references.
                    var visible = arr.EnumerateArray()
                        .Where(j => j.TryGetProperty("item_id", out var id) && RestoredInFlightItem.Contains(id.GetString() ?? "", StringComparer.Ordinal) && !_restoredItemsWithoutRefs.Contains(id.GetString() ?? "", StringComparer.Ordinal)).ToList();
                    // Records whether any job passed the filter, even if every one of them is then
                    // skipped as muted.
                    loadedVisible = visible.Count > 0;
                    foreach (var j in visible)
                    {
                        // Keeps the first 16 characters of created_at, which is the date and
                        // minutes of an ISO timestamp, and replaces T with a space.
                        var stamp = j.TryGetProperty("created_at", out var c) ? c.GetString()?[..Math.Min((c.GetString() ?? "").Length, 16)].Replace("T", " ") : "";
                        var jobStatus = j.TryGetProperty("status", out var p) ? JsonStr(p) : "";
                        // A muted pending item has its fallback locked and gets no row.
                        if (Regex.IsMatch(jobStatus, pingPendingPattern)
                            && j.TryGetProperty("item_id", out var mutedId)
                            && _mutedItemRefs.Contains(mutedId.GetString() ?? ""))
                        {
                            LockFallback(mutedId.GetString() ?? "", true);
                            continue;
                        }
                        // The row Tag holds the item_id so the row can be matched to its job
                        // later.
                        recentList.Children.Add(new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 8,
                            Tag = j.TryGetProperty("item_id", out var oid) ? oid.GetString() : null,
                            Children =
                        {
                            Quiet(stamp ?? ""),
                            Quiet(Regex.IsMatch(jobStatus, martPendingPattern) ? "进行中" : jobStatus == "completed" ? "可能已出结果 · 可试用，平台结算不受影响" : "未知状态"),
                            Quiet(j.TryGetProperty("server_retry_hair_loss", out var chip) && chip.ValueKind == JsonValueKind.Number ? "· " + chip.GetInt32() + " 次重试（价格不变）" : j.TryGetProperty("queue_position", out var q) && q.ValueKind == JsonValueKind.Number ? "· 排队第 " + q.GetInt32() + " 位" : "")
                        }
                        });
                    }
                }
                // When rows were filtered out only as muted, the list says restored jobs are
                // showing instead of saying there are none.
                if (recentList.Children.Count == 0)
                {
                    recentList.Children.Add(Quiet(loadedVisible ? "正在显示已恢复的进行中作业…" : "没有进行中记录。"));
                }
            }
            catch when (!closed) { }
            finally { if (!closed) recentBusy = false; }
        };

        var leftStack = new StackPanel { Spacing = 12 };
        leftStack.Children.Add(Label("① 印花描述", 16));
        leftStack.Children.Add(name);
        leftStack.Children.Add(prompt);
        leftStack.Children.Add(Quiet("建议写清：主体、风格、配色、用途；复刻模式下系统会以参考图为准。"));
        leftStack.Children.Add(Label(legacy ? "② 参考图" : "② 参考图与模式", 16));
        // Legacy backends hide the mode selector and analysis button. Mode stays at index 0, so
        // replica mode still applies.
        if (legacy)
        {
            mode.Visibility = Visibility.Collapsed;
            analysisButton.Visibility = Visibility.Collapsed;
        }
        leftStack.Children.Add(mode);
        leftStack.Children.Add(refTiles);
        leftStack.Children.Add(refHint);
        leftStack.Children.Add(analysisCard);
        var paramsGrid = new Grid { ColumnSpacing = 10, RowSpacing = 10 };
        // Three equal star columns put theme, direction and craft side by side.
        for (var i = 0; i < 3; i++) paramsGrid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        paramsGrid.Children.Add(theme);
        paramsGrid.Children.Add(direction); Grid.SetColumn(direction, 1);
        paramsGrid.Children.Add(craft); Grid.SetColumn(craft, 2);
        leftStack.Children.Add(new Expander { Header = "风格与工艺（可选）", IsExpanded = false, Content = paramsGrid });
        var deformGrid = new Grid { ColumnSpacing = 10 };
        deformGrid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        deformGrid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        deformGrid.Children.Add(deformStyle);
        deformGrid.Children.Add(deformStrength); Grid.SetColumn(deformStrength, 1);
        var brandsCard = SurfaceCard(new StackPanel
        {
            Spacing = 8,
            Children = { Label("③ 品牌与变形", 15), brandsPanel, brandHint, deformGrid }
        }, 14);
        // Legacy mode hides brands and deformation completely, matching the single-image note in
        // the price card.
        if (legacy) brandsCard.Visibility = Visibility.Collapsed;

        var closeHeader = new Button { Content = "关闭", MinHeight = 30, MinWidth = 64, FontSize = 12, HorizontalAlignment = HorizontalAlignment.Right };
        // Hide is wrapped so that an InvalidOperationException from Hide does not escape the click
        // handler.
        closeHeader.Click += (_, _) => { try { dialog?.Hide(); } catch(System.InvalidOperationException){} };
        var priceCard = new StackPanel { Spacing = 10 };
        priceCard.Children.Add(Row((Label("本次生成", 15), 1), (closeHeader, -1)));
        priceCard.Children.Add(price);
        priceCard.Children.Add(priceRefresh);
        priceCard.Children.Add(generateButton);
        priceCard.Children.Add(legacy ? (UIElement)Quiet("兼容旧后台：本次只生成单图，不含品牌融合。") : Quiet("分析费单独收取；每个品牌 1 次生成、1 次计费。"));
        priceCard.Children.Add(status);
        var priceSurface = SurfaceCard(priceCard, 14);
        var resultSurface = Scroll(new StackPanel { Spacing = 12, Children = { recentCard, brandsCard } });
        resultSurface.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
        // The star row scrolls records and brands, while the Auto row keeps the price card pinned
        // at the bottom.
        var resultPage = new Grid { RowSpacing = 8 };
        resultPage.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });
        resultPage.RowDefinitions.Add(new() { Height = GridLength.Auto });
        resultPage.Children.Add(resultSurface);
        resultPage.Children.Add(priceSurface);
        Grid.SetRow(priceSurface, 1);

        var leftSurface = Scroll(leftStack);
        leftSurface.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
        var leftPage = new Grid { RowSpacing = 8 };
        leftPage.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });
        leftPage.RowDefinitions.Add(new() { Height = GridLength.Auto });
        leftPage.Children.Add(leftSurface);
        // Pins the analysis button below the scrolling description column so it stays visible.
        var analysisSurface = SurfaceCard(analysisButton, 10);
        if (legacy) analysisSurface.Visibility = Visibility.Collapsed;
        leftPage.Children.Add(analysisSurface);
        Grid.SetRow(analysisSurface, 1);

        var pivot = new Pivot();
        pivot.Items.Add(new PivotItem { Header = "描述 / 参考图", Content = leftPage });
        pivot.Items.Add(new PivotItem { Header = "品牌 / 生成", Content = resultPage });
        var content = new Grid { };
        content.Children.Add(pivot);
        // Sets the initial pending state before the dialog is created.
        UpdatePending();
        dialog = new ContentDialog { Title = "AI 印花工作台", Content = content, XamlRoot = XamlRoot, RequestedTheme = ElementTheme.Dark, CloseButtonText = "关闭" };
        _ = RestoreGuardAsync();
        // Cancels the pending watcher on every close. The cleanup runs once, because closed is set
        // before it starts and checked first.
        dialog.Closed += (_, _) =>
        {
            _pendingWatcher?.Cancel();
            _pendingWatcher = null;
            if (closed) return;
            closed = true;
            _ = CleanupSnapshotsAsync();
            _ = JobHasRenderableOutput();
        };
        // Loads the history snapshots each time the dialog opens; neither load is awaited.
        dialog.Opened += (_, _) => _ = RefreshHistorySnapshotsAsync();
        _ = RefreshAsync();
        CaptureProbeDialog(dialog, "ai");
        // Waits here until the dialog is dismissed; the handlers above keep running during this
        // await.
        await dialog.ShowAsync();
        return use;
    }

}
