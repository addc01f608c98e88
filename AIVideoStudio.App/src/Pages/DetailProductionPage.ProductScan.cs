/*
 * Scans a product folder into a ProductState for the page. The path is normalized, and a
 * per-folder work directory is derived from a hash under the account scope. The folder is then
 * read, along with a non-empty supplemental directory if there is one, and stored facts are loaded
 * from the current or the legacy path. A failed scan yields a state that carries the error, with
 * its card built the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    /// <summary>
    /// Returns the facts unchanged when either argument is null, so missing facts stay null rather
    /// than being built from the folder name.
    /// </summary>
    private static DetailProductionFacts? WithFolderNameFallback(
        DetailProductionFacts? facts,
        DetailProductionFolderInput input)
        => facts is null || input is null
            ? facts
            : DetailProductionAnalysisMerger.WithFolderNameFallback(facts, input);

    private async Task<ProductState> ScanProductAsync(string folder, CancellationToken token)
    {
        // Normalizing first means relative and absolute forms of the same path hash to the same
        // work key.
        folder = Path.GetFullPath(folder);
        var state = CreateProductState(folder);
        state.Input = await ReadProductInputAsync(state, token);
        // The legacy path is read only when the current path yields null.
        var facts = await DetailProductionFactsStore.ReadAsync(
            state.FactsPath,
            state.Input,
            token)
            ?? await DetailProductionFactsStore.ReadAsync(
                state.LegacyFactsPath,
                state.Input,
                token);
        state.Facts = WithFolderNameFallback(facts, state.Input);
        // The fingerprint is recorded only when facts exist, tying them to the input they were
        // read against.
        state.FactsInputFingerprint = state.Facts is null
            ? null
            : state.Input.Fingerprint;
        state.Card = BuildCard(state);
        state.RefreshCard();
        return state;
    }

    private ProductState CreateFailedProduct(string folder, string error)
    {
        var state = CreateProductState(Path.GetFullPath(folder));
        state.ScanError = error;
        state.Card = BuildCard(state);
        state.RefreshCard();
        state.Status.Text = $"扫描失败：{error}";
        return state;
    }

    private async Task<DetailProductionFolderInput> ReadProductInputAsync(
        ProductState state,
        CancellationToken token)
    {
        // The previous original input is passed to the reader, then replaced by the new result.
        var original = await _reader.ReadAsync(
            state.Folder,
            Path.Combine(state.Work, "scan-original"),
            token,
            state.OriginalInput);
        state.OriginalInput = original;
        // A missing or empty supplemental directory clears any earlier supplemental input, so
        // stale data is not combined.
        if (!Directory.Exists(state.SupplementalDirectory)
            || !Directory.EnumerateFileSystemEntries(state.SupplementalDirectory).Any())
        {
            state.SupplementalInput = null;
            return original;
        }

        var supplemental = await _reader.ReadAsync(
            state.SupplementalDirectory,
            Path.Combine(state.Work, "scan-supplemental"),
            token,
            state.SupplementalInput);
        state.SupplementalInput = supplemental;
        return DetailProductionInputCombiner.Combine(original, supplemental);
    }

    private ProductState CreateProductState(string folder)
    {
        // Upper-casing before hashing gives paths that differ only by case the same key. The key
        // is the first 24 hex characters of the SHA-256 digest.
        var key = Convert.ToHexString(
            SHA256.HashData(Encoding.UTF8.GetBytes(folder.ToUpperInvariant()))).ToLowerInvariant()[..24];
        var work = Path.Combine(
            AppPaths.RootDirectory,
            "detail-production",
            _accountScope,
            key);
        // CreateDirectory does nothing if the folder already exists, so repeated scans reuse the
        // same work folder.
        Directory.CreateDirectory(work);
        return new ProductState(this, folder, work);
    }
}
