/*
 * Helpers shared by the tests. They provide one host loaded on first use and reused everywhere,
 * fresh hosts on a given data folder, temporary folders and files, command execution, captured
 * standard error, and polling until an answer is ready. Parallel test runs are turned off for the
 * assembly: the shared host, environment variables and Console.Error are all process-wide.
 */
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client.Hosting;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plug-ins loaded through the host stand-in, as the example loads them.</summary>
static class Loaded
{
    private static PluginHost shared;

    public static PluginHost Shared => shared ??= Load(NewFolder());

    /// <summary>
    /// Loads the plug-ins from the assembly that holds ExchangeCalendarPlugin, with dataDir as the
    /// host's data folder.
    /// </summary>
    public static PluginHost Load(string dataDir) => PluginHost.Load(typeof(ExchangeCalendarPlugin).Assembly, dataDir);

    public static string NewFolder()
    {
        // A GUID in "N" format gives each call its own folder under temp/plugins-tests, so tests
        // never see each other's files.
        var folder = Path.Combine(Path.GetTempPath(), "plugins-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string Run(this PluginHost host, string line) => Commands.Execute(host, line);

    public static string WriteFile(string content, string name = null)
    {
        // Each file gets a new folder, so the default name "file.json" never clashes.
        var path = Path.Combine(NewFolder(), name ?? "file.json");
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>What the host's log (standard error) received while the action ran.</summary>
    public static string Log(Action action)
    {
        var log = new StringWriter();
        var previous = Console.Error;
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            // The previous writer is restored even if the action throws, so later tests still log
            // to the real standard error.
            Console.SetError(previous);
        }
        return log.ToString();
    }

    /// <summary>
    /// Calls answer up to 51 times, 100 ms apart (about five seconds), and returns the last answer
    /// even if it never satisfies done, so the following assert shows the actual value.
    /// </summary>
    public static string Eventually(Func<string> answer, Func<string, bool> done)
    {
        var result = answer();
        for (var i = 0; i < 50 && !done(result); i++)
        {
            Thread.Sleep(100);
            result = answer();
        }
        return result;
    }
}
