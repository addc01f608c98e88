namespace AIVideoStudio.App;

public sealed partial class MainWindow
{
    /// <summary>The app's main window once it has been created.</summary>
    public static MainWindow? Current => App.Window;
}
