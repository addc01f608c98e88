/*
 * Manages the product list of a detail-production page: it fills the template pickers from
 * built-in, local and cloud templates, rescans product folders, saves and restores the task list
 * per account scope, and prepares quotes in the background. A shared _busy flag blocks edits while
 * a rescan or restore runs. _suppressTemplateChange keeps picker events raised by code from being
 * handled as user choices. Quote runs are tagged by _quoteVersion and a replaceable
 * CancellationTokenSource, so starting or cancelling a run makes results from older runs be
 * ignored. Most edits end with SaveSession and UpdateActions, and a change to a detail template
 * also requests fresh quotes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using AIVideoStudio.Core.Services;
using CoreTask = System.Threading.Tasks.Task;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

/// <summary>Restartable product-detail programme: scan, prepare quotes, then generate.</summary>
public sealed partial class DetailProductionPage : Page
{
    /// <summary>
    /// Replaces _privateTemplates with the list for the current _accountScope and signed-in email.
    /// On the listed exception types it falls back to an empty list and logs the type and message.
    /// </summary>
    private void LoadPrivateTemplates()
    {
        // Fail open: an unreadable or malformed local template pack cannot take the core official templates offline.
        try
        {
            var email = CloudIdentity.SignedInEmail(Services.Settings);
            _privateTemplates = PrivateDetailTemplateStore.List(_accountScope, email);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException or ArgumentException or NotSupportedException)
        { _privateTemplates = []; Services.Logger.Write("私有详情模板加载失败：" + ex.GetType().Name + " " + ex.Message); }
    }

    /// <summary>
    /// The account scope is captured before the await. If the account changes while the sync runs,
    /// the result is not applied to this page. Cancellation from _lifetime is swallowed, and any
    /// other failure is only logged.
    /// </summary>
    private async CoreTask SyncCloudTemplatesAsync()
    {
        // Local templates are immediately usable; cloud templates are optional overlays.
        if (!CloudIdentity.IsSignedIn(Services.Settings)) return;
        var email = CloudIdentity.SignedInEmail(Services.Settings);
        if (string.IsNullOrWhiteSpace(email)) return;
        var scope = _accountScope;
        try
        {
            var changed = await CloudDetailTemplatePackSync.SyncAsync(
                Services.HttpClient, Services.CloneCurrentSettings(), scope, email, Services.Logger.Write, _lifetime.Token);
            // For example, changed = 3 with an unchanged scope reloads the templates, refills
            // every picker and reports 3. A changed = 0 or a changed scope does nothing.
            if (changed <= 0 || !string.Equals(CurrentAccountScope(), scope, StringComparison.Ordinal)) return;
            LoadPrivateTemplates();
            RefreshTemplatePickers();
            PageStatus.Text = $"已同步 {changed} 个云端详情模板。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Services.Logger.Write("云端详情模板同步失败：" + ex); }
    }

    /// <summary>
    /// Rebuilds the items in a fixed order: YEP first, then the Hu built-in, then each private
    /// template, then blank. The previous selection is restored by an ordinal tag match.
    /// </summary>
    private void FillTemplatePicker(ComboBox picker, string selectedTag)
    {
        picker.Items.Clear();
        picker.Items.Add(new ComboBoxItem { Content = "YEP 详情模板", Tag = "yep-original-v1" });
        var hu = DetailProductionTemplateCatalog.Hu;
        // The built-in Hu entry is left out when a private template came from the "hu-original-v1"
        // cloud pack, so that template is not listed twice.
        if (!_privateTemplates.Any(template => string.Equals(template.CloudPackId, "hu-original-v1", StringComparison.Ordinal)) &&
            IsTemplateVisible(hu))
            picker.Items.Add(new ComboBoxItem { Content = hu.Name, Tag = hu.Id });
        foreach (var template in _privateTemplates)
            picker.Items.Add(new ComboBoxItem
            {
                Content = (template.CloudPackId.Length == 0 ? "我的模板 · " : "云端模板 · ") + template.Name,
                Tag = template.Id
            });
        // The blank template is always available.
        picker.Items.Add(new ComboBoxItem { Content = "空白详情（纯白）", Tag = "blank-detail-v1" });
        var selected = picker.Items.OfType<ComboBoxItem>().FirstOrDefault(item => string.Equals(item.Tag as string, selectedTag, StringComparison.Ordinal));
        // A null or unknown tag, such as a deleted private template, selects item 0, the YEP
        // entry. Assigning SelectedItem raises SelectionChanged, so a row picker's handler treats
        // it like a user choice unless _suppressTemplateChange or _busy is set.
        picker.SelectedItem = selected ?? picker.Items[0];
    }

    /// <summary>
    /// Keeps the batch picker's current tag. On the first fill the tag is null, so YEP is selected.
    /// </summary>
    private void RefreshBatchTemplatePicker() =>
        FillTemplatePicker(BatchTemplatePicker, (BatchTemplatePicker.SelectedItem as ComboBoxItem)?.Tag as string);

    /// <summary>
    /// Each row picker is restored from the row's stored TemplateId, not from what the picker
    /// currently shows.
    /// </summary>
    private void RefreshTemplatePickers()
    {
        RefreshBatchTemplatePicker();
        foreach (var state in _products)
            if (state.TemplatePicker is not null)
                FillTemplatePicker(state.TemplatePicker, state.TemplateId);
    }

    /// <summary>
    /// The picker starts on YEP because it is filled with no selected tag; callers such as the
    /// restore set the real selection afterwards.
    /// </summary>
    private ComboBox CreateTemplatePicker(ProductState state)
    {
        var picker = new ComboBox { MinWidth = 205, VerticalAlignment = VerticalAlignment.Center };
        FillTemplatePicker(picker, null);
        picker.SelectionChanged += (_, _) =>
        {
            // Ignores selections made during the bulk apply, while busy (restore sets selections
            // in code), and on rows already removed.
            if (_suppressTemplateChange || _busy || !_products.Contains(state)) return;
            var selectedTag = (picker.SelectedItem as ComboBoxItem)?.Tag as string;
            // A null tag appears while items are being cleared during a refill. An unchanged id
            // means a refill only reselected the row's template.
            if (selectedTag is null || selectedTag == state.TemplateId) return;
            state.TemplateId = selectedTag;
            // A prepared quote is kept only when it was made for the template just chosen.
            if (state.Preparation is not null && !string.Equals(state.Preparation.Quote.TemplateId, selectedTag, StringComparison.Ordinal))
                state.ClearPreparation("模板已更改，正在重新获取分析报价…");
            state.RefreshCard();
            SaveSession();
            UpdateActions();
            // Quotes are requested only for ids that IsDetailTemplateId accepts, and only when the
            // row has no preparation.
            if (IsDetailTemplateId(selectedTag) && state.Preparation is null)
                RefreshQuotesForUnpreparedProducts("模板已更改，正在获取分析报价…");
        };
        return picker;
    }

    /// <summary>
    /// Rereads the row's input and facts. Facts come from FactsPath, falling back to
    /// LegacyFactsPath when that read gives null.
    /// </summary>
    private async CoreTask RescanProductAsync(ProductState state)
    {
        if (_busy) return;
        var previousFingerprint = state.Input?.Fingerprint;
        try
        {
            _busy = true; UpdateActions();
            state.PhaseOverride = null;
            state.Status.Text = "正在重新扫描源文件…";
            // Cancels the running quote run first so it cannot store results built from the old
            // input. The version bump makes any late results be discarded.
            CancelQuotePreparation();
            state.Input = await ReadProductInputAsync(state, _lifetime.Token);
            state.Facts = await DetailProductionFactsStore.ReadAsync(state.FactsPath, state.Input, _lifetime.Token)
                ?? await DetailProductionFactsStore.ReadAsync(state.LegacyFactsPath, state.Input, _lifetime.Token);
            state.Facts = WithFolderNameFallback(state.Facts, state.Input);
            // FactsInputFingerprint records which input the facts belong to, and is null when
            // there are no facts.
            state.FactsInputFingerprint = state.Facts is null ? null : state.Input.Fingerprint;
            state.ScanError = null; state.QuoteError = null;
            // A changed source set invalidates the prepared product.
            if (!string.Equals(previousFingerprint, state.Input.Fingerprint, StringComparison.Ordinal))
                state.ClearPreparation("源资料已变化，正在重新获取分析报价…");
            state.RefreshCard();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // On failure the row loses its preparation and facts and keeps the message in
            // ScanError.
            state.ClearPreparation("重新扫描失败，请修复资料后重试。");
            state.Facts = null; state.FactsInputFingerprint = null;
            state.ScanError = ex.Message; state.Status.Text = "重新扫描失败：" + ex.Message;
        }
        finally
        {
            _busy = false;
            // Runs after success, failure or cancellation. It re-quotes every unprepared row, not
            // just this one, and skips rows whose QuoteError is still set.
            RefreshQuotesForUnpreparedProducts("重新扫描完成，正在获取分析报价…");
        }
    }

    /// <summary>
    /// Saves the checkbox state. It is ignored while busy, because restore sets IsChecked in code.
    /// </summary>
    private void OnProductSelectionChanged(ProductState state)
    {
        if (_busy || !_products.Contains(state)) return;
        SaveSession();
        UpdateActions();
    }

    private void OnBatchTemplateChanged(object sender, SelectionChangedEventArgs args)
    {
        // The batch choice is neither saved nor applied here; OnApplyTemplate applies it to rows.
        if (!_busy) UpdateActions();
    }

    /// <summary>
    /// Rows whose picker lacks the chosen tag, or that have no picker, keep their template. The
    /// suppression flag stops each row's SelectionChanged handler from saving and re-quoting; the
    /// try/finally resets it even if a row throws. This method then does those steps once.
    /// </summary>
    private void OnApplyTemplate(object sender, RoutedEventArgs args)
    {
        if (_busy) return;
        var templateId = (BatchTemplatePicker.SelectedItem as ComboBoxItem)?.Tag as string;
        if (templateId is null) return;
        var selected = _products.Where(product => product.Selected.IsChecked == true).ToArray();
        if (selected.Length == 0) return;
        _suppressTemplateChange = true;
        try
        {
            foreach (var product in selected)
            {
                var comboEntry = product.TemplatePicker?.Items.OfType<ComboBoxItem>()
                    .FirstOrDefault(item => string.Equals(item.Tag as string, templateId, StringComparison.Ordinal));
                if (comboEntry is not null)
                {
                    if (product.Preparation is not null && !string.Equals(product.Preparation.Quote.TemplateId, templateId, StringComparison.Ordinal))
                        product.ClearPreparation("模板已更改，正在重新获取分析报价…");
                    product.TemplateId = templateId; product.TemplatePicker!.SelectedItem = comboEntry;
                }
            }
        }
        finally { _suppressTemplateChange = false; }
        // Every checked row's card is refreshed, including rows that kept their template.
        foreach (var product in selected) product.RefreshCard();
        SaveSession(); UpdateActions();
        if (IsDetailTemplateId(templateId))
            RefreshQuotesForUnpreparedProducts("已将模板应用到选中行，正在获取分析报价…");
    }

    private void RemoveProduct(ProductState state)
    {
        if (_busy) return;
        // A quote run still in progress is left running. Results for this row are then dropped by
        // the _products.Contains checks in PrepareQuotesAsync.
        _products.Remove(state);
        SaveSession();
        UpdateActions();
    }

    private void OnClear(object sender, RoutedEventArgs args)
    {
        if (_busy) return;
        // Cancelling before the rows are removed stops a running quote run from writing to them.
        CancelQuotePreparation();
        _products.Clear();
        // Clearing only empties the task list; scan caches, product facts and billing records are kept.
        DetailProductionSessionStore.Delete(SessionPath);
        // Setting _sessionRestored stops RestoreSessionAsync from reloading the list after the
        // session file was deleted.
        _sessionRestored = true;
        // Rereads the account scope so later saves and template loads use the signed-in account.
        _accountScope = CurrentAccountScope();
        LoadPrivateTemplates();
        LoadMediaSettings();
        RefreshBatchTemplatePicker();   // Refresh the private-template selector immediately.
        SyncBrandSettingsFromCloudAsync();
        AccountHint.Text = "分析会把图片压缩副本和文档文本发送给模型；成品在本机生成。";
        PageStatus.Text = "已清空页面列表；本地扫描缓存、商品事实和计费记录仍保留。";
        UpdateActions();
        RefreshPendingButton();
    }

    /// <summary>
    /// Stores the account scope plus each row's folder, template id and checked state. I/O, access
    /// and JSON failures are only logged.
    /// </summary>
    private void SaveSession()
    {
        // Skipped during restore, so a half-rebuilt list does not overwrite the stored one;
        // restore saves once at the end.
        if (_restoringSession) return;
        try
        {
            DetailProductionSessionStore.Save(SessionPath, new DetailProductionSession(
                _accountScope, _products.Select(p => new DetailProductionSessionProduct(p.Folder, p.TemplateId, p.Selected.IsChecked == true)).ToArray()));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        { Services.Logger.Write("详情制作会话保存失败：" + ex.GetType().Name + " " + ex.Message); }
    }

    private async CoreTask RestoreSessionAsync()
    {
        // Restore once. A missing/corrupt session is simply an empty page.
        if (_sessionRestored || _busy || _products.Count > 0) return;
        // Marked before loading, so a missing file, a mismatched account or a failure is not
        // retried on later calls.
        _sessionRestored = true;
        var session = DetailProductionSessionStore.Load(SessionPath);
        if (session is null || session.Products.Count == 0) return;
        // Another account on the same desktop gets its own empty task list.
        if (!string.Equals(session.AccountScope, _accountScope, StringComparison.Ordinal) ||
            !CanUseCurrentAccount()) return;

        _busy = true; _restoringSession = true; UpdateActions();
        var added = 0; var missing = 0;
        try
        {
            foreach (var item in session.Products)
            {
                // Returning here still runs the finally block, which resets the flags and saves
                // the rows restored so far.
                if (_lifetime.IsCancellationRequested) return;
                if (!Directory.Exists(item.Folder)) { missing++; continue; }
                // Folders already in the list, compared without case, are skipped and counted as
                // neither added nor missing.
                if (_products.Any(product => string.Equals(product.Folder, item.Folder, StringComparison.OrdinalIgnoreCase))) continue;
                PageStatus.Text = "正在恢复 " + new DirectoryInfo(item.Folder).Name + "…";
                ProductState state;
                // Cancellation stops the whole restore. Other scan failures still add a row
                // through CreateFailedProduct, so the folder stays in the list.
                try { state = await ScanProductAsync(item.Folder, _lifetime.Token); }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex) { state = CreateFailedProduct(item.Folder, ex.Message); }
                state.TemplateId = item.TemplateId;
                if (state.TemplatePicker is not null)
                {
                    var entry = state.TemplatePicker.Items.OfType<ComboBoxItem>()
                        .FirstOrDefault(candidate => string.Equals(candidate.Tag as string, item.TemplateId, StringComparison.Ordinal));
                    // A template that is no longer available falls back to the YEP template.
                    if (entry is null && !string.Equals(item.TemplateId, "blank-detail-v1", StringComparison.Ordinal))
                    {
                        state.TemplateId = "yep-original-v1";
                        entry = state.TemplatePicker.Items.OfType<ComboBoxItem>()
                            .FirstOrDefault(candidate => string.Equals(candidate.Tag as string, "yep-original-v1", StringComparison.Ordinal));
                    }
                    // The picker's SelectionChanged handler ignores this because _busy is true.
                    state.TemplatePicker.SelectedItem = entry;
                }
                state.Selected.IsChecked = item.Selected;
                state.RefreshCard();
                _products.Add(state);
                added++;
            }
            // For example, three saved folders with one gone and two scanned report two restored
            // and one missing.
            PageStatus.Text = added == 0
                ? "上次的商品文件夹已不存在。"
                : $"已恢复上次的 {added} 款商品（不会自动生成）。" + (missing > 0 ? $" {missing} 个文件夹已不存在。" : string.Empty);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            PageStatus.Text = "恢复上次列表失败：" + ex.Message;
            Services.Logger.Write("详情制作会话恢复失败：" + ex.GetType().Name + " " + ex.Message);
        }
        finally
        {
            // The flags are cleared before SaveSession, because saving is suppressed while
            // _restoringSession is true.
            _restoringSession = false; _busy = false; UpdateActions(); SaveSession();
            if (added > 0)
                RefreshQuotesForUnpreparedProducts("正在获取恢复商品的分析报价…");
        }
    }

    /// <summary>
    /// Rows with a QuoteError are left out, so a failed quote is not retried here until a
    /// successful rescan clears the error. With no targets a running quote run is left alone.
    /// </summary>
    private void RefreshQuotesForUnpreparedProducts(string message)
    {
        // Quote every unprepared detail-template product in one preparation run.
        var targets = _products.Where(product => IsDetailTemplateId(product.TemplateId) &&
            product.Preparation is null && product.QuoteError is null).ToArray();
        if (targets.Length == 0) { UpdateActions(); return; }
        // Started without awaiting. Errors are handled inside PrepareQuotesAsync.
        _ = BeginQuotePreparationAsync(targets, message);
    }

    private async CoreTask BeginQuotePreparationAsync(IReadOnlyList<ProductState> products, string message)
    {
        // Each call replaces the previous run. The new token and version make older in-flight
        // results be discarded.
        _quotePreparation.Cancel();
        _quotePreparation.Dispose();
        _quotePreparation = new CancellationTokenSource();
        var version = ++_quoteVersion;
        // Rechecked here because rows may have changed since the caller chose them. Distinct
        // removes repeated rows.
        var targets = products.Where(product => _products.Contains(product) && IsDetailTemplateId(product.TemplateId) &&
            product.Preparation is null && product.QuoteError is null).Distinct().ToArray();
        _quotePreparing = targets.Length > 0;
        PageStatus.Text = message; UpdateActions();
        await PrepareQuotesAsync(version, _quotePreparation.Token, targets);
    }

    private void CancelQuotePreparation()
    {
        // Replacing the token source and bumping the version together make in-flight results be
        // ignored.
        _quotePreparation.Cancel(); _quotePreparation.Dispose(); _quotePreparation = new();
        _quoteVersion++; _quotePreparing = false;
    }

    private async CoreTask PrepareQuotesAsync(int version, CancellationToken token, IReadOnlyList<ProductState> targets)
    {
        // Bound the analysis fan-out so large batches do not start every folder at once.
        var userScope = CurrentAccountScope();
        try
        {
            if (targets.Count == 0) return;
            // For example, a setting of 0 gives 1, 10 gives 6, and 4 stays 4.
            var concurrency = Math.Clamp(Services.Settings.DetailProductionConcurrency, 1, 6);
            using var gate = new SemaphoreSlim(concurrency, concurrency);
            await CoreTask.WhenAll(targets.Select(async state =>
            {
                // A cancelled wait throws before the try, so Release runs only for slots that were
                // actually taken.
                await gate.WaitAsync(token);
                try
                {
                    // Facts are reread only when missing and the input exists; the folder-name
                    // fallback is applied every time.
                    if (state.Facts is null && state.Input is not null)
                        state.Facts = await DetailProductionFactsStore.ReadAsync(state.FactsPath, state.Input, token)
                            ?? await DetailProductionFactsStore.ReadAsync(state.LegacyFactsPath, state.Input, token);
                    state.Facts = WithFolderNameFallback(state.Facts, state.Input);
                    var prepared = await DetailProductionWorkflow.PrepareAsync(
                        state.Folder, Services.DetailPackages, state.Input is null ? null : [state.Input], state.Facts,
                        settings: Services.CloneCurrentSettings(), templateId: state.TemplateId,
                        accountScope: Services.ShotGenerationScope, userScope: userScope, cancellationToken: token);
                    // Ignore results that arrive after this preparation run was superseded.
                    if (token.IsCancellationRequested || version != _quoteVersion ||
                        !_products.Contains(state)) return;
                    state.Input = prepared.Input;
                    // The prepared facts go to FactsPath. The facts held before preparation, if
                    // any, go to LegacyFactsPath with the new input.
                    DetailProductionFactsStore.Save(state.FactsPath, prepared.Input, prepared.Facts);
                    if (state.Facts is not null)
                        DetailProductionFactsStore.Save(state.LegacyFactsPath, prepared.Input, state.Facts);
                    state.Preparation = prepared; state.QuoteError = null;
                    state.Images = new(PreparedDetailProductMapper.CreateImages(prepared.Input));
                    state.Warnings = prepared.Warnings;
                    state.RefreshCard();
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    // Stale failures are ignored the same way. Otherwise QuoteError is set, which
                    // keeps the row out of automatic re-quoting.
                    if (token.IsCancellationRequested || version != _quoteVersion || !_products.Contains(state)) return;
                    state.Shop = "报价未完成"; state.QuoteError = ex.Message;
                    state.Amount.Text = "分析前报价失败"; state.Status.Text = "报价失败：" + ex.Message;
                    Services.Logger.Write($"详情自动报价准备失败：{ex.GetType().Name} {ex.Message}");
                }
                finally { gate.Release(); }
            }));
        }
        catch (OperationCanceledException) { }
        finally
        {
            // Only the current run updates the summary. For example, 5 targets with 3 prepared and
            // 1 failed reports 3 ready and 1 to check.
            if (version == _quoteVersion)
            {
                _quotePreparing = false;
                var prepared = targets.Count(product => product.Preparation is not null);
                var failed = targets.Count(product => product.QuoteError is not null);
                PageStatus.Text = $"报价已就绪：{prepared} 款，{failed} 款需检查。";
                UpdateActions();
            }
        }
    }

    private async void OnRunSelected(object sender, RoutedEventArgs args)
    {
        var selected = _products.Where(product => product.Selected.IsChecked == true).ToArray();
        // With no rows at all and the batch picker on the blank template, the run starts with no
        // products and blankOnly set.
        var blankOnly = selected.Length == 0 && _products.Count == 0 &&
            (BatchTemplatePicker.SelectedItem as ComboBoxItem)?.Tag as string == "blank-detail-v1";
        if (selected.Length == 0 && !blankOnly) return;
        await RunProductsAsync(selected, blankOnly, true);
    }

    private async void OnIdentifySelected(object sender, RoutedEventArgs args)
    {
        // Only checked rows with a detail template are identified.
        var selected = _products.Where(p => p.Selected.IsChecked == true && IsDetailTemplateId(p.TemplateId)).ToArray();
        if (selected.Length == 0) return;
        await IdentifyProductsAsync(selected);
    }
}
