// Stands in for the host program's plug-in contracts.
namespace ManicTime
{
    public interface IServiceConfigurator
    {
        void ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection services);
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext(string assemblyDir, string contentDir, string spec)
    {
        public string AssemblyDir { get; } = assemblyDir;
        public string ContentDir { get; } = contentDir;
        public string Spec { get; } = spec;
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    public interface IPE
    {
        string Decrypt(string value);
    }

    /// <summary>The stand-in host keeps passwords as they were typed, so it gives them back unchanged.</summary>
    public class PE : IPE
    {
        public string Decrypt(string value) => value;
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    using Finkit.ManicTime.Plugins.Timelines;

    public record SaveTimelineResult(long Timestamp);

    public class TimelinesMessageClient
    {
        private long _timestamp;

        public List<Timeline> SavedTimelines { get; } = [];

        public Task<SaveTimelineResult> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            lock (SavedTimelines)
            {
                if (!SavedTimelines.Contains(timeline))
                    SavedTimelines.Add(timeline);
                return Task.FromResult(new SaveTimelineResult(++_timestamp));
            }
        }
    }
}
