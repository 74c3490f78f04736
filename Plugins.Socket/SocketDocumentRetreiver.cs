/*
 * Answers document lookups for the active application from the socket caches; constructing it
 * creates the DocumentSocketServer, and the field only holds that instance while GetDocument calls
 * the static lookup.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;

namespace Plugins.Socket
{
    public class SocketDocumentRetreiver : IDocumentRetreiver
    {
        private readonly DocumentSocketServer DocumentSocketServer;

        public SocketDocumentRetreiver()
        {
            DocumentSocketServer = new DocumentSocketServer();
        }

        public ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.DocumentInfo GetDocument(ApplicationInfo application)
        {
            return DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
        }
    }
}
