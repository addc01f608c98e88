namespace AIVideoStudio.Core.Services;

/// <summary>
/// Reads a capture look from a stored value or from the words of a style's analysis, and writes
/// it back as a JSON value or as the prompt clause that tells the image model how the shot is taken.
/// </summary>
public static class CaptureLookPolicy
{
    // Checked in this order, so a text that names a selfie and a phone counts as a selfie.
    private static readonly (CaptureLook Look, string[] Cues)[] Cues =
    [
        (CaptureLook.PhoneSelfie, ["selfie", "自拍", "mirror", "对镜", "镜前", "front camera", "前置"]),
        (CaptureLook.PhoneInfluencer, ["influencer", "博主", "网红", "instagram", "tiktok", "小红书", "ootd"]),
        (CaptureLook.PhoneSnapshot, ["phone", "手机", "iphone", "snapshot", "随手拍", "抓拍"]),
        (CaptureLook.CameraFilm, ["film", "胶片", "35mm", "grain", "颗粒", "halation", "portra", "kodak"]),
        (CaptureLook.CameraStudio, ["studio", "影棚", "棚拍", "白棚", "softbox", "strobe", "seamless", "catalog"]),
        (CaptureLook.CameraEditorial, ["editorial", "杂志", "大片", "magazine", "campaign", "lookbook"]),
    ];

    public static string JsonValue(CaptureLook look) => look switch
    {
        CaptureLook.CameraStudio => "camera_studio",
        CaptureLook.CameraFilm => "camera_film",
        CaptureLook.PhoneSelfie => "phone_selfie",
        CaptureLook.PhoneInfluencer => "phone_influencer",
        CaptureLook.PhoneSnapshot => "phone_snapshot",
        _ => "camera_editorial",
    };

    public static bool IsPhoneCapture(CaptureLook? look) =>
        look is CaptureLook.PhoneSelfie or CaptureLook.PhoneInfluencer or CaptureLook.PhoneSnapshot;

    /// <summary>
    /// A declared value (JSON value or name) decides alone; otherwise the text's cues decide, and
    /// a text without any cue gives <see cref="CaptureLook.Natural"/>.
    /// </summary>
    public static CaptureLook Parse(string? declared, string? text)
    {
        if (!string.IsNullOrWhiteSpace(declared))
        {
            var value = declared.Trim();
            foreach (var look in Enum.GetValues<CaptureLook>())
                if (string.Equals(JsonValue(look), value, StringComparison.OrdinalIgnoreCase)) return look;
            if (Enum.TryParse<CaptureLook>(value.Replace("_", ""), true, out var named)) return named;
            return Detect(value) ?? CaptureLook.Natural;
        }
        return Detect(text) ?? CaptureLook.Natural;
    }

    /// <summary>
    /// The camera signature's medium decides first; otherwise the look named by most of the texts
    /// (photo summaries, then the photography line) wins. Null when nothing names a look.
    /// </summary>
    public static CaptureLook? Resolve(StyleCameraSignature? signature, IEnumerable<string?>? cues, string? photography)
    {
        var texts = (cues ?? []).Append(photography).Where(text => !string.IsNullOrWhiteSpace(text)).ToArray();
        if (signature is not null)
        {
            var medium = string.Join(" ", signature.Medium, signature.Evidence);
            if (Detect(medium) is { } fromSignature)
            {
                // A phone medium keeps the kind of phone shot the photos show; a camera medium keeps the camera kind.
                var fromTexts = Vote(texts);
                return IsPhoneCapture(fromSignature) == IsPhoneCapture(fromTexts) && fromTexts is { } refined
                    ? refined : fromSignature;
            }
        }
        return Vote(texts);
    }

    public static string Prompt(CaptureLook look) => look switch
    {
        CaptureLook.CameraStudio =>
            "Professional studio camera photograph: softbox or strobe key light, clean controlled shadows, 85mm-class lens compression, crisp focus on the garment, catalog-grade colour.",
        CaptureLook.CameraFilm =>
            "Analogue film camera photograph: 35mm film grain, gentle halation on highlights, soft contrast roll-off, slightly warm film colour, real lens vignetting.",
        CaptureLook.PhoneSelfie =>
            "Smartphone selfie taken by the model: front camera or mirror, arm's-length distance, phone-wide perspective, deep focus, phone HDR and sensor noise.",
        CaptureLook.PhoneInfluencer =>
            "Smartphone photograph taken by a friend in an influencer style: rear phone camera at chest-to-eye height, slight wide angle, deep focus, casual off-centre framing, phone HDR colour.",
        CaptureLook.PhoneSnapshot =>
            "Casual smartphone snapshot: rear phone camera held by hand, slight tilt, deep focus, available light, candid unposed moment, phone sensor noise.",
        _ =>
            "Editorial camera photograph: full-frame camera, natural or motivated light, 35-85mm lens, shallow to medium depth of field, magazine-grade composition and colour.",
    };

    private static CaptureLook? Detect(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        foreach (var (look, cues) in Cues)
            if (cues.Any(cue => text.Contains(cue, StringComparison.OrdinalIgnoreCase))) return look;
        return null;
    }

    private static CaptureLook? Vote(IEnumerable<string?> texts)
    {
        // Ties go to the look listed first in Cues.
        var counts = texts.Select(Detect).OfType<CaptureLook>().GroupBy(look => look)
            .Select(group => (Look: group.Key, Count: group.Count())).ToArray();
        if (counts.Length == 0) return null;
        var order = Cues.Select(entry => entry.Look).ToList();
        return counts.OrderByDescending(entry => entry.Count).ThenBy(entry => order.IndexOf(entry.Look)).First().Look;
    }
}
