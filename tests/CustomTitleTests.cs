/*
 * Exercises the custom-title retriever directly. It is built over a temporary common folder and a
 * local content folder, with a jump-list retriever of its own. Each test writes rules files and
 * asks for documents by process name and window title. A rule line is tab-separated: process name,
 * title pattern, then an optional document pattern, group replacement and name replacement.
 * Dispose disposes the retriever before it deletes the temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Example;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using OpenMcdf;
using Plugins.CustomTitle;
using Xunit;

namespace Tests
{
    /// <summary>The custom-title plug-in: documents from window titles by the rules files.</summary>
    public class CustomTitleTests : IDisposable
    {
        private readonly string _root = Directory.CreateTempSubdirectory().FullName;
        private readonly string _common;
        private readonly string _local;
        private readonly JumpListRecentFileRetriever _jumpList = new();
        private readonly CustomTitleRetreiver _retriever;
        private int _window;

        public CustomTitleTests()
        {
            _common = Directory.CreateDirectory(Path.Combine(_root, "common")).FullName;
            _local = Directory.CreateDirectory(Path.Combine(_root, "content", "Plugins.CustomTitle")).FullName;
            // As the plug-in's registrator builds it.
            _retriever = new CustomTitleRetreiver(_common, _local, _jumpList);
        }

        public void Dispose()
        {
            _retriever.Dispose();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Writes CustomTitleRules.Common.txt when the common folder is given and
        /// CustomTitleRules.txt otherwise; with no folder given, the file goes into the local
        /// folder.
        /// </summary>
        private void Rules(string rules, string folder = null) =>
            File.WriteAllText(Path.Combine(folder ?? _local, folder == _common ? "CustomTitleRules.Common.txt" : "CustomTitleRules.txt"), rules);

        /// <summary>A new window each time, so that no cached answer counts.</summary>
        private (string Group, string Name)? Document(string process, string title, int window = 0)
        {
            // The process id is always 9 and only the handle varies: three calls without a window
            // get handles 1, 2 and 3.
            var document = _retriever.GetDocument(new ApplicationInfo
                { ProcessName = process, ProcessId = 9, WindowHandle = window == 0 ? ++_window : window, WindowTitle = title });
            return document == null ? null : (document.DocumentGroupName, document.DocumentName);
        }

        /// <summary>
        /// Load reports a single failing line, yet the builder already holds the retriever, so
        /// registration comes before the step that fails.
        /// </summary>
        [Fact]
        public void RegistratorRegistersTheRetrieverThenStopsAtItsHiddenStrings()
        {
            var loader = new PluginLoader(Path.Combine(_root, "content"));
            var result = Assert.Single(loader.Load("Plugins.CustomTitle"));
            Assert.Contains("failed: The type initializer for 'StringTable' threw an exception.", result);
            Assert.IsType<CustomTitleRetreiver>(Assert.Single(loader.Builder.GetAll<IDocumentRetreiver>()));
        }

        [Fact]
        public void TitleAndDocumentPatternsGiveGroupAndName()
        {
            // The second rule has no document pattern and uses an alternation for its title.
            Rules("editor\t^(.+) - Editor$\t^(\\w+)\n" +
                  "viewer\t^(?:A: (.+)|B: (.+))$\n");

            // The process matches regardless of case ("Editor" against the rule "editor"). The
            // group is the title capture "report.txt" and the name is the document pattern's
            // capture, "report". A title that matches nothing, or a process without a rule, gives
            // null.
            Assert.Equal(("report.txt", "report"), Document("Editor", "report.txt - Editor"));
            // Only the second branch of the alternation matches, and its capture "b.pdf" is the
            // group. With no document pattern, the name equals the group.
            Assert.Equal(("b.pdf", "b.pdf"), Document("viewer", "B: b.pdf"));
            Assert.Null(Document("editor", "no match"));
            Assert.Null(Document("other", "report.txt - Editor"));
        }

        [Fact]
        public void ReplacementRulesGiveTheirReplacementOrFallThrough()
        {
            // The rules are tried in order. An empty document pattern with only a group
            // replacement gives "P-alpha" as both group and name. "Other gamma" misses the first
            // two rules and is taken by the catch-all third.
            Rules("tool\t^Project (\\w+)$\t\tP-$1\n" +
                  "tool\t^Sheet (\\w+)$\t^Sheet (\\w+)$\tS-$1\tsheet $1.xls\n" +
                  "tool\t^(.+)$\n");

            Assert.Equal(("P-alpha", "P-alpha"), Document("tool", "Project alpha"));
            Assert.Equal(("S-beta", "sheet beta.xls"), Document("tool", "Sheet beta"));
            Assert.Equal(("Other gamma", "Other gamma"), Document("tool", "Other gamma"));
        }

        [Fact]
        public void CommentsAndLinesWithoutSplitterAreIgnoredAndBothFilesApply()
        {
            // The line that starts with // is a comment, and the line joined by a space has no
            // tab, so process "app" has no rule at first.
            Rules("//app\t^(.+)$\napp ^(.+)$\n");
            Rules("common\t^(.+)$\n", _common);

            Assert.Null(Document("app", "x"));
            Assert.Equal(("y", "y"), Document("common", "y"));

            // The rewritten local file is picked up in the background, so the loop polls for up to
            // five seconds. The common rules must still apply after that reload.
            Rules("app\t^(.+)$\n");
            var watch = Stopwatch.StartNew();
            while (Document("app", "x") == null && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(50);
            Assert.Equal(("x", "x"), Document("app", "x"));
            Assert.Equal(("y", "y"), Document("common", "y"));
        }

        [Fact]
        public void WatcherStopsWhileItsHandlerWaitsForTheStoppersLock()
        {
            // As the retriever's Dispose stops the watcher inside the lock that its change handler takes.
            var watcher = new CustomTitleFileWatcher(Path.Combine(_local, "CustomTitleRules.txt"));
            var retrieverLock = new object();
            var handling = new ManualResetEventSlim();
            // The handler signals that it has started and then blocks on the lock that this test
            // holds.
            watcher.Changed += (_, _) => { handling.Set(); lock (retrieverLock) { } };
            watcher.Start();
            lock (retrieverLock)
            {
                Rules("app\t^(.+)$\n");
                Assert.True(handling.Wait(5000));
                // Stop runs on another thread while the handler is still blocked. The assertion
                // requires Stop to return within five seconds, even though the handler cannot
                // finish until this lock is released.
                Assert.True(Task.Run(watcher.Stop).Wait(5000));
            }
        }

        [Fact]
        public void RecentFileCacheAnswersTheSameWindowUntilAnotherComes()
        {
            Rules("app\t^(.+)$\n");
            // Window 1 keeps answering "first" even after its title becomes "second". Only a
            // different window, 2, brings a fresh answer.
            Assert.Equal(("first", "first"), Document("app", "first", window: 1));
            Assert.Equal(("first", "first"), Document("app", "second", window: 1));
            Assert.Equal(("third", "third"), Document("app", "third", window: 2));

            var cache = new RecentFileCache();
            // A new cache answers false for twenty checks and true on the twenty-first.
            Assert.All(Enumerable.Range(1, 20), _ => Assert.False(cache.CheckJumpListFileRetryExceeded()));
            Assert.True(cache.CheckJumpListFileRetryExceeded());
        }

        [Fact]
        public void JumpListPathBecomesTheDocumentName()
        {
            // The jump-list file goes under the config folder, which XDG_CONFIG_HOME points to
            // below.
            var jumpLists = Directory.CreateDirectory(Path.Combine(_root, "config", "Microsoft", "Windows", "Recent", "AutomaticDestinations"));
            using (var root = RootStorage.Create(Path.Combine(jumpLists.FullName, "1b4dd67f29cb1962.automaticDestinations-ms")))
            using (var writer = new BinaryWriter(root.CreateStream("DestList"), Encoding.Unicode))
            {
                var paths = new[] { @"C:\Users\ann\Documents\notes.txt", @"C:\Users\ann\Documents\report.txt" };
                // Writes the DestList stream in the layout the retriever reads: an int header, the
                // entry count and 24 bytes, then for each path a 0x80-byte block, the path length
                // in characters, the UTF-16 characters and a trailing zero int.
                writer.Write(4);
                writer.Write(paths.Length);
                writer.Write(new byte[24]);
                foreach (var path in paths)
                {
                    writer.Write(new byte[0x80]);
                    writer.Write((ushort)path.Length);
                    writer.Write(path.ToCharArray());
                    writer.Write(0);
                }
            }
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
            // Turns on jump-list lookup for the retriever built in the constructor.
            _jumpList.SetIsEnabled(true);
            Rules("app\t^(.+) - App$\n");

            // The title capture "report.txt" matches the file name of a listed path, so the full
            // path becomes the name. "missing.txt" matches no listed path, so its name stays the
            // capture.
            Assert.Equal(("report.txt", @"C:\Users\ann\Documents\report.txt"), Document("app", "report.txt - App"));
            Assert.Equal(("missing.txt", "missing.txt"), Document("app", "missing.txt - App"));
        }
    }
}
