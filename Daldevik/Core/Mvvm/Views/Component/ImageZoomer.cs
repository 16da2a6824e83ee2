/*
 * Gives a single hosted element, normally an Image, mouse zoom and pan. It does this by installing
 * a TransformGroup, a ScaleTransform followed by a TranslateTransform, as the element's
 * RenderTransform. Assigning Child runs Initialize, which builds that group and hooks the mouse
 * handlers on the border itself. The wheel scales around the cursor, a left drag pans under mouse
 * capture, and a double click raises DoubleClick or resets. currentZoomRectangle holds a region in
 * image-source units; ZoomToRectangle fits it into view and each resize re-applies it, while wheel
 * zooms and button releases clear it.
 */
using Daldevik.Utility.Extensions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Rect = System.Windows.Rect;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;
using Cursors = System.Windows.Input.Cursors;
using MouseButtonState = System.Windows.Input.MouseButtonState;
using MouseWheelEventHandler = System.Windows.Input.MouseWheelEventHandler;
using MouseWheelEventArgs = System.Windows.Input.MouseWheelEventArgs;
using MouseButtonEventHandler = System.Windows.Input.MouseButtonEventHandler;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace Daldevik.Core.Mvvm.Views.Component
{
	public class ImageZoomer : Border
	{
		/// <summary>
		/// The element given to Initialize. After a null Child assignment it can differ from
		/// base.Child, and all transform and mouse logic works on this field.
		/// </summary>
		private UIElement child = null;
		/// <summary>
		/// ZoomToValue and ZoomToRectangle clamp to MAXZOOM first and MINZOOM second, so MINZOOM
		/// wins if the two cross.
		/// </summary>
		public double MAXZOOM = 17;
		public float MINZOOM = 0.75f;
		private Point origin;
		private Point start;
		/// <summary>
		/// Region in the units of the image's Source.Width; Empty or zero width makes
		/// OnRenderSizeChanged derive a fresh default band.
		/// </summary>
		public Rect currentZoomRectangle = Rect.Empty; 
		public static readonly DependencyProperty ZoomXprop =
			DependencyProperty.Register("ZoomX", typeof(double), typeof(ImageZoomer));
		public double ZoomX
		{
			get { return (double)GetValue(ZoomXprop); }
			set { SetValue(ZoomXprop, value); }
		}

		~ImageZoomer()
		{
		}

		public void Clean()
		{
			this.ClearDependencies();
			MouseWheel -= Child_MouseWheel;
			MouseLeftButtonDown -= child_MouseLeftButtonDown;
			MouseLeftButtonUp -= child_MouseLeftButtonUp;
			MouseMove -= child_MouseMove;
			PreviewMouseDown -= child_PreviewMouseButtonDown;
			child.As<Image>().ClearDependencies();
			child = null;
		}
		/// <summary>
		/// Both lookups need the RenderTransform built by Initialize: any other transform fails the
		/// cast, and a group lacking the type makes First throw.
		/// </summary>
		public TranslateTransform GetTranslateTransform(UIElement element)
		{
			return (TranslateTransform)((TransformGroup)element.RenderTransform).Children.First(tr => tr is TranslateTransform);
		}
		public ScaleTransform GetScaleTransform(UIElement element)
		{

			return (ScaleTransform)((TransformGroup)element.RenderTransform).Children.First(tr => tr is ScaleTransform);
		}
		public override UIElement Child
		{
			set
			{
				// Transforms and handlers are set up only when a new non-null child is assigned.
				if (value != null && value != Child)
					this.Initialize(value);
				base.Child = value;
			}
			get { return base.Child; }
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			Background = Brushes.LightGray;
			BorderBrush = Brushes.Red;
			BorderThickness = new Thickness(2);
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			if (child is Image && (child as Image).Source != null)
			{
				// TranslatePoint passes through the child's current transforms, so the default
				// band covers what is visible now: the full border width and a strip 20% of the
				// width tall, centred vertically. For a 500 by 400 border it runs from (0,150) to
				// (500,250); with a 500-wide layout of a 2000-wide source, scaleFactor 4 turns
				// those points into source units.
				if (currentZoomRectangle.IsEmpty || currentZoomRectangle.Width == 0)
				{
					double factor = ActualWidth * 0.1;
					double scaleFactor = (child as Image).Source.Width / (child as Image).ActualWidth;
					Point reltiveStart = TranslatePoint(new Point(0, ActualHeight / 2 - factor), child);
					Point reltiveEnd = TranslatePoint(new Point(ActualWidth, ActualHeight / 2 + factor), child);
					reltiveStart *= new Matrix(scaleFactor, 0, 0, scaleFactor, 0, 0);
					reltiveEnd *= new Matrix(scaleFactor, 0, 0, scaleFactor, 0, 0);
					currentZoomRectangle = new Rect(reltiveStart, reltiveEnd);
				}
				ZoomToRectangle(currentZoomRectangle);

			}

		}
		public void Initialize(UIElement element)
		{
			this.child = element;
			if (child != null)
			{
				// Scale comes first, so the translation is applied after scaling and is measured
				// in parent coordinates. The top-left origin is what the offset formulas in
				// ZoomToValue and ZoomToRectangle assume.
				TransformGroup group = new TransformGroup();
				ScaleTransform st = new ScaleTransform();
				st.Changed += St_Changed;
				group.Children.Add(st);
				TranslateTransform tt = new TranslateTransform();
				group.Children.Add(tt);
				child.RenderTransform = group;
				child.RenderTransformOrigin = new Point(0.0, 0.0);
				// The handlers are on this control, so an earlier child's subscriptions are removed
				// first.
				this.MouseWheel -= Child_MouseWheel;
				this.MouseLeftButtonDown -= child_MouseLeftButtonDown;
				this.MouseLeftButtonUp -= child_MouseLeftButtonUp;
				this.MouseMove -= child_MouseMove;
				this.PreviewMouseDown -= child_PreviewMouseButtonDown;
				this.MouseWheel += Child_MouseWheel;
				this.MouseLeftButtonDown += child_MouseLeftButtonDown;
				this.MouseLeftButtonUp += child_MouseLeftButtonUp;
				this.MouseMove += child_MouseMove;
				this.PreviewMouseDown += child_PreviewMouseButtonDown;
			}
		}
		public void UpdateMaxZoom()
		{
			var img = child as Image;
			if (img?.Source != null)
			{
				// The limit is the ratio of source width to border width: a 3000-wide source in a
				// 600-wide border gives 5.
				this.MAXZOOM = img.Source.Width / ActualWidth;
			}
		}
		private void St_Changed(object sender, EventArgs e)
		{
			ZoomX = ((ScaleTransform)sender).ScaleX;
		}
		/// <summary>
		/// Leaves currentZoomRectangle untouched, so the next resize zooms back into that region.
		/// </summary>
		public void Reset()
		{
			if (child != null)
			{
				// reset zoom
				var st = GetScaleTransform(child);
				st.ScaleX = 1.0;
				st.ScaleY = 1.0;

				// reset pan
				var tt = GetTranslateTransform(child);
				tt.X = 0.0;
				tt.Y = 0.0;
			}
		}
		private void Child_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (child != null)
			{
				currentZoomRectangle = Rect.Empty;
				var st = GetScaleTransform(child);

				// Each notch changes the scale by 20% of its current value, so 2.0 becomes 2.4 in
				// or 1.6 out; zooming out stops once either axis is below 0.4.
				var zoom = e.Delta > 0 ? .2 : -.2;
				if (e.Delta <= 0)
					if (st.ScaleX < .4 || st.ScaleY < .4)
						return;
				var relative = e.GetPosition(child);
				ZoomToValue(zoom, relative);
			}
		
		}
		/// <summary>
		/// Keeps the point under the cursor fixed. It maps relative, in the child's own
		/// coordinates, through the old scale and offset, then solves the offset so the new scale
		/// lands it in the same place. Example: point (100,50) at scale 1, offset 0, zoom 0.2 gives
		/// scale 1.2 and offset (-20,-10).
		/// </summary>
		public void ZoomToValue(double zoom, Point relative)
		{
			var st = GetScaleTransform(child);
			double abosuluteX;
			double abosuluteY;

			var ScaleX = st.ScaleX + zoom * st.ScaleX;
			ScaleX = ScaleX > MAXZOOM ? MAXZOOM : ScaleX;
			ScaleX = ScaleX < MINZOOM ? MINZOOM : ScaleX;

			var tt = GetTranslateTransform(child);
			// Must be computed before the scale is written below, because it relies on the old
			// scale.
			abosuluteX = relative.X * st.ScaleX + tt.X;
			abosuluteY = relative.Y * st.ScaleY + tt.Y;

			st.ScaleX = ScaleX;
			st.ScaleY = ScaleX;

			tt.X = abosuluteX - relative.X * st.ScaleX;
			tt.Y = abosuluteY - relative.Y * st.ScaleY;
			currentZoomRectangle = Rect.Empty;



		}
		/// <summary>
		/// The border's aspect against the region's aspect decides whether width or height limits.
		/// imageFactor converts source units into layout units, the scale makes the region span the
		/// image's laid-out size on that axis, and the offset centres it. Example: a 1000-wide
		/// layout of a 2000-wide source and a region at x 400, width 400 give scale 5 and tt.X =
		/// 500 - 300*5 = -1000.
		/// </summary>
		public void ZoomToRectangle(Rect absloutRec)
		{
			if (child != null)
			{
				currentZoomRectangle = absloutRec;
				var st = GetScaleTransform(child);
				var tt = GetTranslateTransform(child);
				Reset();
				Image img = child as Image;
				var source = img.Source;
				if (source == null) return;
				if (source.Width == 0) return;
				if (source.Height == 0) return;

				double imageFactor;
				double areaFactor = absloutRec.Width / absloutRec.Height;
				double myFactor = ActualWidth / ActualHeight;
				bool isWidth = false;
				if (myFactor < areaFactor)
				{
					imageFactor = img.ActualWidth / source.Width;
					isWidth = true;
				}
				else
				{
					imageFactor = img.ActualHeight / source.Height;
				}
				
				Rect displayRect = Rect.Transform(absloutRec, new Matrix(imageFactor, 0.0, 0.0, imageFactor, 0.0, 0.0));
			
				if (isWidth) st.ScaleX = img.ActualWidth / displayRect.Width;
				else st.ScaleX = img.ActualHeight / displayRect.Height;
				st.ScaleX = st.ScaleX > MAXZOOM ? MAXZOOM : st.ScaleX;
				st.ScaleX = st.ScaleX < MINZOOM ? MINZOOM : st.ScaleX;
				
				st.ScaleY = st.ScaleX;

				tt.X = img.ActualWidth * 0.5 - (displayRect.Width * 0.5 + displayRect.X) * (st.ScaleX);
				tt.Y = img.ActualHeight * 0.5 - (displayRect.Height * 0.5 + displayRect.Y) * (st.ScaleY);
			}
		}
		private void child_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (child != null)
			{
				var tt = GetTranslateTransform(child);
				start = e.GetPosition(this);
				origin = new Point(tt.X, tt.Y);
				this.Cursor = Cursors.Hand;
				// Capture keeps move and release events coming while the pointer is outside; they
				// bubble up to this border, and MouseMove pans only while the capture holds.
				child.CaptureMouse();
			}
		}
		private void child_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (child != null)
			{
				child.ReleaseMouseCapture();
				this.Cursor = Cursors.Arrow;
				// After a pan or click the stored region no longer matches the view, so it is
				// dropped and the next resize derives one from the visible area.
				currentZoomRectangle = Rect.Empty;
			}

		}
		public event EventHandler DoubleClick;
		private void child_PreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount > 1)
			{
				if (DoubleClick != null)
					DoubleClick(this, null);
				else
					Reset();
			}
		}
		private void child_MouseMove(object sender, MouseEventArgs e)
		{
			if (child != null)
			{
				if (child.IsMouseCaptured)
				{
					var tt = GetTranslateTransform(child);
					// The offset becomes the starting offset plus the mouse travel: start
					// (100,100), now (130,90) and origin (-50,0) give (-20,-10).
					Vector v = start - e.GetPosition(this);
					tt.X = origin.X - v.X;
					tt.Y = origin.Y - v.Y;
				}
			}
		}
	}

}
