/*
 * Registers the Outlook calendar plugin's day view loader, activity fetcher and wizard view model
 * with the dependency injection container.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarPluginServiceConfigurator : ManicTime.IServiceConfigurator
{
	public void ConfigureServices(IServiceCollection services)
	{
		// Singletons: every consumer of the container shares one instance.
		services.AddSingleton<OutlookCalendarDayViewLoader>();
		services.AddSingleton<OutlookCalendarActivityFetcher>();
		// Transient, so each request gets a fresh view model.
		services.AddTransient<Wizard.AddOutlookCalendarSourceTimelineViewModel>();
	}
}
