using System.Globalization;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    private static Brush ThemeBrush(string key) => (Brush)Application.Current.Resources[key];

    /// <summary>A byte count as shown to the user (KB, MB, GB); text that is not a number is shown as it is.</summary>
    private static string FormatSize(string bytes)
    {
        if (!double.TryParse(bytes, NumberStyles.Float, CultureInfo.InvariantCulture, out var size)) return bytes;
        string[] units = ["B", "KB", "MB", "GB"];
        var unit = 0;
        for (; size >= 1024 && unit < units.Length - 1; unit++) size /= 1024;
        return unit == 0 ? $"{size:0} B" : $"{size:0.#} {units[unit]}";
    }

    /// <summary>A cloud activity entry counts as paused when the local request for its operation has its polling paused.</summary>
    private bool IsTaskPaused(JsonElement task) => _pending.Any(p => p.Operation == Text(task, "operation_id") && IsTaskPaused(p));

    /// <summary>Drops a cleared failed request from the local pending list and saves the list.</summary>
    private void CleanupFailedPendingBoards(PendingRequest failure)
    {
        if (_pending.RemoveAll(x => x.Garment == failure.Garment && x.Key == failure.Key) > 0) SavePending();
    }
}
