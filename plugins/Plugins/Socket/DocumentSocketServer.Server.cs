using System;
using System.Net;
using Finkit.ManicTime.Shared.Logging;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        private void StartServer()
        {
            try
            {
                if (_wssv != null && _wssv.IsListening)
                {
                    return;
                }

                _wssv = new WebSocketServer(IPAddress.Loopback, _port, false);
                _wssv.AddWebSocketService<DocumentExtension>("/");
                _wssv.Start();
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
        }
    }
}
