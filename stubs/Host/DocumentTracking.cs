// Stand-in for the host's document tracking: what a document retriever is asked and answers.
using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public class ApplicationInfo
    {
        public string ProcessName { get; set; }
        public int? ProcessId { get; set; }
        public nint WindowHandle { get; set; }
        public string WindowTitle { get; set; }
    }

    public class DocumentInfo
    {
        public string DocumentGroupName { get; set; }
        public string DocumentName { get; set; }
        public string DocumentType { get; set; }
        public string Title { get; set; }
    }

    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; }
        public int? ProcessId { get; set; }
    }

    public enum ApplicationStatus
    {
        Public,
        Private,
    }

    /// <summary>Tells the host whether what a process shows may be recorded.</summary>
    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle);
    }

    public enum DocumentCacheOption
    {
        Disable,
        Cache,
        CacheByWindowTitle,
        CacheUntilWindowHandleChanges,
        ByFileNameAndHandle,
        WholeApplication,
    }

    /// <summary>A document kept for a window until its handle changes.</summary>
    public class DocumentCache
    {
        private readonly ApplicationInfo _application;

        public DocumentCache(ApplicationInfo application, DocumentInfo document, DocumentCacheOption cacheOption)
        {
            _application = application;
            Document = document;
        }

        public DocumentInfo Document { get; }

        public bool IsUpToDate() => true;

        /// <summary>Whether the kept document stands for <paramref name="application"/>: the same process's same window.</summary>
        public bool IsMatch(ApplicationInfo application) =>
            application.ProcessName == _application.ProcessName && application.WindowHandle == _application.WindowHandle;
    }

    /// <summary>How the host caches a retriever's answers, and in which order it asks them.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
        public int CallOrder { get; set; }
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    /// <summary>A retriever that answers only for its own process.</summary>
    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application) =>
            CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo GetDocumentInfo(ApplicationInfo application);
    }
}
