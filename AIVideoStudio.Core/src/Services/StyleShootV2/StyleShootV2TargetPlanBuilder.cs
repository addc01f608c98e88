namespace AIVideoStudio.Core.Services.StyleShootV2;

public static class StyleShootV2TargetPlanBuilder
{
    private const string LookAuthority = "look reference only. Use only the look-supplied outfit roles listed in OUTFIT LOCK; its pose is evidence only. Ignore its background and identity unless it is the identity source.";

    /// <summary>
    /// The plan for a set of targets. A set of several images needs its intent; an intent that
    /// cannot be met, a look set without its look, or a target whose role stays unknown is refused.
    /// The legacy facts (from the product's attributes) fill in what the intent leaves open.
    /// </summary>
    public static StyleShootV2TargetPlan Build(IReadOnlyList<string> targets, bool targetIsComplete, TargetSetIntent? intent,
        string? legacyRole = null, string? legacyCategory = null, string? legacyDescription = null)
    {
        if (targets.Count == 0) return Refused("target_missing", targets);
        if (intent is null && targets.Count > 1) return Refused("target_intent_missing", targets);
        if (intent is not null && intent.Mode > TargetSetMode.SeparateModels) return Refused("target_intent_unsupported", targets);
        var complete = targetIsComplete || intent?.Mode == TargetSetMode.MatchIdentities && targets.Count > 1;
        string? lookPath = null;
        IReadOnlyList<string>? supplied = null;
        if (intent?.Mode == TargetSetMode.OutfitFromLook)
        {
            var look = intent.LookReferences.FirstOrDefault(reference => reference.Identity);
            if (look is null || look.Image < 1 || look.Image > targets.Count) return Refused("look_reference_missing", targets);
            lookPath = targets[look.Image - 1];
            var overridden = intent.OverriddenRoles.ToHashSet(StringComparer.OrdinalIgnoreCase);
            supplied = (look.SuppliedRoles.Count > 0 ? look.SuppliedRoles : intent.SuppliedRoles)
                .Where(role => !overridden.Contains(role)).ToArray();
            // A look supplies part of the outfit, so the product is never shot as a complete outfit here.
            complete = false;
        }
        var role = intent?.PrimaryRole is { Length: > 0 } primary && primary != "UNKNOWN" ? StyleShootV2TargetRole.Normalize(primary, null)
            : complete ? "SET" : StyleShootV2TargetRole.Normalize(legacyRole, legacyCategory);
        if (role == "UNKNOWN") return Refused("target_role_unknown", targets);
        var productPath = intent?.PrimaryImage is > 0 and int number && number <= targets.Count ? targets[number - 1] : targets[0];
        var description = !string.IsNullOrWhiteSpace(intent?.PrimaryDescription) ? intent.PrimaryDescription
            : !string.IsNullOrWhiteSpace(legacyDescription) ? legacyDescription
            : complete ? "the complete outfit in the target reference" : "the target product";
        var detailPath = intent?.Mode == TargetSetMode.SeparateModels && intent.SecondaryImage >= 1 && intent.SecondaryImage <= targets.Count
            ? targets[intent.SecondaryImage - 1] : null;
        return new StyleShootV2TargetPlan(true, null, productPath, targets, role,
            string.IsNullOrWhiteSpace(legacyCategory) ? role : legacyCategory, description, complete,
            TargetSetIntentCompanions.Build(intent, targets), lookPath, supplied,
            lookPath is null ? null : intent!.OverriddenRoles, lookPath is null ? null : LookAuthority, detailPath);
    }

    private static StyleShootV2TargetPlan Refused(string reason, IReadOnlyList<string> targets) =>
        new(false, reason, targets.FirstOrDefault() ?? "", targets, "UNKNOWN", "", "", false);
}
