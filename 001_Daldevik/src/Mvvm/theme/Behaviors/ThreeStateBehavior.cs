using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Core.Mvvm.Views;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Daldevik.Mvvm.theme.Behaviors
{
	/// <summary>
	/// Keeps a group checkbox and its child status checkboxes in step, so the group shows checked
	/// when every status is checked, indeterminate when only some are, and unchecked when none are.
	/// </summary>
	public class ThreeStateBehavior : Behavior<CheckBox>
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.Checked += this.AssociatedObject_Checked;
			AssociatedObject.Unchecked += this.AssociatedObject_Unchecked;
			AssociatedObject.PreviewMouseDown += AssociatedObject_PreviewMouseDown;
			// The group state is computed once on attach so it matches the statuses it starts
			// with.
			UpdateStatCheck(AssociatedObject.DataContext as StatusModelView);
		}
        private void AssociatedObject_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
			// The click is always swallowed so WPF's own cycle never runs; the line below sets the
			// new state, with indeterminate going to checked and checked and unchecked swapping.
			e.Handled = true;
            var control = WpfUtil.FindParent<FilterView>(AssociatedObject);
            // Outside a FilterView with a view model the click is eaten and nothing changes.
            if (control?.ViewModel == null) return;
			AssociatedObject.IsChecked = AssociatedObject.IsChecked == null ? true : !AssociatedObject.IsChecked;
        }

        protected override void OnDetaching()
		{
			AssociatedObject.Checked -= this.AssociatedObject_Checked;
			AssociatedObject.Unchecked -= this.AssociatedObject_Unchecked;
			base.OnDetaching();
		}

		private void AssociatedObject_Unchecked(object sender, RoutedEventArgs e)
		{
			SetStates(false);
		}

		private void AssociatedObject_Checked(object sender, RoutedEventArgs e)
		{
			SetStates(true);
		}

		private void SetStates(bool isChecked)
		{
			var statModel = AssociatedObject.DataContext as StatusModelView;
			if (statModel != null)
				foreach (var status in statModel.Statuses)
					status.FilterChecked = isChecked;

			// When bound to a single status, the parent group is recomputed instead, so a child
			// click updates the group's tri-state.
			var status1 = AssociatedObject.DataContext as StatusModel;
			if (status1 != null)
                statModel = status1.ParentGroup;

            UpdateStatCheck(statModel);



			// The filter button title is refreshed after every state change.
			var control = WpfUtil.FindParent<FilterView>(AssociatedObject);
			if (control?.ViewModel != null)
				control.ViewModel.UpdateButtonTitle();
		}



		void UpdateStatCheck(StatusModelView stateModel)
        {
			if ( stateModel != null)
            {
				// An empty Statuses list makes All true, so an empty group shows as checked.
				if (stateModel.Statuses.All(o => o.FilterChecked ) )
				{
					stateModel.FilterChecked = true;
				}
				else if (stateModel.Statuses.Any(o => o.FilterChecked ))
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
}
