namespace AIVideoStudio.App.Platform;

public static partial class UiResources
{
    /// <summary>Asks in the system message box, which blocks until answered; true when the user goes on.</summary>
    public static bool Confirm(string title, string message, string primaryText) =>
        MessageBox.Show($"{message}\n\n“确定”：{primaryText}", title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
}
