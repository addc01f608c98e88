namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage
{
}
