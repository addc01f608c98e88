namespace AIVideoStudio.Core.Services;

public static class TapExtensions
{
    /// <summary>Runs <paramref name="action"/> on <paramref name="value"/> and returns it, so an object can be filled where it is built.</summary>
    public static T Tap<T>(this T value, Action<T> action)
    {
        action(value);
        return value;
    }
}
