/*
 * Turns left-button presses on an issue row into actions on its IssueControlViewModel. A double
 * click opens the issue detail, and a single click on the issue that is already selected flips its
 * markup display. The preview event is used, so the row sees the press while it tunnels down,
 * before its child elements get it.
 */
namespace Daldevik.Core.Mvvm.Views.Behaviors
{
  using Daldevik.Core.Mvvm.ModelViews;
  using Daldevik.Core.Mvvm.ViewModels;
  using Daldevik.Utility;
  using Daldevik.Utility.Extensions;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Interactivity;

  /// <summary>
  /// Handles mouse button down; ClickCount is what tells a double click from a single one.
  /// </summary>
  internal class ClickBehavoir : Behavior<UserControl>
  {
    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.PreviewMouseLeftButtonDown += AssociatedObject_PreviewMouseLeftButtonDown;
    }

    protected override void OnDetaching()
    {
      // unhook events
      AssociatedObject.PreviewMouseLeftButtonDown -= AssociatedObject_PreviewMouseLeftButtonDown;
      base.OnDetaching();
    }

    private void AssociatedObject_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      var model = AssociatedObject.DataContext as IssueModelView;
      // Rows whose DataContext is not an issue, or whose parent is not an IssueControlViewModel,
      // are ignored.
      if (model?.ParentViewModel is not IssueControlViewModel vm)
      {
        return;
      }

      if (e.ClickCount >= 2)
      {
        vm.OpenIssueDetail();
      }
      else
      {
        // A single click on an issue other than the selected one changes nothing here.
        if (vm.SelectedModel is not null && vm.SelectedModel == model)
        {
          vm.SelectedModel.DisplayMarkup = !vm.SelectedModel.DisplayMarkup;
        }
      }
    }
  }
}
