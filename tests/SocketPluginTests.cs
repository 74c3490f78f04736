/*
 * Loads the socket plug-in once for the whole class and drives it as a browser extension would.
 * Each helper call opens a WebSocket to the plug-in's server port, sends one JSON message and
 * polls the plug-in's document retriever until the document shows up. The status provider from the
 * same loader then reports whether a process is private. Each test uses its own process ids, so
 * documents stored by earlier tests don't answer for later ones.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Example;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Tests
{
    /// <summary>The socket plug-in: browser messages over its WebSocket become documents and status.</summary>
    public class SocketPluginTests
    {
        /// <summary>
        /// Loaded in the static initializer, so the plug-in and its socket server start once for
        /// all tests of the class.
        /// </summary>
        private static readonly PluginLoader Loader = LoadPlugin();
        /// <summary>
        /// Looked up on each use; the builder must hold exactly one retriever and one status
        /// provider.
        /// </summary>
        private static IDocumentRetreiver Retriever => Loader.Builder.GetAll<IDocumentRetreiver>().Single();
        private static IApplicationStatusProvider StatusProvider => Loader.Builder.GetAll<IApplicationStatusProvider>().Single();

        /// <summary>
        /// Touching Loader runs the static load, so a load failure fails each test.
        /// </summary>
        public SocketPluginTests() => Assert.NotNull(Loader);

        private static PluginLoader LoadPlugin()
        {
            var loader = new PluginLoader();
            Assert.All(loader.Load("Plugins.Socket"), line => Assert.StartsWith("loaded", line));
            return loader;
        }

        /// <summary>
        /// Only the process name and id are set, and these are all the retriever gets to match on.
        /// </summary>
        private static DocumentInfo Document(string processName, int processId) =>
            Retriever.GetDocument(new ApplicationInfo { ProcessName = processName, ProcessId = processId });

        /// <summary>Sends a message as the browser extension does, then waits until it is taken in.</summary>
        private static DocumentInfo Send(string json, string processName, int processId)
        {
            // Each message uses its own connection, which is disposed when Send returns.
            using var socket = new ClientWebSocket();
            socket.ConnectAsync(new Uri($"ws://127.0.0.1:{Plugins.Socket.DocumentSocketServer.Port}/"), CancellationToken.None).Wait();
            // On .NET Core the WebSocket library drops a connection whose first message comes while it opens.
            Thread.Sleep(200);
            socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            // The server takes the message in on its own thread, so the loop polls for up to five
            // seconds. Send returns null if the message never arrives.
            var watch = Stopwatch.StartNew();
            DocumentInfo document;
            while ((document = Document(processName, processId)) == null && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(20);
            return document;
        }

        [Fact]
        public void MessageWithProcessIdGivesItsDocumentAndPrivacyToThatProcess()
        {
            // IsPrivate marks process 4101 as Private. With no DocumentName or DocumentGroup
            // given, the document text is both group and name.
            var document = Send("""{"ProcessName":"firefox","ProcessId":4101,"Title":"Docs","IsPrivate":true,"DocumentType":"URL","Document":"https://docs.example.org/a"}""", "firefox", 4101);

            Assert.Equal(("https://docs.example.org/a", "https://docs.example.org/a", "URL", "Docs"),
                (document.DocumentGroupName, document.DocumentName, document.DocumentType, document.Title));
            Assert.Equal(ApplicationStatus.Private, StatusProvider.GetApplicationStatus(new ActiveProcess { ProcessName = "firefox", ProcessId = 4101 }, 0));
        }

        [Fact]
        public void MessagesByProcessNameAreFoundForTheBrowserAndItsForks()
        {
            // An older extension sends no process id and only the URL.
            var document = Send("""{"ProcessName":"Firefox","Url":"https://old.example.org/"}""", "firefox", 4201);
            // A message with only a process name answers for any id of that process, matched
            // regardless of case ("Firefox" against "firefox"), and also for "waterfox". "chrome"
            // has no document until it sends its own message.
            Assert.Equal(("https://old.example.org/", "https://old.example.org/", "URL"), (document.DocumentGroupName, document.DocumentName, document.DocumentType));
            Assert.Equal("https://old.example.org/", Document("waterfox", 4202).DocumentName);
            Assert.Null(Document("chrome", 4203));

            Send("""{"ProcessName":"chrome","DocumentType":"URL","Document":"https://chrome.example.org/"}""", "chrome", 4203);
            Assert.Equal("https://chrome.example.org/", Document("chrome", 4203).DocumentName);
            // The chrome message leaves firefox's document in place, so each process name keeps
            // its own.
            Assert.Equal("https://old.example.org/", Document("firefox", 4204).DocumentName);
        }

        [Fact]
        public void DocumentTypesGiveTheirNamesAndGroups()
        {
            // For Ident, the group is the host of the URL that follows the leading word, and the
            // name is that URL.
            var ident = Send("""{"ProcessName":"firefox","ProcessId":4301,"DocumentType":"Ident","Document":"Mail https://mail.example.org/inbox"}""", "firefox", 4301);
            Assert.Equal(("mail.example.org", "https://mail.example.org/inbox"), (ident.DocumentGroupName, ident.DocumentName));

            // For PID, the group is the path's file name, "report.pdf", and the name is the full
            // path.
            var pid = Send("""{"ProcessName":"firefox","ProcessId":4302,"DocumentType":"PID","Document":"/home/ann/report.pdf"}""", "firefox", 4302);
            Assert.Equal(("report.pdf", "/home/ann/report.pdf"), (pid.DocumentGroupName, pid.DocumentName));

            // DocumentName and DocumentGroup, when given, replace the values derived from the
            // document text.
            var named = Send("""{"ProcessName":"firefox","ProcessId":4303,"DocumentType":"URL","Document":"https://x.example.org/","DocumentName":"X","DocumentGroup":"Xs"}""", "firefox", 4303);
            Assert.Equal(("Xs", "X"), (named.DocumentGroupName, named.DocumentName));
        }

        [Fact]
        public void UnknownProcessHasNoDocumentAndIsPublic()
        {
            // A process that no message named has no document and is reported as Public.
            Assert.Null(Document("opera", 4401));
            Assert.Equal(ApplicationStatus.Public, StatusProvider.GetApplicationStatus(new ActiveProcess { ProcessName = "opera", ProcessId = 4401 }, 0));
        }
    }
}
