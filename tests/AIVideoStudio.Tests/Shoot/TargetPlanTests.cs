/*
 * Checks how StyleShootV2TargetPlanBuilder.Build turns three target paths and a TargetSetIntent
 * into a plan, and how StyleShootV2TargetRole.LowerHalfCropFor picks a crop. A refused plan is
 * read through UnsupportedReason. An accepted plan is read through its product path, look path,
 * role, look-supplied roles and companions.
 */
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.Tests.Shoot;

public sealed class TargetPlanTests
{
    /// <summary>
    /// The intents number these paths from 1, as the assertions show: 1 is the product (top.jpg), 2
    /// the look (look.jpg) and 3 the bag (bag.jpg).
    /// </summary>
    private static readonly string[] Targets = ["top.jpg", "look.jpg", "bag.jpg"];

    [Fact]
    public void TargetSetWhoseIntentCannotBeMetIsRefused()
    {
        Assert.Equal("target_intent_missing", StyleShootV2TargetPlanBuilder.Build(Targets, false, null).UnsupportedReason);
        Assert.Equal("target_intent_unsupported",
            StyleShootV2TargetPlanBuilder.Build(Targets, false, Intent(TargetSetMode.Unsupported, [])).UnsupportedReason);
        // A look set whose look is not the outfit's source has nothing to take the outfit from.
        var plan = StyleShootV2TargetPlanBuilder.Build(Targets, false,
            Intent(TargetSetMode.OutfitFromLook, [new TargetSetIntent.LookReference(2, false, ["lower"])]));
        Assert.False(plan.Supported);
        Assert.Equal("look_reference_missing", plan.UnsupportedReason);
        // The intent is null here, yet the reason given is target_role_unknown rather than
        // target_intent_missing, so the UNKNOWN role is checked before the intent is.
        Assert.Equal("target_role_unknown", StyleShootV2TargetPlanBuilder.Build(["shirt.jpg"], false, null, "UNKNOWN", "").UnsupportedReason);
    }

    [Fact]
    public void LookSetSuppliesOnlyTheRolesTheProductsDoNotOverride()
    {
        // Unlike the refused case, this look reference's flag is true. Footwear is listed as
        // overridden, so of lower and footwear only lower is left for the look to supply.
        var plan = StyleShootV2TargetPlanBuilder.Build(Targets, false,
            Intent(TargetSetMode.OutfitFromLook, [new TargetSetIntent.LookReference(2, true, ["lower", "footwear"])]) with
            {
                OverriddenRoles = ["footwear"],
                Pieces = [new TargetSetIntent.Piece(3, "BAG", "black leather tote"), new TargetSetIntent.Piece(2, "SHOES", "look shoes")],
            });

        Assert.True(plan.Supported);
        Assert.Equal(("top.jpg", "look.jpg", "TOP", false), (plan.ProductPath, plan.LookPath, plan.Role, plan.IsComplete));
        Assert.Equal(["lower"], plan.LookSuppliedRoles);
        // The look image's own piece is not worn again; the separate bag is.
        var companion = Assert.Single(plan.Companions!);
        Assert.Equal(("bag.jpg", StyleShootV2CompanionSource.User), (companion.Path, companion.Source));
    }

    [Fact]
    public void LowerTargetWithoutAnUpperPieceIsFramedOnTheLowerHalf()
    {
        // LowerHalf is chosen for a LOWER target only when neither the companions nor the
        // look-supplied roles bring an upper piece. An "upper" look role cancels the crop, and a
        // FOOTWEAR target with a TOP companion gets None.
        Assert.Equal(LowerHalfCrop.LowerHalf, StyleShootV2TargetRole.LowerHalfCropFor("LOWER", [], []));
        Assert.Equal(LowerHalfCrop.None, StyleShootV2TargetRole.LowerHalfCropFor("LOWER", [], ["upper"]));
        Assert.Equal(LowerHalfCrop.None, StyleShootV2TargetRole.LowerHalfCropFor("FOOTWEAR",
            [new StyleShootV2Companion("1", "白衬衫", "TOP", "shirt.png", StyleShootV2CompanionSource.Background, null)], []));
    }

    /// <summary>
    /// Fixes the product at index 1 with role TOP and a description, takes the given mode and look
    /// references, and leaves the other lists empty.
    /// </summary>
    private static TargetSetIntent Intent(TargetSetMode mode, IReadOnlyList<TargetSetIntent.LookReference> looks) =>
        new(mode, 1, "TOP", "white cotton shirt", 0, [], [], looks, []);
}
