/*
 * Asks the outfit author to choose catalog companions for a target and maps its answer back to
 * snapshot entries. RetrieveAsync leaves out excluded products. It sends the target JSON, the
 * limit, each candidate's id, name, colour and saved attributes, and the images. The raw answer is
 * cached in a file named by a hash of the scope, that data and the image hashes, so the same
 * question is answered from disk without another call.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Lets the author pick catalog companions for a target: it sees the target and style images and
/// the catalog's metadata, and names product colours. Names outside the snapshot are ignored. The
/// choice is kept under the retrieval folder, keyed by everything that was asked.
/// </summary>
public sealed class StyleOutfitCatalogRetrieval
{
    const string Instructions = """
        Choose catalog products that complete one wearable outfit around the target product. Return exactly one compact JSON object; no prose.
        The images are the target product and the style references. The data lists the candidates (product_id, name, color, attributes) and the most you may choose.
        Fields: selected: array of {product_id, color}, best first; never the target itself; at most one product per wearing role.
        """;

    public async Task<IReadOnlyList<StyleOutfitCatalogEntry>> RetrieveAsync(StyleOutfitCatalogSnapshot snapshot,
        IReadOnlyCollection<string> excludedProductIds, int maximum, string authorJson, IReadOnlyList<StyleOutfitImage> images,
        string directory, string scope, Func<StyleOutfitAuthorRequest, int, CancellationToken, Task<StyleOutfitAuthorResponse>> author,
        CancellationToken cancellationToken)
    {
        var candidates = snapshot.Entries.Where(entry => !excludedProductIds.Contains(entry.ProductId)).ToArray();
        // With no room or no candidates, the author is not called and nothing is cached.
        if (maximum <= 0 || candidates.Length == 0) return [];
        var data = new JsonObject
        {
            ["Target"] = StyleOutfitAuthoring.ParseObject(authorJson),
            ["Maximum"] = maximum,
            ["Candidates"] = JsonSerializer.SerializeToNode(candidates.Select(entry => new
            {
                product_id = entry.ProductId, name = entry.ProductName, color = entry.Color, attributes = entry.SavedAttributes
            }), StyleOutfitAuthoring.JsonOptions),
        };
        // Images are numbered from 1 in the order given. An id starting with "style-" binds as a
        // style reference and any other id as the target.
        var request = new StyleOutfitAuthorRequest(Instructions, data.ToJsonString(StyleOutfitAuthoring.JsonOptions),
            images.Select((image, index) => new StyleOutfitMediaBinding(index + 1, image.Id,
                image.Id.StartsWith("style-", StringComparison.Ordinal) ? StyleOutfitSessionPreparation.StyleAuthority
                    : StyleOutfitSessionPreparation.TargetAuthority, image.Path, image.Sha256)).ToArray());
        // A change to the scope, target, limit, candidate list or image bytes gives a different
        // 32-hex-character file name.
        var path = Path.Combine(directory, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            scope + "\n" + request.DataJson + "\n" + string.Join("|", images.Select(image => image.Sha256)))))[..32].ToLowerInvariant() + ".json");
        string raw;
        if (File.Exists(path)) raw = await File.ReadAllTextAsync(path, cancellationToken);
        else
        {
            raw = (await author(request, 1, cancellationToken)).Raw;
            Directory.CreateDirectory(directory);
            await File.WriteAllTextAsync(path, raw, cancellationToken);
        }
        // A pick counts only when its product id matches a candidate exactly and its colour is
        // equivalent by CatalogColorIdentity. Unmatched picks are skipped, repeats collapse to
        // one, and the author's order is kept up to the limit.
        return (StyleOutfitAuthoring.ParseObject(raw)?["selected"] as JsonArray ?? [])
            .Select(pick => candidates.FirstOrDefault(entry => entry.ProductId == StyleOutfitAuthoring.Text(pick, "product_id") &&
                CatalogColorIdentity.Equivalent(entry.Color, StyleOutfitAuthoring.Text(pick, "color"))))
            .OfType<StyleOutfitCatalogEntry>().Distinct().Take(maximum).ToArray();
    }
}
