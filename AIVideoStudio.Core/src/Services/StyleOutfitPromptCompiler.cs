/*
 * Turns a planned outfit session and its author request into generation prompts. Compile first
 * checks each request image against the contract request's hashes. It then builds one shared block
 * (numbered image list, worn pieces, grooming, the keep-target rule) and puts it in the board
 * prompt and in one prompt per shot. The board adds a full-length opening and a background line.
 * Each shot adds the scene, the capture look and its own framing, pose, camera and expression.
 * Every returned prompt carries the same media list, so the @Image numbers in the text match the
 * bindings sent with it.
 */
using System.Text;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Writes the generation prompts of a planned outfit session: one for the look board and one per
/// shot. Every image is named by its number (@Image1…) with what it governs, every worn piece names
/// the images of its product, and the request's images must be the very ones of the contract.
/// </summary>
public static class StyleOutfitPromptCompiler
{
    /// <summary>
    /// Shots has one prompt per entry of session.Shots, in the same order.
    /// </summary>
    public sealed record Compilation(StyleOutfitBoundPrompt Board, IReadOnlyList<StyleOutfitBoundPrompt> Shots);

    /// <summary>
    /// <paramref name="acceptNativeImageRole"/> labels each image with the authority the request gave
    /// it instead of the compiler's own wording. A request image whose source is in
    /// <paramref name="requestContract"/> with other bytes is refused.
    /// </summary>
    public static Compilation Compile(StyleOutfitInputs inputs, StyleOutfitSession session, StyleOutfitAuthorRequest request,
        bool acceptNativeImageRole, StyleOutfitAuthorRequest requestContract)
    {
        // When the request is also its own contract, as in StyleOutfitPreparedSession, each
        // binding is compared with the first binding of the same source.
        var media = request.GenerationMedia;
        // Matching is by SourceId. A binding whose source the contract lacks passes. A known
        // source with a different SHA-256 throws. Hex case is ignored, so "AB12" and "ab12" match.
        foreach (var binding in media)
            if (requestContract.GenerationMedia.FirstOrDefault(item => item.SourceId == binding.SourceId) is { } contracted &&
                !contracted.Sha256.Equals(binding.Sha256, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("生成素材与搭配方案的原图校验不一致：" + binding.SourceId);
        // Built once, so the board and every shot name the images and pieces with identical
        // wording and numbers.
        var shared = Shared(inputs, session, media, acceptNativeImageRole);
        var capture = Capture(inputs);
        // The board has no capture or shot line. It uses the background image when any bound image
        // is an auxiliary authority with role "background"; otherwise it asks for a plain
        // backdrop. TrimEnd drops the final newline.
        var board = new StringBuilder()
            .AppendLine("Full-length look board photograph of " + Person(inputs, session) + " wearing the complete outfit below, standing, the whole outfit visible from head to toe including footwear.")
            .Append(shared)
            .AppendLine(media.Any(binding => IsBackground(inputs, binding)) ? "Background: the background image, as it is."
                : "Background: plain light neutral backdrop, even soft light, nothing else in the frame.")
            .ToString().TrimEnd();
        // RenderPhoto passes a session holding a single shot, so the Single it calls on this list
        // finds exactly one prompt.
        var shots = session.Shots.Select(shot => new StyleOutfitBoundPrompt(new StringBuilder()
            .AppendLine("Fashion photograph of " + Person(inputs, session) + " wearing the outfit below.")
            .Append(shared)
            .AppendLine(Scene(session.Context, media.Any(binding => IsBackground(inputs, binding))))
            .AppendLine(capture)
            .AppendLine($"Shot: {Framing(shot.Framing)} Pose: {shot.Pose}. Camera: {shot.Camera}. Expression: {shot.Expression}.")
            .ToString().TrimEnd(), media)).ToArray();
        return new Compilation(new StyleOutfitBoundPrompt(board, media), shots);
    }

    /// <summary>
    /// With native true, each image is described by the authority text the request gave it.
    /// Otherwise the compiler's own Label wording is used.
    /// </summary>
    static string Shared(StyleOutfitInputs inputs, StyleOutfitSession session, IReadOnlyList<StyleOutfitMediaBinding> media, bool native)
    {
        var text = new StringBuilder("Images:\n");
        foreach (var binding in media) text.AppendLine($"@Image{binding.Index}: {(native ? binding.Authority : Label(inputs, binding))}");
        text.AppendLine("Outfit: " + session.Summary);
        foreach (var piece in session.Pieces)
        {
            // A piece naming a product that is not in the inputs leaves product null: no image
            // matches, and the line shows the raw ProductId.
            var product = inputs.Products.FirstOrDefault(item => item.Id == piece.ProductId);
            // Example: a product whose images a and b are bound as @Image2 and @Image3 gives
            // "(@Image2, @Image3)".
            var images = media.Where(binding => product?.Images.Any(image => image.Id == binding.SourceId) == true)
                .Select(binding => "@Image" + binding.Index).ToArray();
            // A piece whose product has no image here is described by name only, with no image number.
            text.AppendLine($"- {piece.Role}: {product?.Name ?? piece.ProductId}" + (images.Length > 0 ? $" ({string.Join(", ", images)})" : "") +
                (piece.Color.Length > 0 ? ", colour " + piece.Color : "") + (piece.Wearing.Length > 0 ? ", worn " + piece.Wearing : ""));
        }
        if (session.HairMakeup.Length > 0) text.AppendLine("Hair and makeup: " + session.HairMakeup);
        text.AppendLine("Keep every target product exactly as in its images: same colour, print, cut, length and details.");
        return text.ToString();
    }

    static string Label(StyleOutfitInputs inputs, StyleOutfitMediaBinding binding)
    {
        // Checked in this order: identity, product images, style references, auxiliary. An id
        // found in more than one list gets the first matching label.
        if (binding.SourceId == "identity") return "the person (identity only; ignore the clothing shown)";
        if (inputs.Products.FirstOrDefault(product => product.Images.Any(image => image.Id == binding.SourceId)) is { } product)
            return (product.IsTarget ? "target product, the exact garment: " : "companion product: ") + product.Name;
        if (inputs.References.Any(reference => reference.Id == binding.SourceId))
            return "style reference: mood, light, palette and composition only, never identity or garments";
        // An image that matches no list and no auxiliary authority is labelled "auxiliary
        // reference".
        return (inputs.Auxiliary?.FirstOrDefault(authority => authority.Id == binding.SourceId)?.Role ?? "auxiliary") + " reference";
    }

    static bool IsBackground(StyleOutfitInputs inputs, StyleOutfitMediaBinding binding) =>
        inputs.Auxiliary?.Any(authority => authority.Id == binding.SourceId && authority.Role == "background") == true;

    /// <summary>
    /// Headless wins over a generated identity. A generated person uses the input profile when it
    /// is non-empty, and the author's session.Person otherwise.
    /// </summary>
    static string Person(StyleOutfitInputs inputs, StyleOutfitSession session) =>
        inputs.Headless ? "a person cropped below the chin (no head in frame)"
        : inputs.GeneratedIdentity ? "a new person: " + (inputs.GeneratedIdentityProfile.Length > 0 ? inputs.GeneratedIdentityProfile : session.Person)
        : "the person of the identity image";

    /// <summary>
    /// A background image replaces the environment text. Light and mood are still appended whenever
    /// a context exists.
    /// </summary>
    static string Scene(StyleOutfitContext? context, bool background) =>
        (background ? "Scene: the background image, as it is." : "Scene: " + (context?.Environment ?? "") + ".") +
        (context is null ? "" : $" Light: {context.Lighting}. Mood: {context.Mood}.");

    static string Capture(StyleOutfitInputs inputs)
    {
        var constraints = inputs.CaptureConstraints;
        // The "CaptureLook" key wins over "Capture". When there are no constraints, null is handed
        // to Parse.
        var declared = constraints?.GetValueOrDefault("CaptureLook") ?? constraints?.GetValueOrDefault("Capture");
        return CaptureLookPolicy.Prompt(CaptureLookPolicy.Parse(declared, null));
    }

    /// <summary>
    /// Auto, and any value not listed, gets the generic wording.
    /// </summary>
    static string Framing(PhotoFraming framing) => framing switch
    {
        PhotoFraming.FullBody => "full body, head to toe with footwear.",
        PhotoFraming.KneeUp => "knee-up.",
        PhotoFraming.HalfBody => "half body, from the waist up.",
        PhotoFraming.UpperBody => "upper body, chest up.",
        PhotoFraming.CloseUp => "close-up of the garment details.",
        _ => "framing that shows the target product best.",
    };
}
