using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoCAD
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Cache)]
    public class AutoCADRetriever : DocumentRetreiverBase
    {
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, "AcadTitleBar", StringComparison.OrdinalIgnoreCase);
        }
        
        private readonly Dictionary<string, DocumentInfo> _documentInfosCache = new Dictionary<string, DocumentInfo>();

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application) => GetAcadDocumentName();

        private DocumentInfo GetAcadDocumentName()
        {
            dynamic app = null;
            try
            {
                app = MarshalEx.GetActiveObject("AutoCAD.Application");
                dynamic doc = ReflectionDynamicWrapperExtension.GetReflectionDynamicWrapper(app).ActiveDocument;
                dynamic documentName = ReflectionDynamicWrapperExtension.GetReflectionDynamicWrapper(doc).Path;

                if (string.IsNullOrEmpty(documentName)) return null;
                return new DocumentInfo
                {
                    DocumentGroupName = Path.GetFileName(documentName),
                    DocumentName = documentName,
                    DocumentType = "Document"
                };
            }
            finally
            {
                if (app != null)
                    Marshal.FinalReleaseComObject(app);
            }
        }
    }
}
