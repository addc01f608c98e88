namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>The account token a Qianchuan import is prepared under when none is handed in.</summary>
    static string PreparedSupplierAssetsToken => Services.Settings.CloudAccountToken ?? "";
}
