using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Reads the claims of a cloud session token (JWT form: the middle part is base64url JSON with
/// "sub", "kind" — "account" or "subaccount" — and optional "roles"). The signature is the server's
/// business; the client only reads who the token is for.
/// </summary>
public static class CloudTokenClaims
{
    public sealed record Claim(string Kind, string Subject, IReadOnlyList<string> Roles);

    /// <summary>The token's claims, or null when there is no token or it is not readable.</summary>
    public static Claim? Read(string? token)
    {
        var parts = token?.Split('.');
        if (parts is not { Length: 3 }) return null;
        try
        {
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            using var document = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            var root = document.RootElement;
            var subject = root.TryGetProperty("sub", out var sub) ? sub.ToString() : "";
            var kind = root.TryGetProperty("kind", out var kindElement) ? kindElement.GetString() ?? "" : "";
            var roles = root.TryGetProperty("roles", out var rolesElement) && rolesElement.ValueKind == JsonValueKind.Array
                ? rolesElement.EnumerateArray().Select(role => role.GetString() ?? "").ToArray()
                : [];
            return new Claim(kind, subject, roles);
        }
        catch (Exception error) when (error is FormatException or JsonException or InvalidOperationException or ArgumentException)
        {
            return null;
        }
    }
}
