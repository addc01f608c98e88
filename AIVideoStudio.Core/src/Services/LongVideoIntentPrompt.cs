/*
 * Builds the analysis instruction line by line and joins the lines with newlines. Image numbers
 * are handed out in sequence: @Image1 for identity when present, then a consecutive range for each
 * subject that has images. Whatever remains up to referenceImageCount is treated as outfit or
 * product images, and the background is named by its own index. The closing JSON template uses the
 * field names the plan parser reads.
 */
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The instruction a long-video analysis is sent with. It names every @Image by its number in the
/// order the images are sent (identity, subject images, pool images, background) and asks for the
/// JSON that <see cref="LongVideoIntentPlan.Parse"/> reads.
/// </summary>
public static class LongVideoIntentPrompt
{
    public static string Build(int referenceImageCount, bool hasIdentity, IEnumerable<VideoAccessory> removed,
        IEnumerable<string> removedCustom, int backgroundImageIndex, IReadOnlyList<JobSubject> subjects)
    {
        var lines = new List<string>
        {
            "Analyse the whole reference video for a clothing seller's long video. Keep its action, camera and rhythm; only the outfits (and the people given below) change.",
            $"The reference images are @Image1 to @Image{referenceImageCount}, numbered in the order they were sent.",
        };
        if (hasIdentity) lines.Add("@Image1 is the on-screen person's identity portrait: face and hair only, never a look.");
        // Numbering of subject images starts right after the identity portrait when there is one.
        var number = hasIdentity ? 2 : 1;
        for (var slot = 0; slot < subjects.Count; slot++)
        {
            var count = subjects[slot].ImagePaths.Count;
            // A subject with no images gets no line and uses no numbers, but its slot still
            // counts. That keeps slot numbers equal to positions in the subjects list. For
            // example, with identity present and image counts [2,0,1], slot 1 is @Image2 to
            // @Image3, slot 3 is @Image4, and number ends at 5.
            if (count == 0) continue;
            // With a blank label, the normalized kind is used as the label.
            var label = string.IsNullOrWhiteSpace(subjects[slot].Label) ? JobSubjectKinds.Normalize(subjects[slot].Kind) : subjects[slot].Label;
            lines.Add($"Subject slot {slot + 1} \"{label}\" ({JobSubjectKinds.Normalize(subjects[slot].Kind)}) is shown in @Image{number}" + (count > 1 ? $" to @Image{number + count - 1}." : "."));
            number += count;
        }
        // The pool line appears only if numbers remain. For example, with number 5 and
        // referenceImageCount 6, it covers @Image5 to @Image6.
        if (number <= referenceImageCount)
            lines.Add($"@Image{number} to @Image{referenceImageCount} are supplied outfit and product images: give each a role and the look it belongs to.");
        // A background index of 0 or less adds no background line.
        if (backgroundImageIndex > 0)
            lines.Add($"@Image{backgroundImageIndex} is the target background plate: it replaces the scene in every segment and is never a look or identity.");
        // Built-in accessories appear by display name, followed by the custom names, joined with
        // the Chinese enumeration comma.
        var accessories = removed.Select(VideoAccessoryRemoval.DisplayName).Concat(removedCustom).ToList();
        if (accessories.Count > 0) lines.Add("Remove these accessories from the person in every segment: " + string.Join("、", accessories) + ".");
        // The 15-second cap matches the one the plan parser applies to generateSeconds.
        lines.Add("Split the video into consecutive segments at natural cuts or outfit changes; a segment generates at most 15 seconds.");
        lines.Add("""
            Answer with JSON only:
            {"summary": "...", "durationSeconds": 0,
             "identity": {"image": 0, "face": "...", "hair": "..."},
             "images": [{"image": 1, "role": "identity|complete_look|product_front|product_back|product_detail|independent_product|unused", "look": "look1", "position": "full_body|top|bottom|outerwear|shoes|bag|accessory"}],
             "subjects": [{"slot": 1, "label": "...", "description": "...", "images": [2], "segments": [1]}],
             "segments": [{"start": 0.0, "end": 5.0, "look": "look1", "type": "look|intro_live|bridge", "generateSeconds": 5.0, "reason": "...", "prompt": "..."}]}
            """);
        return string.Join("\n", lines);
    }
}
