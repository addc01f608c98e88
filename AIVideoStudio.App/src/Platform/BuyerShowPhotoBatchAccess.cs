/*
 * Decides which buyer-show photo batches the active cloud identity may see or manage, by comparing
 * each batch's owner key with one built from the current token. Filter applies the visibility rule
 * and then collapses batches that share an id.
 */
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>买家秀素材管理的批次归属与账号授权。管理员恒有权限；远程、公开和内置批次所有人可见；普通账号只管理自己云端 token 对应的批次。</summary>
public static class BuyerShowPhotoBatchAccess
{
    public static string CurrentOwnerKey(AppSettings settings)
    {
        // Reads the main-account or subaccount token, whichever is active; the key is
        // kind:subject, and an empty result matches no batch owner.
        var claim = CloudTokenClaims.Read(CloudIdentity.IsUsingMainAccount(settings) ? settings.CloudAccountToken : settings.CloudSubaccountToken);
        return claim is not null && !string.IsNullOrWhiteSpace(claim.Subject) ? $"{claim.Kind}:{claim.Subject}" : "";
    }

    public static bool CanSee(BuyerShowPhotoBatch batch, AppSettings settings) =>
        batch.Remote
        || batch.Public
        || batch.BuiltIn
        || CloudAdmin.IsSignedInAsAdmin(settings)
        || CurrentOwnerKey(settings) is { Length: > 0 } owner
           && batch.OwnerKey is { Length: > 0 } ownerKey
           && CloudOwnerKey.Same(batch.OwnerKey, owner);

    /// <summary>
    /// Unlike CanSee, the remote, public and built-in flags grant nothing here; only an admin or
    /// the matching owner qualifies.
    /// </summary>
    public static bool CanManage(BuyerShowPhotoBatch batch, AppSettings settings) =>
        CloudAdmin.IsSignedInAsAdmin(settings)
        || CurrentOwnerKey(settings) is { Length: > 0 } owner
           && batch.OwnerKey is { Length: > 0 } ownerKey
           && CloudOwnerKey.Same(batch.OwnerKey, owner);

    public static IReadOnlyList<BuyerShowPhotoBatch> Filter(IEnumerable<BuyerShowPhotoBatch> batches, AppSettings settings)
        => batches
            .Where(batch => CanSee(batch, settings))
            .GroupBy(batch => batch.Id, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.OrderBy(batch => batch.Remote).First())
            .ToArray();
}
