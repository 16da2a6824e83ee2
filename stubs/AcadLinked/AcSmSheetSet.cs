// Stand-in for the AutoCAD Sheet Set Manager COM library (ACSMCOMPONENTS24Lib): the sheet-set types that
// ACSMCOMPONENTS24Lib.cs uses but lacks, holding open sheet sets in memory and notifying registered listeners.
// Compiled into the add-in beside that file, whose interfaces these types implement and return.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ACSMCOMPONENTS24Lib
{
    /// <summary>Every instance reaches the one sheet set manager of the session.</summary>
    public class AcSmSheetSetMgr
    {
        static readonly List<AcSmDatabase> Databases = new List<AcSmDatabase>();
        static readonly Dictionary<int, IAcSmEvents> Listeners = new Dictionary<int, IAcSmEvents>();
        static int _nextCookie = 1;

        public int Register(IAcSmEvents eventHandler)
        {
            Listeners.Add(_nextCookie, eventHandler);
            return _nextCookie++;
        }

        public void Unregister(int cookie) { Listeners.Remove(cookie); }

        /// <summary>The open sheet set databases, in the order they were opened.</summary>
        public IAcSmEnumDatabase GetDatabaseEnumerator() => new AcSmEnumerator(Databases.ToArray());

        /// <summary>Opens a new, empty sheet set saved as fileName.</summary>
        public AcSmDatabase CreateDatabase(string fileName)
        {
            var db = new AcSmDatabase(fileName);
            Databases.Add(db);
            Notify(AcSmEvent.ACSM_DATABASE_CREATED, db);
            return db;
        }

        public void Close(AcSmDatabase database)
        {
            if (!Databases.Contains(database))
                return;
            Notify(AcSmEvent.ACSM_DATABASE_IS_CLOSING, database);
            Databases.Remove(database);
        }

        internal static void Notify(AcSmEvent eventCode, IAcSmPersist component)
        {
            foreach (var listener in Listeners.Values.ToList())
                listener.OnChanged(eventCode, component);
        }

        internal static bool IsOpen(AcSmDatabase database) => Databases.Contains(database);
    }

    public interface IAcSmEnumDatabase
    {
        AcSmDatabase Next();
    }

    /// <summary>Hands out a fixed list one item at a time, then null.</summary>
    class AcSmEnumerator : IAcSmEnumDatabase, IAcSmEnumComponent
    {
        readonly Queue<object> _items;

        internal AcSmEnumerator(IEnumerable<object> items) { _items = new Queue<object>(items); }

        object Take() => _items.Count == 0 ? null : _items.Dequeue();
        AcSmDatabase IAcSmEnumDatabase.Next() => (AcSmDatabase)Take();
        IAcSmComponent IAcSmEnumComponent.Next() => (IAcSmComponent)Take();
    }

    public class AcSmDatabase : IAcSmPersist
    {
        readonly string _fileName;
        readonly AcSmSheetSet _sheetSet;

        internal AcSmDatabase(string fileName)
        {
            _fileName = fileName;
            _sheetSet = new AcSmSheetSet(this, Path.GetFileNameWithoutExtension(fileName));
        }

        public string GetFileName() => _fileName;
        public AcSmSheetSet GetSheetSet() => _sheetSet;
        /// <summary>Itself while open, null once closed.</summary>
        public AcSmDatabase GetDatabase() => AcSmSheetSetMgr.IsOpen(this) ? this : null;
    }

    /// <summary>A named part of a sheet set; its type name is its class name ("AcSmSheet", "AcSmSubset").</summary>
    public abstract class AcSmComponent : IAcSmComponent
    {
        internal readonly AcSmDatabase Owner;
        string _name;

        internal AcSmComponent(AcSmDatabase database, string name)
        {
            Owner = database;
            _name = name;
        }

        public string GetTypeName() => GetType().Name;
        public AcSmDatabase GetDatabase() => Owner.GetDatabase();
        public string GetName() => _name;
        public void SetName(string name) { _name = name; }
    }

    /// <summary>Holds sheets and nested subsets in order.</summary>
    public class AcSmSubset : AcSmComponent
    {
        readonly List<AcSmComponent> _components = new List<AcSmComponent>();

        internal AcSmSubset(AcSmDatabase database, string name) : base(database, name) { }

        public IAcSmEnumComponent GetSheetEnumerator() => new AcSmEnumerator(_components.ToArray());

        public AcSmSheet AddNewSheet(string name)
        {
            var sheet = new AcSmSheet(Owner, name);
            _components.Add(sheet);
            AcSmSheetSetMgr.Notify(AcSmEvent.SHEET_ADDED, sheet);
            return sheet;
        }

        public AcSmSubset CreateSubset(string name)
        {
            var subset = new AcSmSubset(Owner, name);
            _components.Add(subset);
            AcSmSheetSetMgr.Notify(AcSmEvent.SHEET_SUBSET_CREATED, subset);
            return subset;
        }
    }

    public class AcSmSheetSet : AcSmSubset
    {
        internal AcSmSheetSet(AcSmDatabase database, string name) : base(database, name) { }
    }

    public class AcSmSheet : AcSmComponent
    {
        AcSmAcDbLayoutReference _layout = new AcSmAcDbLayoutReference(string.Empty, string.Empty);

        internal AcSmSheet(AcSmDatabase database, string name) : base(database, name) { }

        public AcSmAcDbLayoutReference GetLayout() => _layout;
        public void SetLayout(AcSmAcDbLayoutReference layout) { _layout = layout; }
    }

    /// <summary>A layout of a drawing file, by path and layout name.</summary>
    public class AcSmAcDbLayoutReference
    {
        string _fileName;
        string _name;

        public AcSmAcDbLayoutReference(string fileName, string name)
        {
            _fileName = fileName;
            _name = name;
        }

        public string GetFileName() => _fileName;
        public void SetFileName(string fileName) { _fileName = fileName; }
        public string GetName() => _name;
        public void SetName(string name) { _name = name; }
    }
}
