namespace AIVideoStudio.App.Platform;

/// <summary>The UI thread, for view models that must get back onto it.</summary>
public interface IUiDispatcher
{
    bool HasThreadAccess { get; }

    void Post(Action action);
}
