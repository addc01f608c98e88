namespace AIVideoStudio.Core.Services;

/// <summary>
/// Keeps a group-style action to the sign-in scope and lifetime it started under: every call is
/// checked before and after it runs, and the confirmation being worked on is held here.
/// </summary>
public sealed class GroupStyleActionGuard(string scope, CancellationToken lifetime)
{
    public string Scope { get; } = scope;
    public GroupStyleConfirmation? Current { get; private set; }

    /// <summary>Throws when the scope has changed or the lifetime has ended.</summary>
    public void Check(string currentScope)
    {
        lifetime.ThrowIfCancellationRequested();
        if (currentScope != Scope) throw new InvalidOperationException("登录身份已变化，请刷新后重新操作。");
    }

    public async Task<T> DispatchAsync<T>(string currentScope, Func<CancellationToken, Task<T>> call)
    {
        Check(currentScope);
        var result = await call(lifetime);
        Check(currentScope);
        return result;
    }
}
