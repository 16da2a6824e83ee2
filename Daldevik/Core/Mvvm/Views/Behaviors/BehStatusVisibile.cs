/*
 * Shows or collapses an ImgButton depending on whether an issue's current status matches the
 * status the button stands for. The behaviour listens to the bound issue's PropertyChanged and to
 * its parent view model's PropertyChanged, and both paths lead into Validate, which acts only on
 * the "Status" name. OnAttached subscribes through SelectedModel before doing anything else, so
 * that binding must already hold a value, and OnDetaching removes both subscriptions again.
 */
namespace Daldevik.Core.Mvvm.Views.Behaviors
{
  using System;
  using System.Threading.Tasks;
  using Daldevik.Core.Mvvm.ModelViews;
  using Daldevik.Core.Mvvm.Models;
  using Daldevik.Core.Mvvm.Views.Component;
  using Daldevik.Utility;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Interactivity;

  public class BehStatusVisibile : Behavior<ImgButton>
  {
    /// <summary>
    /// Bound issue whose Status.Name is compared with Status; it is dereferenced on attach.
    /// </summary>
    public static readonly DependencyProperty SelectedModelprop = DependencyProperty.Register("SelectedModel",
             typeof(IssueModelView), typeof(BehStatusVisibile));

    /// <summary>
    /// The status this button represents; it is matched by its enum member name.
    /// </summary>
    public static readonly DependencyProperty Statusprop = DependencyProperty.Register("Status",
             typeof(StatusEnum), typeof(BehStatusVisibile));


    public IssueModelView SelectedModel
    {
      get { return (IssueModelView)GetValue(SelectedModelprop); }
      set { SetValue(SelectedModelprop, value); }
    }

    public StatusEnum Status
    {
      get { return (StatusEnum)GetValue(Statusprop); }
      set { SetValue(Statusprop, value); }
    }

    protected override void OnAttached()
    {
      base.OnAttached();

      SelectedModel.PropertyChanged += SelectedModel_PropertyChanged;
      SelectedModel.ParentViewModel.PropertyChanged += Vmodel_PropertyChanged;
      // Sets the visibility for the status the model already has when the behaviour attaches.
      Validate("Status");
    }

    private void Vmodel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // A change of selection on the parent view model re-runs the status check.
      if (e.PropertyName == "SelectedModel")
      {
        Validate("Status");
      }
    }

    private void SelectedModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Every property name is forwarded, and Validate ignores all names except "Status".
      Validate(e.PropertyName);
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      SelectedModel.ParentViewModel.PropertyChanged -= Vmodel_PropertyChanged;
      SelectedModel.PropertyChanged -= SelectedModel_PropertyChanged;
    }

    private async void Validate(string e)
    {
      try
      {
        if (e == "Status")
        {
          if (SelectedModel == null) { return; }
          // Case-sensitive string comparison of the enum member name with the status name. Equal
          // names give Visible; any other name, including one that differs only in case, gives
          // Collapsed.
          if (Status.ToString() == SelectedModel.Status.Name)
          {
            AssociatedObject.Visibility = Visibility.Visible;
          }
          else
          {
            AssociatedObject.Visibility = Visibility.Collapsed;
          }
          await Task.Delay(20);
        }
      }
      catch (Exception ex)
      {
        Log.LogException(ex);
      }
    }
  }
}
