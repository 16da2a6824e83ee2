/*
 * A WPF view model that navigates views on a stack and shows modal message dialogs. AddView pushes
 * the current view and shows a new one. GoBack and GoHome cancel and clean the view models of the
 * views they leave, and GoHome returns to the bottom-most stacked view. Every prompt goes through
 * the index-returning AskUser, which builds a MessageView in a new Window on MainDispatcher and
 * blocks until that window closes. The other prompt helpers put a control into that dialog and
 * read it back afterwards, and license and error messages are built on AlertUser.
 */
using Daldevik.Utility.Extensions;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;


namespace Daldevik.Utility.Mvvm.ViewModels
{
    public class ViewModel : ModelViews.ModelView
    {
        /// <summary>
        /// Static, so after the first non-silent warning, later checks with false stay quiet for
        /// every view model in the process.
        /// </summary>
        static bool s_isuserNotified;

        public override Task Reload()
        {
            return base.Reload();
        }

        /// <summary>
        /// When the license is bad, null always warns, false warns only the first time, and true
        /// never warns. The return value is the license state in every case.
        /// </summary>
        public bool CheckLicense(bool? scilent = false)
        {
            var isGood = Msg.License;
            if (!isGood && (scilent == null || (scilent == false && !s_isuserNotified)))
            {
                AlertUser("License", "License has expired, please contact your representative.");
                s_isuserNotified = true;
            }


            return isGood;
        }
        /// <summary>
        /// AskUser fills this with the calling thread's dispatcher if it is null. The list, select,
        /// input and info helpers call it directly, so it must be set before they are used.
        /// </summary>
        public static System.Windows.Threading.Dispatcher MainDispatcher { get; set; }
        public ViewModel() : this(null) { }


        public Stack<FrameworkElement> ViewStack { get; set; } = new Stack<FrameworkElement>();


        /// <summary>
        /// The view gets this as its DataContext, and _dispatcher is the dispatcher of the thread
        /// that constructs the model.
        /// </summary>
        public ViewModel(FrameworkElement _uc)
        {
            if (_uc != null)
            {
                UiView = _uc;
                UiView.DataContext = this;
            }

            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }


        protected System.Windows.Threading.Dispatcher _dispatcher = null;

        public bool Busy { get { return GetValue<bool>(nameof(Busy)); } set { SetValue(value); } }





        public override void Clean()
        {
            base.Clean();
        }
        /// <summary>
        /// Set once by the event-style Clean, so that Clean runs only once.
        /// </summary>
        bool isCleaned;
        /// <summary>
        /// Blocks a second GoHome while the first is still awaiting its delays.
        /// </summary>
        bool homeisRunning;

        /// <summary>
        /// The view is detached on the calling thread, but base cleanup runs on the thread pool and
        /// is not awaited.
        /// </summary>
        public override void Clean(object sender, EventArgs e)
        {
            if (isCleaned)
                return;

            isCleaned = true;
            if (UiView != null)
            {
                UiView.ClearDependencies();
                UiView = null;
            }
            Task.Run(() => base.Clean(sender, e));
        }


        #region Command 
        public event EventHandler ViewChanged;

        public FrameworkElement CurrentView
        {
            get { return GetValue<FrameworkElement>(nameof(CurrentView)); }
            set
            {
                SetValue(value);
                // Fires on every set, even when SetValue finds the same value, with the new view
                // as sender.
                ViewChanged?.Invoke(CurrentView, null);
            }
        }

        /// <summary>
        /// Example: with stack C (top), B, A and current D, lastView is A. C and B are cancelled,
        /// each after a wait of 100 ms, and cleaned, while A is popped but kept. D's view model is
        /// cleaned, and CurrentView becomes null and then A. Setting null first forces a change
        /// even when A equals the current view. If CurrentView is null, nothing happens and the
        /// stack is left as it is.
        /// </summary>
        public virtual async void GoHome()
        {
            if (homeisRunning)
                return;
            homeisRunning = true;
            if (CurrentView != null)
            {
                FrameworkElement lastView = null;
                if (ViewStack.Count > 0)
                {
                    lastView = ViewStack.Last();
                    while (ViewStack.Count > 0)
                    {
                        var v = ViewStack.Pop();
                        if (v != lastView)
                        {
                            (v.DataContext as ViewModel)?.Token.Cancel();
                            await Task.Delay(100);
                            (v.DataContext as ViewModel)?.Clean();
                        }
                    }
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
                (CurrentView.DataContext as ViewModel)?.Clean();
                CurrentView = null;
                CurrentView = lastView;
            }
            homeisRunning = false;
        }



        /// <summary>
        /// A new command object is created each time the property is read.
        /// </summary>
        public ICommand GoBackCommand=>new Microsoft.VisualStudio.PlatformUI.DelegateCommand(GoBack);
        /// <summary>
        /// If one view is stacked, the current view model is cleaned and GoHome takes over.
        /// Otherwise CurrentView is cleared before AddView, so the view being left is not pushed
        /// back onto the stack.
        /// </summary>
        public virtual async void GoBack()
        {
            if (ViewStack.Count == 0)
                return;
            (CurrentView.DataContext as ViewModel).Token.Cancel();
            await Task.Delay(100);
            (CurrentView.DataContext as ViewModel).Clean();

            if (ViewStack.Count == 1)
                GoHome();
            else
            {
                CurrentView = null;
                AddView(ViewStack.Pop());
                await Task.Delay(200);
            }
            return;
        }

        /// <summary>
        /// The new view's DataContext must be a ViewModel. Its parent is set only if it has none
        /// yet.
        /// </summary>
        public virtual void AddView(FrameworkElement view)
        {
            if (this.CurrentView != null)
                ViewStack.Push(CurrentView);

            if ((view.DataContext as ViewModel).ParentViewModel == null)
                (view.DataContext as ViewModel).ParentViewModel = this;

            CurrentView = view;
        }

        /// <summary>
        /// Cleans every stacked view model but leaves CurrentView alone.
        /// </summary>
        public void CleanViewStack()
        {
            while (ViewStack.Count > 0)
            {
                FrameworkElement view = ViewStack.Pop();
                (view.DataContext as ViewModel).Clean();
            }
        }

        #endregion




        public static event EventHandler CultureChanged;


      


        #region File Dialog
        /// <summary>
        /// Sets only the extension flag, the filter and the title, and the caller shows the dialog.
        /// </summary>
        public void DialogSettings(System.Windows.Forms.FileDialog dlg, string title, string filter = "All Files|*.*")
        {

            dlg.AddExtension = true;
            dlg.Filter = filter;
            dlg.Title = title;
        }

        #endregion


     


        #region Splash screen
        public void ShowSplashScreen() { }

        public void CloseSplashScreen() { }

        public void UpdateSplashProgress(string message, double current, double max) { }

        #endregion

        #region Message Boxs
        /// <summary>
        /// Shows the uncaptioned message only when it is non-empty.
        /// </summary>
        public void AnalyisResult(ValidationResult res)
        {
            var str = res.GetMessageWithoutCaption();


            if (!string.IsNullOrEmpty(str))
            {
                AlertUser($"Message", str);
            }
        }

        /// <summary>
        /// Critical severity or higher shows the message and returns false. Lower severities show the
        /// uncaptioned message, if any, and return true.
        /// </summary>
        public override bool IsAllGood(ValidationResult res)
        {
            if (res.GetSeverity() >= Severity.Critical)
            {
                AlertUser(res.GetSeverity().ToString(), res.GetMessage(Severity.UI_ScilentInfo));
                return false;
            }


            AnalyisResult(res);
            return true;
        }

        public void ShowException(Exception ex, string title = "Error", string message = "")
        {



            // An empty message falls back to the exception's own message.
            message = message == "" ? ex.Message : message;

            AlertUser(title, message);
        }


        /// <summary>
        /// The flags set in buttons are offered in descending numeric order, each labelled with its
        /// description. If the dialog closes without a matching choice (-1), the last flag, which
        /// has the lowest value, is returned.
        /// </summary>
        public T AskUser<T>(string title, string message, T buttons, MessageIcon icon, FrameworkElement msgView = null)
             where T : System.Enum
        {
            var orderedButtons = buttons.GetFlags().OrderByDescending(o => Convert.ChangeType(o, buttons.GetTypeCode()));

            var result = AskUser(title, message, orderedButtons.Select(o => o.GetDescription()), icon, msgView);
            if (result == -1)
                result = orderedButtons.Count() - 1;
            return orderedButtons.ElementAt(result);
        }


        /// <summary>
        /// Returns the index of the chosen label in buttons, or -1 if the view model's selection
        /// matches none of them. Nested calls from code already on MainDispatcher run inline.
        /// </summary>
        public int AskUser(string title, string message, IEnumerable<string> buttons, MessageIcon icon, FrameworkElement msgView)
        {

            MainDispatcher = MainDispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher;
            return MainDispatcher.Invoke(() =>
            {
                var msg = new Views.MessageView();
                msg.ViewModel.Title = title;
                msg.ViewModel.Message = message;
                msg.ViewModel.AddButton(buttons);
                msg.ViewModel.SetIcon(icon);
                msg.ViewModel.UIContent = msgView;



                Window win = new Window() { Name = "MelbeNix_MSGBX" };
                WpfUtil.LoadResources(win);




                win.ShowInTaskbar = false;


                try
                {

                    // If setting the owner fails, the dialog still shows, just without an owner.
                    WpfUtil.SetWPFOwnerWindowFor(Globals.MainWindowHandle, win);
                }
                catch (Exception)
                {
                }

                win.SizeToContent = SizeToContent.WidthAndHeight;
                win.ResizeMode = ResizeMode.NoResize;
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // Position and width are divided by the DPI scale of UiView, so a scale of 1.5
                // turns a Left of 300 into 200. Height comes from SizeToContent.
                win.Loaded += (o, e) =>
                {
                    var scale = Extensions.ImageEx.GetDPIScale(this.UiView);
                    scale = new Point(1 / scale.X, 1 / scale.Y);
                    win.Left *= scale.X;
                    win.Top *= scale.Y;
                    win.Width *= scale.X;
                };
                win.Content = msg;




                win.ShowDialog();
                return buttons.ToList().IndexOf(msg.ViewModel.SelectedStringAction);
            });
        }

        // don't remove
        private async void BlinkToolTip(Window ui)
        {
            for (int i = 0; i < 10; i++)
            {

                await Task.Delay(200);
                if (ui.IsVisible)
                {
                    ((System.Windows.Controls.ToolTip)ui.ToolTip).Visibility = i % 2 == 0 ? Visibility.Collapsed : Visibility.Visible;
                    ui.InvalidateVisual();
                }   
            }

        }


        public void AlertUser(string title, string message)
        {
            AskUser(title, message, ViewButtons.OK, MessageIcon.Information, null);
        }

        /// <summary>
        /// The details are shown wrapped in a bordered list and are also copied to the clipboard,
        /// one per line. A failed copy is ignored.
        /// </summary>
        public void AlertUser(string title, string message, IEnumerable<string> detailList)
        {
            MainDispatcher.Invoke(() =>
            {
                var tb = new System.Windows.Controls.ItemsControl()
                {
                    BorderThickness = new System.Windows.Thickness(1),
                    BorderBrush = System.Windows.Media.Brushes.Gray
                };
                tb.SetValue(System.Windows.Controls.ScrollViewer.HorizontalScrollBarVisibilityProperty, System.Windows.Controls.ScrollBarVisibility.Disabled); // horizontal

                tb.ItemTemplate = new System.Windows.DataTemplate();
                tb.ItemTemplate.VisualTree = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));

                tb.ItemTemplate.VisualTree.SetValue(System.Windows.Controls.TextBlock.TextWrappingProperty, TextWrapping.Wrap);
                tb.ItemTemplate.VisualTree.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new Binding() { Mode = BindingMode.OneWay });
                foreach (var ii in detailList)
                    tb.Items.Add(ii);

                try
                {
                    Clipboard.SetText(string.Join("\r\n", detailList));
                }
                catch (Exception ex)
                { }
                AskUser(title, message, ViewButtons.Close, MessageIcon.Information, tb);
            });
        }


        /// <summary>
        /// Returns the selected strings when OK is chosen, and null for Cancel or any other close.
        /// </summary>
        public IEnumerable<string> AskForSelect(string title, string message, IEnumerable<string> detailList, System.Windows.Controls.SelectionMode selectionMode = System.Windows.Controls.SelectionMode.Multiple)
        {
            return MainDispatcher.Invoke(() =>
            {
                var tb = new System.Windows.Controls.ListBox()
                {
                    SelectionMode = selectionMode,
                    BorderThickness = new System.Windows.Thickness(1),
                    BorderBrush = System.Windows.Media.Brushes.Gray
                };
                tb.SetValue(System.Windows.Controls.ScrollViewer.HorizontalScrollBarVisibilityProperty, System.Windows.Controls.ScrollBarVisibility.Disabled); // horizontal

                tb.ItemTemplate = new System.Windows.DataTemplate();
                tb.ItemTemplate.VisualTree = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));

                tb.ItemTemplate.VisualTree.SetValue(System.Windows.Controls.TextBlock.TextWrappingProperty, TextWrapping.Wrap);
                tb.ItemTemplate.VisualTree.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new Binding() { Mode = BindingMode.OneWay });
                foreach (var ii in detailList)
                    tb.Items.Add(ii);

                try
                {
                    Clipboard.SetText(string.Join("\r\n", detailList));
                }
                catch (Exception ex)
                { }
                var res = AskUser(title, message, ViewButtons.OK | ViewButtons.Cancel, MessageIcon.Information, tb);
                if (res == ViewButtons.OK)
                    return tb.SelectedItems.Cast<string>();

                return null;
            });

        }



        public ViewButtons RequestInput(string title, string message, ref string defaultTextInput)
        {
            // The box is made, filled and read on the dispatcher thread that hosts the dialog.
            var text = defaultTextInput;
            var tb = MainDispatcher.Invoke(() => new System.Windows.Controls.TextBox()
            {
                TextWrapping = TextWrapping.Wrap,
                Text = text
            });
            var buttonRes = AskUser(title, message, ViewButtons.OK | ViewButtons.Cancel, MessageIcon.Question, tb);
            // The text is read back whatever button was chosen, so Cancel also overwrites the
            // caller's string.
            defaultTextInput = MainDispatcher.Invoke(() => tb.Text);
            return buttonRes;
        }


        /// <summary>
        /// The text goes into a TextBlock placed inside an OK-only dialog.
        /// </summary>
        public void ShowSelectableInfo(string title, string message, string defaultTextInput)
        {
            MainDispatcher.Invoke(() =>
            {
                var tb = new System.Windows.Controls.TextBlock
                {
                    TextWrapping = TextWrapping.Wrap
                };
                tb.Text = defaultTextInput;
                AskUser(title, message, ViewButtons.OK, MessageIcon.Information, tb);
            });
        }
        #endregion
    }
}
