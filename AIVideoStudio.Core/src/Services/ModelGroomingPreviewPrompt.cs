namespace AIVideoStudio.Core.Services;

/// <summary>The image prompt of a paid grooming (妆发) preview: the model's identity photo restyled with a grooming board.</summary>
public static class ModelGroomingPreviewPrompt
{
    /// <summary>
    /// The board image carries the grooming; <paramref name="description"/> is added as a note only
    /// when it is English, since image prompts are sent in English (<see cref="PhotoEnglish"/>).
    /// </summary>
    public static string Build(string description)
    {
        var prompt = "Restyle the person in the first image with the makeup and hairstyle shown in the second image (the grooming board). "
            + "Keep the same face, identity, skin tone, pose, clothing and background; change only makeup and hair. Photorealistic portrait.";
        var note = description.Trim();
        return note.Length == 0 || PhotoEnglish.ContainsChinese(note) ? prompt : prompt + " Grooming notes: " + note;
    }
}
