using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The outfit the author planned: the pieces worn (each an input product), grooming, the person
/// when it is generated, the scene shared by the photographs, and one entry per photograph.
/// </summary>
public sealed record StyleOutfitSession(
    string Summary,
    IReadOnlyList<StyleOutfitPiece> Pieces,
    string HairMakeup,
    string Person,
    StyleOutfitContext? Context,
    IReadOnlyList<StyleOutfitShot> Shots);

/// <summary>One worn product: its role in the outfit, its colour and how it is worn.</summary>
public sealed record StyleOutfitPiece(string ProductId, string Role, string Color, string Wearing);

/// <summary>Where and in what light the photographs are taken.</summary>
public sealed record StyleOutfitContext(string Environment, string Lighting, string Mood);
