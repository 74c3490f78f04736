/*
 * Turns the latest browser report for a process into a DocumentInfo and a private flag for the
 * tracker. Reports are kept in two static caches, one keyed by process id and one by lowercased
 * process name. The constructor must run before any lookup, since it creates those caches, starts
 * a repeating cleanup timer and calls StartServer. Lookups try the id first and then the name, and
 * a missing document name or group is derived from the document type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared;
using WebSocketSharp.Server;
using System.Timers;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }
    
    public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }

    /// <summary>
    /// A process named here is looked up under the mapped name, so a process named Zen with no id
    /// entry reads the firefox entry.
    /// </summary>
    public static Dictionary<string, string> _mapProcessNames = new()
    {
        ["zen"] = "firefox",
        ["zen-bin"] = "firefox",
        ["waterfox"] = "firefox"
    };
    
    private int _nextCleanupTimestamp = 0;

    private WebSocketServer _server;
    
    public DocumentSocketServer()
    {
        // Each constructor call replaces the static caches, so reports stored before it are no
        // longer found.
        TimeSpan? cacheSpan = TimeSpan.FromMinutes(30);
        DocumentCacheById = new LruCache<int?, BrowserMessage>(null, cacheSpan);
        DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(null, cacheSpan);
        
        // AutoReset makes the timer fire every interval rather than once; its handler forwards to
        // the parameterless ClearOldEntries, which also runs once right away.
        var timer = new Timer
        {
            AutoReset = true,
            Interval = CleanupIntervalMilliseconds,
        };
        
        timer.Elapsed += ClearOldEntries;
        timer.Start();

        ClearOldEntries();
        StartServer();
    }

    public static ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.DocumentInfo GetDocument(string processName, int? processId)
    {
        var message = GetMessage(processName, processId);
        if (message is null)
            return null;

        return GetDocument(message);
    }

    private static ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.DocumentInfo GetDocument(BrowserMessage e)
    {
        // A report without a type goes through the fallback, which sets the type to URL and
        // recurses once; because it writes into the cached message, later lookups of that report
        // take the normal path.
        if (e.DocumentType is null)
            return GetDocumentFallback(e);

        var documentName = e.DocumentName ?? GetDocumentNameFallback(e.Document, e.DocumentType);
        if (documentName is null)
            return null;

        // The group comes from the resolved name rather than the raw document: a PID document of
        // C:\apps\tool.exe with no group gives the group tool.exe.
        var documentGroupName = e.DocumentGroup ?? GetDocumentGroupFallback(documentName, e.DocumentType);
        return new ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.DocumentInfo
        {
            DocumentGroupName = documentGroupName,
            DocumentName = documentName,
            DocumentType = e.DocumentType,
            Title = e.Title
        };
    }

    /// <summary>
    ///     Fallback for old addon version that only send Url and not Document name and type
    /// </summary>
    private static ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.DocumentInfo GetDocumentFallback(BrowserMessage e)
    {
        e.DocumentType = "URL";
        e.Document = e.Url;
        return GetDocument(e);
    }

    private static string GetDocumentNameFallback(string document, string documentType)
    {
        // Only Ident documents need URL extraction; if none can be extracted, the name is null and
        // the caller returns no DocumentInfo.
        if (documentType != "Ident")
            return document;

        var uri = UrlHelper.ExtractUrl(document);
        if (uri is null)
            return null;

        return uri.ToString();
    }

    private static string GetDocumentGroupFallback(string document, string documentType)
    {
        if (documentType == "Ident")
        {
            var uri = UrlHelper.ExtractUrl(document);
            if (uri is null)
                return null;

            return uri.Host;
        }
        
        if (documentType == "PID")
            return Path.GetFileName(document);

        // Every other type, URL included, uses the name itself as the group.
        return document;
    }

    public static bool IsPrivate(string processName, int? processId)
    {
        var message = GetMessage(processName, processId);
        if (message is null)
            return false;

        return message.IsPrivate ?? false;
    }

    private static BrowserMessage GetMessage(string processName, int? processId)
    {
        BrowserMessage message = DocumentCacheById.GetValueOrDefault(processId);
        
        if (message is null)
        {
            var mappedProcessName = _mapProcessNames.GetValueOrDefault(processName.ToLower());
            message = DocumentCacheByProcessName.GetValueOrDefault(mappedProcessName?.ToLower() ?? processName.ToLower());
        }
        return message;
    }

    private void ClearOldEntries(object sender, ElapsedEventArgs e)
    {
        ClearOldEntries();
    }
}
