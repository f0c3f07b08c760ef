/*
 * Receives JSON messages from WebSocket clients and stores each one in one of
 * DocumentSocketServer's static caches. A message with a process id is keyed by that id; otherwise
 * it is keyed by its lowercased process name. A newer message for the same key replaces the older
 * one.
 */
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    public class DocumentExtension : WebSocketBehavior
    {
        public DocumentExtension()
        {
            // Tells WebSocketSharp to ignore any extensions the client asks for in its handshake.
            this.IgnoreExtensions = true;
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            var message = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);

            if (!message.ProcessId.HasValue)
            {
                // Lowercased to match the lowercased key that TryGetMessage looks up.
                DocumentSocketServer.DocumentCacheByProcessName[message.ProcessName.ToLower()] = message;
            }
            else
            {
                DocumentSocketServer.DocumentCacheById[message.ProcessId.Value] = message;
            }
        }

        protected override void OnOpen()
        {
        }

        protected override void OnClose(CloseEventArgs e)
        {
        }

        protected override void OnError(WebSocketSharp.ErrorEventArgs e)
        {
        }
    }
}
