/*
 * A ButtonBase that carries an image, a path geometry, text, and their colours and margins as
 * dependency properties. Each property has an instance wrapper, and most also have static Get/Set
 * accessors that work on any DependencyObject. On the first Loaded it fills in a zero image width
 * or height from its actual size, provided an image is set. Clean strips its dependency values and
 * its template. BehStatusVisibile attaches to this type.
 */
namespace Daldevik.Core.Mvvm.Views.Component
{
  using System;
  using System.Linq;
  using Daldevik.Utility;
  using Daldevik.Utility.Extensions;
  using Daldevik.Utility.Mvvm;
  using System.Windows;
  using System.Windows.Automation;
  using System.Windows.Automation.Peers;
  using System.Windows.Controls.Primitives;
  using System.Windows.Media;

  public class ImgButton : ButtonBase, ICleanable
  {
    /// <summary>
    /// Loaded derives missing image sizes only when this is non-null.
    /// </summary>
    public static readonly DependencyProperty ImgSourceprop = DependencyProperty.Register("ImgSource",
            typeof(ImageSource), typeof(ImgButton));

    public static readonly DependencyProperty ContentMarginprop = DependencyProperty.Register("ContentMargin",
            typeof(Thickness), typeof(ImgButton));

    public static readonly DependencyProperty PathBrushprop = DependencyProperty.Register("PathBrush",
            typeof(Brush), typeof(ImgButton));

    public static readonly DependencyProperty PathShapprop = DependencyProperty.Register("PathShap",
            typeof(Geometry), typeof(ImgButton));

    /// <summary>
    /// Zero, the default for a double, counts as "not set"; Loaded then replaces it with the
    /// button's actual width minus two.
    /// </summary>
    public static readonly DependencyProperty ImgWidthprop = DependencyProperty.Register("ImgWidth",
            typeof(double), typeof(ImgButton));

    public static readonly DependencyProperty ImgHeightprop = DependencyProperty.Register("ImgHeight",
            typeof(double), typeof(ImgButton));
    public static readonly DependencyProperty Underlineprop = DependencyProperty.Register("Underline",
            typeof(TextDecorationCollection), typeof(ImgButton));

    public static readonly DependencyProperty Textprop = DependencyProperty.Register("Text",
            typeof(string), typeof(ImgButton));

    public static readonly DependencyProperty FontColorprop = DependencyProperty.Register("FontColor",
            typeof(Brush), typeof(ImgButton));

    public static readonly DependencyProperty TextMarginprop = DependencyProperty.Register("TextMargin",
            typeof(Thickness), typeof(ImgButton));

    public static readonly DependencyProperty PathMarginprop = DependencyProperty.Register("PathMargin",
           typeof(Thickness), typeof(ImgButton));

    /// <summary>
    /// Default style key override, so a style keyed to ImgButton is looked up rather than
    /// ButtonBase's.
    /// </summary>
    static ImgButton()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ImgButton),
             new FrameworkPropertyMetadata(typeof(ImgButton)));
    }

    public ImgButton()
    {
      // The Loaded subscription is made while holding the shared WpfUtil.lockObject, so it is
      // serialised with any other code that locks that object.
      lock (WpfUtil.lockObject)
      {
        // Weak subscription to the button's own Loaded event. It is removed again inside the
        // handler.
        WeakEventManager<ImgButton, RoutedEventArgs>.AddHandler(this, "Loaded", ImgButton_Loaded);
      }
    }

    ~ImgButton()
    {

    }

    private void ImgButton_Loaded(object sender, RoutedEventArgs e)
    {
      // Removed first, so the sizing runs on the first Loaded only and not on each reload.
      WeakEventManager<ImgButton, RoutedEventArgs>.RemoveHandler(this, "Loaded", ImgButton_Loaded);
      if (ImgSource != null)
      {
        // Example: with ImgWidth 0 and ActualWidth 24, ImgWidth becomes 22. With ActualWidth 1,
        // the result of -1 is clamped to 0. An explicit ImgWidth of 16 is kept, and a negative
        // explicit width becomes 0.
        ImgWidth = Math.Max(0, ImgWidth == 0 ? this.ActualWidth - 2 : ImgWidth);
        // Same rule as the width, using ActualHeight.
        ImgHeight = Math.Max(0, ImgHeight == 0 ? this.ActualHeight - 2 : ImgHeight);
      }
    }

    /// <summary>
    /// Unlike DropDownButton.Clean, this has no guard and ignores the sender, so repeated calls
    /// repeat the work. Setting Template to null removes the visual tree built from the template.
    /// </summary>
    public void Clean(object sender, EventArgs e)
    {
      this.ClearDependencies();
      this.Template = null;
    }

    /// <summary>
    /// Static accessors read or write ImgSource on any DependencyObject, not only on an ImgButton.
    /// </summary>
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

    /// <summary>
    /// Like the other static accessors, these act on whatever DependencyObject they are given.
    /// </summary>
    public static Thickness GetContentMargin(DependencyObject obj)
    {
      return (Thickness)obj.GetValue(ContentMarginprop);
    }

    public static void SetContentMargin(DependencyObject obj, Thickness value)
    {
      obj.SetValue(ContentMarginprop, value);
    }

    public Thickness ContentMargin
    {
      get { return (Thickness)GetValue(ContentMarginprop); }
      set { SetValue(ContentMarginprop, value); }
    }

    public static Brush GetPathBrush(DependencyObject obj)
    {
      return (Brush)obj.GetValue(PathBrushprop);
    }

    public static void SetPathBrush(DependencyObject obj, Brush value)
    {
      obj.SetValue(PathBrushprop, value);
    }


    /// <summary>
    /// Brush for the path
    /// </summary>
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

    public static Geometry GetPathShap(DependencyObject obj)
    {
      return (Geometry)obj.GetValue(PathShapprop);
    }

    public static void SetPathShap(DependencyObject obj, Geometry value)
    {
      obj.SetValue(PathShapprop, value);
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

    /// <summary>
    /// A DependencyObject that never had the value set returns 0, the registered default.
    /// </summary>
    public static double GetImgWidth(DependencyObject obj)
    {
      return (double)obj.GetValue(ImgWidthprop);
    }

    public static void SetImgWidth(DependencyObject obj, double value)
    {
      obj.SetValue(ImgWidthprop, value);
    }

    /// <summary>
    /// Same as the width accessors; an unset value reads as 0.
    /// </summary>
    public static double GetImgHeight(DependencyObject obj)
    {
      return (double)obj.GetValue(ImgHeightprop);
    }

    public static void SetImgHeight(DependencyObject obj, double value)
    {
      obj.SetValue(ImgHeightprop, value);
    }

    public double ImgHeight
    {
      get { return (double)GetValue(ImgHeightprop); }
      set { SetValue(ImgHeightprop, value); }
    }
    /// <summary>
    /// Registered without metadata, so it reads null until a collection is set.
    /// </summary>
    public static TextDecorationCollection GetUnderline(DependencyObject obj)
    {
      return (TextDecorationCollection)obj.GetValue(Underlineprop);
    }

    public static void SetUnderline(DependencyObject obj, TextDecorationCollection value)
    {
      obj.SetValue(Underlineprop, value);
    }

    public TextDecorationCollection Underline
    {
      get { return (TextDecorationCollection)GetValue(Underlineprop); }
      set { SetValue(Underlineprop, value); }
    }

    /// <summary>
    /// Unlike most look properties here, Text has no static accessors.
    /// </summary>
    public string Text
    {
      get { return (string)GetValue(Textprop); }
      set { SetValue(Textprop, value); }
    }

    public static Brush GetFontColor(DependencyObject obj)
    {
      return (Brush)obj.GetValue(FontColorprop);
    }

    public static void SetFontColor(DependencyObject obj, Brush value)
    {
      obj.SetValue(FontColorprop, value);
    }

    public Brush FontColor
    {
      get { return (Brush)GetValue(FontColorprop); }
      set { SetValue(FontColorprop, value); }
    }
    public static Thickness GetTextMargin(DependencyObject obj)
    {
      return (Thickness)obj.GetValue(TextMarginprop);
    }

    public static void SetTextMargin(DependencyObject obj, Thickness value)
    {
      obj.SetValue(TextMarginprop, value);
    }

    public Thickness TextMargin
    {
      get { return (Thickness)GetValue(TextMarginprop); }
      set { SetValue(TextMarginprop, value); }
    }

    public static Thickness GetPathMargin(DependencyObject obj)
    {
      return (Thickness)obj.GetValue(PathMarginprop);
    }

    public static void SetPathMargin(DependencyObject obj, Thickness value)
    {
      obj.SetValue(PathMarginprop, value);
    }

    public Thickness PathMargin
    {
      get { return (Thickness)GetValue(PathMarginprop); }
      set { SetValue(PathMarginprop, value); }
    }
  }
}
