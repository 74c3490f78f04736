/*
 * Loads each COM-based document retriever plug-in with its own loader and checks which windows it
 * answers for. A window of another process gives null. A window of the plug-in's own process makes
 * the retriever reach for its running application, which throws COMException when none is
 * registered. The RunningObjects collection keeps these tests from running at the same time as
 * other tests that register running objects.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Example;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Tests
{
    /// <summary>The Acrobat, AutoCAD, MS Project and Visio retrievers, as the host loads them.</summary>
    [Collection("RunningObjects")]
    public class ComDocumentRetrieverTests
    {
        /// <summary>
        /// Each call builds a fresh loader. The builder must hold exactly one retriever after the
        /// part loads, and that retriever is returned.
        /// </summary>
        private static IDocumentRetreiver LoadRetriever(string part)
        {
            var loader = new PluginLoader();
            Assert.All(loader.Load(part), line => Assert.StartsWith("loaded", line));
            return Assert.Single(loader.Builder.GetAll<IDocumentRetreiver>());
        }

        /// <summary>
        /// Only the process name matters to these tests; the id, handle and title are fixed.
        /// </summary>
        private static ApplicationInfo Window(string processName) =>
            new() { ProcessName = processName, ProcessId = 1, WindowHandle = 1, WindowTitle = "title" };

        [Theory]
        [InlineData("Plugins.Acrobat", "AcrobatRetreiver", "acrord32")]
        [InlineData("Plugins.AutoCAD", "AutoCADRetriever", "AcadTitleBar")]
        [InlineData("Plugins.MsProject", "MsProjectRetriever", "WINPROJ")]
        [InlineData("Plugins.Visio", "VisioRetriever", "VISIO")]
        public void EachPluginRegistersItsRetrieverThatAnswersOnlyForItsProcess(string part, string retriever, string ownProcess)
        {
            var registered = LoadRetriever(part);
            Assert.Equal(retriever, registered.GetType().Name);
            Assert.Null(registered.GetDocument(Window("notepad")));
            // Acrobat is left out of this check, so only the other three are required to throw
            // COMException for their own process.
            if (part != "Plugins.Acrobat")
                Assert.Throws<COMException>(() => registered.GetDocument(Window(ownProcess)));
        }

        [Fact]
        public void ProcessNamesMatchAsEachRetrieverCompares()
        {
            // Case matters differently per retriever: AutoCAD and Visio still reach for COM with
            // lower-case names, while MsProject answers null for "winproj", so only its name must
            // match exactly.
            Assert.Throws<COMException>(() => LoadRetriever("Plugins.AutoCAD").GetDocument(Window("acadtitlebar")));
            Assert.Throws<COMException>(() => LoadRetriever("Plugins.Visio").GetDocument(Window("visio")));
            Assert.Null(LoadRetriever("Plugins.MsProject").GetDocument(Window("winproj")));
        }

        /// <summary>
        /// Serves as the active document of the registered application; PathRead records whether
        /// the retriever asked for Path.
        /// </summary>
        public class Document
        {
            public bool PathRead { get; private set; }

            public string Path
            {
                get
                {
                    PathRead = true;
                    return "/drawings/plan.dwg";
                }
            }
        }

        public class Application
        {
            public Document ActiveDocument { get; } = new();
        }

        [Fact]
        public void AutoCadRetrieverReadsThePathOfTheRunningApplicationsDocument()
        {
            var application = new Application();
            // Registers this Application as the running "AutoCAD.Application", so the retriever's
            // lookup finds it and reads its active document.
            MarshalEx.RegisterActiveObject("AutoCAD.Application", application);
            try
            {
                // The document is read; releasing the application as a COM object can't be done here.
                Assert.ThrowsAny<Exception>(() => LoadRetriever("Plugins.AutoCAD").GetDocument(Window("AcadTitleBar")));
                // The call above fails after the document is read, so PathRead is what shows the
                // path was read.
                Assert.True(application.ActiveDocument.PathRead);
            }
            finally
            {
                // Runs even when an assertion fails, so the registration never outlives this test.
                MarshalEx.RegisterActiveObject("AutoCAD.Application", null);
            }
        }
    }
}
