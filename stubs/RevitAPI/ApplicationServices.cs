// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices): the session that opens, creates and closes
// documents and raises the document events.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        /// <summary>Stand-in constructor: a session of the given Revit version (e.g. "2024").</summary>
        public Application(string versionNumber) { VersionNumber = versionNumber; }

        public string VersionNumber { get; }
        public string VersionName => "Autodesk Revit " + VersionNumber;
        public string Username { get; set; } = Environment.UserName;
        public DocumentSet Documents { get; } = new DocumentSet();
        internal UI.UIApplication Ui { get; set; }

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        /// <summary>An empty in-memory project at the path (the open one when it is open already).</summary>
        public Document OpenDocumentFile(string fileName)
        {
            foreach (var d in Documents)
                if (!d.IsFamilyDocument && string.Equals(d.PathName, fileName, StringComparison.OrdinalIgnoreCase))
                    return d;
            var doc = new Document(this, fileName, false);
            Opened(doc, false);
            return doc;
        }

        /// <summary>A new unsaved project (empty path).</summary>
        public Document NewProjectDocument(string templateFileName)
        {
            var doc = new Document(this, string.Empty, false);
            Opened(doc, true);
            return doc;
        }

        internal void Opened(Document document, bool created)
        {
            document.IsOpen = true;
            Documents.Items.Add(document);
            if (created)
                DocumentCreated?.Invoke(this, new DocumentCreatedEventArgs(document));
            else
                DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
        }

        internal void Closed(Document document)
        {
            Documents.Items.Remove(document);
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document.GetHashCode()));
        }
    }

    public class ControlledApplication
    {
        readonly Application _application;

        internal ControlledApplication(Application application) { _application = application; }

        public string VersionNumber => _application.VersionNumber;
    }
}
