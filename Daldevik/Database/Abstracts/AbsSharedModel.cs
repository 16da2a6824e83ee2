/*
 * Base model for a link row that joins a parent model to a child model. Only the two Ids and the
 * inherited fields are stored. Code and the parent and child objects and types are marked with the
 * SQLite Ignore attribute, so they exist only in memory.
 */
using Daldevik.Database.Attribs;
using Daldevik.Database.SQLite;
using SQLite;
using Daldevik.Utility.Extensions;

namespace Daldevik.Database.Abstracts
{
    public abstract class AbsSharedModel : AbsCore
    {

        public virtual long ParentId { get; set; }
        public virtual long ChildId { get; set; }

        /// <summary>
        /// Overridden only so the Ignore attribute applies and Code gets no column.
        /// </summary>
        [Ignore]
        public override string Code { get => base.Code; set => base.Code = value; }

        [Ignore]
        public AbsCore Parent { get; set; }
        [Ignore]
        public AbsCore Child { get; set; }
        [Ignore]
        public Database.Operations.EnumManager.DataBaseTables ParentType { get; set; }
        [Ignore]
        public Database.Operations.EnumManager.DataBaseTables ChildType { get; set; }
        public AbsSharedModel() : base()
        {
        }
        /// <summary>
        /// Copies the Ids at construction time. Both arguments must be non-null, and a model that
        /// has not been saved yet contributes Id 0.
        /// </summary>
        public AbsSharedModel(AbsCore parent, AbsCore child) : base()
        {
            this.Parent = parent;
            this.Child = child;
            this.ParentId = parent.Id;
            this.ChildId = child.Id;
        }

        public Database.Operations.EnumManager.DataBaseTables GetEnumType(AbsCore model)
        {
            return model.GetType().GetEnum<Database.Operations.EnumManager.DataBaseTables>();
        }

    }



}
