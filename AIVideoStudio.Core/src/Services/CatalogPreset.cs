namespace AIVideoStudio.Core.Services;

public static class CatalogPreset
{
    /// <summary>An accessory choice that names a whole accessory set (an existing folder) rather than one picture.</summary>
    public static bool IsResolvedAccessorySettingValue(string value) => !string.IsNullOrWhiteSpace(value) && Directory.Exists(value);
}
