/*
 * Plays local audio files through one lazily built LibVLC engine and one reused MediaPlayer, with
 * every change to the player, media and settings serialized through a single-slot semaphore.
 * OpenAsync releases the previous media, parses the new file, attaches event handlers tied to a
 * session number and starts playback. The native Playing event then queues ApplyPendingAsync,
 * which reapplies the restore position, volume, rate, output device and any deferred pause under
 * the same gate. ReleaseMedia increments the session, so handlers and queued work from an older
 * track carry a stale number. Changing replay gain discards the engine and player so the next open
 * rebuilds them, and Dispose tears down media, player and engine in that order.
 */
using LibVLCSharp.Shared;
using System.Globalization;
using System.IO;
using System.Threading;

namespace music.Services;

/// <summary>
/// Adapts LibVLC's valuable native lifecycle to async WPF operations: one reusable engine/player,
/// serial playback mutations, immediate volume/rate feedback, event-driven state, and exact teardown.
/// </summary>
public sealed class PlaybackService : IDisposable
{
    /// <summary>
    /// Lazy, so the native engine is built only on first use. SetReplayGainAsync replaces it,
    /// because the replay-gain mode is fixed into the engine's options when it is constructed.
    /// </summary>
    private Lazy<LibVLC> _engine;
    private MediaPlayer? _player;
    private Media? _media;
    private string? _path;
    /// <summary>
    /// Holds the unsubscribe closure for the current media's handlers. ReleaseMedia runs it and
    /// clears it so that a reused player never raises events for a previous path.
    /// </summary>
    private Action? _detachEvents;
    /// <summary>
    /// Single-permit gate shared by OpenAsync, RunAsync work, ApplyPendingAsync, device listing and
    /// Dispose. It is not reentrant, so code already holding it must not call RunAsync.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Incremented by ReleaseMedia and read through Session. Event handlers and ApplyPendingAsync
    /// compare this value against the one captured when the media was attached.
    /// </summary>
    private long _session;
    /// <summary>
    /// Seconds to restore once playback starts; zero means nothing is pending. It is cleared after
    /// being applied, on seek and on release.
    /// </summary>
    private double _pendingPosition;
    /// <summary>
    /// Set when a file is opened without autoplay or when a pause is requested before playback
    /// begins. ApplyPendingAsync consumes it after Playing fires.
    /// </summary>
    private bool _pendingPause;
    private volatile bool _disposed;
    private bool _equalizerEnabled;
    private float[] _equalizerBands = new float[10];
    /// <summary>
    /// Read by CreateEngine and OpenAsync when they build options. Changing the field alone does
    /// not affect an engine that has already been built.
    /// </summary>
    private music.Models.ReplayGainMode _replayGain;

    public PlaybackService()
    {
        _engine = new Lazy<LibVLC>(CreateEngine);
    }

    /// <summary>
    /// Builds an audio-only, silent engine using the replay-gain mode current at build time, with
    /// zero preamp and default gain and peak protection on. For example, Album produces
    /// --audio-replay-gain-mode=album, and any unmapped value produces none.
    /// </summary>
    private LibVLC CreateEngine()
    {
        Core.Initialize();
        string gainMode = _replayGain switch
        {
            music.Models.ReplayGainMode.Track => "track",
            music.Models.ReplayGainMode.Album => "album",
            _ => "none",
        };
        return new LibVLC(
            "--no-video",
            "--no-osd",
            "--quiet",
            "--no-video-title-show",
            "--audio-replay-gain-mode=" + gainMode,
            "--audio-replay-gain-preamp=0",
            "--audio-replay-gain-default=0",
            "--audio-replay-gain-peak-protection");
    }

    /// <summary>
    /// Range 0–100. SetVolume writes it on the caller's thread while gated work reads it on pool
    /// threads, which is why it is volatile.
    /// </summary>
    private volatile int _volume = 65;
    /// <summary>
    /// The last accepted rate. ApplyPendingAsync applies it again after each Playing event.
    /// </summary>
    private float _rate = 1;
    /// <summary>
    /// An empty string selects the default output and is passed to the player as null.
    /// </summary>
    private string _outputDeviceId = "";
    /// <summary>Current playback speed, value-owned by this service and reported immediately.</summary>
    public float Rate => _player?.Rate ?? _rate;
    /// <summary>Current audio endpoint ID. An empty string means Windows default.</summary>
    public string OutputDeviceId => _outputDeviceId;
    public music.Models.ReplayGainMode GainMode => _replayGain;

    /// <summary>Advances on every media replacement so late native callbacks cannot mutate a newer track.</summary>
    public long Session => Interlocked.Read(ref _session);
    /// <summary>True after a cold start has a restoration position that has not yet been applied.</summary>
    public bool IsPositionPending => Volatile.Read(ref _pendingPosition) > 0;

    /// <summary>
    /// Both events carry the session and path captured at attach time, so subscribers can compare
    /// them with Session and drop events from a replaced track.
    /// </summary>
    public event Action<long, string>? Ended;
    public event Action<long, string, string>? Failed;
    /// <summary>Raised for every native state change that affects the visible playback controls.</summary>
    public event Action? StateChanged;
    /// <summary>Seconds from the start of the current media.</summary>
    public double Position => Math.Max(0, (_player?.Time ?? 0) / 1000.0);
    /// <summary>Known media duration in seconds, or zero while VLC has not parsed it.</summary>
    public double Duration => Math.Max(0, (_player?.Length ?? 0) / 1000.0);
    public bool IsPlaying => _player?.IsPlaying == true;
    public bool HasMedia => _media is not null;

    /// <summary>
    /// Creates the player on first access using the mmdevice module, the same module
    /// GetOutputDevicesAsync lists, so the device IDs match. Later reads return that instance until
    /// SetReplayGainAsync or Dispose clears it.
    /// </summary>
    private MediaPlayer Player
    {
        get
        {
            if (_player is not null) return _player;
            _player = new MediaPlayer(_engine.Value);
            _player.SetAudioOutput("mmdevice"); // Windows Audio Session endpoint, not DirectSound.
            return _player;
        }
    }

    /// <summary>
    /// Subscribes closures that capture path and session and overwrites _detachEvents with the
    /// matching unsubscribe action, so the previous action must have run first. Playing queues
    /// ApplyPendingAsync on the thread pool so the native event thread is not held while that work
    /// waits for the gate.
    /// </summary>
    private void AttachEvents(MediaPlayer player, string path, long session)
    {
        EventHandler<EventArgs> ended = (_, _) => Ended?.Invoke(session, path);
        EventHandler<EventArgs> failed = (_, _) => Failed?.Invoke(session, path, "无法播放此文件。文件可能损坏、缺失，或音频设备不可用。");
        EventHandler<EventArgs> playing = (_, _) =>
        {
            _ = Task.Run(() => ApplyPendingAsync(path, session));
            StateChanged?.Invoke();
        };
        EventHandler<EventArgs> changed = (_, _) => StateChanged?.Invoke();
        player.EndReached += ended;
        player.EncounteredError += failed;
        player.Playing += playing;
        player.Paused += changed;
        player.Stopped += changed;
        _detachEvents = () =>
        {
            player.EndReached -= ended;
            player.EncounteredError -= failed;
            player.Playing -= playing;
            player.Paused -= changed;
            player.Stopped -= changed;
        };
    }

    /// <summary>
    /// Returns without effect if the service is disposed, the session has moved on, or no player
    /// exists. Otherwise it seeks once (90.5 s becomes Time 90500 ms), reasserts volume, rate and
    /// device, then applies a deferred pause. Nothing awaits this task, so any exception, including
    /// an unsupported rate, is reported through Failed.
    /// </summary>
    private async Task ApplyPendingAsync(string path, long session)
    {
        await _gate.WaitAsync();
        try
        {
            if (_disposed || session != Session || _player is null) return;
            if (_pendingPosition > 0)
            {
                _player.Time = (long)(_pendingPosition * 1000);
                _pendingPosition = 0;
            }
            _player.Volume = _volume;
            if (_player.SetRate(_rate) != 0)
                throw new InvalidOperationException("当前音频不支持所选播放速度。");
            _player.SetOutputDevice(_outputDeviceId.Length == 0 ? null : _outputDeviceId);
            if (_pendingPause)
            {
                _pendingPause = false;
                _player.SetPause(true);
            }
        }
        catch (Exception ex)
        {
            Failed?.Invoke(session, path, "恢复播放位置失败：" + ex.Message);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Under the gate, releases the old media, checks that the file exists, records the pending
    /// position and pause, and parses locally with a 5000 ms timeout before configuring and
    /// playing. The start time and paused start are passed both as media options and as pending
    /// state. On failure the media is released, Failed is raised with the current session, and the
    /// exception is rethrown.
    /// </summary>
    public async Task OpenAsync(string path, double seconds, bool autoPlay)
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            await Task.Run(async () =>
            {
                ObjectDisposedException.ThrowIf(_disposed, this);
                // Releasing first increments the session, so events from the previous track no
                // longer match.
                ReleaseMedia();
                if (!File.Exists(path))
                    throw new FileNotFoundException("音乐文件不存在，请检查文件是否已被移动或删除。", path);

                MediaPlayer player = Player;
                _path = path;
                // A negative start is stored as zero, meaning no pending position.
                _pendingPosition = Math.Max(0, seconds);
                _pendingPause = !autoPlay;
                _media = new Media(_engine.Value, path);
                // Only Failed, or Done with no audio track, is rejected below. Other statuses,
                // such as a timeout, fall through and playback is attempted.
                var status = await _media.Parse(MediaParseOptions.ParseLocal, 5000);
                await Task.Run(() =>
                {
                    // A failed parse, or a parsed file without an audio track, is rejected.
                    if (status == MediaParsedStatus.Failed ||
                        (status == MediaParsedStatus.Done &&
                        !_media.Tracks.Any(track => track.TrackType == TrackType.Audio)))
                    { ReleaseMedia(); throw new InvalidDataException("文件中没有可播放的音轨，文件可能损坏或格式不支持。"); }
                    // Video belongs to another application; streams/subsystems are not user media.
                    _media.AddOption(":no-video");
                    _media.AddOption(":audio-replay-gain-mode=" + (_replayGain switch
                    {
                        music.Models.ReplayGainMode.Track => "track",
                        music.Models.ReplayGainMode.Album => "album",
                        _ => "none",
                    }));
                    _media.AddOption(":audio-replay-gain-preamp=0");
                    _media.AddOption(":audio-replay-gain-default=0");
                    _media.AddOption(":audio-replay-gain-peak-protection");
                    if (!autoPlay) _media.AddOption(":start-paused");
                    // The invariant culture keeps the decimal point, so 12.5 yields
                    // :start-time=12.5 whatever the system locale.
                    if (seconds > 0) _media.AddOption(":start-time=" + seconds.ToString(CultureInfo.InvariantCulture));
                    player.Media = _media;
                    // Session already includes ReleaseMedia's increment, so these handlers belong
                    // to this media only.
                    AttachEvents(player, path, Session);
                    player.Volume = _volume;
                    player.SetOutputDevice(_outputDeviceId.Length == 0 ? null : _outputDeviceId);
                    ApplyEqualizer(player);
                    if (!player.Play()) throw new InvalidOperationException("播放引擎无法打开音乐文件。");
                });
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Runs off the caller's thread like the other native calls, and increments the session
            // once more.
            await Task.Run(ReleaseMedia).ConfigureAwait(false);
            Failed?.Invoke(Session, path, ex.Message);
            throw;
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// If playing, pauses; otherwise resumes and clears any deferred pause so the next Playing
    /// event does not pause again.
    /// </summary>
    public Task ToggleAsync() => RunAsync(() =>
    {
        if (_player is null || _media is null) return;
        if (_player.IsPlaying) _player.SetPause(true);
        else { _pendingPause = false; _player.SetPause(false); }
    });
    /// <summary>
    /// Clamps to [0, Duration], or to zero only while the duration is unknown; 400 s on a 300 s
    /// track seeks to 300000 ms. Clearing the pending position stops ApplyPendingAsync from
    /// overriding the user's seek.
    /// </summary>
    public Task SeekAsync(double seconds) => RunAsync(() =>
    {
        if (_player is null || _media is null) return;
        _pendingPosition = 0;
        _player.Time = (long)(Math.Clamp(seconds, 0, Duration > 0 ? Duration : double.MaxValue) * 1000);
    });

    // Native media deletion is invalidated immediately but waits for Stop's completion call below.
    private void ReleaseMedia()
    {
        // Incrementing first invalidates queued work and callbacks for this media. Handlers are
        // detached before Stop so that Stopped does not raise StateChanged for media being
        // discarded. Callers hold the gate or are inside Dispose.
        Interlocked.Increment(ref _session);
        _detachEvents?.Invoke();
        _detachEvents = null;
        _player?.Stop();
        // The player drops its reference to the media before the media is disposed.
        if (_player is not null) _player.Media = null;
        _media?.Dispose();
        _media = null;
        _path = null;
        _pendingPosition = 0;
        _pendingPause = false;
    }

    /// <summary>
    /// A full release, so OpenAsync is needed before playback can resume.
    /// </summary>
    public Task StopAsync() => RunAsync(ReleaseMedia);

    /// <summary>
    /// Under the gate, lists a default entry with an empty ID first, then mmdevice outputs. Blank
    /// IDs are skipped, and for duplicate IDs the first entry is kept. Calling this creates the
    /// engine if it does not yet exist.
    /// </summary>
    public async Task<IReadOnlyList<music.Models.AudioDevice>> GetOutputDevicesAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            return await Task.Run<IReadOnlyList<music.Models.AudioDevice>>(() =>
            {
                ObjectDisposedException.ThrowIf(_disposed, this);
                var devices = new List<music.Models.AudioDevice> { new("", "Windows 默认输出设备") };
                devices.AddRange(_engine.Value.AudioOutputDevices("mmdevice")
                    .Where(d => !string.IsNullOrWhiteSpace(d.DeviceIdentifier))
                    .Select(d => new music.Models.AudioDevice(d.DeviceIdentifier, d.Description))
                    .DistinctBy(d => d.Id));
                return devices;
            }).ConfigureAwait(false);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// A non-empty ID must appear in the current mmdevice list; an empty ID skips the check and
    /// means default. The ID is stored even without a player, and OpenAsync and ApplyPendingAsync
    /// apply it later.
    /// </summary>
    public Task SetOutputDeviceAsync(string id) => RunAsync(() =>
    {
        if (id.Length > 0 && !_engine.Value.AudioOutputDevices("mmdevice").Any(d => d.DeviceIdentifier == id))
            throw new InvalidOperationException("所选音频设备当前不可用，请刷新设备列表。");
        _outputDeviceId = id;
        _player?.SetOutputDevice(id.Length == 0 ? null : id);
    });

    /// <summary>
    /// Only the six listed rates pass, and the check runs before taking the gate, so 1.1 throws
    /// ArgumentOutOfRangeException. With a player present, a nonzero SetRate result throws and
    /// leaves _rate unchanged.
    /// </summary>
    public Task SetRateAsync(double rate)
    {
        if (!new[] { 0.5, .75, 1.0, 1.25, 1.5, 2.0 }.Contains(rate)) throw new ArgumentOutOfRangeException(nameof(rate));
        return RunAsync(() =>
        {
            if (_player is not null && _player.SetRate((float)rate) != 0)
                throw new InvalidOperationException("当前音频不支持所选播放速度。");
            _rate = (float)rate;
        });
    }

    /// <summary>
    /// The same mode is a no-op, and before first use only the field changes. With an engine built,
    /// this stops the media, disposes the player and engine and installs a new lazy engine, so the
    /// next OpenAsync rebuilds both with the new option.
    /// </summary>
    public Task SetReplayGainAsync(music.Models.ReplayGainMode mode)
    {
        if (!Enum.IsDefined(mode)) throw new ArgumentOutOfRangeException(nameof(mode));
        return RunAsync(() =>
        {
            if (_replayGain == mode) return;
            _replayGain = mode;
            // LibVLC normalization is a core option, not a per-media option. Rebuild only if the
            // engine/player already exist.
            if (!_engine.IsValueCreated) return;
            ReleaseMedia();
            // The field is cleared before the player is disposed, so the ungated Position,
            // Duration and IsPlaying getters never reach a disposed player.
            var player = _player;
            _player = null;
            player?.Dispose();
            _engine.Value.Dispose();
            _engine = new Lazy<LibVLC>(CreateEngine);
        });
    }

    // Pause requested before Play/end-of-track must remain paused after the new media starts.
    public Task PauseAsync() => RunAsync(() =>
    {
        // If already playing, pauses now and clears the flag; otherwise the next Playing event
        // pauses through ApplyPendingAsync.
        _pendingPause = true;
        if (_player?.IsPlaying == true) { _player.SetPause(true); _pendingPause = false; }
    });

    /// <summary>
    /// Sanitizes before taking the gate: non-finite bands become 0 and the rest clamp to [-20, 20],
    /// so 35 becomes 20. Exactly ten bands are required, and the stored copy is independent of the
    /// caller's list.
    /// </summary>
    public Task SetEqualizerAsync(bool enabled, IReadOnlyList<float> bands)
    {
        var snapshot = bands.Select(v => float.IsFinite(v) ? Math.Clamp(v, -20f, 20f) : 0f).ToArray();
        if (snapshot.Length != 10) throw new ArgumentException("均衡器需要十个频段。", nameof(bands));
        return RunAsync(() =>
        {
            _equalizerEnabled = enabled;
            _equalizerBands = snapshot;
            if (_player is not null) ApplyEqualizer(_player);
        });
    }

    /// <summary>
    /// Removes the equalizer when it is disabled; otherwise builds a fresh one from the stored
    /// bands. The preamp drops by the largest positive band, so a peak of 6 gives -6, while all-cut
    /// settings keep a preamp of 0. Failure throws, which OpenAsync reports as an open failure.
    /// </summary>
    private void ApplyEqualizer(MediaPlayer player)
    {
        if (!_equalizerEnabled)
        {
            player.UnsetEqualizer();
            return;
        }
        using var equalizer = new Equalizer();
        equalizer.SetPreamp(-Math.Max(0, _equalizerBands.Max())); // Prevent boost headroom clipping.
        for (uint index = 0; index < _equalizerBands.Length; index++)
            equalizer.SetAmp(_equalizerBands[(int)index], index);
        if (!player.SetEqualizer(equalizer))
            throw new InvalidOperationException("无法应用均衡器设置。");
    }

    /// <summary>UI-thread volume command; native setter work is serialized below. Invalid input clamps.</summary>
    public void SetVolume(double volume)
    {
        // Stored immediately for later opens and ApplyPendingAsync; for example, 150 becomes 100
        // and 42.9 truncates to 42.
        _volume = (int)Math.Clamp(volume, 0, 100);
        if (!_disposed && _player is not null) _ = ApplyVolumeAsync();
    }

    /// <summary>
    /// SetVolume does not await this task, so errors go to Failed instead of to the caller.
    /// </summary>
    private async Task ApplyVolumeAsync()
    {
        try { await RunAsync(() => { if (_player is not null) _player.Volume = _volume; }); }
        catch (Exception ex) { Failed?.Invoke(Session, _path!, "音量调整失败：" + ex.Message); }
    }

    private async Task RunAsync(Action action)
    {
        // The gated work goes on off the caller's thread, so it can end and release the gate while
        // the UI thread waits in Dispose.
        await _gate.WaitAsync().ConfigureAwait(false);
        // After disposal the work is skipped without an error, so calls made after Dispose
        // complete quietly.
        try { if (!_disposed) await Task.Run(action).ConfigureAwait(false); }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Waits synchronously for the gate, then marks the service disposed before releasing, so
    /// queued RunAsync and ApplyPendingAsync work becomes a no-op. Repeated calls return early.
    /// </summary>
    public void Dispose()
    {
        _gate.Wait();
        try
        {
            if (_disposed) return;
            _disposed = true;
            ReleaseMedia();
            _player?.Dispose();
            _player = null;
            if (_engine.IsValueCreated) _engine.Value.Dispose();
        }
        finally { _gate.Release(); }
    }
}
