/*
 * Reports which file is open in a running Visio process by reading the active document's FullName
 * through reflection wrappers over the Visio.Application COM object. It builds a DocumentInfo with
 * the full path as the name and its directory as the group. The application object is released in
 * a finally block, while exceptions from the COM reads reach the caller.
 */
using System;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.Visio;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.ByFileNameAndHandle)]
public class VisioRetriever : DocumentRetreiverBase
{
    private const uint RpcServerCallRetryLater = 0x8001010A;

    private readonly System.Collections.Generic.Dictionary<string, DocumentInfo> _documents = new();

    /// <summary>
    /// Matching ignores case, so "visio" or "Visio" also qualify.
    /// </summary>
    protected override bool CheckForProcess(ApplicationInfo application) =>
        string.Equals(application.ProcessName, "VISIO", StringComparison.OrdinalIgnoreCase);

    protected override DocumentInfo GetDocumentInfo(ApplicationInfo application) => GetDocumentInfo();

    private DocumentInfo GetDocumentInfo()
    {
        DocumentInfo result = null;

        object comObject = null;
        try
        {
            comObject = MarshalEx.GetActiveObject("Visio.Application");
            var wrapper = comObject.GetReflectionDynamicWrapper();
            dynamic activeDocument = wrapper.ActiveDocument;
            string fullName = ReflectionDynamicWrapperExtension.GetReflectionDynamicWrapper(activeDocument).FullName;
            // A null or empty path yields null, and the finally block still releases the COM
            // object.
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }

            result = new DocumentInfo
            {
                DocumentName = fullName,
                DocumentGroupName = System.IO.Path.GetDirectoryName(fullName),
                DocumentType = "vsd",
            };
        }
        finally
        {
            if (comObject is not null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(comObject);
            }
        }

        return result;
    }
}
