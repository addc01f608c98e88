using System.Runtime.CompilerServices;

namespace AIVideoStudio.Tests;

/// <summary>Points the app's data and log folders (AIVIDEO_DATA_ROOT) at a temporary folder, made before any test runs.</summary>
internal static class TestDataRoot
{
    [ModuleInitializer]
    internal static void Isolate() =>
        Environment.SetEnvironmentVariable("AIVIDEO_DATA_ROOT",
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "aivideo-tests", Environment.ProcessId.ToString())).FullName);
}

/// <summary>Tests that move or rewrite the data folder run alone, after the others.</summary>
[CollectionDefinition("DataFolder", DisableParallelization = true)]
public sealed class DataFolderCollection;
