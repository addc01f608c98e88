/*
 * Opens the user guide with the system launcher, using the trimmed configured address when one is
 * set and the built-in default otherwise.
 */
using Windows.System;

namespace AIVideoStudio.App.Platform;

public static class GuideLink
{
    private const string DefaultUrl = "https://docs.example:18444/cloud/guide";

    public static string Url =>
        string.IsNullOrWhiteSpace(Services.Settings.GuideUrl)
            ? DefaultUrl
            : Services.Settings.GuideUrl.Trim();

    public static async Task<bool> OpenAsync()
    {
        try
        {
            // Building the Uri inside the try means a malformed configured address ends up in the
            // catch and returns false.
            return await Launcher.LaunchUriAsync(new Uri(Url));
        }
        catch (Exception ex)
        {
            Services.Logger.Write($"打开使用说明时出错：{ex.Message}");
            return false;
        }
    }
}
