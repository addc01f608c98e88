namespace AIVideoStudio.App;

public static partial class Services
{
    /// <summary>Product folders whose identified data is being rebuilt, so their images are not taken as final meanwhile.</summary>
    public static class IdentifyStateService
    {
        private static readonly HashSet<string> Reconciling = new(StringComparer.OrdinalIgnoreCase);

        public static void SetReconciling(DirectoryInfo folder, bool reconciling)
        {
            lock (Reconciling)
            {
                if (reconciling) Reconciling.Add(folder.FullName);
                else Reconciling.Remove(folder.FullName);
            }
        }
    }
}
