/*
 * Builds one calendar test fixture and tears it down. The given JSON data is written to a file in
 * a fresh temporary folder, and a local HTTP server of the given kind serves that file on the
 * port. A plug-in loader rooted at the same folder then loads the part. Dispose closes the server
 * before it deletes the folder.
 */
using System;
using System.IO;
using System.Net;
using CalendarServers;
using Example;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>A calendar server stand-in with the given data, and the host with one plug-in loaded.</summary>
    public sealed class CalendarHost : IDisposable
    {
        private readonly HttpListener _server;

        public CalendarHost(string kind, int port, JObject data, string part, Action<string> prepareContent = null)
        {
            Root = Directory.CreateTempSubdirectory().FullName;
            DataPath = Path.Combine(Root, "data.json");
            File.WriteAllText(DataPath, data.ToString());
            _server = CalendarServer.Start(kind, DataPath, port);
            // Runs before the loader is built, so files written into the part's folder under Root
            // are already there when the plug-in loads.
            prepareContent?.Invoke(Directory.CreateDirectory(Path.Combine(Root, part)).FullName);
            Loader = new PluginLoader(Root);
            // Every line that Load reports must start with "loaded", so a test never runs against
            // a plug-in that only partly loaded.
            Assert.All(Loader.Load(part), line => Assert.StartsWith("loaded", line));
        }

        public string Root { get; }
        public string DataPath { get; }
        public PluginLoader Loader { get; }

        public void Dispose()
        {
            _server.Close();
            Directory.Delete(Root, true);
        }
    }
}
