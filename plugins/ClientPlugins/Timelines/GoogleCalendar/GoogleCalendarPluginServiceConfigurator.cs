/*
 * Registers the Google Calendar plugin's services as shared singletons, and its add-timeline view
 * model per resolve, with the host's dependency container.
 */
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext) : IServiceConfigurator
{
    private readonly PluginContext pluginContext = pluginContext;

    public void ConfigureServices(IServiceCollection services)
    {
        // Built by hand because it needs the plugin's content directory; the container then hands
        // out this one instance.
        services.AddSingleton(new GoogleCalendarService(pluginContext.ContentDir));
        services.AddSingleton<GoogleCalendarDayViewLoader>();
        services.AddSingleton<GoogleCalendarActivityFetcher>();
        services.AddSingleton<GoogleCalendarImporter>();
        // Transient, so each resolve gets a fresh view model.
        services.AddTransient<AddGoogleCalendarTimelineViewModel>();
    }
}
