namespace Zalsarix.Launcher.Helpers;

/// <summary>Progress com callback imediato, sem o SynchronizationContext do Progress&lt;T&gt;.</summary>
public sealed class ActionProgress<T> : IProgress<T>
{
    private readonly Action<T> _action;
    public ActionProgress(Action<T> action) => _action = action;
    /// <summary>
    /// Runs on the reporting thread, so UI callers must marshal to the dispatcher themselves.
    /// </summary>
    public void Report(T value) => _action(value);
}
