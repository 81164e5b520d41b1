/*
 * Finds music files that may have changed under a set of root folders by comparing each folder's
 * last-write time with the value saved on the previous scan. An unchanged folder is not listed and
 * its children are not pushed, but every previously known folder is seeded onto the stack and
 * checked on its own. A folder's write time changes when its direct entries change, so new
 * subfolders are found through their parent. The returned checkpoints cover only folders still
 * under a root that could be read or were retried, so folders that were deleted or left the roots
 * drop out of the next comparison.
 */
using System.IO;

namespace music.Services;

public sealed record FolderDelta(Dictionary<string, long> Checkpoints, List<string> ChangedFiles);

public static class FolderCheckpointService
{
    public static FolderDelta ReadChanges(
        IReadOnlyCollection<string> roots,
        IReadOnlyDictionary<string, long> previous,
        CancellationToken token,
        Action<string> warning)
    {
        var checkpoints = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        var changed = new List<string>();
        // Seeding with the previous keys is what lets deep folders be checked even when their
        // ancestors are unchanged and not descended.
        var stack = new Stack<string>(roots.Concat(previous.Keys).Distinct(StringComparer.OrdinalIgnoreCase));
        var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        while (stack.TryPop(out var folder))
        {
            token.ThrowIfCancellationRequested();
            // A folder can be both seeded and pushed as a child, so this set stops it from being
            // processed twice.
            if (!visited.Add(folder)) continue;
            // Adding the separator before matching stops root C:\Music from claiming C:\Music2;
            // folders outside every current root are dropped.
            if (!roots.Any(root => folder.Equals(root, StringComparison.OrdinalIgnoreCase) || folder.StartsWith(Path.TrimEndingDirectorySeparator(root) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))) continue;
            try
            {
                var info = new DirectoryInfo(folder);
                // Missing folders get no checkpoint, and reparse points such as junctions are
                // neither recorded nor descended.
                if (!info.Exists || (info.Attributes & FileAttributes.ReparsePoint) != 0) continue;
                var checkpoint = info.LastWriteTimeUtc.Ticks;
                checkpoints[folder] = checkpoint;
                // A match means the direct files are unchanged, so none are listed and no children
                // are pushed.
                if (previous.TryGetValue(folder, out var oldCheckpoint) && oldCheckpoint == checkpoint) continue;
                changed.AddRange(Directory.EnumerateFiles(folder).Where(MediaLibraryService.IsMusicPath));
                foreach (var child in Directory.EnumerateDirectories(folder)) stack.Push(child);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Keeps the old checkpoint on failure, or 0 for a new folder, so the folder is not
                // treated as deleted or unchanged, and is retried on the next scan.
                previous.TryGetValue(folder, out var old);
                checkpoints[folder] = old;
                warning("无法增量检查文件夹：" + folder);
            }
        }
        // Distinct ignores case, matching the path comparisons used everywhere else here.
        return new FolderDelta(checkpoints, changed.Distinct(StringComparer.OrdinalIgnoreCase).ToList());
    }
}
