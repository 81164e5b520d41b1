/*
 * Stores per-file play counts and last-played times in a SQLite file, history.sqlite3, under the
 * given directory, calling the system SQLite library directly through P/Invoke. LoadAsync reads
 * every row into a dictionary keyed by path, and SaveAsync merges a snapshot of tracks into the
 * table inside one transaction. Both take the same one-slot semaphore and then do the database
 * work on a thread-pool thread, so within one instance loads and saves never overlap. Each call
 * opens a fresh connection through Open, which also makes sure the table exists, and closes it
 * when the work ends.
 */
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using music.Models;

namespace music.Services;

public sealed class HistoryStore
{
    private readonly string _directory;
    /// <summary>
    /// One slot, so at most one load or save of this instance runs at a time; waits caused by other
    /// connections are left to the busy timeout set on each connection.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public HistoryStore(string directory)
    {
        _directory = directory;
    }

    public async Task<Dictionary<string, Entry>> LoadAsync()
    {
        await _gate.WaitAsync();
        try
        {
            return await Task.Run(() =>
            {
                using var database = Open();
                using var query = database.Prepare("SELECT path, play_count, last_played FROM playback_history;");
                // Keys ignore case, in line with the NOCASE collation on the path column.
                var result = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
                while (query.Read())
                {
                    // A row saved without a play time holds an empty string, which fails TryParse
                    // and gives a null LastPlayed; RoundtripKind keeps the offset written by the O
                    // format.
                    var date = query.Text(2);
                    // Indexer assignment rather than Add, so two rows equal under the ignore-case
                    // comparer leave the later one instead of throwing.
                    result[query.Text(0)] = new Entry(
                        query.Int(1),
                        DateTimeOffset.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed) ? parsed : null);
                }
                return result;
            });
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task SaveAsync(IEnumerable<Track> tracks)
    {
        // The tracks are enumerated once, here on the caller's thread before the gate is taken, so
        // the background work reads only this array. Unplayed tracks and blank paths are dropped;
        // times go out in UTC with the round-trip O format, and a missing time becomes an empty
        // string.
        var snapshot = tracks
            .Where(static track => track.PlayCount > 0 && !string.IsNullOrWhiteSpace(track.FilePath))
            .Select(static track => (
                Path: track.FilePath,
                track.PlayCount,
                LastPlayed: track.LastPlayed?.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture) ?? ""))
            .ToArray();
        await _gate.WaitAsync();
        try
        {
            await Task.Run(() =>
            {
                using var database = Open();
                // IMMEDIATE takes the write lock at the start, so the whole merge is one
                // transaction; any failure inside rolls it back and rethrows.
                database.Execute("BEGIN IMMEDIATE;");
                try
                {
                    // On an existing path both columns keep the larger value, so saving never
                    // lowers a count or moves a time backward: stored count 5 with incoming 3
                    // stays 5. Times compare as text, which orders them because every stored time
                    // is UTC in the same fixed O format; an empty string sorts below any time, so
                    // a track with no time never erases a stored one.
                    using var merge = database.Prepare("""
                        INSERT INTO playback_history(path,play_count,last_played) VALUES(?1,?2,?3)
                        ON CONFLICT(path) DO UPDATE SET play_count=MAX(play_count,excluded.play_count),last_played=MAX(last_played,excluded.last_played);
                        """);
                    foreach (var item in snapshot)
                    {
                        merge.Bind(1, item.Path);
                        merge.Bind(2, item.PlayCount);
                        merge.Bind(3, item.LastPlayed);
                        merge.Execute();
                        // Resetting and clearing the bindings lets the one prepared statement be
                        // reused for the next track.
                        merge.Reset();
                    }
                    database.Execute("COMMIT;");
                }
                catch
                {
                    database.Execute("ROLLBACK;");
                    throw;
                }
            });
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Creates the directory if needed, opens the connection, turns on WAL journaling and creates
    /// the table if absent; if any step fails the connection is closed before the exception
    /// propagates, so callers only receive a ready connection they must dispose.
    /// </summary>
    private Database Open()
    {
        Directory.CreateDirectory(_directory);
        var database = new Database(Path.Combine(_directory, "history.sqlite3"));
        try
        {
            database.Execute("""
                PRAGMA journal_mode=WAL;
                CREATE TABLE IF NOT EXISTS playback_history(
                    path TEXT PRIMARY KEY COLLATE NOCASE,
                    play_count INTEGER NOT NULL DEFAULT 0,
                    last_played TEXT NOT NULL DEFAULT ''
                );
                """);
            return database;
        }
        catch
        {
            database.Dispose();
            throw;
        }
    }

    /// <summary>
    /// State read back for one path; LastPlayed is null when no parsable time was stored.
    /// </summary>
    public record Entry(int PlayCount, DateTimeOffset? LastPlayed);

    private sealed class Database : IDisposable
    {
        public nint Handle { get; private set; }

        public Database(string file)
        {
            // A failed open can still return a handle, so it is stored before the check and the
            // error text is read from it before Dispose closes it.
            var code = Native.sqlite3_open_v2(file, out var handle, 0x00000002 | 0x00000004 | 0x00010000, 0);
            Handle = handle;
            if (code != 0)
            {
                var message = Error();
                Dispose();
                throw new IOException(message);
            }
            // This connection waits up to three seconds for a lock held elsewhere before a call
            // fails.
            Native.sqlite3_busy_timeout(Handle, 3000);
        }

        public string Error() => Marshal.PtrToStringUTF8(Native.sqlite3_errmsg(Handle)) ?? "SQLite 操作失败";
        public Statement Prepare(string sql) => new(this, sql);

        public void Execute(string sql)
        {
            // An error message from exec is copied to a managed string before being freed with
            // sqlite3_free; without one, the connection's last error text is used.
            var code = Native.sqlite3_exec(Handle, sql, 0, 0, out var error);
            var message = error == 0 ? null : Marshal.PtrToStringUTF8(error);
            if (error != 0) Native.sqlite3_free(error);
            if (code != 0) throw new IOException(message ?? Error());
        }

        public void Dispose()
        {
            // Clearing the handle afterwards makes a second Dispose do nothing.
            if (Handle == 0) return;
            Native.sqlite3_close_v2(Handle);
            Handle = 0;
        }
    }

    private sealed class Statement : IDisposable
    {
        private readonly Database _db;
        private nint _handle;

        public Statement(Database db, string sql)
        {
            _db = db;
            // A length of -1 lets SQLite read the SQL up to its terminating zero; a failed prepare
            // throws with the connection's error text.
            Check(Native.sqlite3_prepare_v2(db.Handle, sql, -1, out _handle, 0));
        }

        private void Check(int code)
        {
            if (code != 0) throw new IOException(_db.Error());
        }

        public void Bind(int index, string value) => Check(Native.sqlite3_bind_text(_handle, index, value, -1, new nint(-1)));
        public void Bind(int index, int value) => Check(Native.sqlite3_bind_int(_handle, index, value));
        /// <summary>
        /// A NULL column yields a null pointer, returned here as an empty string.
        /// </summary>
        public string Text(int index) => Marshal.PtrToStringUTF8(Native.sqlite3_column_text(_handle, index)) ?? "";
        public int Int(int index) => Native.sqlite3_column_int(_handle, index);

        /// <summary>
        /// Steps the statement once: code 100 gives true and 101 false, LoadAsync reading rows
        /// until false; any other code throws with the connection's error text.
        /// </summary>
        public bool Read()
        {
            var code = Native.sqlite3_step(_handle);
            if (code == 100) return true;
            if (code == 101) return false;
            throw new IOException(_db.Error());
        }

        public void Execute()
        {
            // A write must finish without yielding a row; if one comes back it is thrown as an
            // unexpected result.
            if (Read()) throw new IOException("SQLite 写入返回了意外结果。");
        }

        public void Reset()
        {
            Check(Native.sqlite3_reset(_handle));
            Check(Native.sqlite3_clear_bindings(_handle));
        }

        public void Dispose()
        {
            if (_handle == 0) return;
            Native.sqlite3_finalize(_handle);
            _handle = 0;
        }
    }

    /// <summary>
    /// Bindings to the Windows system copy of SQLite; strings cross as UTF-8 and every call uses
    /// the C calling convention.
    /// </summary>
    private static class Native
    {
        private const string Library = "winsqlite3.dll";

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_open_v2([MarshalAs(UnmanagedType.LPUTF8Str)] string file, out nint db, int flags, nint vfs);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_close_v2(nint db);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_busy_timeout(nint db, int ms);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern nint sqlite3_errmsg(nint db);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_exec(nint db, [MarshalAs(UnmanagedType.LPUTF8Str)] string sql, nint callback, nint args, out nint error);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void sqlite3_free(nint memory);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_prepare_v2(nint db, [MarshalAs(UnmanagedType.LPUTF8Str)] string sql, int bytes, out nint statement, nint tail);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_step(nint statement);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_finalize(nint statement);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_reset(nint statement);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_clear_bindings(nint statement);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_bind_text(nint statement, int index, [MarshalAs(UnmanagedType.LPUTF8Str)] string value, int length, nint destructor);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_bind_int(nint statement, int index, int value);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern nint sqlite3_column_text(nint statement, int index);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite3_column_int(nint statement, int index);
    }
}
