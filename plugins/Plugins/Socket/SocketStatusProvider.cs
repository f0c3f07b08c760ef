using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;

namespace Plugins.Socket
{
    [ApplicationStatusProviderAttribute(ApplicationStatusPriority = ApplicationStatusPriority.Plugin)]
    public class SocketStatusProvider : IApplicationStatusProvider
    {
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
        {
            bool? isPrivate = DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId);

            bool? TryGetIsPrivate()
            {
                if (isPrivate is null)
                {
                    return null;
                }

                if (isPrivate == false)
                {
                    return false;
                }

                return true;
            }

            var result = TryGetIsPrivate();

            ApplicationStatus? returnResult = result == null ? null : (ApplicationStatus?)((bool)result == true ? ApplicationStatus.Private : ApplicationStatus.Active);

            return returnResult;
        }
    }
}
