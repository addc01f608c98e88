namespace AIVideoStudio.Core.Services;

/// <summary>The board gallery grouped by style: one card per style, holding that style's outfits.</summary>
public static class GarmentStyleGallery
{
    /// <summary>One outfit card: its key, its style, the slot it fills and whether its board is done.</summary>
    public sealed record Item(string Id, string StyleId, string Slot, bool Completed);

    /// <summary>A style's card; an outfit without a style is a card of its own.</summary>
    public sealed record GroupedStyle(string Id, List<Item> Items);

    /// <summary>Groups the items by style, in the order each style first appears.</summary>
    public static List<GroupedStyle> Group(IEnumerable<Item> items)
    {
        var groups = new List<GroupedStyle>();
        foreach (var item in items)
        {
            var id = item.StyleId.Length > 0 ? item.StyleId : item.Id;
            var group = groups.FirstOrDefault(g => g.Id == id);
            if (group is null) groups.Add(group = new GroupedStyle(id, []));
            group.Items.Add(item);
        }
        return groups;
    }

    /// <summary>
    /// The outfit to show large: the preferred one when the card holds it, else the one selected,
    /// else the one now filling the selected slot, else the newest completed one, else the last one.
    /// </summary>
    public static Item Select(IReadOnlyList<Item> items, string? selected, string? slot, string? preferred) =>
        items.FirstOrDefault(x => preferred is not null && x.Id == preferred)
        ?? items.FirstOrDefault(x => selected is not null && x.Id == selected)
        ?? items.FirstOrDefault(x => slot is not null && x.Slot == slot)
        ?? items.LastOrDefault(x => x.Completed)
        ?? items[^1];
}
