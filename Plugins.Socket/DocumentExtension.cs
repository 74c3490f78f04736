/*
 * Parses each incoming WebSocket text message as JSON into a BrowserMessage and stores it in one
 * of DocumentSocketServer's static caches, where the lookup methods later read it.
 */
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    public class DocumentExtension : WebSocketBehavior
    {
        public DocumentExtension()
        {
            IgnoreExtensions = true;
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            var message = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);
            // Reports without a process id are keyed by lowercased process name, the rest by id,
            // and a newer report for the same key replaces the older one.
            if (message.ProcessId == null)
                DocumentSocketServer.DocumentCacheByProcessName[message.ProcessName.ToLower()] = message;
            else
                DocumentSocketServer.DocumentCacheById[(int)message.ProcessId] = message;
        }

        protected override void OnOpen()
        {

        }

        protected override void OnClose(CloseEventArgs e)
        {

        }

        protected override void OnError(ErrorEventArgs e)
        {

        }
    }
}
