namespace AIVideoStudio.Core.Services;

/// <summary>
/// The body, makeup and hair a digital human is made with. Body sliders are steps of -10 to 10
/// away from the gender's natural proportions; HeadScale is the head's size in percent.
/// </summary>
public sealed record DigitalHumanSpec
{
    public string Gender { get; init; } = "FEMALE";
    public int HeightCm { get; init; } = 172;
    public string BodyPreset { get; init; } = "natural";
    public int Shoulder { get; init; }
    public int Bust { get; init; }
    public int Waist { get; init; }
    public int Hip { get; init; }
    public int Leg { get; init; }
    public int HeadScale { get; init; } = 100;
    public string MakeupPreset { get; init; } = "natural";
    public int MakeupIntensity { get; init; } = 50;
    public string Hairstyle { get; init; } = "preserve";
    public string HairColor { get; init; } = "preserve";
    public string Notes { get; init; } = "";
    public string? SourceModelId { get; init; }

    /// <summary>Throws <see cref="ArgumentException"/> for a value outside what the editor allows.</summary>
    public void Validate()
    {
        if (Gender is not ("FEMALE" or "MALE")) throw new ArgumentException("性别只能是女或男。");
        if (HeightCm is < DigitalHumanMeasurements.MinHeightCm or > DigitalHumanMeasurements.MaxHeightCm)
            throw new ArgumentException($"身高需在 {DigitalHumanMeasurements.MinHeightCm}–{DigitalHumanMeasurements.MaxHeightCm} cm 之间。");
        if (new[] { Shoulder, Bust, Waist, Hip, Leg }.Any(value => value is < -10 or > 10))
            throw new ArgumentException("体型调整需在 -10 到 10 之间。");
        if (HeadScale is < DigitalHumanMeasurements.MinHeadScale or > DigitalHumanMeasurements.MaxHeadScale)
            throw new ArgumentException($"头部比例需在 {DigitalHumanMeasurements.MinHeadScale}%–{DigitalHumanMeasurements.MaxHeadScale}% 之间。");
        if (MakeupIntensity is < 0 or > 100) throw new ArgumentException("妆容强度需在 0–100% 之间。");
        if (Notes.Length > 500) throw new ArgumentException("补充说明最多 500 字。");
    }
}
