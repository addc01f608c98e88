using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.Core.Services;

/// <summary>Paid cloud work runs only for a signed-in account whose billing the cloud can authorize.</summary>
public static class SubscriptionGuard
{
    public sealed record Decision(bool Cancelled);

    /// <summary>True while no signed-in billing is available, so paid work must not start.</summary>
    public static bool RequireActive() => !App.Services.CanUseCloudBilling;

    /// <summary>Lets <paramref name="feature"/> go ahead, or tells the user to sign in first and reports it cancelled.</summary>
    public static async Task<Decision> EnsureAllowedAsync(string feature, XamlRoot xamlRoot)
    {
        if (!RequireActive()) return new Decision(false);
        await new ContentDialog
        {
            XamlRoot = xamlRoot,
            Title = "需要登录",
            Content = $"「{feature}」会从账户余额扣费，请先登录云端账号。",
            CloseButtonText = "知道了",
        }.ShowAsync();
        return new Decision(true);
    }
}
