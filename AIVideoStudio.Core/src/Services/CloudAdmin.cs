namespace AIVideoStudio.Core.Services;

/// <summary>Role checks from the roles claim of the token in use ("admin", "owner", "print-center").</summary>
public static class CloudAdmin
{
    private static bool HasRole(AppSettings settings, string role) =>
        CloudTokenClaims.Read(CloudIdentity.ActiveToken(settings))?.Roles.Contains(role, StringComparer.OrdinalIgnoreCase) == true;

    /// <summary>The site owner; an owner is an admin too.</summary>
    public static bool IsSignedInAsOwner(AppSettings settings) => HasRole(settings, "owner");

    public static bool IsSignedInAsAdmin(AppSettings settings) => IsSignedInAsOwner(settings) || HasRole(settings, "admin");

    public static bool CanUseVideoDownload(AppSettings settings) => IsSignedInAsAdmin(settings);

    public static bool CanUsePrintCenter(AppSettings settings) => IsSignedInAsAdmin(settings) || HasRole(settings, "print-center");
}
