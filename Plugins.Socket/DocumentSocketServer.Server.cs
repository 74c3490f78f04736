using System;
using System.Net;
using Finkit.ManicTime.Shared.Logging;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    /// <summary>The loopback port where the browser extension sends its messages.</summary>
    public const int Port = 51231;

    private const int CleanupIntervalMilliseconds = 5 * 60 * 1000;

    /// <summary>Drops the expired entries of both caches, at most once per cleanup interval.</summary>
    private void ClearOldEntries()
    {
        var now = Environment.TickCount;
        if (_nextCleanupTimestamp != 0 && now - _nextCleanupTimestamp < 0)
            return;

        _nextCleanupTimestamp = now + CleanupIntervalMilliseconds;
        DocumentCacheById.RemoveExpired();
        DocumentCacheByProcessName.RemoveExpired();
    }

    private void StartServer()
    {
        try
        {
            _server = new WebSocketServer(IPAddress.Loopback, Port, false);
            _server.AddWebSocketService<DocumentExtension>("/");
            _server.Start();
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
        }
    }
}
