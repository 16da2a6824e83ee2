/*
 * Defines a TextBox whose look comes from a default style keyed to its own type. Its template must
 * contain two TextBox parts, "baseTextBox" and "placeHolder". When the inner box loses focus, its
 * text is passed to TextChangedCommand. FocusSelected moves focus into the inner box and is seeded
 * in OnApplyTemplate from a SnapShotItemModelView data context's Selected flag. BaseCustomButton
 * only adds a NullText dependency property with static accessors.
 */
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm;
using Daldevik.Utility.Mvvm.Views;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Daldevik.Core.Mvvm.ModelViews;

namespace Daldevik.Core.Mvvm.Views.Component
{
	public class NullableTextBox : TextBox, ICleanable
	{
		public static readonly DependencyProperty TextChangedCommandProp =
					DependencyProperty.Register(nameof(TextChangedCommand), typeof(ICommand), typeof(NullableTextBox));

		public static readonly DependencyProperty FocusSelectedProp =
					DependencyProperty.Register(nameof(FocusSelected), typeof(bool), typeof(NullableTextBox));

		public static readonly DependencyProperty NullTextprop =
					DependencyProperty.Register(nameof(NullText), typeof(string), typeof(NullableTextBox));

		public static readonly DependencyProperty TextValueprop =
					DependencyProperty.Register(nameof(TextValue), typeof(string), typeof(NullableTextBox));

		TextBox txtbx;
		TextBox txtblk;

		/// <summary>
		/// The signature suits an event handler; clearing the template drops the inner parts.
		/// </summary>
		public void Clean(object sender, EventArgs e)
		{
			this.ClearDependencies();
			this.Template = null;
		}

		static NullableTextBox()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NullableTextBox), new FrameworkPropertyMetadata(typeof(NullableTextBox)));

		}
		~NullableTextBox()
		{
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// A template without a TextBox named baseTextBox leaves txtbx null, and the
			// subscription below then throws.
			txtbx = GetTemplateChild("baseTextBox") as TextBox;
			txtbx.LostFocus += lostfocus;
			txtblk = GetTemplateChild("placeHolder") as TextBox;

			// Runs after txtbx is set, because the FocusSelected setter focuses it.
			var snap = DataContext as SnapShotItemModelView;
			if (snap != null)
				FocusSelected = snap.Selected;
		}


		private void lostfocus(object sender, RoutedEventArgs e)
		{
			// Fires on every focus loss, whether or not the text changed.
			this.TextChangedCommand?.Execute((sender as TextBox).Text);
		}
		/// <summary>
		/// These static accessors read and write the same property on any DependencyObject.
		/// </summary>
		public static ICommand GetTextChangedCommand(DependencyObject obj)
		{
			return (ICommand)obj.GetValue(TextChangedCommandProp);
		}

		public static void SetTextChangedCommand(DependencyObject obj, ICommand value)
		{
			obj.SetValue(TextChangedCommandProp, value);
		}

		public ICommand TextChangedCommand
		{
			get { return (ICommand)GetValue(TextChangedCommandProp); }
			set { SetValue(TextChangedCommandProp, value); }
		}

		public static bool GetFocusSelected(DependencyObject obj)
		{
			return (bool)obj.GetValue(FocusSelectedProp);
		}

		public static void SetFocusSelected(DependencyObject obj, bool value)
		{
			obj.SetValue(FocusSelectedProp, value);
		}

		public bool FocusSelected
		{
			get { return (bool)GetValue(FocusSelectedProp); }
			// Focus moves only through this wrapper, since bindings and styles call SetValue
			// directly. Setting it before the template is applied finds txtbx null.
			set
			{
				SetValue(FocusSelectedProp, value);
				if (value)
				{
					txtbx.Focus();
				}
			}
		}

		public string NullText
		{
			get { return (string)GetValue(NullTextprop); }
			set { SetValue(NullTextprop, value); }
		}

		public string TextValue
		{
			get
			{
				return (string)GetValue(TextValueprop);
			}
			set
			{
				SetValue(TextValueprop, value);

			}
		}
	}
	public class BaseCustomButton : ButtonBase
	{
		public static readonly DependencyProperty NullTextprop =
					DependencyProperty.Register(nameof(NullText), typeof(string), typeof(BaseCustomButton));

		public static string GetNullText(DependencyObject obj)
		{
			return (string)obj.GetValue(NullTextprop);
		}

		public static void SetNullText(DependencyObject obj, string value)
		{
			obj.SetValue(NullTextprop, value);
		}

		public string NullText
		{
			get { return (string)GetValue(NullTextprop); }
			set { SetValue(NullTextprop, value); }
		}
	}
}
