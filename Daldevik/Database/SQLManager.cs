/*
 * Wraps one SQLite connection, sq, and turns QueryCondition and Conditions objects into select,
 * count and delete text. It runs that text through sqlite-net with a table mapping, so rows come
 * back as AbsCore models of the mapped class. Callers fill a QueryCondition with a table, a
 * parent, columns, joins and terms. ExtractSearchCondition then adds the parent foreign-key term,
 * and the deletion-flag term unless includeDeleted is set, and builds the statement. The
 * shared-model methods read link rows and then fetch the linked children or parents.
 * SetupConnection has to run first, because every other method goes through sq.
 */
using Daldevik.Database.Abstracts;
using Daldevik.Database.Models;
using Daldevik.Database.Operations;
using Daldevik.Database.SQLite;
using SQLite;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using static Daldevik.Database.Operations.EnumManager;

namespace Daldevik.Database
{
    public class SQLManager
    {
        public Stack<string> SavePoints = new();
        /// <summary>
        /// The connection every method uses. It is null before SetupConnection and after Dispose.
        /// </summary>
        public SQLiteConnection sq;

        /// <summary>
        /// Any open connection is closed first, so one instance never holds two connections.
        /// </summary>
        public void SetupConnection(string path)
        {
            if (sq != null)
            {
                Dispose();
            }

            sq = new(path);
            // With synchronous off, SQLite hands writes to the operating system without waiting
            // for them to reach the disk, which makes writes faster. The busy timeout then lets a
            // call wait up to 15 seconds for another connection's lock before it fails.
            sq.Execute("PRAGMA synchronous = OFF");
            sq.BusyTimeout = TimeSpan.FromSeconds(15);
        }

        /// <summary>
        /// sqlite-net's CreateTable creates the table for each type, or adds missing columns when
        /// the table already exists, and it registers the type's mapping on this connection.
        /// </summary>
        public void SetupTables(params Type[] types)
        {
            foreach (var item in types)
            {
                sq.CreateTable(item);
            }
        }

        public void Update(AbsCore model)
        {
            sq.Update(model);
        }

        public void Update(AbsCore model, string property, object value)
        {
            // Table and column names are put straight into the text; the value and Id go through
            // parameters as they are, so a bool or DateTime is stored as the column stores it.
            sq.Execute($"Update {model.GetEnumType()} set {property} = ? where {nameof(model.Id)} = ?", value, model.Id);
        }

        /// <summary>
        /// Returns null when no mapping named after T has been loaded on this connection.
        /// </summary>
        public TableMapping GetTable<T>()
        {
            return sq.TableMappings.FirstOrDefault(o => o.TableName == typeof(T).Name);
        }

        /// <summary>
        /// Counts the rows of T that belong to the parent through FKey_&lt;parent type&gt; and are
        /// not flagged deleted.
        /// </summary>
        public int Count<T>(AbsCore parent)
        {
            QueryCondition qc = new()
            {
                Parent = parent,
                SearchTable = typeof(T)
            };
            return this.Count<T>(qc);
        }

        /// <summary>
        /// Overwrites the condition's SearchTable and appends a count column (or, with distinct
        /// columns, those columns), so a QueryCondition passed in is changed and should not be
        /// reused for a plain select.
        /// </summary>
        public int Count<T>(QueryCondition qcond)
        {
            qcond.SearchTable = typeof(T);
            var prefix = nameof(AbsCore.Id);
            //Distinct Ids
            if (qcond.DistinctColumns.Any())
            {
                // With distinct columns, for example A,B, the select grouped by A,B is counted, one
                // row per distinct combination, since count() takes a single column.
                qcond.OnlyColumns.AddRange(qcond.DistinctColumns);
                return sq.ExecuteScalar<int>("Select count(*) from (" + qcond.ExtractSearchCondition() + ")");
            }
            // Example: for T Item and a parent Page with Id 5, the text is "Select count(Id) from
            // Item  where (FKey_Page = '5' and Item.DeletionFlag = '0')". Any columns the caller
            // added earlier come before count(Id).
            qcond.OnlyColumns.Add($"count({prefix})");
            qcond.IsCount = true;
            string searchcondition = qcond.ExtractSearchCondition();
            return sq.ExecuteScalar<int>(searchcondition);
        }

        /// <summary>
        /// condition is raw SQL that goes after where. An empty condition is refused, so this
        /// method cannot clear a whole table; EraseTableValues does that.
        /// </summary>
        public void Delete(Type type, string condition, SQLiteConnection connection = null)
        {
            if (string.IsNullOrEmpty(condition))
            {
                throw new ArgumentException("'condition' cannot be null or empty", nameof(condition));
            }
            connection = connection ?? sq;
            var map = connection.GetMapping(type);
            // The delete runs on the connection passed in, or on sq when none is.
            connection.Query(map, $"Delete from {type.Name} where {condition}");
        }

        /// <summary>
        /// sq is set to null after closing, so SetupConnection can open a new connection and a
        /// second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            sq?.Close();
            sq?.Dispose();
            sq = null;

        }

        /// <summary>
        /// Reads only the Id column with limit 0,1. Because deleted rows are excluded here, a row
        /// that is flagged deleted counts as not existing. GetModel, by contrast, still returns
        /// such a row.
        /// </summary>
        public bool Exists(AbsCore model)
        {
            QueryCondition qc = new();
            qc.SearchTable = model.GetType();
            qc.Condition.AndExact(nameof(AbsCore.Id), model.Id.ToString());
            qc.Count = 1;
            qc.Addcolumn(model.GetType(), nameof(AbsCore.Id));
            return GetModels(qc).FirstOrDefault() != null;
        }

        public T GetMaximumModel<T>(AbsCore parent, string v) where T : AbsCore
        {

            // Example: v = "Num" on table Item with a Page parent gives "Num = (Select Max(m.Num)
            // from Item m where m.DeletionFlag = 0 and m.FKey_Page = Item.FKey_Page)", so the
            // subquery spans the same rows as the outer query: the parent's, not deleted.
            string scope = parent == null ? "" : " and m.FKey_" + parent.GetType().Name + " = " + typeof(T).Name + ".FKey_" + parent.GetType().Name;
            // When several rows share the maximum, FirstOrDefault takes the first one returned.
            // With no matching rows the result is null.
            string condition = v + " = (Select Max(m." + v + ") from " + typeof(T).Name + " m where m.DeletionFlag = 0" + scope + ")";
            return GetTop<T>(parent, condition);
        }

        /// <summary>
        /// Deletes every row of T with no where clause, including rows flagged deleted.
        /// </summary>
        internal void EraseTableValues<T>()
        {
            TableMapping tab = sq.GetMapping<T>();
            Query(tab, "DELETE FROM " + tab.TableName);
        }

        public T GetMinimumModel<T>(AbsCore parent, string v) where T : AbsCore
        {

            // Works the same way as GetMaximumModel, using Min in place of Max.
            string scope = parent == null ? "" : " and m.FKey_" + parent.GetType().Name + " = " + typeof(T).Name + ".FKey_" + parent.GetType().Name;
            string condition = v + " = (Select Min(m." + v + ") from " + typeof(T).Name + " m where m.DeletionFlag = 0" + scope + ")";
            return GetTop<T>(parent, condition);
        }

        /// <summary>
        /// The given condition becomes the first and-term. ExtractSearchCondition then adds the
        /// parent and deletion terms after it. No limit is set, so every matching row is read
        /// before the first one is taken.
        /// </summary>
        private T GetTop<T>(AbsCore parent, string condition) where T : AbsCore
        {
            Conditions cond = new();
            cond.Init();
            cond.Ands.Add(condition);
            QueryCondition qc = new();
            qc.Parent = parent;
            qc.Condition = cond;
            return GetModels<T>(qc).FirstOrDefault();
        }

        public T GetMaximumModel<T>(string v) where T : AbsCore
        {
            return GetMaximumModel<T>(parent: null, v);
        }

        public T GetMinimumModel<T>(string v) where T : AbsCore
        {
            return GetMinimumModel<T>(parent: null, v);
        }

        public T GetModel<T>(long Id) where T : AbsCore
        {
            return (T)GetModel(typeof(T), Id);
        }

        /// <summary>
        /// includeDeleted is set, so a row flagged deleted is still returned. The result is null
        /// when no row has this Id.
        /// </summary>
        public AbsCore GetModel(Type type, long Id)
        {
            QueryCondition qc = new();
            qc.SearchTable = type;
            qc.Condition.AndExact("Id", Id.ToString());
            qc.includeDeleted = true;
            qc.Count = 1;
            return GetModels(qc).FirstOrDefault();
        }

        /// <summary>
        /// SearchTable is overwritten with T, so a condition built for another table reads T's
        /// table instead.
        /// </summary>
        public IEnumerable<T> GetModels<T>(QueryCondition qCond) where T : AbsCore
        {
            qCond.SearchTable = typeof(T);
            return GetModels(qCond).Cast<T>();
        }

        public IEnumerable<T> GetModels<T>() where T : AbsCore
        {
            QueryCondition c = new();
            return this.GetModels<T>(c);
        }

        /// <summary>
        /// Returns the rows of T whose FKey_&lt;parent type&gt; equals the parent's Id and that are
        /// not flagged deleted.
        /// </summary>
        public IEnumerable<T> GetModels<T>(AbsCore parent) where T : AbsCore
        {
            QueryCondition c = new();
            c.Parent = parent;
            return this.GetModels<T>(c);
        }

        /// <summary>
        /// First reads the link rows of T for qCond.Parent and child, then fetches the linked
        /// models one child table at a time. When the method returns, the caller's qCond still has
        /// Parent set to null and holds the last table's SearchTable and terms.
        /// </summary>
        public IEnumerable<AbsCore> GetSharedChildren<T>(QueryCondition qCond, AbsCore child) where T : AbsSharedModel
        {
            IEnumerable<T> items = this.GetRelationShipModels<T>(qCond.Parent, child);
            List<AbsCore> belongstoparent = [];
            if (items.Any())
            {
                IEnumerable<DataBaseTables> distTables = items.Select(o => o.ChildType).Distinct();
                // Parent is cleared so that no FKey_ term is added. The children are matched by
                // the Ids from the link rows instead.
                qCond.Parent = null;
                // The same qCond is reused for every child table, each time starting from the
                // caller's and-terms, so it carries only that table's linked Ids and deletion flag.
                var ands = qCond.Condition.Ands.ToList();
                foreach (var tab in distTables)
                {
                    qCond.Condition.Ands = ands.ToList();
                    // Example: links to Page rows 4, 7 and 9 give "Id IN ('4','7','9') collate
                    // nocase".
                    qCond.Condition.ColumnContains("Id", items.Where(o => o.ChildType == tab).Select(o => o.ChildId.ToString()));
                    qCond.SearchTable = EnumManager.GetModelType(tab);
                    var d = GetModels(qCond);
                    belongstoparent.AddRange(d);
                }
            }
            return belongstoparent;
        }

        public IEnumerable<AbsCore> GetModels(Type type, AbsCore Parent)
        {
            QueryCondition c = new();
            c.SearchTable = type;
            c.Parent = Parent;
            return GetModels(c);
        }

        /// <summary>
        /// The other read methods end here. The mapping decides which class the rows are read into,
        /// and ExtractSearchCondition decides the SQL.
        /// </summary>
        public IEnumerable<AbsCore> GetModels(QueryCondition condition)
        {
            var map = sq.GetMapping(condition.SearchTable);
            // ExtractSearchCondition adds its terms to the condition on each call. AndExact skips
            // duplicates, so building the text twice from one QueryCondition gives the same
            // result.
            string searchcondition = condition.ExtractSearchCondition();
            return Query(map, searchcondition);
        }

        /// <summary>
        /// Filters link rows of T by ChildId and ParentId, for whichever of the two is given. With
        /// both null, every row of T that is not flagged deleted is returned.
        /// </summary>
        public IEnumerable<T> GetRelationShipModels<T>(AbsCore parent, AbsCore child) where T : AbsCore
        {
            Conditions condition = new Conditions();
            condition.Init();
            if (child != null)
            {
                condition.AndExact("ChildId", child.Id.ToString());
            }

            if (parent != null)
            {
                condition.AndExact("ParentId", parent.Id.ToString());
            }
            QueryCondition qc = new();
            qc.SearchTable = typeof(T);
            qc.Condition = condition;
            return GetModels(qc).Cast<T>();
        }

        public int GetRowId(AbsCore model)
        {
            try
            {
                // ExecuteScalar reads the first column of the first row, and that column is rowid
                // because it is selected first. On any exception the error is logged and 0 is
                // returned.
                return (int)sq.ExecuteScalar<long>($"SELECT rowid, * FROM [{model.GetType().Name}] WHERE Id = '{model.Id}'");
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return 0;
            }
        }

        /// <summary>
        /// q.Condition is a copy of the struct, but its Ands and Ors lists are the caller's own
        /// lists. The Id terms and the deletion term added below therefore also show up in the
        /// caller's condition.
        /// </summary>
        public IEnumerable<T> GetSharedChildren<T>(AbsCore parent, Conditions condition) where T : AbsCore
        {
            QueryCondition q = new QueryCondition();
            q.Condition = condition;
            var items = GetRelationShipModels(parent, typeof(T));
            List<T> belongstoparent = [];
            if (items.Any())
            {
                // The Id OR conditions are added once. GetModels<T> always reads T's own table, so
                // the query runs once, for that table alone among the type's table flags.
                var tables = EnumManager.GetModelTypes<DataBaseTables>(typeof(T).GetEnum<DataBaseTables>());
                foreach (var link in items)
                {
                    // Each link adds a term such as "Id = '4' collate nocase" to the OR group.
                    // ExtractCombined then ANDs that group with the caller's and-terms.
                    q.Condition.ORString("Id", link.ChildId.ToString());
                }

                foreach (var item in tables.Where(o => o == typeof(T)))
                {
                    var vS = GetModels<T>(q);
                    if (vS != null)
                    {
                        belongstoparent.AddRange(vS);
                    }
                }
            }
            return belongstoparent;
        }

        /// <summary>
        /// A temporary T, made through its parameterless constructor, supplies ChildType, and that
        /// gives the child table. Example: with children in Page and a parent with Id 5, the text
        /// is "Select T.Id as SharedId,Page.* from Page Inner join T on T.ChildId = Page.Id where
        /// (T.ParentId = '5' and Page.DeletionFlag = '0')". The deletion flag is checked only on
        /// the child table, and parent must not be null.
        /// </summary>
        public IEnumerable<AbsCore> GetSharedChildren<T>(AbsCore parent) where T : AbsSharedModel
        {
            QueryCondition qc = new();
            qc.Addcolumn<T>("Id as SharedId");
            qc.SearchTable = EnumManager.GetModelType(((T)Activator.CreateInstance(typeof(T))).ChildType);

            qc.Addcolumn(qc.SearchTable, "*");
            qc.JoinTable(typeof(T), nameof(AbsSharedModel.ChildId), qc.SearchTable, "Id");

            qc.Condition.AndExact<T>(nameof(AbsSharedModel.ParentId), parent.Id);
            return GetModels(qc);

        }

        public IEnumerable<AbsCore> GetSharedParents<T>(AbsCore child) where T : AbsSharedModel
        {
            return GetSharedParents(typeof(T), child);
        }

        /// <summary>
        /// This is the mirror of GetSharedChildren: the parent table is joined through ParentId and
        /// filtered by ChildId. No columns are added, so the statement selects * over the join.
        /// </summary>
        public IEnumerable<AbsCore> GetSharedParents(Type t, AbsCore child)
        {
            QueryCondition qc = new();
            qc.SearchTable = EnumManager.GetModelType(((AbsSharedModel)Activator.CreateInstance(t)).ParentType);
            qc.JoinTable(t, nameof(AbsSharedModel.ParentId), qc.SearchTable, "Id");
            qc.Condition.AndExact(t, nameof(AbsSharedModel.ChildId), child.Id);
            return GetModels(qc);
        }

        /// <summary>
        /// Any exception is caught, logged and recorded as NotAllowed with its message, and nothing
        /// is rethrown. Callers learn about a failure only through the returned result.
        /// </summary>
        public ValidationResult Insert(AbsCore model)
        {
            ValidationResult vr = new(Severity.AllGood);
            try
            {
                sq.Insert(model);

            }
            catch (Exception e)
            {
                vr.AddMessage(Severity.NotAllowed, e.Message);
                Log.LogException(e);
            }
            return vr;
        }

        /// <summary>
        /// transactionName is not used. The action runs inside a transaction, which is rolled back
        /// when severity is above 1 or the action throws, and committed otherwise.
        /// </summary>
        public ValidationResult RunInTransaction(string transactionName, Func<ValidationResult> act)
        {
            sq.BeginTransaction();
            ValidationResult vr;
            try
            {
                vr = act();
            }
            catch
            {
                sq.Rollback();
                throw;
            }
            // Any severity above AllGood rolls back everything the action wrote on sq.
            if (vr.GetSeverity() > Severity.AllGood)
            {
                sq.Rollback();
            }
            else
                sq.Commit();
            return vr;
        }

        /// <summary>
        /// Matches link rows whose ChildType equals any flag of the child type's DataBaseTables
        /// value. Example: flags A and B with parent 5 give "(ChildType = 'A' or ChildType = 'B')
        /// and (ParentId = '5' and ModelShareModel.DeletionFlag = '0')".
        /// </summary>
        private IEnumerable<ModelShareModel> GetRelationShipModels(AbsCore parent, Type child)
        {
            Conditions condition = new Conditions();
            condition.Init();

            if (child != null)
            {
                foreach (var item in child.GetEnum<DataBaseTables>().GetFlags())
                {
                    condition.ORExact(nameof(AbsSharedModel.ChildType), item.ToString());
                }
            }

            if (parent != null)
            {
                condition.AndExact(nameof(AbsSharedModel.ParentId), parent.Id.ToString());
            }
            QueryCondition qc = new();
            qc.SearchTable = typeof(ModelShareModel);
            qc.Condition = condition;
            return GetModels(qc).Cast<ModelShareModel>();
        }

        /// <summary>
        /// Works the same way from the other side: the flags of the parent type are matched against
        /// ParentType, and the child's Id against ChildId.
        /// </summary>
        private IEnumerable<ModelShareModel> GetRelationShipModels(Type parent, AbsCore child)
        {
            Conditions condition = new Conditions();
            condition.Init();

            if (parent != null)
            {
                foreach (var item in parent.GetEnum<DataBaseTables>().GetFlags())
                {
                    condition.ORExact(nameof(AbsSharedModel.ParentType), item.ToString());
                }
            }

            if (child != null)
            {
                condition.AndExact(nameof(AbsSharedModel.ChildId), child.Id.ToString());
            }
            QueryCondition qc = new();
            qc.SearchTable = typeof(ModelShareModel);
            qc.Condition = condition;
            return GetModels(qc).Cast<ModelShareModel>();
        }

        /// <summary>
        /// No parameters are passed, so every value must already be written into sql.
        /// </summary>
        private IEnumerable<AbsCore> Query(TableMapping map, string sql)
        {
            return sq.Query(map, sql, Array.Empty<object>()).Cast<AbsCore>();
        }

        public string GetDbPath()
        {
            return sq.DatabasePath;
        }

        /// <summary>
        /// Checks only the mappings loaded on the connection, not the tables in the database file.
        /// </summary>
        internal bool HasTable<T>()
        {
            return sq.TableMappings.Any(o => o.TableName == typeof(T).Name);
        }

        public class QueryCondition
        {
            public enum ConditionPlacement
            {
                And,
                AndExact,
                OrString,
                OrExactString
            }

            public Type SearchTable;
            /// <summary>
            /// StartIndex and Count become "limit StartIndex,Count". A Count of 0 means no limit.
            /// </summary>
            public int StartIndex;
            public int Count;
            public Conditions Condition;
            public bool includeDeleted;
            private string _order;
            public AbsCore Parent;
            /// <summary>
            /// When set, the parent term uses FKey_&lt;SearchTable&gt; in place of FKey_&lt;parent
            /// type&gt;.
            /// </summary>
            public bool ParentisChild;
            public List<string> OnlyColumns;
            public bool IsCount;
            public List<string> DistinctColumns;
            public List<string> JoinTables;

            public QueryCondition()
            {
                Init();
                Condition.Init();
            }

            /// <summary>
            /// Creates new lists and a new Conditions, so an instance that has been reset shares
            /// nothing with what it held before.
            /// </summary>
            public void Init()
            {
                SearchTable = null;
                Parent = null;
                StartIndex = 0;
                Count = 0;
                ParentisChild = false;
                Condition = new Conditions();
                includeDeleted = false;
                _order = "";
                OnlyColumns = [];
                DistinctColumns = [];
                JoinTables = [];
                Condition.Init();
            }

            /// <summary>
            /// v is raw SQL, and each call replaces the previous order.
            /// </summary>
            public void Order(string v)
            {
                _order = "Order by " + v;
            }


            /// <summary>
            /// SearchTable must be set, since its name is always used. Example: SearchTable Item,
            /// Parent a Page with Id 5, StartIndex 20 and Count 10 give "Select * from Item  where
            /// (FKey_Page = '5' and Item.DeletionFlag = '0')   limit 20,10", which skips 20 rows
            /// and returns the next 10.
            /// </summary>
            public string ExtractSearchCondition()
            {
                if (Parent != null)
                {
                    //child
                    if (!ParentisChild)
                    {
                        Condition.AndExact("FKey_" + Parent.GetType().Name, $"{Parent.Id}");

                    }
                    else
                    {
                        Condition.AndExact("FKey_" + SearchTable.Name, $"{Parent.Id}");
                    }
                }
                string onlyc = "";
                if (OnlyColumns.Any())
                {
                    // Null entries become empty text. If the joined text is blank, as with a
                    // single null entry, * is selected instead.
                    onlyc = string.Join(",", OnlyColumns.Select(o => o ?? ""));
                }
                if (string.IsNullOrWhiteSpace(onlyc))
                {
                    onlyc = "*";
                }
                if (!includeDeleted)
                {
                    // The flag is qualified with the table name, so it still refers to the
                    // searched table when joined tables also have a DeletionFlag column.
                    Condition.AndExact(SearchTable.Name + "." + nameof(AbsCore.DeletionFlag), "0");
                }
                string limit = Count == 0 ? "" : $"limit {StartIndex},{Count}";
                string where = Condition.ExtractCombined();
                where = string.IsNullOrWhiteSpace(where) ? "" : "where " + where;
                string distCols = "";
                // IsCount suppresses the Group By, so a count built from these columns is not
                // split into one row per group.
                if (DistinctColumns.Any() && !IsCount)
                {
                    distCols = "Group By " + string.Join(",", DistinctColumns.Select(o => o ?? ""));
                }
                string joins = string.Join(" ", JoinTables);
                // Parts are joined in this order, so limit comes after Group By and Order by in the
                // text, as SQL requires.
                return "Select " + onlyc + " from " + SearchTable.Name + " " + joins + " " + where + " " + distCols + " " + _order + " " + limit;
            }

            /// <summary>
            /// Qualifies the column with SearchTable, so SearchTable has to be set first. Unlike
            /// the Type overload, this one does not skip duplicates.
            /// </summary>
            public void Addcolumn(string name)
            {
                OnlyColumns.Add(SearchTable.Name + "." + name);
            }

            public void Addcolumn(Type t, string name)
            {
                var v = t.Name + "." + name;
                if (OnlyColumns.Contains(v))
                {

                    return;
                }
                OnlyColumns.Add(v);
            }

            public void Addcolumn<T>(string name)
            {
                Addcolumn(typeof(T), name);
            }

            /// <summary>
            /// The name is stored as given. The generic overload prefixes it with the table name.
            /// </summary>
            public void AddDistinct(string v)
            {
                if (DistinctColumns.Contains(v))
                {
                    return;
                }
                DistinctColumns.Add(v);
            }

            public void AddDistinct<T>(string v) where T : AbsCore
            {
                v = typeof(T).Name + "." + v;
                AddDistinct(v);
            }

            internal void JoinTable<T1, T2>(string keyonTableA, string keyonTableB)
            {
                JoinTable(typeof(T1), keyonTableA, typeof(T2), keyonTableB);
            }

            /// <summary>
            /// Example: GetSharedParents with parent table Page gives "Inner join T on T.ParentId =
            /// Page.Id". An identical join that is added twice is kept only once.
            /// </summary>
            internal void JoinTable(Type tableA, string keyonTableA, Type tableB, string keyonTableB)
            {
                string statement = "Inner join " + tableA.Name + " on " + tableA.Name + "." + keyonTableA + " = " + tableB.Name + "." + keyonTableB;
                if (JoinTables.Contains(statement))
                {
                    return;
                }
                JoinTables.Add(statement);
            }
        }

        /// <summary>
        /// Being a struct, a copy of Conditions shares the Ands and Ors lists with the original.
        /// Adding a term through a copy changes both, while Init on a copy gives only that copy new
        /// lists.
        /// </summary>
        public struct Conditions
        {
            public Conditions()
            {
                Ors = [];
                Ands = [];
            }

            /// <summary>
            /// Doubles single quotes so that a value cannot end the quoted literal; for example
            /// it's becomes it''s. A null value stays null.
            /// </summary>
            private static string Escape(string value)
            {
                return value?.Replace("'", "''");
            }

            /// <summary>
            /// The value is trimmed and always quoted, and a null value throws. SQLite applies an
            /// integer column's affinity to the literal, so Id = '5' still matches 5.
            /// </summary>
            private static string GetConditionExactStatement(string key, object value)
            {
                return key + " = '" + Escape(value.ToString().Trim()) + "'";
            }

            public void AndExact(Type t, string key, object value)
            {
                AndExact(t.Name + "." + key, value);
            }

            public void AndExact<T>(string key, object value)
            {
                AndExact(typeof(T), key, value);
            }

            /// <summary>
            /// An identical term is not added twice.
            /// </summary>
            public void AndExact(string key, object value)
            {
                string andstatement = GetConditionExactStatement(key, value);
                if (Ands.Contains(andstatement))
                {

                    return;
                }
                Ands.Add(andstatement);
            }

            public void And<T>(string key, object value)
            {
                var v = typeof(T).Name + "." + key;
                And(v, value);
            }

            /// <summary>
            /// Compares without regard to case. Convert.ToString turns null into empty text, and
            /// unlike the exact terms the value is not trimmed.
            /// </summary>
            public void And(string key, object value)
            {
                string andstatement = GetNoCaseStatement(key, value);
                if (Ands.Contains(andstatement))
                {

                    return;
                }
                Ands.Add(andstatement);
            }

            private static string GetNoCaseStatement(string key, object value)
            {
                return $"{key} = '{Escape(Convert.ToString(value))}' collate nocase";
            }

            /// <summary>
            /// Only quotes are escaped, so % and _ inside the value still act as LIKE wildcards.
            /// </summary>
            private string GetContainsStatement(string key, object value)
            {
                return key + " Like '%" + Escape(value.ToString().Trim()) + "%' collate nocase";
            }

            /// <summary>
            /// No % is added, so the match is on the whole value, with any wildcards the caller
            /// includes.
            /// </summary>
            private string GetContainsExactStatement(string key, object value)
            {
                return $"{key} Like '{Escape(Convert.ToString(value))}'";
            }

            /// <summary>
            /// The Contains methods add their term without checking for duplicates.
            /// </summary>
            public void AndContains(string key, object value)
            {
                Ands.Add(GetContainsStatement(key, value));
            }

            public void AndContainsExact(string key, object value)
            {
                Ands.Add(GetContainsExactStatement(key, value));
            }

            public void OrContains(string key, object value)
            {
                Ors.Add(GetContainsStatement(key, value));
            }

            public void OrContainsExact(string key, object value)
            {
                Ors.Add(GetContainsExactStatement(key, value));
            }

            /// <summary>
            /// The bool is written unquoted as 0 or 1; for example, key Active and true give
            /// "Active = 1".
            /// </summary>
            public void IsCondition(string key, bool value, bool IsAnd = true)
            {
                int b = Convert.ToInt32(value);
                var str = $"{key} = {b}";
                if (IsAnd && !Ands.Contains(str))
                {
                    Ands.Add(str);
                }
                else if (!IsAnd && !Ors.Contains(str))
                {
                    Ors.Add(str);
                }
            }

            /// <summary>
            /// Compares tick counts, which suits DateTime columns stored as ticks. When dateB is
            /// default, the range runs from dateA to dateA plus 23:59:59.997; from midnight, that
            /// is the rest of the same day. The term is inserted at the front of Ands.
            /// </summary>
            public void DateRange(string key, DateTime dateA, DateTime dateB)
            {
                string datea = dateA.Ticks.ToString();
                string dateb = dateB.Ticks.ToString();
                if (dateB == default)
                {
                    dateB = dateA.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(997);
                    dateb = dateB.Ticks.ToString();
                }

                string statement = $"{key} BETWEEN " + datea + " and " + dateb + "";
                if (!Ands.Contains(statement))
                {
                    Ands.Insert(0, statement);
                }
            }

            public void ORExact(string key, object value)
            {
                string orStatement = GetConditionExactStatement(key, value);
                if (Ors.Contains(orStatement))
                {

                    return;
                }
                Ors.Add(orStatement);
            }

            /// <summary>
            /// Like ORExact, but without regard to case and without trimming the value.
            /// </summary>
            public void ORString(string key, object value)
            {
                string orStatement = GetNoCaseStatement(key, value);
                if (Ors.Contains(orStatement))
                {

                    return;
                }
                Ors.Add(orStatement);
            }

            public string ExtractAnd()
            {
                if (!Ands.Any())
                {
                    return "";
                }
                return "(" + string.Join(" and ", Ands) + ")";
            }

            /// <summary>
            /// Example: Ors [a, b] and Ands [c] give "(a or b) and (c)", and two empty lists give
            /// empty text.
            /// </summary>
            public string ExtractCombined()
            {
                string extract = ExtractOR();
                if ((Ors.Any()) && Ands.Any())
                {
                    extract += " and ";
                }
                string extractand = Ands.Any() ? ExtractAnd() : "";
                return (extract + extractand).Trim();
            }

            public string ExtractOR()
            {
                if (!Ors.Any())
                {
                    return "";
                }
                return "(" + string.Join(" or ", Ors) + ")";
            }

            /// <summary>
            /// Treats null and empty text alike. true gives "(key is  null or key = '')" and false
            /// gives "(key is not null and key &lt;&gt; '')".
            /// </summary>
            public void IsNull(string key, bool isNull)
            {
                string nullstr = isNull ? "" : "not";

                string eqsign = isNull ? "=" : "<>";
                string oper = isNull ? "or" : "and";

                string combined = "(" + key + " is " + nullstr + " null " + oper + " " + key + " " + eqsign + " '')";
                if (!Ands.Contains(combined))
                {
                    Ands.Add(combined);
                }
            }

            public void ColumnContains<T>(string key, IEnumerable<string> values, bool And = true)
            {
                ColumnContains(typeof(T).Name + "." + key, values, And);

            }

            /// <summary>
            /// Each value is quoted and escaped. An empty list gives IN (), which SQLite accepts
            /// and which matches no row.
            /// </summary>
            public void ColumnContains(string key, IEnumerable<string> values, bool And = true)
            {
                var statement = key + " IN (" + string.Join(",", values.Select(o => $"'{Escape(o)}'")) + ") collate nocase";

                if (And && !Ands.Contains(statement))
                {
                    Ands.Add(statement);
                }
                else if (!And && !Ors.Contains(statement))
                {
                    Ors.Add(statement);
                }

            }

            public List<string> Ors;
            public List<string> Ands;

            /// <summary>
            /// Gives this copy new lists, which detaches it from any copies that shared the old
            /// ones.
            /// </summary>
            internal void Init()
            {
                Ands = [];
                Ors = [];
            }
        }
    }
}
