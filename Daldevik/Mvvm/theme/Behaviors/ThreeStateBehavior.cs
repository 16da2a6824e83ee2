/*
 * Keeps a status filter checkbox in three states. Checking or unchecking a group checkbox pushes
 * the value to every status in it. Changing a single status recalculates its parent group. A group
 * shows checked, indeterminate or unchecked depending on how many of its statuses are checked.
 * Inside a filter view, the mouse toggle is replaced so a click never lands on indeterminate.
 * After each change, the filter view model refreshes its button title.
 */
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.Views;
using Daldevik.Utility;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Daldevik.Mvvm.theme.Behaviors
{
    public class ThreeStateBehavior : Behavior<CheckBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Checked += AssociatedObject_Checked;
            AssociatedObject.Unchecked += AssociatedObject_Unchecked;
            AssociatedObject.PreviewMouseDown += AssociatedObject_PreviewMouseDown;
            // Sets the starting state of a group checkbox. For a single status the cast gives null
            // and nothing happens.
            UpdateStatCheck(AssociatedObject.DataContext as StatusModelView);
        }

        private void AssociatedObject_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (AssociatedObject.FindParent<FilterView>(string.Empty)?.ViewModel == null)
            {
                return;
            }

            // Marking the preview as handled stops the checkbox's own toggle, which on a
            // three-state box would step through null. Instead, null or false becomes true and
            // true becomes false.
            e.Handled = true;
            AssociatedObject.IsChecked = AssociatedObject.IsChecked == null || !AssociatedObject.IsChecked.Value;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Checked -= AssociatedObject_Checked;
            AssociatedObject.Unchecked -= AssociatedObject_Unchecked;
            AssociatedObject.PreviewMouseDown -= AssociatedObject_PreviewMouseDown;
            base.OnDetaching();
        }

        private void AssociatedObject_Unchecked(object sender, RoutedEventArgs e)
        {
            this.SetStates(false);
        }

        private void AssociatedObject_Checked(object sender, RoutedEventArgs e)
        {
            this.SetStates(true);
        }

        private void SetStates(bool isChecked)
        {
            StatusModelView stateModel = AssociatedObject.DataContext as StatusModelView;
            if (stateModel != null)
            {
                foreach (StatusModel state in stateModel.Statuses)
                {
                    state.FilterChecked = isChecked;
                }
            }
            else if (AssociatedObject.DataContext is StatusModel state)
            {
                // A single status leaves its siblings alone; only its parent group is
                // recalculated.
                stateModel = state.ParentGroup;
            }
            UpdateStatCheck(stateModel);
            AssociatedObject.FindParent<FilterView>(string.Empty)?.ViewModel?.UpdateButtonTitle();
        }

        private void UpdateStatCheck(StatusModelView stateModel)
        {
            if (stateModel == null)
            {
                return;
            }

            // Example: 3 of 3 checked gives true, 2 of 3 gives null, 0 of 3 gives false. An empty
            // status list passes All and gives true.
            if (stateModel.Statuses.All(o => o.FilterChecked))
            {
                stateModel.FilterChecked = true;
            }
            else if (stateModel.Statuses.Any(o => o.FilterChecked))
            {
                stateModel.FilterChecked = null;
            }
            else
            {
                stateModel.FilterChecked = false;
            }
        }
    }
}
