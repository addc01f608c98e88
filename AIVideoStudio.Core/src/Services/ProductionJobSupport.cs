namespace AIVideoStudio.Core.Services;

/// <summary>Shared prices of the production jobs.</summary>
public static class ProductionJobSupport
{
    /// <summary>Cents charged per finished scene image: the ¥0.50 a picture the OOTD quote shows.</summary>
    public const int CreativeCostPerShot = 50;
}
