using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Core.Mvvm.Views;
using Daldevik.Utility;
using Daldevik.Utility.Mvvm.ModelViews;
using Daldevik.Acad.Core.ACAD;
using Microsoft.VisualStudio.PlatformUI;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Input;
using static Daldevik.Utility.WpfUtil;
using Daldevik.Core.Mvvm.Models;

#pragma warning disable CS0169
#pragma warning disable CS1591
#pragma warning disable CS0067
#pragma warning disable CS0414

namespace Daldevik.Core.Mvvm.ModelViews
{
    public class SnapShotItemModelView : ModelView
    {
        private IntPtr Platform_GetWindowHandle()
        {
            return ACADManager.MainWindowHandle;
        }
        public SnapShotItemModelView()
        {

        }

        public void ShowImage()
        {
            try
            {
                if (OriginalModel.DBManager == null)
                {
                    return;
                }

                if (((SnapShot)OriginalModel).ImgBin == null)
                {
                    return;
                }
                var view = new SnapShotView();
                if (view.DataContext == null)
                {
                    view.DataContext = new SnapShotViewModel();
                }
                (view.DataContext as SnapShotViewModel).Init(OriginalModel);
                Window window = new Window();
                window.Content = view;

                SetWPFOwnerWindowFor(Platform_GetWindowHandle(), window);

                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.Width = 800;
                window.Height = 600;
                window.ShowDialog();
            }
            catch (Exception e)
            {
                Log.LogException(e, Severity.Critical, "Error {ShowImage}", DebugLog.Release);
            }
        }

        public ICommand CommentChangedCommand => new DelegateCommand(TextChanged, () => { return true; });
        public void TextChanged()
        {
            try
            {
                OriginalModel.Save();
            }
            catch (Exception)
            {
            }
        }
    }
}
