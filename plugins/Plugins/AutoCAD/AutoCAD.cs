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
		protected override DocumentInfo GetDocumentInfo(ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.ApplicationInfo application)
		{
			object acad = null;
			try
			{
				acad = Finkit.ManicTime.Common.Win32.COM.MarshalEx.GetActiveObject("AutoCAD.Application");
				var activeDocument = Finkit.ManicTime.Common.Win32.COM.ReflectionDynamicWrapperExtension.AsReflectionDynamic(acad).ActiveDocument;
				string fullName = Finkit.ManicTime.Common.Win32.COM.ReflectionDynamicWrapperExtension.AsReflectionDynamic(activeDocument).FullName;
				if (string.IsNullOrWhiteSpace(fullName))
					return null;
				var documentInfo = new DocumentInfo
				{
					DocumentGroupName = System.IO.Path.GetDirectoryName(fullName),
					DocumentName = fullName,
					DocumentType = "IDE"
				};
				documentCache[application.WindowTitle ?? ""] = documentInfo;
				return documentInfo;
			}
			catch (System.Runtime.InteropServices.COMException e) when ((uint)e.HResult == RPC_E_SERVERCALL_RETRYLATER)
			{
				return documentCache.GetValueOrDefault(application.WindowTitle ?? "");
			}
			catch (System.Runtime.InteropServices.COMException)
			{
				return null;
			}
			finally
			{
				if (acad != null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(acad);
			}
		}
    }
}
