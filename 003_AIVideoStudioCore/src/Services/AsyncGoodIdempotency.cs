using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>Idempotency keys of paid jobs, so that a job submitted again is not paid for twice.</summary>
public static class AsyncGoodIdempotency
{
    /// <summary>
    /// The key of one operation of a product made on this machine: the same operation always gives
    /// the same key, unless <paramref name="fresh"/> asks for a new attempt.
    /// </summary>
    public static string ForLocal(string kind, string garment, string operation, bool fresh)
    {
        var text = kind + "\n" + garment + "\n" + operation + (fresh ? "\n" + Guid.NewGuid().ToString("N") : "");
        return kind + ":" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..32].ToLowerInvariant();
    }
}
