using Daldevik.Core.Mvvm.Models;

namespace Daldevik.Core.Mvvm.ViewModels
{
    /// <summary>
    /// Implemented by view models that expose status choices and apply a chosen status.
    /// </summary>
    public interface IStatutable
    {
        StatusesViewModel StatusesContext { get; set; }
        void SetState(StatusModel selectedStatus);
    }

 

}
