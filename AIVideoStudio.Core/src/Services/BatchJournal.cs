using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>The keys a journaled batch request is sent and checked with.</summary>
public static class BatchJournal
{
    /// <summary>The idempotency key of <paramref name="operation"/> on a batch: sending it again cannot charge twice.</summary>
    public static string MutationKeyFor(string operation, string batchId) => operation + ":" + batchId;

    /// <summary>The request body's SHA-256, lowercase hex.</summary>
    public static string RequestShaOf(string requestJson) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(requestJson))).ToLowerInvariant();
}
