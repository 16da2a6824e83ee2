/*
 * Holds an action for a bound button. MyActionCommand wraps MyAction in a new DelegateCommand each
 * time it is read, and MyAction invokes Command, which does nothing by default.
 */
using System;
using System.Windows.Input;
using Microsoft.VisualStudio.PlatformUI;
using Newtonsoft.Json;
using Daldevik.Utility;
using Daldevik.Utility.Mvvm.ModelViews;

namespace Daldevik.Utility.Mvvm.ViewModels
{
    public class ButtonViewModel : ViewModel
    {
        public Action Command = () => { };
        public ButtonViewModel()
        {

        }
        public ICommand MyActionCommand
        {
            get { return new DelegateCommand(MyAction); }
        }

        public void MyAction()
        {
            Command();
        }
    }
}
