namespace AIVideoStudio.Core.Services;

/// <summary>Where the app keeps its data: beside the program when it runs portable (a "portable" file there), else the data folder.</summary>
public static class AVideoBranding
{
    public static string EnsurePortableStorage(string baseDirectory)
    {
        var root = File.Exists(Path.Combine(baseDirectory, "portable")) ? Path.Combine(baseDirectory, "data") : AppPaths.RootDirectory;
        Directory.CreateDirectory(root);
        return root;
    }

    public static string ProjectsDirectory(string root) => Directory.CreateDirectory(Path.Combine(root, "projects")).FullName;
}
