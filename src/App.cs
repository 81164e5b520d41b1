/*
 * Keeps the player to a single running copy per session and reports UI-thread errors. A named
 * mutex decides which process is primary. A later process sends one "ACTIVATE" line over a named
 * pipe to bring the primary's player forward, then shuts down. The primary listens on that pipe in
 * the background and shows the player on the dispatcher. On exit it stops the listener, then
 * releases the mutex.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using music.Services;

namespace music;

public partial class App : Application
{
    /// <summary>
    /// The Local\ prefix scopes the mutex to the current user session, so copies running in other
    /// sessions do not block each other.
    /// </summary>
    private const string MutexName = @"Local\QingYin.MusicPlayer.SingleInstance";
    private const string PipeName = "QingYin.MusicPlayer.Activate";

    private Mutex? _instanceMutex;
    private CancellationTokenSource? _activationStop;
    private Task? _activationTask;
    private MainWindow _mainWindow = null!;
    private bool _isPrimary;

    protected override void OnStartup(StartupEventArgs e)
    {
        // Closing windows does not end the app by itself; shutdown happens explicitly, either in
        // MainWindowClosed or on the secondary path below.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        DispatcherUnhandledException += HandleDispatcherException;

        // With initial ownership requested, firstInstance is true only when this call created the
        // mutex, and this thread then owns it.
        _instanceMutex = new Mutex(true, MutexName, out var firstInstance);

        if (!firstInstance)
        {
            TryActivateExistingInstance();
            _isPrimary = false;
            Shutdown();
            return;
        }

        _isPrimary = true;
        _activationStop = new CancellationTokenSource();
        // The listener starts before the window exists, which is why the dispatched callback
        // checks _mainWindow for null.
        _activationTask = ListenForActivationAsync(_activationStop.Token);

        _mainWindow = new MainWindow();
        MainWindow = _mainWindow;
        _mainWindow.Closed += MainWindowClosed;
        _mainWindow.Show();

        base.OnStartup(e);
    }

    private void MainWindowClosed(object? sender, EventArgs e)
    {
        if (_isPrimary && Current is App)
        {
            Shutdown();
        }
    }

    private async Task ListenForActivationAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                // A new single-instance server is created for each connection and disposed at the
                // end of that loop pass, so each connection carries at most one message.
                await using var server = new NamedPipeServerStream(
                    PipeName,
                    PipeDirection.In,
                    maxNumberOfServerInstances: 1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous);

                await server.WaitForConnectionAsync(token).ConfigureAwait(false);

                using var reader = new StreamReader(server);
                // Only the first line is read; any text other than an exact ordinal "ACTIVATE" is
                // ignored.
                var message = await reader.ReadLineAsync(token).ConfigureAwait(false);
                if (string.Equals(message, "ACTIVATE", StringComparison.Ordinal) && !token.IsCancellationRequested)
                {
                    // After ConfigureAwait(false) this code may run off the UI thread, so window
                    // work is queued to the dispatcher without awaiting it.
                    _ = Dispatcher.BeginInvoke(DispatcherPriority.Normal, () =>
                    {
                        // Checked again because the queued callback can run after exit has begun.
                        if (!_isPrimary || token.IsCancellationRequested || _mainWindow is null)
                        {
                            return;
                        }

                        try
                        {
                            _mainWindow.ShowPlayer();
                        }
                        catch (InvalidOperationException)
                        {
                            // The dispatcher or window is already shutting down.
                        }
                    });
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (IOException) when (!token.IsCancellationRequested)
            {
                // If cancellation arrives during this delay, the cancellation exception leaves the
                // method; OnExit absorbs the resulting AggregateException.
                await Task.Delay(100, token).ConfigureAwait(false);
            }
            catch (ObjectDisposedException) when (token.IsCancellationRequested)
            {
                break;
            }
        }
    }

    private static void TryActivateExistingInstance()
    {
        // Each attempt allows up to 250 ms to connect plus an 80 ms pause, so the worst case is
        // about 8 × 330 ms ≈ 2.6 s before giving up silently.
        for (var attempt = 0; attempt < 8; attempt++)
        {
            try
            {
                using var client = new NamedPipeClientStream(
                    ".",
                    PipeName,
                    PipeDirection.Out,
                    PipeOptions.Asynchronous);
                client.Connect(250);
                using var writer = new StreamWriter(client) { AutoFlush = true };
                writer.WriteLine("ACTIVATE");
                break;
            }
            catch (IOException)
            {
                // The first instance may still be starting.
                Thread.Sleep(80);
            }
            catch (TimeoutException)
            {
                Thread.Sleep(80);
            }
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _activationStop?.Cancel();
        try
        {
            // A bounded wait keeps exit from hanging on the pipe listener.
            _activationTask?.Wait(500);
        }
        catch (AggregateException)
        {
            // The background pipe task may already be shutting down during exit.
        }

        _activationStop?.Dispose();
        _activationStop = null;

        if (_isPrimary)
        {
            try
            {
                // Only the primary owns the mutex; ReleaseMutex throws ApplicationException when
                // the calling thread is not its owner.
                _instanceMutex?.ReleaseMutex();
            }
            catch (ApplicationException)
            {
                // The mutex was not owned by this thread.
            }
        }

        _instanceMutex?.Dispose();
        _instanceMutex = null;
        base.OnExit(e);
    }

    private void HandleDispatcherException(object sender, DispatcherUnhandledExceptionEventArgs args)
    {
        // These exceptions are left unhandled so the process terminates instead of continuing in a
        // corrupt state.
        if (args.Exception is OutOfMemoryException or AccessViolationException)
        {
            return;
        }

        try
        {
            Directory.CreateDirectory(StateStore.DataDirectory);
            File.AppendAllText(
                Path.Combine(StateStore.DataDirectory, "errors.log"),
                $"{DateTimeOffset.Now} {args.Exception}{Environment.NewLine}");
        }
        catch (IOException)
        {
            // Diagnostics must never destabilize the player.
        }
        catch (UnauthorizedAccessException)
        {
            // Diagnostics are optional; the player must keep running.
        }

        MessageBox.Show(
            $"操作未完成，请重试。\n{args.Exception.Message}",
            "清音",
            MessageBoxButton.OK,
            MessageBoxImage.Warning);
        // Marking the exception as handled keeps the player running after the warning is
        // dismissed.
        args.Handled = true;
    }
}
