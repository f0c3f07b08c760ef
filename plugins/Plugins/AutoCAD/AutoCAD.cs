/*
 * Reports the active AutoCAD drawing to the ManicTime tracker. The configurator registers the
 * retriever as a singleton, so its cache lasts across calls. For acad processes, the retriever
 * gets the running AutoCAD COM object, reads the active document's full name, and returns that
 * name with its folder as the group, caching the result by window title. When AutoCAD answers that
 * it is busy, the last cached result for that title is returned instead.
 */
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.InteropServices;

namespace Plugins.AutoCAD
{
	public class AutoCADPluginServiceConfigurator : ManicTime.IServiceConfigurator
	{
		public void ConfigureServices(IServiceCollection services)
		{
			services.AddSingleton<IDocumentRetreiver, AutoCADRetriever>();
		}
	}
	[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.CacheOnActivity)]
	public class AutoCADRetriever : DocumentRetreiverBase
	{
		/// <summary>
		/// Keyed by window title, with a null title stored under an empty string; entries are only
		/// added or overwritten, never removed.
		/// </summary>
		private readonly Dictionary<string, DocumentInfo> documentCache = new Dictionary<string, DocumentInfo>();
		private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;
		protected override bool CheckForProcess(ApplicationInfo application)
		{
			return string.Equals(application.ProcessName, "acad", StringComparison.OrdinalIgnoreCase);
		}
		protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
		{
			object acad = null;
			try
			{
				acad = MarshalEx.GetActiveObject("AutoCAD.Application");
				var activeDocument = ReflectionDynamicWrapperExtension.AsReflectionDynamic(acad).ActiveDocument;
				string fullName = ReflectionDynamicWrapperExtension.AsReflectionDynamic(activeDocument).FullName;
				if (string.IsNullOrWhiteSpace(fullName))
					return null;
				var documentInfo = new DocumentInfo
				{
					DocumentGroupName = Path.GetDirectoryName(fullName),
					DocumentName = fullName,
					DocumentType = "IDE"
				};
				documentCache[application.WindowTitle ?? ""] = documentInfo;
				return documentInfo;
			}
			catch (COMException e) when ((uint)e.HResult == RPC_E_SERVERCALL_RETRYLATER)
			{
				// AutoCAD reports retry-later while busy, so the last result for this title is
				// reused, or null if none was cached.
				return documentCache.GetValueOrDefault(application.WindowTitle ?? "");
			}
			catch (COMException)
			{
				return null;
			}
			finally
			{
				// Runs on every path, including the early null return and both catches, so the
				// application object is released each call.
				if (acad != null)
					Marshal.ReleaseComObject(acad);
			}
		}
    }
}
