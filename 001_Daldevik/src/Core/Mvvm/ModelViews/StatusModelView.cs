using Daldevik.Collaboration;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Mvvm.Models.Identities;
using Daldevik.Mvvm.ViewModels.Identities;
using Daldevik.Utility;
using Daldevik.Utility.Mvvm;
using Daldevik.Utility.Mvvm.Abstracts;

#pragma warning disable CS0169
#pragma warning disable CS1591
#pragma warning disable CS0067
#pragma warning disable CS0414

namespace Daldevik.Core.Mvvm.ModelViews
{
    public class StatusModelView : BindingBase
    {
        public bool Selected
        {
            get => this.GetValue<bool>("Selected");
            set => this.SetValue(value, "Selected", null);
        }

        public string Name
        {
            get => this.GetValue<string>("Name");
            set => this.SetValue(value, "Name", null);
        }

        public bool? FilterChecked
        {
            get => this.GetValue<bool?>("FilterChecked");
            set => this.SetValue(value, "FilterChecked", null);
        }


        public ObservableRangeCollection<StatusModel> Statuses { get; set; } = new ObservableRangeCollection<StatusModel>();
    }
}
