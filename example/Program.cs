// The start: does the host's part of loading the plug-ins and answers typed commands.
using System.Reflection;
using Finkit.ManicTime.Client.Hosting;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json.Linq;

var dataDir = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
var host = PluginHost.Load(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Plugins.dll")), dataDir);
Console.WriteLine(Commands.Describe(host));
while (Console.ReadLine() is { } line)
{
    if (!string.IsNullOrWhiteSpace(line))
        Console.WriteLine(Commands.Execute(host, line));
}
Environment.Exit(0);

public static class Commands
{
    public static string Describe(PluginHost host) => string.Join(Environment.NewLine,
        "plug-ins: " + string.Join(", ", host.Configurators.Select(c => c.GetType().Name)),
        "plug-in classes: " + string.Join(", ", host.Plugins.Select(p => p.GetType().Name)),
        "timeline types: " + string.Join(", ", host.Timelines.TimelineTypes.Keys),
        "source types: " + string.Join(", ", host.Sources.SourceTypes.Keys),
        "document retrievers: " + string.Join(", ", host.DocumentRetreivers.Select(r => r.GetType().Name)),
        "status providers: " + string.Join(", ", host.StatusProviders.Select(p => p.GetType().Name)));

    /// <summary>Answers one command line; an error is part of the answer.</summary>
    public static string Execute(PluginHost host, string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            return words[0] switch
            {
                "document" => Document(host, line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries)),
                "status" => host.GetStatus(new ActiveProcess { ProcessName = words[1], ProcessId = int.Parse(words[2]) })?.ToString() ?? "none",
                "set" => Set(host, words[1], string.Join(' ', words.Skip(2))),
                "activities" => Activities(host, words[1], words[2], DateOnly.Parse(words[3]).DayNumber, DateOnly.Parse(words[4]).DayNumber),
                "dayview" => DayView(host, words[1], words[2], DateTime.Parse(words[3]), DateTime.Parse(words[4])),
                _ => "unknown command: " + words[0]
            };
        }
        catch (Exception e)
        {
            return "error: " + Describe(e);
        }
    }

    private static string Document(PluginHost host, string[] words)
    {
        var processId = int.Parse(words[2]);
        var document = host.GetDocument(new ApplicationInfo
        {
            ProcessName = words[1],
            ProcessId = processId,
            WindowTitle = words.Length > 3 ? words[3] : "",
            ProductMajorPart = ProductMajorPart(processId)
        });
        return document == null
            ? "none"
            : $"group: {document.DocumentGroupName}, name: {document.DocumentName}, type: {document.DocumentType}, title: {document.Title}";
    }

    private static int? ProductMajorPart(int processId)
    {
        try
        {
            return System.Diagnostics.Process.GetProcessById(processId).MainModule?.FileVersionInfo.ProductMajorPart;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string Set(PluginHost host, string setting, string value)
    {
        host.Settings.Set(setting, value);
        return $"{setting} = {value}";
    }

    private static Timeline CreateTimeline(PluginHost host, string sourceType, string timelineJson)
    {
        var timeline = host.Timelines.Create(sourceType, sourceType);
        foreach (var property in JObject.Parse(File.ReadAllText(timelineJson)).Properties())
            timeline.Properties[property.Name] = property.Value is JValue value ? value.Value : property.Value;
        return timeline;
    }

    private static string Activities(PluginHost host, string sourceType, string timelineJson, int firstDay, int lastDay)
    {
        var timeline = CreateTimeline(host, sourceType, timelineJson);
        return Format(host.Sources.ActivityFetchers[sourceType].Enumerate(timeline, firstDay, lastDay, null, DefaultNodeBehavior.Include).ToList());
    }

    private static string DayView(PluginHost host, string sourceType, string timelineJson, DateTime from, DateTime to)
    {
        var timeline = CreateTimeline(host, sourceType, timelineJson);
        var answer = new TaskCompletionSource<string>();
        host.Sources.DayViewLoaders[sourceType].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null }, from, to,
            (results, error) => answer.TrySetResult(error != null ? "error: " + Describe(error) : Format(results[timeline].Activities)));
        return answer.Task.Wait(TimeSpan.FromMinutes(1)) ? answer.Task.Result : "error: the day view loader did not answer";
    }

    private static string Format(IReadOnlyCollection<Activity> activities) => activities.Count == 0
        ? "no activities"
        : string.Join(Environment.NewLine, activities.Select(a =>
            $"{a.StartTime:yyyy-MM-dd HH:mm} - {a.EndTime:yyyy-MM-dd HH:mm}  {a.DisplayName}  [{a.Group?.DisplayName}]  {(a.IsActive ? "active" : "inactive")}"));

    private static string Describe(Exception e) => e is AggregateException { InnerExceptions.Count: 1 } aggregate
        ? Describe(aggregate.InnerException)
        : $"{e.GetType().Name}: {e.Message}" + (e.InnerException == null ? "" : " <- " + Describe(e.InnerException));
}
