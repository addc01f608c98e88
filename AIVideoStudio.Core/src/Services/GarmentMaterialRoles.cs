namespace AIVideoStudio.Core.Services;

/// <summary>What a reviewed source photo shows, as its colour evidence role.</summary>
public static class GarmentMaterialRoles
{
    /// <summary>The garment itself in one colour.</summary>
    public const int Product = 0;
    /// <summary>A close-up of fabric or a detail.</summary>
    public const int Detail = 1;
    /// <summary>Not yet known.</summary>
    public const int Unknown = 2;
    /// <summary>The garment worn (a style photo); not colour evidence.</summary>
    public const int Style = 3;
    /// <summary>A composition label; not colour evidence.</summary>
    public const int Composition = 4;
    /// <summary>A size chart.</summary>
    public const int SizeChart = 5;
}
