/*
 * Concrete link row between two models, the table that AbsCore clears when a model is deleted.
 */
using Daldevik.Database.Abstracts;

namespace Daldevik.Database.Models
{
    public class ModelShareModel : AbsSharedModel
    {
        public ModelShareModel() : base() { }
        public ModelShareModel(AbsCore parent, AbsCore child) : base(parent, child) { }

    }

}
