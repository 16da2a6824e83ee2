/*
 * Contract for objects that expose a statuses context and accept a chosen status.
 */
using Daldevik.Core.Mvvm.Models;

namespace Daldevik.Core.Mvvm.ViewModels
{
    public interface IStatutable
    {
        StatusesViewModel StatusesContext { get; set; }
        void SetState(StatusModel selectedStatus);
    }
}
