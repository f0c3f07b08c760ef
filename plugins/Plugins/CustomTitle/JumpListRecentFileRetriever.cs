using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;

namespace Plugins.CustomTitle;

/// <summary>
/// Finds a document's full path in the user's recent-files jump lists.
/// </summary>
public class JumpListRecentFileRetriever
{
    private const int MaxRetryCount = 3;

    private readonly Dictionary<(int ProcessId, string DocumentGroupName), int> retryCounts = new();

    /// <summary>
    /// The jump lists read so far by file path, each read again only when its last write time
    /// changes.
    /// </summary>
    private Dictionary<string, AutomaticDestinationWithTimestamp> jumpLists = new();

    private volatile bool isEnabled;

    public bool IsEnabled => isEnabled;

    public void SetIsEnabled(bool isEnabled) => this.isEnabled = isEnabled;

    public (string FullPath, bool RetryExceeded) GetRecentFilePathDocument(string documentGroupName, int processId)
    {
        var key = (processId, documentGroupName);
        retryCounts.TryGetValue(key, out var retryCount);
        retryCounts[key] = ++retryCount;

        return (FindRecentFilePath(documentGroupName), retryCount >= MaxRetryCount);
    }

    private string FindRecentFilePath(string fileName)
    {
        var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Microsoft", "Windows", "Recent", "AutomaticDestinations");
        if (!Directory.Exists(directory))
            return null;

        var readJumpLists = new Dictionary<string, AutomaticDestinationWithTimestamp>();
        string fullPath = null;
        var lastModified = DateTimeOffset.MinValue;
        foreach (var file in Directory.EnumerateFiles(directory, "*.automaticDestinations-ms"))
        {
            var jumpList = ReadJumpList(file);
            if (jumpList == null)
                continue;

            readJumpLists[file] = jumpList;
            foreach (var entry in jumpList.AutomaticDestination.DestListEntries)
            {
                // The entries hold Windows paths, so the file name is cut at either separator.
                var entryFileName = entry.Path.Substring(entry.Path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                if (entry.LastModified > lastModified &&
                    string.Equals(entryFileName, fileName, StringComparison.OrdinalIgnoreCase))
                {
                    fullPath = entry.Path;
                    lastModified = entry.LastModified;
                }
            }
        }

        // Files that are gone drop out here.
        jumpLists = readJumpLists;
        return fullPath;
    }

    private AutomaticDestinationWithTimestamp ReadJumpList(string file)
    {
        var timestamp = File.GetLastWriteTimeUtc(file);
        if (jumpLists.TryGetValue(file, out var jumpList) && jumpList.Timestamp == timestamp)
            return jumpList;

        try
        {
            return new AutomaticDestinationWithTimestamp(new AutomaticDestination(File.ReadAllBytes(file), file), timestamp);
        }
        catch (Exception ex)
        {
            // A file that can't be read is skipped, and read again on the next call.
            ApplicationLog.WriteError("Could not read jump list {0}: {1}", file, ex);
            return null;
        }
    }
}
