using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App;

public static partial class Services
{
    public static class DataPaths
    {
        /// <summary>The supplier import's journal: the last plan with its per-style results.</summary>
        public static string Units => Path.Combine(AppPaths.RootDirectory, "supplier-import", "units.json");
    }
}
