using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>An import prepared from Qianchuan drafts; its key tells whether a later import is for the same drafts and account.</summary>
public sealed class QianchuanSupplierImportPlan
{
    /// <summary>A hash of the token and each draft's shop, product and detail link, in order.</summary>
    public static string Key(IEnumerable<QianchuanSupplierImportDraft> drafts, string token)
    {
        var text = new StringBuilder(token);
        foreach (var draft in drafts) text.Append('\n').Append(draft.AccountId).Append('|').Append(draft.ProductId).Append('|').Append(draft.DetailUrl);
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text.ToString())))[..32].ToLowerInvariant();
    }
}
