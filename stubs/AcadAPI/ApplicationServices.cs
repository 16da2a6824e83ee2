// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.ApplicationServices and .Core): the session's open
// documents, the active one, system variables and the main window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Interop;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.ApplicationServices
{
    /// <summary>Reached only through using aliases; the members the code calls live on Core.Application.</summary>
    public static class Application
    {
    }

    public class Document
    {
        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor(this);
            TransientManager = new TransientManager();
        }

        /// <summary>The drawing's file name as it was opened (a full path for drawings opened from disk).</summary>
        public string Name => Database.OriginalFileName;
        public Database Database { get; }
        public Editor Editor { get; }
        internal TransientManager TransientManager { get; }
        /// <summary>How many DocumentLocks are held on the document.</summary>
        public int LockCount { get; internal set; }

        public DocumentLock LockDocument() => new DocumentLock(this);

        /// <summary>Closes the document without saving (its drawing stays on disk).</summary>
        public void CloseAndDiscard() { Core.Application.DocumentManager.Close(this); }
    }

    public class DocumentLock : IDisposable
    {
        Document _doc;

        internal DocumentLock(Document doc)
        {
            _doc = doc;
            doc.LockCount++;
        }

        public void Dispose()
        {
            if (_doc != null)
                _doc.LockCount--;
            _doc = null;
        }
    }

    /// <summary>The open documents. The session starts with the unsaved drawing "Drawing1.dwg" active.</summary>
    public class DocumentCollection : IEnumerable
    {
        readonly List<Document> _documents = new List<Document>();
        Document _active;

        internal DocumentCollection()
        {
            Open(new Database("Drawing1.dwg", false));
        }

        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentDestroyedEventHandler DocumentDestroyed;

        public int Count => _documents.Count;

        public Document MdiActiveDocument
        {
            get => _active;
            set
            {
                if (value != null && !_documents.Contains(value))
                    throw new ArgumentException("The document is not open");
                if (_active == value)
                    return;
                _active = value;
                if (value != null)
                    DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }

        /// <summary>
        /// Opens the drawing saved at fileName (a Database created with that name), or an empty drawing for
        /// another file that exists; the new document becomes the active one.
        /// </summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            var db = Database.Find(fileName);
            if (db == null)
            {
                if (!File.Exists(fileName))
                    throw new FileNotFoundException("Drawing not found", fileName);
                db = new Database(fileName);
            }
            return Open(db);
        }

        /// <summary>Opens a document on the drawing and makes it the active one.</summary>
        public Document Open(Database database)
        {
            if (_documents.Any(d => d.Database == database))
                throw new InvalidOperationException("The drawing is already open: " + database.OriginalFileName);
            var doc = new Document(database);
            _documents.Add(doc);
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Close(Document doc)
        {
            if (!_documents.Remove(doc))
                return;
            // Ids handed out while it was open stop being valid.
            doc.Database.Generation++;
            if (_active == doc)
                MdiActiveDocument = _documents.LastOrDefault();
            DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs(doc.Name));
        }

        public IEnumerator GetEnumerator() => _documents.ToList().GetEnumerator();
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentDestroyedEventArgs : EventArgs
    {
        public DocumentDestroyedEventArgs(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);

    public class WhoHasInfo
    {
        internal WhoHasInfo(string userName) { UserName = userName; }
        public string UserName { get; }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        static readonly Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        static object _acadApplication;

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static global::Autodesk.AutoCAD.Windows.Window MainWindow { get; } = new global::Autodesk.AutoCAD.Windows.Window();

        /// <summary>
        /// The COM application object (Autodesk.AutoCAD.Interop.AcadApplication). Its class is compiled into the
        /// add-in beside the interop types the add-in embeds, so it is found there by name on first use.
        /// </summary>
        public static object AcadApplication
        {
            get
            {
                if (_acadApplication == null)
                {
                    var type = AppDomain.CurrentDomain.GetAssemblies()
                        .Select(a => a.GetType("Autodesk.AutoCAD.Interop.AcadApplicationClass", false))
                        .FirstOrDefault(t => t != null);
                    if (type != null)
                        _acadApplication = Activator.CreateInstance(type);
                }
                return _acadApplication;
            }
            set => _acadApplication = value;
        }

        static Database ActiveDb => DocumentManager.MdiActiveDocument?.Database;
        static bool Is(string name, string variable) => string.Equals(name, variable, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// TileMode (1 = Model current, 0 = a paper layout) and CVPORT (1 = paper space, 2 = model, more = a
        /// floating viewport) belong to the active drawing and are boxed shorts; other variables hold what was set.
        /// </summary>
        public static object GetSystemVariable(string name)
        {
            var db = ActiveDb;
            if (db != null && Is(name, "TILEMODE"))
                return (short)(db.Current.ModelType ? 1 : 0);
            if (db != null && Is(name, "CVPORT"))
                return db.Cvport;
            if (Variables.TryGetValue(name, out var value))
                return value;
            throw new ArgumentException("Unknown system variable: " + name);
        }

        /// <summary>TileMode 1 makes Model current, 0 the last used paper layout (else the first one).</summary>
        public static void SetSystemVariable(string name, object value)
        {
            var db = ActiveDb;
            if (db != null && Is(name, "TILEMODE"))
            {
                var mode = Convert.ToInt16(value);
                if (mode != 0 && mode != 1)
                    throw new ArgumentOutOfRangeException(nameof(value), "TileMode is 0 or 1");
                var layout = mode == 1
                    ? db.Layouts.Select(e => (Layout)e.Value.Target).First(l => l.ModelType)
                    : db.LastPaperLayout != null && !db.LastPaperLayout.IsErased && db.LastPaperLayout.ObjectId.IsValid
                        ? db.LastPaperLayout
                        : db.Layouts.Select(e => (Layout)e.Value.Target).FirstOrDefault(l => !l.ModelType);
                if (layout == null)
                    throw new InvalidOperationException("The drawing has no paper layout");
                LayoutManager.Switch(db, layout);
            }
            else if (db != null && Is(name, "CVPORT"))
                db.Cvport = Convert.ToInt16(value);
            else
                Variables[name] = value;
        }

        /// <summary>Who holds the drawing open: the user of this session while it is open here.</summary>
        public static WhoHasInfo GetWhoHasInfo(string fileName)
        {
            var open = DocumentManager.Cast<Document>().Any(d => string.Equals(d.Name, fileName, StringComparison.OrdinalIgnoreCase));
            return new WhoHasInfo(open ? Environment.UserName : string.Empty);
        }

        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window formToShow, bool persistSizeAndPosition)
        {
            new WindowInteropHelper(formToShow).Owner = owner;
            return formToShow.ShowDialog();
        }
    }
}
