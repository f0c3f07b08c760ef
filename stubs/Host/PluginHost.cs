// Stands in for the host program's part of loading plug-ins.
using System.Reflection;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.Time;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Finkit.ManicTime.Client.Hosting;

public class PluginHost
{
    public GlobalAppSettings Settings { get; private init; }
    public TimelineTypeRegistry Timelines { get; } = new();
    public SourceTypeRegistry Sources { get; } = new();
    public List<object> Configurators { get; } = [];
    public List<object> Plugins { get; } = [];
    public IDocumentRetreiver[] DocumentRetreivers { get; private set; }
    public IApplicationStatusProvider[] StatusProviders { get; private set; }

    /// <summary>Loads every plug-in of the assembly as the host does: configurators, provider, then [Plugin] classes.</summary>
    public static PluginHost Load(Assembly pluginAssembly, string dataDir)
    {
        var host = new PluginHost { Settings = new GlobalAppSettings(dataDir) };
        DayStartShift.Instance = new DayStartShift(host.Settings);
        var context = new PluginContext(Path.GetDirectoryName(pluginAssembly.Location), Path.Combine(dataDir, "Plugins"), pluginAssembly.GetName().Name);
        Directory.CreateDirectory(context.ContentDir);

        Type[] types;
        try
        {
            types = pluginAssembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            types = e.Types.Where(t => t != null).ToArray();
        }

        var services = new ServiceCollection()
            .AddSingleton(host.Settings)
            .AddSingleton(context)
            .AddSingleton<ITimelineTypeRegistry>(host.Timelines)
            .AddSingleton<ITimelineFactory>(host.Timelines)
            .AddSingleton<ITimelineEntityFactory>(host.Timelines)
            .AddSingleton<ISourceTypeRegistry>(host.Sources)
            .AddSingleton<ITranslator, Translator>()
            .AddSingleton<IPE, PE>()
            .AddSingleton<TimelinesMessageClient>();
        foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(IServiceConfigurator).IsAssignableFrom(t)))
        {
            var configurator = (IServiceConfigurator)Create(type, p => p == typeof(PluginContext) ? context : throw new InvalidOperationException($"{type}: cannot supply {p}"));
            configurator.ConfigureServices(services);
            host.Configurators.Add(configurator);
        }

        var provider = services.BuildServiceProvider();
        foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && t.GetCustomAttribute<PluginAttribute>() != null))
            host.Plugins.Add(Create(type, p => Resolve(provider, p)));

        host.DocumentRetreivers = provider.GetServices<IDocumentRetreiver>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0).ToArray();
        host.StatusProviders = provider.GetServices<IApplicationStatusProvider>().ToArray();
        return host;
    }

    public DocumentInfo GetDocument(ApplicationInfo application) =>
        DocumentRetreivers.Select(r => r.GetDocument(application)).FirstOrDefault(d => d != null);

    public ApplicationStatus? GetStatus(ActiveProcess process) =>
        StatusProviders.Select(p => p.GetApplicationStatus(process, IntPtr.Zero)).FirstOrDefault(s => s != null);

    private static object Create(Type type, Func<Type, object> resolve)
    {
        var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
        return constructor.Invoke(constructor.GetParameters().Select(p => resolve(p.ParameterType)).ToArray());
    }

    /// <summary>A Func&lt;T&gt; parameter is a factory of T, as the host's container resolves it.</summary>
    private static object Resolve(IServiceProvider provider, Type type) =>
        type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Func<>)
            ? typeof(PluginHost).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static)!.MakeGenericMethod(type.GetGenericArguments()).Invoke(null, [provider])
            : provider.GetRequiredService(type);

    private static Func<T> Factory<T>(IServiceProvider provider) => provider.GetRequiredService<T>;
}
