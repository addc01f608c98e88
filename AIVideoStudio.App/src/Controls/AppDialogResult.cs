namespace AIVideoStudio.App.Controls;

/// <summary>The footer button that closed a dialog; None when it was not shown or was dismissed another way.</summary>
public enum AppDialogResult
{
    None,
    Primary,
    Secondary,
    Close
}
