namespace AIVideoStudio.Core.Services;

/// <summary>
/// What one image is for on the page ("hero", "model", "detail", "look", "size_chart", …), its
/// place among the images, its colour and why it was given the role.
/// </summary>
public sealed record DetailProductionImageRole(string ImageId, string Role, int Order, string? ColorName, string Evidence, bool Confirmed)
{
    /// <summary>The order an edited role keeps: the earlier role's, else the image's place in the input.</summary>
    public static int ResolveEditorOrder(DetailProductionImageRole? original, int position) => original?.Order ?? position;

    /// <summary>Roles that show a close-up; together they fill the detail section.</summary>
    public static bool IsDetail(string role) => role is "detail" or "fabric" or "hood" or "zipper" or "edge";
}
