/*
 * Keeps the latest message per process in two LRU caches with a five-minute timeout, and turns a
 * cached message into a DocumentInfo on request. A lookup tries the process id first, then the
 * lowercased process name, and some names are first remapped to a shared key. A message without a
 * DocumentType is treated as a web page at its Url. The constructor creates the caches, calls
 * StartServer, and starts a one-minute repeating timer that calls StartServer again. The caches
 * are static, so constructing a second instance replaces them for every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using Finkit.ManicTime.Shared.Helpers;
using WebSocketSharp.Server;
using WebSocketSharp;
using System.Timers;

namespace Plugins.Socket
{
    public class BrowserMessage
    {
        public string ProcessName { get; set; }
        public int? ProcessId { get; set; }
        public string Title { get; set; }
        public bool? IsPrivate { get; set; }
        public string Url { get; set; }
        public string DocumentType { get; set; }
        public string Document { get; set; }
        public string DocumentName { get; set; }
        public string DocumentGroup { get; set; }
    }

    public partial class DocumentSocketServer
    {
#pragma warning disable SA1401 // Fields should be private
        /// <summary>
        /// DocumentExtension fills these static caches; the setters are private, so only this class
        /// can replace them.
        /// </summary>
        public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }
        public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }
#pragma warning restore SA1401 // Fields should be private

        /// <summary>
        /// TryGetMessage matches these keys against lowercased names, so they must be lowercase;
        /// all five listed here share the key "windowsapps".
        /// </summary>
        public static Dictionary<string, string> _mapProcessNames = new Dictionary<string, string>()
        {
            ["photosapp.exe"] = "windowsapps",
            ["calculatorapp.exe"] = "windowsapps",
            ["windowspackagemanagerserver.exe"] = "windowsapps",
            ["applicationframehost.exe"] = "windowsapps",
            ["chrx.exe"] = "windowsapps",
        };

        private int _port = 8080;
        private WebSocketServer _wssv;

        public DocumentSocketServer()
        {
            int? defaultSize = null;
            TimeSpan? defaultTimeout = TimeSpan.FromMinutes(5);
            // Both caches get the same arguments: a null size and a five-minute TimeSpan.
            DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(defaultSize, defaultTimeout, defaultSize, null, null, false);

            DocumentCacheById = new LruCache<int?, BrowserMessage>(defaultSize, defaultTimeout, defaultSize, null, null, false);

            StartServer();

            // The timer is kept only in a local variable and fires every 60000 ms.
            var timer = new System.Timers.Timer() { AutoReset = true, Interval = TimeSpan.FromMinutes(1).TotalMilliseconds };
            timer.Elapsed += OnTimerTick;
            timer.Start();
        }

        /// <summary>
        /// Returns null when neither cache holds a message for the process.
        /// </summary>
        public static DocumentInfo GetDocument(string processName, int? processId)
        {
            var val = TryGetMessage(processName, processId);
            return val == null ? null : GetDocument(val);
        }

        /// <summary>
        /// Example: DocumentType "file", Document "C:\docs\a.txt", no name or group: name is
        /// "C:\docs\a.txt" and group is "a.txt". Returns null when there is no name, for example
        /// when a "website" document fails to parse.
        /// </summary>
        private static DocumentInfo GetDocument(BrowserMessage obj)
        {
            if (obj.DocumentType == null)
            {
                return GetDocumentFromUrl(obj);
            }

            var documentType = obj.DocumentType;

            var name = obj.DocumentName ?? GetName(obj.Document, documentType);
            if (name == null)
            {
                return null;
            }

            var group = obj.DocumentGroup ?? GetDocumentGroup(name, documentType);

            return new DocumentInfo
            {
                DocumentGroupName = group,
                DocumentName = name,
                DocumentType = documentType,
                Title = obj.Title
            };
        }

        /// <summary>
        /// Changes the cached message itself, so later lookups see DocumentType "webpage". The
        /// recursive call ends because DocumentType is no longer null.
        /// </summary>
        private static DocumentInfo GetDocumentFromUrl(BrowserMessage message)
        {
            message.Document = message.Url;
            message.DocumentType = "webpage";
            return GetDocument(message);
        }

        /// <summary>
        /// Only "website" documents are parsed as URLs; "webpage" and other types keep the raw
        /// string.
        /// </summary>
        private static string GetName(string document, string documentType)
        {
            if (documentType == "website")
            {
                var url = UriParserHelper.TryParse(document);
                return url?.ToString();
            }

            return document;
        }

        private static string GetDocumentGroup(string name, string documentType)
        {
            if (documentType == "website" || documentType == "webpage")
            {
                var uri = UriParserHelper.TryParse(name);
                return uri?.Host;
            }

            return Path.GetFileName(name);
        }

        /// <summary>
        /// Null when no message is cached or the message carries no IsPrivate value.
        /// </summary>
        public static bool? IsPrivate(string processName, int? processId)
        {
            var obj = TryGetMessage(processName, processId);
            return obj?.IsPrivate;
        }

        private static BrowserMessage TryGetMessage(string key, int? processId)
        {
            var result = DocumentCacheById.GetValueOrDefault(processId);
            if (result == null)
            {
                // For example, "PhotosApp.exe" is lowercased to "photosapp.exe", which maps to
                // "windowsapps". An unmapped name is looked up as itself, lowercased.
                result = DocumentCacheByProcessName.GetValueOrDefault(_mapProcessNames.GetValueOrDefault(key.ToLower())?.ToLower() ?? key.ToLower());
            }
            return result;
        }

        private void OnTimerTick(object sender, ElapsedEventArgs e)
        {
            // Calls StartServer again on every tick.
            StartServer();
        }
    }
}
