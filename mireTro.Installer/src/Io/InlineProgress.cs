namespace mireTro.Installer.Io;

/// <summary>
/// Reports on the caller's thread at once, unlike Progress&lt;T&gt;, which posts to the captured
/// context and may run after the work has moved on.
/// </summary>
public sealed class InlineProgress<T> : IProgress<T>
{
    private readonly Action<T> _handler;

    public InlineProgress(Action<T> handler) => _handler = handler;

    public void Report(T value) => _handler(value);
}
