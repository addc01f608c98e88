namespace AIVideoStudio.Core.Services;

/// <summary>
/// A buyer-show shoot waiting in the photo workspace for its product images. SceneMode "photo"
/// follows the batch photos as they are, "new" has a scene plate generated from ScenePrompt;
/// ActionMode "keep" keeps the photos' poses, "design" designs new ones.
/// </summary>
public sealed record BuyerShowPending(
    string TemplateId,
    string Name,
    string ScenePrompt,
    string Direction,
    string SceneMode,
    string Capture,
    string Aspect,
    string ToneKey,
    string TonePrompt,
    int Shots,
    string StylingNotes,
    string Gender,
    bool AutoStyle = false,
    string ActionMode = "keep");
