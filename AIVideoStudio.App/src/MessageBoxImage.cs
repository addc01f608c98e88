namespace AIVideoStudio.App;

/// <summary>The icon of a <see cref="MessageBox"/>; the values are the Win32 MB_ICON flags.</summary>
public enum MessageBoxImage
{
    Question = 0x20,
    Warning = 0x30
}
