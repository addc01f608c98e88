/*
 * Filters, trashes, restores and opens print styles on this page, and resets the library view when
 * it is empty. Trash and restore each post to a style endpoint built from the style's id. Each
 * then awaits Reload before calling Render. Trashed styles are handled apart from the rest: the
 * filter shows them only under "trashed", opening skips them, and activating one restores it
 * instead.
 */
using System; using System.Linq; using System.Collections.Generic; using System.IO; using System.Net; using System.Net.Http; using System.Net.Http.Json; using System.Security.Cryptography; using System.Text; using System.Text.Json; using System.Diagnostics; using System.Collections.ObjectModel; using System.ComponentModel; using System.Collections.Concurrent; using System.Threading; using System.Threading.Tasks;

using Microsoft.UI.Dispatching; using Microsoft.UI.Xaml; using Microsoft.UI.Xaml.Controls; using Microsoft.UI.Xaml.Controls.Primitives; using Microsoft.UI.Xaml.Media; using Microsoft.UI.Xaml.Media.Animation; using Microsoft.UI.Xaml.Media.Imaging; using Microsoft.UI.Xaml.Markup; using Microsoft.UI.Xaml.Data; using Microsoft.UI.Windowing; using Microsoft.UI.Input; using Windows.Foundation; using Windows.Foundation.Collections; using Windows.Graphics; using Windows.Storage; using Windows.Storage.Pickers; using Windows.Storage.Streams; using Windows.UI; using WinRT.Interop; using AIVideoStudio.Core.Services; using AIVideoStudio.App.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    static bool MatchesStyleFilter(JsonElement style, string filter, string query)
    {
        string status = S(style, "status");
        // Trashed styles pass only the "trashed" filter, and every other filter excludes them; for
        // example, status "draft" fails under "trashed".
        if (filter == "trashed" ? status != "trashed" : status == "trashed") return false;
        // Any filter other than "all" or "trashed" must equal the status exactly.
        if (filter != "all" && filter != "trashed" && status != filter) return false;
        // An empty query keeps every style that passed the status checks.
        if (query.Length == 0) return true;
        // The name, code and colors are joined with spaces and searched case-insensitively, so a
        // query such as "red blue" can match across two adjacent colors.
        return (S(P(style), "name") + " " + S(P(style), "code") + " " + string.Join(" ", A(P(style), "colors"))).Contains(query, StringComparison.OrdinalIgnoreCase);
    }

    async Task TrashStyleAsync(JsonElement style)
    {
        // If the user cancels, the method returns before any request is sent.
        if (!await AppDialogs.ConfirmAsync("移入回收站？", "该款式及商品中心快照会保留，之后可从“回收站”中恢复。", "移入回收站", "取消", false, null, null)) return;
        await Api("styles/" + S(style, "id") + "/trash", null, HttpMethod.Post);
        await Reload();
        Render();
    }

    static void OpenUnlessTrashed(JsonElement style, string status, Func<JsonElement, Task> open)
    {
        // The task is discarded, so any exception from open is not observed here.
        if (status != "trashed") _ = open(style);
    }

    async Task RestoreOrOpenStyleAsync(JsonElement style, string status, Func<JsonElement, Task> open)
    {
        if (status == "trashed")
        {
            await Api("styles/" + S(style, "id") + "/restore", null, HttpMethod.Post);
            await Reload();
            Render();
        }
        else await open(style);
    }

    Task EmptyLibraryAction(bool allEmpty, Action<string> setFilter, TextBox search, Action refreshFilters, Action refreshStyles)
    {
        // When the whole library is empty, the page shows "blanks". Otherwise the filter and
        // search are cleared so the hidden styles appear again.
        if (allEmpty) return Show("blanks");
        setFilter("all");
        search.Text = "";
        refreshFilters();
        refreshStyles();
        return Task.CompletedTask;
    }
}
