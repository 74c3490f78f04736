/*
 * Registers the socket document retriever and status provider; the retriever is built first, and
 * its constructor creates the caches the status provider reads.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Plugins;

namespace Plugins.Socket
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new SocketDocumentRetreiver());
            serviceRegistry.RegisterInstance<IApplicationStatusProvider>(new SocketStatusProvider());
        }
    }
}
