using System.Collections.ObjectModel;

namespace AIVideoStudio.Core.Services;

public static class HistoryCollection
{
    /// <summary>
    /// Makes <paramref name="shown"/> list <paramref name="incoming"/> in its order, keeping each
    /// shown item whose key is still there (updated by <paramref name="refresh"/>) so that bound
    /// controls keep their state, inserting the new ones and removing the rest.
    /// </summary>
    public static void Reconcile<T>(ObservableCollection<T> shown, IReadOnlyList<T> incoming, Func<T, string> key, Action<T, T> refresh)
    {
        for (var index = 0; index < incoming.Count; index++)
        {
            var wanted = key(incoming[index]);
            var found = -1;
            for (var at = index; at < shown.Count && found < 0; at++)
                if (key(shown[at]) == wanted) found = at;
            if (found < 0)
            {
                shown.Insert(index, incoming[index]);
                continue;
            }
            if (found != index) shown.Move(found, index);
            refresh(shown[index], incoming[index]);
        }
        while (shown.Count > incoming.Count) shown.RemoveAt(shown.Count - 1);
    }
}
