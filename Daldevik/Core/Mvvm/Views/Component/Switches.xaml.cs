/*
 * Code-behind for a user control whose inner layout is driven by its own SwitchesViewModel, while
 * the control's DataContext supplies the selected issue. The constructor builds the view model and
 * gives it this view. It also forwards every DataContext change to ViewModel.SelectedModel. Clean
 * undoes that wiring when the view model raises CleanEvent. On the Revit platform the control
 * collapses and none of this is set up.
 */
namespace Daldevik.Core.Mvvm.Views.Component
{
  using System;
  using Daldevik.Core.Mvvm.ModelViews;
  using Daldevik.Core.Mvvm.ViewModels;
  using Daldevik.Utility;
  using Daldevik.Utility.Extensions;
  using Daldevik.Utility.Mvvm;
  using Daldevik.Utility.Mvvm.ViewModels;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for Switches.xaml
  /// </summary>
  public partial class Switches : UserControl, ICleanable
  {
    public Switches()
    {
      // resource for the ui are in theme
      WpfUtil.LoadResources(this);
      InitializeComponent();

      if(Globals.PlatformType == Platform.REVIT)
      {
        Visibility = Visibility.Collapsed;
        return;
      }
      DataContextChanged += Switches_DataContextChanged;
      // The inner layout gets its own DataContext, so bindings inside it see the SwitchesViewModel
      // rather than the issue set on the control.
      layout.DataContext = ViewModel = new SwitchesViewModel();
      // Weak subscription, so the view model's CleanEvent does not keep this control alive.
      WeakEventManager<ViewModel, RoutedEventArgs>.AddHandler(ViewModel, "CleanEvent", Clean);
      ViewModel.UiView = this;

      Loaded += Switches_Loaded;
    }

    ~Switches()
    {

    }

    public void Clean(object sender, EventArgs e)
    {
      DataContextChanged -= Switches_DataContextChanged;
      WeakEventManager<ViewModel, RoutedEventArgs>.RemoveHandler(ViewModel, "CleanEvent", Clean);
      ViewModel?.Clean();
      layout = null;
      this.ClearDependencies();
    }

    public SwitchesViewModel ViewModel { get; set; }

    private void Switches_Loaded(object sender, RoutedEventArgs e)
    {
      // The handler only removes itself; no other work is done on Loaded.
      Loaded -= Switches_Loaded;
    }

    private void Switches_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      try
      {
        // A DataContext that is not an IssueModelView sets the selection to null.
        ViewModel.SelectedModel = e.NewValue as IssueModelView;
      }
      catch (Exception ex)
      {
        Log.LogException(ex);
      }
    }
  }
}
