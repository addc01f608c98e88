using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Locks one outfit around the product for every shot of a buyer-show set: companion pieces drawn
/// for the styling direction from the seed, so one set keeps one outfit and another set gets another.
/// </summary>
public static class BuyerShowStylingPlanner
{
    private sealed record Pool(string Label, string[] Tops, string[] Bottoms, string[] Shoes, string[] Bags, string Palette);

    /// <summary>
    /// Keys match case-insensitively. Each pool's Label equals its key, and the label feeds the
    /// hash.
    /// </summary>
    private static readonly Dictionary<string, Pool> Pools = new(StringComparer.OrdinalIgnoreCase)
    {
        ["commute"] = new("commute", ["a white poplin shirt", "a fine-knit grey crew-neck", "a camel tailored blazer"],
            ["black straight tailored trousers", "grey high-waist wide-leg trousers", "a dark midi pencil skirt"],
            ["black pointed loafers", "brown leather ankle boots"], ["a black structured tote", "a tan leather shoulder bag"],
            "black, grey and camel"),
        ["sweet"] = new("sweet", ["a cream ribbed cardigan", "a white puff-sleeve blouse", "a pale pink knit top"],
            ["a pleated mini skirt", "light denim shorts", "a satin midi skirt"],
            ["Mary Jane flats with frilled socks", "white platform sneakers"], ["a small pearl-handle bag", "a pastel mini crossbody"],
            "cream, pink and pale blue"),
        ["minimal"] = new("minimal", ["a plain white tee", "a black fine-knit tank", "an oatmeal sweater"],
            ["ecru straight jeans", "black wide-leg trousers", "a grey column skirt"],
            ["white leather sneakers", "black ballet flats"], ["a black leather shoulder bag", "a canvas tote"],
            "white, black and oatmeal"),
        ["casual"] = new("casual", ["a grey marl sweatshirt", "a striped long-sleeve tee", "a denim shirt"],
            ["mid-blue relaxed jeans", "khaki cargo trousers", "a denim midi skirt"],
            ["retro running sneakers", "canvas sneakers"], ["a beige canvas tote", "a nylon crossbody"],
            "blue, grey and beige"),
        ["street"] = new("street", ["an oversized graphic hoodie", "a cropped bomber jacket", "a boxy black tee"],
            ["black parachute trousers", "baggy dark jeans", "a leather mini skirt"],
            ["chunky dad sneakers", "black combat boots"], ["a silver underarm bag", "a black sling bag"],
            "black, silver and one bright accent"),
    };

    public static string Build(string direction, BuyerShowProductFacts facts, string gender, string seed, string? stylingNotes)
    {
        // The direction is trimmed, and any unknown direction falls back to the casual pool.
        var pool = Pools.GetValueOrDefault(direction.Trim()) ?? Pools["casual"];
        var male = gender.Equals("MALE", StringComparison.OrdinalIgnoreCase);
        // Same seed and direction always give the same outfit. Adding the label makes one seed
        // pick independently in each direction. Only hash bytes 0 to 3 are used, one per slot.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(seed + "|" + pool.Label));
        string Pick(IEnumerable<string> items, int slot)
        {
            // && binds tighter than ||, so only male outfits drop items containing skirt, Mary
            // Jane or ballet. Contains here is ordinal and case-sensitive.
            var usable = items.Where(item => !male || !item.Contains("skirt") && !item.Contains("Mary Jane") && !item.Contains("ballet")).ToArray();
            // The slot's hash byte modulo the usable count: byte 200 over 3 items picks index 2.
            // When every item is filtered out, the result is empty and gets dropped from the
            // outfit text.
            return usable.Length == 0 ? "" : usable[hash[slot] % usable.Length];
        }
        var category = facts.Category;
        // Blank parts and parts equal to the placeholder marker are left out. When all are left
        // out, the product is named without a parenthesis.
        var product = string.Join(" ", new[] { string.Join("/", facts.Colors), category, facts.Fit, facts.Length }
            .Where(part => !string.IsNullOrWhiteSpace(part) && part != "待确认"));
        // Reads as trousers, or a skirt that is not a 连衣 piece, or anything marked 下装.
        var isBottom = category.Contains('裤') || category.Contains('裙') && !category.Contains("连衣") || category.Contains("下装");
        // A dress or set gets neither a top nor a bottom, only shoes and a bag.
        var isDress = category.Contains("连衣") || category.Contains("套装");
        var companions = new List<string>();
        // A bottom gets a top; anything that is neither a bottom nor a dress gets a bottom. The
        // check for a bottom comes first.
        if (isBottom) companions.Add(Pick(pool.Tops, 0));
        else if (!isDress) companions.Add(Pick(pool.Bottoms, 1));
        companions.Add(Pick(pool.Shoes, 2));
        companions.Add(Pick(pool.Bags, 3));
        var text = new StringBuilder()
            .Append($"BUYER-SHOW STYLING LOCK ({pool.Label}) — the product{(product.Length > 0 ? " (" + product + ")" : "")} is the hero and stays exactly as in its photos; ")
            .Append("the rest of the outfit is fixed: ").Append(string.Join("; ", companions.Where(item => item.Length > 0))).Append(". ")
            .Append($"PALETTE — {pool.Palette}, with the product's own colour; at most three colours. ")
            .Append("Keep every companion piece identical in every shot; only pose, framing, camera and expression change.");
        // Notes go last so they follow the lock text.
        if (!string.IsNullOrWhiteSpace(stylingNotes)) text.Append(" NOTES — ").Append(stylingNotes.Trim());
        return text.ToString();
    }
}
