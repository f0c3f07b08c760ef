/*
 * Turns the cached privacy flag for a process into a status: Private when it is true and Active
 * when it is false. It returns no status when no message is cached or the flag is missing.
 */
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;

namespace Plugins.Socket
{
    [ApplicationStatusProvider(ApplicationStatusPriority = ApplicationStatusPriority.Plugin)]
    public class SocketStatusProvider : IApplicationStatusProvider
    {
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
        {
            bool? isPrivate = DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId);

            return isPrivate == null ? null : (isPrivate == true ? ApplicationStatus.Private : ApplicationStatus.Active);
        }
    }
}
