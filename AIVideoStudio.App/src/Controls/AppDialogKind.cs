namespace AIVideoStudio.App.Controls;

/// <summary>What a styled dialog reports: it picks the accent colour, the icon and the default buttons.</summary>
public enum AppDialogKind
{
    Info,
    Success,
    Warning,
    Error,
    Confirmation,
    Danger,
    Action
}
