namespace AIVideoStudio.Core.Services;

/// <summary>
/// Body sizes in cm derived from a <see cref="DigitalHumanSpec"/>: each gender has natural
/// proportions of the height, and each slider step changes its measure by 1.5 %.
/// </summary>
public static class DigitalHumanMeasurements
{
    public const int MinHeightCm = 145;
    public const int MaxHeightCm = 200;
    public const int MinHeadScale = 85;
    public const int MaxHeadScale = 115;
    private const double StepPercent = 0.015;

    public sealed record Measurements(double ShoulderCm, double BustCm, double WaistCm, double HipCm, double InseamCm, double HeadCm, double HeightCm)
    {
        /// <summary>How many head heights make up the body.</summary>
        public double HeadRatio => HeightCm / HeadCm;
    }

    /// <summary>The spec with every value brought into the range the editor allows.</summary>
    public static DigitalHumanSpec WithMeasurements(DigitalHumanSpec spec) => spec with
    {
        HeightCm = Math.Clamp(spec.HeightCm, MinHeightCm, MaxHeightCm),
        Shoulder = Math.Clamp(spec.Shoulder, -10, 10),
        Bust = Math.Clamp(spec.Bust, -10, 10),
        Waist = Math.Clamp(spec.Waist, -10, 10),
        Hip = Math.Clamp(spec.Hip, -10, 10),
        Leg = Math.Clamp(spec.Leg, -10, 10),
        HeadScale = Math.Clamp(spec.HeadScale, MinHeadScale, MaxHeadScale),
        MakeupIntensity = Math.Clamp(spec.MakeupIntensity, 0, 100),
        Notes = spec.Notes.Trim(),
    };

    public static Measurements FromSpec(DigitalHumanSpec spec)
    {
        var male = spec.Gender == "MALE";
        double height = spec.HeightCm;
        double Size(double share, int steps) => height * share * (1 + steps * StepPercent);
        return new Measurements(
            ShoulderCm: Size(male ? 0.255 : 0.227, spec.Shoulder),
            BustCm: Size(male ? 0.53 : 0.49, spec.Bust),
            WaistCm: Size(male ? 0.44 : 0.37, spec.Waist),
            HipCm: Size(male ? 0.53 : 0.52, spec.Hip),
            InseamCm: Size(male ? 0.46 : 0.45, spec.Leg),
            HeadCm: height / 7.5 * spec.HeadScale / 100,
            HeightCm: height);
    }
}
