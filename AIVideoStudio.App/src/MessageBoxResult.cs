namespace AIVideoStudio.App;

/// <summary>The button that closed a <see cref="MessageBox"/>; the values are the Win32 ID codes.</summary>
public enum MessageBoxResult
{
    OK = 1
}
