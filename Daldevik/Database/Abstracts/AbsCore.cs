/*
 * Base class for database models. It gives each model a Name and Code, JSON-ignored created and
 * modified dates, and a soft-delete flag, and it routes all storage work through the global
 * SQLManager. Save validates the model and then either inserts it or updates it, depending on
 * whether Id is still 0. Update and Delete both call ConvertToDb first, so subclasses can prepare
 * their stored fields. Child links use reflection on a property named FKey_ followed by the
 * parent's class name. Share-table rows that point at a model are removed when that model is
 * deleted.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Daldevik.Database.Models;
using Daldevik.Database.Operations;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm.Abstracts;

namespace Daldevik.Database.Abstracts
{
    public abstract class AbsCore : BindingBase
    {

        #region DataMembers

        //Properties
        public AbsCore() : this("", "") { }
        /// <summary>
        /// Marked JsonIgnore so the shared manager is never serialized along with the model.
        /// </summary>
        [JsonIgnore]
        public SQLManager DBManager => Globals.DBManager;
        public AbsCore(string name, string code)
        {
            this.Name = name;
            this.Code = code;
        }
        private void AbsCore_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (PropTrackingNames.Contains(e.PropertyName))
            {
                this.ModifiedDate = DateTime.Now;
            }
        }

        public virtual string Name { get; set; }
        public bool DeletionFlag { get; set; }
        [JsonIgnore]
        public override DateTime CreatedDate
        {
            get { return GetValue<DateTime>(); }
            set { SetValue<DateTime>(value); }
        }

        [JsonIgnore]
        public override DateTime ModifiedDate { get=> GetValue<DateTime>(); set => SetValue<DateTime>(value); }
        public virtual string Code { get; set; }

        public virtual void ConvertToDb(){ }
        public virtual void ConvertFromDb() { }
        private List<string> PropTrackingNames;

        /// <summary>
        /// The child class must declare a property named FKey_ plus this class's name (for a
        /// PdfDocument parent, FKey_PdfDocument). Otherwise GetProperty returns null and SetValue
        /// throws. The child is written straight away through Update.
        /// </summary>
        public virtual ValidationResult AddChild(AbsCore childModel)
        {
            var results = new ValidationResult(Severity.AllGood);
            childModel.GetType().GetProperty($"FKey_{this.GetType().Name}").SetValue(childModel, this.Id);
            childModel.Update();
            return results;
        }

        public virtual ValidationResult Remove_Child(AbsCore model)
        {
            var results = new ValidationResult(Severity.AllGood);
            // Writing 0 clears the link. Id 0 is also how Save recognises a model that has never
            // been inserted.
            model.GetType().GetProperty($"FKey_{this.GetType().Name}").SetValue(model, 0);
            model.Update();
            return results;
        }

        public virtual Daldevik.Utility.ValidationResult CanBeDeleted() => new ValidationResult(Severity.AllGood);

        /// <summary>
        /// Soft-deletes the row by setting the flag and updating it. A model whose Name or Code
        /// contains "undefined" in any case is also hard-deleted, because Validate would reject it
        /// anyway. Its share-table links are removed in both cases.
        /// </summary>
        public virtual ValidationResult Delete()
        {
            DeletionFlag = true;
            Update();

            if ((this.Name + this.Code).Contains("undefined", StringComparison.OrdinalIgnoreCase))
            {
                Terminate();
            }
            DeleteRelationShips();
            return new Utility.ValidationResult(Severity.AllGood);
        }

        public override bool Equals(object obj)
        {
            var model = obj as AbsCore;
            if (model is null) { return false; }
            return (this.Id == model.Id & this.ModifiedDate == model.ModifiedDate);
        }
        /// <summary>
        /// Save sets both dates to the same instant, so this is false right after a Save.
        /// </summary>
        public bool IsModified() => (this.CreatedDate != this.ModifiedDate);

        /// <summary>
        /// Falls back to the global manager when no manager is passed.
        /// </summary>
        public bool Exists(SQLManager sqlmanager = null) => 
            (sqlmanager is null? DBManager:sqlmanager).Exists(this);

        #endregion
        #region Methods

        /// <summary>
        /// Queries the rows of the given table whose parent is this model. Each result is then
        /// converted back from its stored form with ConvertFromDb.
        /// </summary>
        private IEnumerable<AbsCore> GetChildren(Type type, int startIndex = 0, int count = 0)
        {
            var query = new SQLManager.QueryCondition()
            {
                StartIndex = startIndex,
                Count = count,
                Parent = this,
                SearchTable = type
            };
            var children = DBManager.GetModels(query);
            children.ForEach(o => o.ConvertFromDb());
            return children;
        }
        public virtual  IEnumerable<T> GetChildren<T>(int startIndex = 0, int count = 0) where T : AbsCore => GetChildren(typeof(T), startIndex, count).Cast<T>();
        public virtual IEnumerable<AbsCore> GetChildren(EnumManager.DataBaseTables childType)
        {
            // For an enum member marked IgnoreTable, such as FilterItem, GetModelType returns
            // null, and that null is passed on as the search table.
            var childTableType = Database.Operations.EnumManager.GetModelType(childType);
            return GetChildren(childTableType);
        }
        public virtual ValidationResult GetStatus()
        {
            var results = Validate();
            // A blank Neutral message is added so that a valid model still reports a status entry.
            if (results.GetSeverity() == Severity.AllGood) { results.AddMessage(Severity.Neutral, ""); }
            return results;
        }
        public virtual EnumManager.DataBaseTables GetEnumType()
        {
            return this.GetType().GetEnum<Database.Operations.EnumManager.DataBaseTables>();
        }
        public virtual ValidationResult Save()
        {
            // Both dates are reset on every save, including an update of an existing row.
            this.ModifiedDate = this.CreatedDate = DateTime.Now;
            this.ConvertToDb();
            var results = Validate();
            // Only a Critical result blocks the write. Any other severity is returned along with
            // the insert or update messages.
            if (results.GetSeverity() != Severity.Critical)
            {
                if (this.Id != 0)
                {
                   results.AddMessage(Update());
                }
                else
                {
                   results.AddMessage(DBManager.Insert(this));
                }
            }
            else { throw new Exception($"Error Saving {this.GetType().Name}\r\n{results.GetMessage(Severity.UI_ScilentInfo)}"); }
            return results;
        }
        public virtual void Terminate()
        {
            DBManager.Delete(this.GetType(), $"Id = '{this.Id}'");
        }
        public virtual ValidationResult Update()
        {
            // Runs before the transaction so the stored fields match the current in-memory values.
            ConvertToDb();
            return DBManager.RunInTransaction("Update", new Func<ValidationResult>(() =>
            {
                DBManager.Update(this);
                return new ValidationResult(Severity.AllGood);
            }));
        }
        public virtual ValidationResult Validate()
        {
            var results = new ValidationResult(Severity.AllGood);
            var strName = this.GetType().Name;
            // Both Name and Code are checked the same way. An empty value or one containing
            // "undefined" (for example "Undefined_Page") adds a NotAllowed message.
            if ((string.IsNullOrEmpty(this.Name) || this.Name.Contains("undefined", StringComparison.OrdinalIgnoreCase)))
            {
                results.AddMessage(Severity.NotAllowed, $"{strName}: Missing Name");
            }
            if (string.IsNullOrEmpty(this.Code) || this.Code.Contains("undefined", StringComparison.OrdinalIgnoreCase))
            {
                results.AddMessage(Severity.NotAllowed, $"{strName}: Missing Code");
            }
            return results;
        }
        private void DeleteRelationShips()
        {
            var relationTable = DBManager.GetTable<Models.ModelShareModel>();
            if (relationTable is null) { return; }
            // Collects the links where this model is the parent and the links where it is the
            // child, then terminates each one.
            var links = DBManager.GetRelationShipModels<Models.ModelShareModel>(this, null).Concat(DBManager.GetRelationShipModels<Models.ModelShareModel>(null, this));
            foreach (var link in links)
            {
                link.Terminate();
            }
        }
        #endregion
    }
}
