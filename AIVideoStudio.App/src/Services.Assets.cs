namespace AIVideoStudio.App;

public static partial class Services
{
    /// <summary>Where a product's local images stand: still being detected, or ready to generate from.</summary>
    public enum AssetReadiness
    {
        Detecting,
        Ready,
    }
}
