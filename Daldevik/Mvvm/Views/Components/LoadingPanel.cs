/*
 * A loading overlay control that exposes a header and a message as object-typed dependency
 * properties and points its inner layout's DataContext at itself. Clean has an event-handler
 * signature, so it can be attached to an owner's event; it runs the ClearDependencies extension
 * and then removes the template.
 */
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Daldevik.Mvvm.Views.Components
{
    /// <summary>
    /// Interaction logic for LoadingPanel.xaml
    /// </summary>
    public sealed partial class LoadingPanel : UserControl, ICleanable
    {
        /// <summary>
        /// Typed as object so the header can hold text or other content; the registered name
        /// HeaderText matches the wrapper property below, as WPF bindings expect.
        /// </summary>
        public static readonly DependencyProperty HeaderTextprop = DependencyProperty.Register(
            "HeaderText", typeof(object), typeof(LoadingPanel));

        public static readonly DependencyProperty MessageTextprop = DependencyProperty.Register(
            "MessageText", typeof(object), typeof(LoadingPanel));



        public object HeaderText
        {
            get => GetValue(HeaderTextprop);
            set => SetValue(HeaderTextprop, value);
        }
        public object MessageText
        {
            get => GetValue(MessageTextprop);
            set => SetValue(MessageTextprop, value);
        }

        public LoadingPanel()
        {
            InitializeComponent();
            // Setting DataContext on the inner layout instead of the control lets bindings inside
            // the layout resolve against this control's properties. The control's own DataContext
            // stays free to inherit from its parent.
            layout.DataContext = this;
        }

        public void Clean(object sender, EventArgs e)
        {
            // Clean Dependency object

            this.ClearDependencies();

            // Runs after ClearDependencies; setting Template to null removes the control's
            // templated visuals.
            this.Template = null;

        }


        ~LoadingPanel() { }
    }
}
