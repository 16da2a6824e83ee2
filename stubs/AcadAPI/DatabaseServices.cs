// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices): drawings held in memory as objects
// by handle (layouts in a dictionary, entities in each layout's block), transactions that commit or undo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite, ForNotify }

    /// <summary>
    /// Names an object of one drawing. It stops being valid when the object is gone or the drawing's document
    /// is closed (ids made before the close keep the old generation).
    /// </summary>
    public struct ObjectId
    {
        readonly Database _db;
        readonly long _handle;
        readonly int _generation;

        internal ObjectId(Database db, long handle)
        {
            _db = db;
            _handle = handle;
            _generation = db.Generation;
        }

        public static ObjectId Null => default(ObjectId);
        public Database Database => _db;
        internal long Handle => _handle;
        public bool IsValid => _db != null && _db.Generation == _generation && _db.Objects.ContainsKey(_handle);
        public bool IsErased => IsValid && _db.Objects[_handle].IsErased;
        internal DBObject Target => IsValid ? _db.Objects[_handle] : null;

        public static bool operator ==(ObjectId a, ObjectId b) => a._db == b._db && a._handle == b._handle && a._generation == b._generation;
        public static bool operator !=(ObjectId a, ObjectId b) => !(a == b);
        public override bool Equals(object obj) => obj is ObjectId other && this == other;
        public override int GetHashCode() => _handle.GetHashCode();
        public override string ToString() => "(" + _handle + ")";
    }

    public abstract class DBObject
    {
        internal long Handle;
        public Database Database { get; internal set; }
        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(Database, Handle);
        public bool IsErased { get; private set; }

        public void Erase()
        {
            if (IsErased)
                return;
            IsErased = true;
            Database?.TransactionManager.TopTransaction?.Erased.Add(this);
        }

        internal void Unerase() { IsErased = false; }
    }

    public class Entity : DBObject
    {
        /// <summary>An entity covering the given extents (stand-in: entities carry no other geometry).</summary>
        public Entity(Extents3d extents) { GeometricExtents = extents; }
        public Extents3d GeometricExtents { get; }
    }

    public class BlockReference : Entity
    {
        public BlockReference(string name, Extents3d extents) : base(extents) { Name = name; }
        public string Name { get; }
    }

    /// <summary>The entities of one layout, enumerated as ids (erased ones left out).</summary>
    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        readonly List<long> _entities = new List<long>();

        public ObjectId AppendEntity(Entity entity)
        {
            var id = Database.Add(entity);
            _entities.Add(entity.Handle);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() =>
            _entities.Select(h => new ObjectId(Database, h)).Where(id => id.IsValid && !id.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Layout : DBObject
    {
        internal long BlockHandle;
        internal Layout(string name, bool modelType) { LayoutName = name; ModelType = modelType; }
        public string LayoutName { get; }
        public bool ModelType { get; }
        public ObjectId BlockTableRecordId => new ObjectId(Database, BlockHandle);
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    /// <summary>Named object ids in insertion order; names compare without case.</summary>
    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        readonly List<KeyValuePair<string, long>> _entries = new List<KeyValuePair<string, long>>();

        public int Count => Enumerable.Count(this);
        public bool Contains(string key) => GetAt(key).IsValid;

        public ObjectId GetAt(string key)
        {
            foreach (var entry in this)
                if (string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase))
                    return entry.Value;
            return ObjectId.Null;
        }

        public ObjectId SetAt(string key, DBObject value)
        {
            _entries.RemoveAll(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
            _entries.Add(new KeyValuePair<string, long>(key, value.Handle));
            return value.ObjectId;
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator() =>
            _entries.Select(e => new DBDictionaryEntry(e.Key, new ObjectId(Database, e.Value)))
                .Where(e => e.Value.IsValid && !e.Value.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A drawing. Creating one with a file name puts it "on disk" (held in memory) where
    /// DocumentCollection.Open finds it. It starts with the layout "Model", which is current.
    /// </summary>
    public class Database
    {
        static readonly Dictionary<string, Database> Files = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<long, DBObject> Objects = new Dictionary<long, DBObject>();
        internal int Generation;
        internal Layout Current;
        internal Layout LastPaperLayout;
        internal short Cvport = 2;
        readonly long _layoutDictionary;
        long _nextHandle = 1;

        public Database(string fileName) : this(fileName, true) { }

        internal Database(string fileName, bool onDisk)
        {
            OriginalFileName = fileName;
            TransactionManager = new TransactionManager();
            _layoutDictionary = Add(new DBDictionary()).Handle;
            Current = NewLayout("Model", true);
            if (onDisk)
                Files[fileName] = this;
        }

        internal static Database Find(string fileName) => Files.TryGetValue(fileName, out var db) ? db : null;

        public string OriginalFileName { get; }
        public TransactionManager TransactionManager { get; }
        public ObjectId LayoutDictionaryId => new ObjectId(this, _layoutDictionary);
        internal DBDictionary Layouts => (DBDictionary)Objects[_layoutDictionary];
        internal string CurrentLayout => Current.LayoutName;

        /// <summary>Adds a paper-space layout (empty block) and returns its id; names must be new.</summary>
        public ObjectId CreateLayout(string name)
        {
            if (string.IsNullOrEmpty(name) || Layouts.Contains(name))
                throw new ArgumentException("Layout name is empty or already used: " + name);
            return NewLayout(name, false).ObjectId;
        }

        Layout NewLayout(string name, bool modelType)
        {
            var layout = new Layout(name, modelType);
            layout.BlockHandle = Add(new BlockTableRecord()).Handle;
            Add(layout);
            Layouts.SetAt(name, layout);
            return layout;
        }

        internal Layout FindLayout(string name) => string.IsNullOrEmpty(name) ? null : Layouts.GetAt(name).Target as Layout;

        internal ObjectId Add(DBObject obj)
        {
            obj.Database = this;
            obj.Handle = _nextHandle++;
            Objects.Add(obj.Handle, obj);
            TransactionManager.TopTransaction?.Added.Add(obj);
            return obj.ObjectId;
        }

        internal void Switch(Layout layout)
        {
            Current = layout;
            Cvport = (short)(layout.ModelType ? 2 : 1);
            if (!layout.ModelType)
                LastPaperLayout = layout;
        }
    }

    public class TransactionManager
    {
        readonly List<Transaction> _open = new List<Transaction>();
        public Transaction TopTransaction => _open.LastOrDefault();

        public Transaction StartTransaction()
        {
            var tr = new Transaction(this);
            _open.Add(tr);
            return tr;
        }

        internal void End(Transaction tr) { _open.Remove(tr); }
    }

    /// <summary>Objects added or erased while it is the top transaction are removed or restored unless it commits.</summary>
    public class Transaction : IDisposable
    {
        readonly TransactionManager _manager;
        internal readonly List<DBObject> Added = new List<DBObject>();
        internal readonly List<DBObject> Erased = new List<DBObject>();
        bool _ended;

        internal Transaction(TransactionManager manager) { _manager = manager; }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (!id.IsValid)
                throw new ArgumentException("Invalid object id " + id);
            if (id.IsErased)
                throw new InvalidOperationException("Object " + id + " was erased");
            return id.Target;
        }

        public void Commit()
        {
            if (_ended)
                throw new InvalidOperationException("The transaction has ended");
            _ended = true;
            _manager.End(this);
        }

        public void Abort()
        {
            if (_ended)
                return;
            foreach (var obj in Added)
                obj.Database.Objects.Remove(obj.Handle);
            foreach (var obj in Erased)
                obj.Unerase();
            _ended = true;
            _manager.End(this);
        }

        public void Dispose() { Abort(); }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddExtents(Extents3d src)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, src.MinPoint.X), Math.Min(MinPoint.Y, src.MinPoint.Y), Math.Min(MinPoint.Z, src.MinPoint.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, src.MaxPoint.X), Math.Max(MaxPoint.Y, src.MaxPoint.Y), Math.Max(MaxPoint.Z, src.MaxPoint.Z));
        }
    }

    /// <summary>A view: the drawing area shown, by centre and size. Editor.GetCurrentView hands out copies.</summary>
    public class ViewTableRecord : IDisposable
    {
        public Point2d CenterPoint { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        internal ViewTableRecord Copy() => (ViewTableRecord)MemberwiseClone();
        public void Dispose() { }
    }

    public class LayoutEventArgs : EventArgs
    {
        public LayoutEventArgs(string name, ObjectId id) { Name = name; Id = id; }
        public string Name { get; }
        public ObjectId Id { get; }
    }

    public delegate void LayoutEventHandler(object sender, LayoutEventArgs e);

    /// <summary>One manager for the session, acting on the active document's drawing; null while no document is open.</summary>
    public class LayoutManager
    {
        static readonly LayoutManager Instance = new LayoutManager();

        public static LayoutManager Current => AcadApp.DocumentManager.MdiActiveDocument == null ? null : Instance;
        static Database Db => AcadApp.DocumentManager.MdiActiveDocument.Database;

        public event LayoutEventHandler LayoutSwitched;

        public string CurrentLayout => Db.CurrentLayout;
        public int LayoutCount => Db.Layouts.Count;

        /// <summary>The id of the named layout of the current drawing, or ObjectId.Null (invalid) for an unknown or null name.</summary>
        public ObjectId GetLayoutId(string name) => Db.FindLayout(name)?.ObjectId ?? ObjectId.Null;

        public void SetCurrentLayoutId(ObjectId layoutId)
        {
            var layout = layoutId.Database == Db && !layoutId.IsErased ? layoutId.Target as Layout : null;
            if (layout == null)
                throw new ArgumentException("Not a layout of the current drawing: " + layoutId);
            Switch(Db, layout);
        }

        /// <summary>Makes the layout current in its drawing and raises LayoutSwitched when that drawing is the active one.</summary>
        internal static void Switch(Database db, Layout layout)
        {
            if (db.Current == layout)
                return;
            db.Switch(layout);
            if (Current != null && Db == db)
                Instance.LayoutSwitched?.Invoke(Instance, new LayoutEventArgs(layout.LayoutName, layout.ObjectId));
        }
    }
}
