namespace AIVideoStudio.Core.Services;

public static class FileStorage
{
    /// <summary>Long-video projects, one folder per project id.</summary>
    public static string ProjectsDirectory => Path.Combine(AppPaths.RootDirectory, "projects");
}
