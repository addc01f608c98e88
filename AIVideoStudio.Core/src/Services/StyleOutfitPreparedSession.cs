namespace AIVideoStudio.Core.Services;

/// <summary>
/// A planned outfit session ready to render: the inputs it was planned from, the person's file
/// ("" when generated or headless), the author request whose images the prompts bind, and the plan.
/// </summary>
public sealed record StyleOutfitPreparedSession(
    StyleOutfitInputs Inputs,
    string IdentityPath,
    StyleOutfitAuthorRequest Request,
    StyleOutfitSession Session,
    string OutfitHash)
{
    /// <summary>The prompt of one photograph; <paramref name="index"/> is its place in the batch, which rotates the backgrounds.</summary>
    public StyleOutfitBoundPrompt RenderPhoto(string shotId, int index)
    {
        var shot = Session.Shots.FirstOrDefault(item => item.Id == shotId)
            ?? throw new InvalidOperationException("拍摄方案里没有镜头 " + shotId + "。");
        var rendered = StyleOutfitPromptCompiler.Compile(Inputs with { ShotCount = 1 }, Session with { Shots = [shot] },
            Request, acceptNativeImageRole: false, requestContract: Request).Shots.Single();
        return StyleOutfitBackgroundRotation.Render(Inputs, Request, rendered, index, OutfitHash);
    }

    /// <summary>The prompt of the look board: the whole outfit worn once, full length.</summary>
    public StyleOutfitBoundPrompt RenderBoard() =>
        StyleOutfitBackgroundRotation.Render(Inputs, Request,
            StyleOutfitPromptCompiler.Compile(Inputs, Session, Request, acceptNativeImageRole: false, requestContract: Request).Board,
            0, OutfitHash);

    /// <summary>What a job built from this session submits: the outfit, its shots and the exact images.</summary>
    public StyleOutfitSubmissionManifest Manifest() =>
        new(OutfitHash, Inputs.StyleId, Session.Shots.Select(shot => shot.Id).ToArray(),
            Request.GenerationMedia.Select(binding => binding.Sha256).ToArray());
}
