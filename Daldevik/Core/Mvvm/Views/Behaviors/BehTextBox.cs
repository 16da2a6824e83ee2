/*
 * Greys the text of a NullableTextBox according to whether its filter item currently has a filter
 * value. The behaviour caches the FilterItemModelView taken from the DataContext and refreshes
 * that cache when the DataContext changes. It recolours on attach, on every text change and on
 * focus changes. The colour follows the view model's StringFilterValue, not the box's own text.
 */
namespace Daldevik.Core.Mvvm.Views.Behaviors
{
  using System;
  using System.Windows.Controls;
  using System.Windows.Media;
  using Daldevik.Core.Mvvm.ViewModels;
  using Daldevik.Core.Mvvm.Views.Component;
  using Daldevik.Utility;
  using System.Windows;
  using System.Windows.Interactivity;

  public class BehTextBox : Behavior<NullableTextBox>
  {
    /// <summary>
    /// Cached view model. It is null when the DataContext is not a FilterItemModelView, and then
    /// ValidateText leaves the colour as it is.
    /// </summary>
    FilterItemModelView vm;

    protected override void OnAttached()
    {
      base.OnAttached();

      vm = AssociatedObject.DataContext as FilterItemModelView;

      AssociatedObject.DataContextChanged += AssociatedObject_DataContextChanged;
      AssociatedObject.TextChanged += AssociatedObject_TextChanged;
      AssociatedObject.GotFocus += AssociatedObject_GotFocus;
      // LostFocus reuses the GotFocus handler, so leaving the box recolours it too.
      AssociatedObject.LostFocus += AssociatedObject_GotFocus;
      ValidateText();
    }

    private void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      try
      {
        // Follows the new DataContext, so the colour reflects the filter now shown.
        vm = AssociatedObject.DataContext as FilterItemModelView;

        ValidateText();
      }
      catch (Exception ex)
      {
        Log.LogException(ex);
      }
    }

    private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
    {
      ValidateText();
    }

    private void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
    {
      ValidateText();
    }

    private void ValidateText()
    {
      try
      {
        if (vm == null) { return; }
        // A null or empty value gives LightGray; anything else, even whitespace, gives DarkGray.
        if (string.IsNullOrEmpty(vm.StringFilterValue))
        {
          AssociatedObject.Foreground = Brushes.LightGray;
        }
        else
        {
          AssociatedObject.Foreground = Brushes.DarkGray;
        }
      }
      catch (Exception ex)
      {
        Log.LogException(ex);
      }
    }
  }
}
