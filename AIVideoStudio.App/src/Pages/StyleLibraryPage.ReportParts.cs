using System.Text.Json;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    // A grade as a rank for counting and sorting: HIGH 3, MEDIUM 2, LOW 1, anything else 0.
    private static int MatchGrade(JsonElement item, string field) => BatchText(item, field) switch
    {
        "HIGH" => 3,
        "MEDIUM" => 2,
        "LOW" => 1,
        _ => 0
    };

    private sealed partial class ReportCoverLoader
    {
        private async Task LoadPreviewAsync()
        {
            try { await page.LoadBatchProductCoverAsync(item, image, placeholder, counts, ct, gate); }
            finally { loading = false; }
        }
    }
}
