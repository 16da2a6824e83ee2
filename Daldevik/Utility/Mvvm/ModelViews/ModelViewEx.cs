using System.Collections.Generic;
using System.Linq;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Database.Abstracts;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Utility.Mvvm.ViewModels;

namespace Daldevik.Utility.Mvvm.ModelViews
{
    public static class ModelViewEx
    {
        /// <summary>
        /// One IssueModelView per issue, parented to the given view model before Init loads it.
        /// </summary>
        public static IEnumerable<ModelView> ToViewModel(this IEnumerable<Issue> issues, ViewModel parent)
        {
            return issues.Select(issue => Create<IssueModelView>(issue, parent)).ToList();
        }

        /// <summary>
        /// The snapshot's list item, a SnapShotItemModelView.
        /// </summary>
        public static ModelView ToViewModel(this SnapShot snapShot, ViewModel parent)
        {
            return Create<SnapShotItemModelView>(snapShot, parent);
        }

        static ModelView Create<T>(AbsCore model, ViewModel parent) where T : ModelView, new()
        {
            var modelView = new T();
            modelView.ParentViewModel = parent;
            modelView.Init(model);
            return modelView;
        }
    }
}
