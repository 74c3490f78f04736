/*
 * Reports an application as Private only when its cached browser report says so; a missing report
 * or unset flag yields Public, never null.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    public class SocketStatusProvider : IApplicationStatusProvider
    {
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        {
            if (DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId))
                return ApplicationStatus.Private;
            
            return ApplicationStatus.Public;
        }
    }
}
