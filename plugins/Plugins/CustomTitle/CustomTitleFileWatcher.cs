/*
 * Watches one file path and raises Changed when that file is changed, created, deleted or renamed,
 * or when a rename near its directory affects it. Start builds two FileSystemWatcher instances:
 * one on the file's own directory, filtered to the file name, and one on the directory above it
 * that reports renames. Stop unhooks and disposes both. Start calls Stop first, so calling Start
 * again replaces the old watchers. A lock serializes Start, Stop and file events, while
 * subscribers are held in a delegate that is swapped without locking.
 */
namespace Plugins.CustomTitle;

using Finkit.ManicTime.Shared.Logging;
using System.Diagnostics.CodeAnalysis;
using System.IO;

public class CustomTitleFileWatcher
{
    private readonly object syncRoot = new();

    /// <summary>
    /// Starts as an empty handler so OnFileChanged can invoke it without a null check.
    /// </summary>
    private EventHandler eventHandler = (sender, e) => { };

    [SuppressMessage("Reliability", "CA2213:Disposable fields should be disposed", Justification = "It is disposed in the Stop method")]
    private FileSystemWatcher? fileSystemWatcher;

    [SuppressMessage("Reliability", "CA2213:Disposable fields should be disposed", Justification = "It is disposed in the Stop method")]
    private FileSystemWatcher? parentDirectoryFileSystemWatcher;

    private readonly string path;

    private readonly string fileName;

    private readonly string directoryPath;

    private readonly string parentDirectoryPath;

    public event EventHandler Changed
    {
        add
        {
            // Combines with a snapshot and publishes it only if no other thread changed the field
            // meanwhile; otherwise it retries with the value CompareExchange returned.
            EventHandler current = eventHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref eventHandler, combined, previous);
            }
            while (current != previous);
        }
        remove
        {
            EventHandler current = eventHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler removed = (EventHandler)Delegate.Remove(previous, value)!;
                current = Interlocked.CompareExchange(ref eventHandler, removed, previous);
            }
            while (current != previous);
        }
    }

    public CustomTitleFileWatcher(string path)
    {
        this.path = path;
        // For "C:\a\b\t.txt" this gives directoryPath "C:\a\b", fileName "t.txt" and
        // parentDirectoryPath "C:\a".
        directoryPath = Path.GetDirectoryName(path)!;
        fileName = Path.GetFileName(path);
        parentDirectoryPath = Path.GetDirectoryName(directoryPath)!;
    }

    public void Start()
    {
        lock (syncRoot)
        {
            try
            {
                // Releases any earlier watchers; the nested lock in Stop succeeds because Monitor
                // locks are reentrant.
                Stop();
                fileSystemWatcher = new FileSystemWatcher(directoryPath, fileName);
                // Watches one level up so that renames of the file's own directory can be seen.
                parentDirectoryFileSystemWatcher = new FileSystemWatcher(parentDirectoryPath);
                fileSystemWatcher.Changed += OnFileSystemEvent;
                fileSystemWatcher.Created += OnFileSystemEvent;
                fileSystemWatcher.Deleted += OnFileSystemEvent;
                fileSystemWatcher.Renamed += OnFileSystemEvent;
                parentDirectoryFileSystemWatcher.IncludeSubdirectories =
                    fileSystemWatcher.IncludeSubdirectories = true;
                parentDirectoryFileSystemWatcher.EnableRaisingEvents =
                    fileSystemWatcher.EnableRaisingEvents = true;
                parentDirectoryFileSystemWatcher.Renamed += OnParentDirectoryEvent;
            }
            catch (Exception exception)
            {
                // Exceptions are logged instead of propagated to the caller.
                ApplicationLog.WriteError(exception);
            }
        }
    }

    public void Stop()
    {
        lock (syncRoot)
        {
            if (fileSystemWatcher is not null)
            {
                // Raising is turned off before the handlers are detached and the watcher is
                // disposed.
                fileSystemWatcher.EnableRaisingEvents = false;
                fileSystemWatcher.Changed -= OnFileSystemEvent;
                fileSystemWatcher.Created -= OnFileSystemEvent;
                fileSystemWatcher.Deleted -= OnFileSystemEvent;
                fileSystemWatcher.Renamed -= OnFileSystemEvent;
                fileSystemWatcher.Dispose();
                fileSystemWatcher = null;
            }
            if (parentDirectoryFileSystemWatcher is not null)
            {
                parentDirectoryFileSystemWatcher.EnableRaisingEvents = false;
                parentDirectoryFileSystemWatcher.Renamed -= OnParentDirectoryEvent;
                parentDirectoryFileSystemWatcher.Dispose();
                parentDirectoryFileSystemWatcher = null;
            }
        }
    }

    private void OnFileSystemEvent(object? sender, FileSystemEventArgs eventArgs)
    {
        lock (syncRoot)
        {
            // A null watcher means Stop has run, so an event that was already in flight is
            // ignored.
            if (fileSystemWatcher is not null)
            {
                // With subdirectories included, a file of the same name deeper in the tree also
                // passes the filter, so only an exact case-insensitive path match counts.
                if (string.Compare(eventArgs.FullPath, path, StringComparison.OrdinalIgnoreCase) == 0)
                    OnFileChanged();
            }
        }
    }

    private void OnParentDirectoryEvent(object? sender, RenamedEventArgs eventArgs)
    {
        // Because && binds tighter than ||, there are three cases: the directory was renamed away
        // and the file is at the new name; something was renamed to the directory's path and holds
        // the file; or the file itself was renamed away. Example: renaming C:\a\b to C:\a\c with
        // t.txt inside matches the first case.
        if (string.Compare(eventArgs.OldFullPath, directoryPath, StringComparison.OrdinalIgnoreCase) == 0 &&
            File.Exists(Path.Combine(eventArgs.FullPath, fileName)) ||
            string.Compare(eventArgs.FullPath, directoryPath, StringComparison.OrdinalIgnoreCase) == 0 &&
            File.Exists(Path.Combine(eventArgs.FullPath, fileName)) ||
            string.Compare(eventArgs.OldFullPath, path, StringComparison.OrdinalIgnoreCase) == 0)
        {
            OnFileChanged();
        }
    }

    /// <summary>
    /// Runs the subscribers synchronously on the thread that raised the file system event.
    /// </summary>
    private void OnFileChanged() => eventHandler(this, EventArgs.Empty);
}
