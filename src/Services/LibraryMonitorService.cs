/*
 * Watches music folders and passes their file changes to a callback in batches. Configure replaces
 * the watchers, whose events are filtered and written to an unbounded channel; one worker started
 * in the constructor waits for events, pauses so a burst can build up, drains up to 512 changes
 * while collapsing repeated Changed events for a path, and hands the batch to the apply callback.
 * Failures go to the warning callback instead of stopping the worker, and DisposeAsync stops the
 * watchers, cancels the worker and waits for it.
 */
using System.IO;
using System.Threading.Channels;

namespace music.Services;

public sealed record LibraryChange(WatcherChangeTypes Kind, string Path, string? OldPath = null);

public sealed class LibraryMonitorService : IAsyncDisposable
{
    private readonly List<FileSystemWatcher> _watchers = [];
    private readonly Channel<LibraryChange> _events = Channel.CreateUnbounded<LibraryChange>(new UnboundedChannelOptions { SingleReader = true });
    private readonly CancellationTokenSource _stop = new();
    private readonly Task _worker;
    private readonly Func<IReadOnlyList<LibraryChange>, Task> _apply;
    private readonly Action<string> _warning;
    /// <summary>
    /// Set once by DisposeAsync; afterwards Configure creates no watchers and Enqueue drops
    /// changes.
    /// </summary>
    private bool _disposed;

    public LibraryMonitorService(Func<IReadOnlyList<LibraryChange>, Task> apply, Action<string> warning)
    {
        _apply = apply;
        _warning = warning;
        _worker = Task.Run(ProcessAsync);
    }

    public void Configure(IEnumerable<string> folders)
    {
        // Old watchers go first, so a new folder list replaces the old one; folders differing only
        // in case get a single watcher.
        foreach (var watcher in _watchers) watcher.Dispose();
        _watchers.Clear();
        if (_disposed) return;
        foreach (var folder in folders.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            try
            {
                if (!Directory.Exists(folder)) { _warning($"监控文件夹不可用：{folder}"); continue; }
                var watcher = new FileSystemWatcher(folder)
                {
                    IncludeSubdirectories = true,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite,
                    InternalBufferSize = 1024 * 32,
                };
                watcher.Created += (_, e) => Enqueue(new LibraryChange(WatcherChangeTypes.Created, e.FullPath));
                watcher.Changed += (_, e) => Enqueue(new LibraryChange(WatcherChangeTypes.Changed, e.FullPath));
                watcher.Deleted += (_, e) => Enqueue(new LibraryChange(WatcherChangeTypes.Deleted, e.FullPath));
                watcher.Renamed += (_, e) => Enqueue(new LibraryChange(WatcherChangeTypes.Renamed, e.FullPath, e.OldFullPath));
                // An error is only reported; changes it missed are not queued again.
                watcher.Error += (_, _) => _warning($"文件夹监控中断或事件缓冲区溢出，请使用“同步文件夹”补齐变化：{folder}");
                // Listed before it starts, so a watcher that fails to start is still disposed.
                _watchers.Add(watcher);
                watcher.EnableRaisingEvents = true;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException)
            {
                _warning($"监控失败：{folder}；{exception.Message}");
            }
        }
    }

    private void Enqueue(LibraryChange change)
    {
        var name = Path.GetFileName(change.Path);
        // Changes to files whose names carry these markers are dropped before queueing.
        if (name.StartsWith(".qingyin-", StringComparison.OrdinalIgnoreCase)
            || name.Contains(".cover-backup-", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        if (!_disposed) _events.Writer.TryWrite(change);
    }

    private async Task ProcessAsync()
    {
        try
        {
            while (await _events.Reader.WaitToReadAsync(_stop.Token))
            {
                // Waiting after the first event lets a burst from one copy or save fall into a
                // single batch.
                await Task.Delay(650, _stop.Token);
                var batch = new List<LibraryChange>();
                var seenChanges = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                while (_events.Reader.TryRead(out var change))
                {
                    // Only Changed events are collapsed per path within a batch; Created, Deleted
                    // and Renamed are all kept in order. Example: three Changed for one file plus
                    // its Deleted give a batch of two.
                    if (change.Kind == WatcherChangeTypes.Changed && !seenChanges.Add(change.Path)) continue;
                    batch.Add(change);
                    // Changes beyond 512 stay in the channel and are read on the next pass, after
                    // another pause.
                    if (batch.Count >= 512) break;
                }
                // A failing callback is reported and the loop goes on; cancellation during
                // shutdown ends the worker quietly.
                try { await _apply(batch); }
                catch (OperationCanceledException) when (_stop.IsCancellationRequested) { return; }
                catch (Exception exception) { _warning($"音乐库更新失败：{exception.Message}"); }
            }
        }
        catch (OperationCanceledException) { }
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        _disposed = true;
        foreach (var watcher in _watchers) watcher.Dispose();
        _watchers.Clear();
        // Cancelling wakes the worker from its wait or delay; completing the writer also ends the
        // read loop.
        _stop.Cancel();
        _events.Writer.TryComplete();
        await _worker;
        // Disposed only after the worker has finished with its token.
        _stop.Dispose();
    }
}
