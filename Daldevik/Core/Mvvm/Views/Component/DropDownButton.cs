/*
 * A toggle button that opens and closes a Popup and keeps its checked state in step with the
 * popup's open state. Checking or unchecking sets Popup.IsOpen, and the popup's Opened and Closed
 * events set IsChecked back. A mouse-up inside the popup unchecks the button unless StaysOpen is
 * true. The popup events are wired on the first Loaded, and Clean unwires them on the dispatcher
 * when the DataContext model view raises its CleanEvent.
 */
namespace Daldevik.Core.Mvvm.Views.Component
{
  using System;
  using Daldevik.Core.Mvvm.ViewModels;
  using Daldevik.Utility;
  using Daldevik.Utility.Extensions;
  using Daldevik.Utility.Mvvm;
  using Daldevik.Utility.Mvvm.ModelViews;
  using Daldevik.Utility.Mvvm.ViewModels;
  using System.Windows;
  using System.Windows.Automation;
  using System.Windows.Automation.Peers;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using System.Windows.Media;

  public class DropDownButton : ToggleButton, ICleanable
  {
    /// <summary>
    /// When true, clicks inside the popup leave it open. A bool registered without metadata
    /// defaults to false, so by default the popup closes on mouse-up.
    /// </summary>
    public static readonly DependencyProperty StaysOpenprop = DependencyProperty.Register("StaysOpen", typeof(bool), typeof(DropDownButton));
    /// <summary>
    /// The popup is wired only if it is set before the first Loaded; a popup assigned later is not
    /// hooked to the button's events.
    /// </summary>
    public static readonly DependencyProperty PopControlprop = DependencyProperty.Register("PopControl", typeof(Popup), typeof(DropDownButton));
    public static readonly DependencyProperty ItemTemplateprop = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(DropDownButton));
    /// <summary>
    /// Registered with ObservableRangeCollection&lt;ViewModel&gt; as its type, the type the Items
    /// wrapper reads and writes.
    /// </summary>
    public static readonly DependencyProperty Itemsprop = DependencyProperty.Register("Items", typeof(ObservableRangeCollection<ViewModel>), typeof(DropDownButton));

    public static readonly DependencyProperty ContentMarginprop = DependencyProperty.Register("ContentMargin",
            typeof(Thickness), typeof(DropDownButton));

    public static readonly DependencyProperty PathBrushprop = DependencyProperty.Register("PathBrush",
            typeof(Brush), typeof(DropDownButton));

    public static readonly DependencyProperty PathShapprop = DependencyProperty.Register("PathShap",
            typeof(Geometry), typeof(DropDownButton));

    public static readonly DependencyProperty ImgWidthprop = DependencyProperty.Register("ImgWidth",
            typeof(double), typeof(DropDownButton));

    public static readonly DependencyProperty ImgHeightprop = DependencyProperty.Register("ImgHeight",
            typeof(double), typeof(DropDownButton));

    public static readonly DependencyProperty ImgSourceprop = DependencyProperty.Register("ImgSource",
            typeof(ImageSource), typeof(DropDownButton));

    public static readonly DependencyProperty Textprop = DependencyProperty.Register("Text",
            typeof(string), typeof(DropDownButton));

    public static readonly DependencyProperty FontColorprop = DependencyProperty.Register("FontColor",
            typeof(Brush), typeof(DropDownButton));

    public static readonly DependencyProperty TextMarginprop = DependencyProperty.Register("TextMargin",
            typeof(Thickness), typeof(DropDownButton));

    public static readonly DependencyProperty PathMarginprop = DependencyProperty.Register("PathMargin",
           typeof(Thickness), typeof(DropDownButton));

    /// <summary>
    /// The clean.
    /// </summary>
    public bool IsClean { get; set; }

    /// <summary>
    /// Runs its teardown at most once per instance. Popup teardown goes through Dispatcher.Invoke,
    /// so it runs on the control's thread. The handlers are removed before the popup's dependencies
    /// are cleared and the reference is dropped. The weak CleanEvent subscription made in Loaded is
    /// removed last, if the sender is a ModelView.
    /// </summary>
    public void Clean(object sender, EventArgs e)
    {
      if (IsClean) { return; }

      IsClean = true;


      Dispatcher.Invoke(() =>
      {
        if (PopControl != null)
        {
          PopControl.Opened -= PopControl_Opened;
          PopControl.Closed -= PopControl_Closed;

          PopControl.PreviewMouseUp -= PopControl_PreviewMouseUp;

          PopControl?.ClearDependencies();

          PopControl = null;
        }

        ImgSource = null;
      });
      // Dispatcher.Invoke is synchronous, so this runs only after the popup has been released.
      this.ClearDependencies();


      if (sender is ModelView)
      {
        WeakEventManager<ModelView, RoutedEventArgs>.RemoveHandler(sender as ModelView, "CleanEvent", Clean);
      }
    }

    /// <summary>
    /// Points the default style key at this type, so a style keyed to DropDownButton is looked up
    /// instead of ToggleButton's.
    /// </summary>
    static DropDownButton()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton),
             new FrameworkPropertyMetadata(typeof(DropDownButton)));
    }


    public DropDownButton()
    {
      // Wiring is deferred to Loaded, where DataContext and PopControl are read.
      this.Loaded += DropDownButton_Loaded;
    }

    private void DropDownButton_Loaded(object sender, RoutedEventArgs e)
    {
      // The handler unsubscribes itself first, so a later reload does not add the popup handlers a
      // second time.
      this.Loaded -= DropDownButton_Loaded;

      if (this.DataContext is ModelView vm)
      {
        // Weak subscription, so the model view's CleanEvent does not keep this button alive. A
        // DataContext that is not a ModelView gets no clean hook.
        WeakEventManager<ModelView, RoutedEventArgs>.AddHandler(vm, "CleanEvent", Clean);
      }

      if (PopControl != null)
      {
        // Anchors the popup to this button.
        PopControl.PlacementTarget = this;

        if (PopControl != null)
        {
          PopControl.PreviewMouseUp += PopControl_PreviewMouseUp;
          PopControl.Opened += PopControl_Opened;
          PopControl.Closed += PopControl_Closed;
          PopControl.SnapsToDevicePixels = true;
        }

      }
    }

    protected override void OnChecked(RoutedEventArgs e)
    {
      base.OnChecked(e);
      if (PopControl != null)
      {
        // IsChecked.Value is true here, so the popup opens. The Opened event that follows sets
        // IsChecked to the value it already has, so the two handlers do not loop.
        PopControl.IsOpen = this.IsChecked.Value;
      }
    }

    protected override void OnUnchecked(RoutedEventArgs e)
    {
      base.OnUnchecked(e);
      if (PopControl != null)
      {
        // Same code as OnChecked, but here IsChecked.Value is false, so the popup closes.
        PopControl.IsOpen = this.IsChecked.Value;
      }
    }

    public bool StaysOpen
    {
      get { return (bool)GetValue(StaysOpenprop); }
      set { SetValue(StaysOpenprop, value); }
    }

    /// <summary>
    /// Static accessors let the value be read or set on any DependencyObject, not only on a
    /// DropDownButton.
    /// </summary>
    public static Popup GetPopControl(DependencyObject obj)
    {
      return (Popup)obj.GetValue(PopControlprop);
    }

    public static void SetPopControl(DependencyObject obj, Popup value)
    {
      obj.SetValue(PopControlprop, value);
    }

    /// <summary>
    /// Pop Control to display on activation of toggle button
    /// </summary>
    public Popup PopControl
    {
      get { return (Popup)GetValue(PopControlprop); }
      set { SetValue(PopControlprop, value); }

    }

    private void PopControl_Closed(object sender, EventArgs e)
    {
      // A popup closed by any means unchecks the button. OnUnchecked then sets IsOpen to false,
      // which it already is.
      this.IsChecked = false;
    }

    private void PopControl_Opened(object sender, EventArgs e)
    {
      this.IsChecked = true;
    }

    private void PopControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      // A mouse-up anywhere inside the popup closes it through OnUnchecked, unless StaysOpen is
      // set.
      if (StaysOpen) { return; }
      this.IsChecked = false;
    }

    public DataTemplate ItemTemplate
    {
      get { return (DataTemplate)GetValue(ItemTemplateprop); }
      set { SetValue(ItemTemplateprop, value); }
    }

    /// <summary>
    /// Registered without a default, so it stays null until a collection is assigned or bound.
    /// </summary>
    public ObservableRangeCollection<ViewModel> Items
    {
      get { return (ObservableRangeCollection<ViewModel>)GetValue(Itemsprop); }
      set { SetValue(Itemsprop, value); }
    }

    public Thickness ContentMargin
    {
      get { return (Thickness)GetValue(ContentMarginprop); }
      set { SetValue(ContentMarginprop, value); }
    }

    public Brush PathBrush
    {
      get
      {
        return (Brush)GetValue(PathBrushprop);
      }
      set
      {
        SetValue(PathBrushprop, value);
      }
    }

    public Geometry PathShap
    {
      get { return (Geometry)GetValue(PathShapprop); }
      set { SetValue(PathShapprop, value); }
    }

    public double ImgWidth
    {
      get { return (double)GetValue(ImgWidthprop); }
      set { SetValue(ImgWidthprop, value); }
    }

    public double ImgHeight
    {
      get { return (double)GetValue(ImgHeightprop); }
      set { SetValue(ImgHeightprop, value); }
    }

    public static ImageSource GetImgSource(DependencyObject obj)
    {
      return (ImageSource)obj.GetValue(ImgSourceprop);
    }

    public static void SetImgSource(DependencyObject obj, ImageSource value)
    {
      obj.SetValue(ImgSourceprop, value);
    }

    public ImageSource ImgSource
    {
      get { return (ImageSource)GetValue(ImgSourceprop); }
      set { SetValue(ImgSourceprop, value); }
    }

    public string Text
    {
      get { return (string)GetValue(Textprop); }
      set { SetValue(Textprop, value); }
    }

    public Brush FontColor
    {
      get { return (Brush)GetValue(FontColorprop); }
      set { SetValue(FontColorprop, value); }
    }

    public Thickness TextMargin
    {
      get { return (Thickness)GetValue(TextMarginprop); }
      set { SetValue(TextMarginprop, value); }
    }
    public Thickness PathMargin
    {
      get { return (Thickness)GetValue(PathMarginprop); }
      set { SetValue(PathMarginprop, value); }
    }
  }
}
