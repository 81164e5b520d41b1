using music.Models;

namespace music.Services;

/// <summary>
/// The play order kept in PlayerState: QueueIds holds it, and NextTrackId a track chosen with
/// "下一首播放" to come after the current one.
/// </summary>
public static class PlayQueue
{
    /// <summary>
    /// Starts a queue from a list in its order; with Shuffle on, the first track leads and the rest
    /// follow in random order.
    /// </summary>
    public static void Start(PlayerState state, IEnumerable<string> ids, string first)
    {
        var rest = ids.Where(id => id != first);
        state.QueueIds = state.Shuffle ? [first, .. rest.OrderBy(_ => Random.Shared.Next())] : ids.ToList();
    }

    /// <summary>
    /// A chosen next track comes first and joins the queue after the current one. When a track has
    /// ended by itself, Repeat One plays it again. At the end of the queue Repeat All starts over and
    /// Off gives null.
    /// </summary>
    public static string? Next(PlayerState state, bool ended)
    {
        if (state.NextTrackId is { } chosen)
        {
            state.NextTrackId = null;
            state.QueueIds.Remove(chosen);
            state.QueueIds.Insert(state.QueueIds.IndexOf(state.CurrentTrackId ?? "") + 1, chosen);
            return chosen;
        }
        if (ended && state.Repeat == RepeatMode.One) return state.CurrentTrackId;
        var index = state.QueueIds.IndexOf(state.CurrentTrackId ?? "");
        if (index + 1 < state.QueueIds.Count) return state.QueueIds[index + 1];
        return state.Repeat == RepeatMode.All ? state.QueueIds.FirstOrDefault() : null;
    }

    /// <summary>
    /// At the start of the queue Repeat All goes round to the last track; otherwise the current one
    /// plays again.
    /// </summary>
    public static string? Previous(PlayerState state)
    {
        var index = state.QueueIds.IndexOf(state.CurrentTrackId ?? "");
        if (index > 0) return state.QueueIds[index - 1];
        return state.Repeat == RepeatMode.All && state.QueueIds.Count > 0 ? state.QueueIds[^1] : state.CurrentTrackId;
    }
}
