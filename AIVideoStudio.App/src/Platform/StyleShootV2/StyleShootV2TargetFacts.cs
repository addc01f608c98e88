/*
 * Immutable record holding three strings: Role, Description and Category.
 */
namespace AIVideoStudio.App.Platform.StyleShootV2;

public sealed record StyleShootV2TargetFacts(
    string Role,
    string Description,
    string Category);
