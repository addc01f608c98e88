/*
 * Exercises the settings file and the data folder. SaveSettings must write settings.json under
 * AppPaths.RootDirectory, put the saved object into Services.Settings and raise SettingsChanged
 * once. A scheduled data-folder move takes effect only when ApplyPendingDataLocation runs. The
 * DataFolder collection keeps these tests from running in parallel with others in that collection,
 * since all of them touch process-wide paths.
 */
using AIVideoStudio.App;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Infrastructure;

[Collection("DataFolder")]
public class SettingsAndDataFolderTests
{
    [Fact]
    public void SavedSettingsAreWrittenUnderTheDataFolderAndReadBack()
    {
        var raised = 0;
        Action onChanged = () => raised++;
        // Services is static, so the handler is removed in finally; left attached, it would keep
        // counting raises from later tests.
        Services.SettingsChanged += onChanged;
        try
        {
            // Editing a clone leaves Services.Settings unchanged until SaveSettings swaps in this
            // instance, which Assert.Same checks below.
            var settings = Services.CloneCurrentSettings();
            settings.CloudBaseUrl = "http://127.0.0.1:1/";
            settings.CloudMainAccountId = 42;
            settings.RemovedVideoAccessoriesCustom = ["胸牌"];
            Services.SaveSettings(settings);

            var read = SettingsStore.Load();
            Assert.Equal(Path.Combine(AppPaths.RootDirectory, "settings.json"), SettingsStore.FilePath);
            Assert.Equal("http://127.0.0.1:1/", read.CloudBaseUrl);
            Assert.Equal(42, read.CloudMainAccountId);
            Assert.Equal(["胸牌"], read.RemovedVideoAccessoriesCustom);
            Assert.Same(settings, Services.Settings);
            Assert.Equal(1, raised);
        }
        finally
        {
            Services.SettingsChanged -= onChanged;
        }
    }

    [Fact]
    public void ScheduledMoveCopiesTheDataAtTheNextStartAndAFailureIsKeptForTheNotice()
    {
        var original = AppPaths.RootDirectory;
        var target = Path.Combine(Path.GetTempPath(), "aivideo-move-" + Guid.NewGuid().ToString("N"));
        try
        {
            Directory.CreateDirectory(Path.Combine(original, "jobs"));
            File.WriteAllText(Path.Combine(original, "jobs", "a.json"), "{}");
            // A target inside the current root is refused at scheduling time, before anything is
            // copied.
            Assert.Throws<InvalidOperationException>(() => AppPaths.DataLocation.Schedule(original, Path.Combine(original, "sub")));

            AppPaths.DataLocation.Schedule(original, target);
            Assert.Equal(Path.GetFullPath(target), AppPaths.DataLocation.PendingRoot);
            // Scheduling only records PendingRoot; the root moves at the next
            // ApplyPendingDataLocation, as at the next start.
            Assert.Equal(original, AppPaths.RootDirectory);

            AppPaths.ApplyPendingDataLocation();
            Assert.Null(AppPaths.DataLocationError);
            Assert.Null(AppPaths.DataLocation.PendingRoot);
            Assert.Equal(Path.GetFullPath(target), AppPaths.RootDirectory);
            Assert.True(File.Exists(Path.Combine(target, "jobs", "a.json")));
            // The data is copied, not moved: the file remains in the original folder as well.
            Assert.True(File.Exists(Path.Combine(original, "jobs", "a.json")));

            // A folder that filled up after the move was scheduled is refused at start.
            var second = target + "-full";
            AppPaths.DataLocation.Schedule(AppPaths.RootDirectory, second);
            Directory.CreateDirectory(second);
            File.WriteAllText(Path.Combine(second, "other.txt"), "x");
            // The target was empty when scheduled but not when applied, so applying fails.
            // DataLocationError gets a message naming the folder, the current root stays, and the
            // pending move is still cleared.
            AppPaths.ApplyPendingDataLocation();
            Assert.Contains(second, AppPaths.DataLocationError);
            Assert.Equal(Path.GetFullPath(target), AppPaths.RootDirectory);
            Assert.Null(AppPaths.DataLocation.PendingRoot);
        }
        finally
        {
            // Removing the saved location record and applying again undoes these moves for the
            // tests that follow.
            File.Delete(Path.Combine(AppPaths.LocalDirectory, "data-location.json"));
            AppPaths.ApplyPendingDataLocation();
            foreach (var folder in new[] { target, target + "-full" })
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }
}
