using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Plugins.AutoCAD
{
	public class AutoCADPluginServiceConfigurator : ManicTime.IServiceConfigurator
	{
		public void ConfigureServices(IServiceCollection services)
		{
			ServiceCollectionServiceExtensions.AddSingleton<IDocumentRetreiver, AutoCADRetriever>(services);
		}
	}
	[DocumentRetreiverAttribute(DocumentCacheOption = DocumentCacheOption.CacheOnActivity)]
	public class AutoCADRetriever : DocumentRetreiverBase
	{
		private readonly System.Collections.Generic.Dictionary<string, DocumentInfo> documentCache = new System.Collections.Generic.Dictionary<string, DocumentInfo>();
		private const uint RPC_E_SERVERCALL_RETRYLATER = 2147549450u;
		public AutoCADRetriever()
		{
		}
		protected override bool CheckForProcess(ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.ApplicationInfo application)
		{
			return string.Equals(application.ProcessName, "acad", StringComparison.OrdinalIgnoreCase);
		}
    }
}
