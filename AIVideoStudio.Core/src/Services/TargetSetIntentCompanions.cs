using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.Core.Services;

public static class TargetSetIntentCompanions
{
    /// <summary>
    /// The further products of the set as the user's own outfit pieces; null when the intent has
    /// none. Pieces whose image is the primary, the secondary or a look image are left out.
    /// </summary>
    public static IReadOnlyList<StyleShootV2Companion>? Build(TargetSetIntent? intent, IReadOnlyList<string> targets)
    {
        if (intent is null) return null;
        var taken = intent.LookReferences.Select(look => look.Image)
            .Append(intent.PrimaryImage).Append(intent.SecondaryImage).ToHashSet();
        var companions = intent.Pieces
            .Where(piece => piece.Image >= 1 && piece.Image <= targets.Count && !taken.Contains(piece.Image))
            .Where(piece => StyleShootV2TargetRole.CompanionRoleForCategory(piece.Category) is not null)
            .Select(piece => new StyleShootV2Companion($"target-{piece.Image}", piece.Description, piece.Category,
                targets[piece.Image - 1], StyleShootV2CompanionSource.User, piece.Description))
            .ToArray();
        return companions.Length == 0 ? null : companions;
    }
}
