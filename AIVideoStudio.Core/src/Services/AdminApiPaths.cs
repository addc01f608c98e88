namespace AIVideoStudio.Core.Services;

/// <summary>Admin-side task kinds, named by the API path that submits them.</summary>
public static class AdminApiPaths
{
    public const string CompanionLookGap = "api/admin/style-library/companion-look-gap";
}
