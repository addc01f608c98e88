namespace AIVideoStudio.App;

/// <summary>The buttons of a <see cref="MessageBox"/>; the values are the Win32 MB_ flags.</summary>
public enum MessageBoxButton
{
    OKCancel = 0x1
}
