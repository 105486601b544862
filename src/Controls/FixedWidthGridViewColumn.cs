/*
 * Pins a grid view column to the width given by FixedWidth, so the user or the layout cannot
 * change it. The Width metadata for this type gets a coerce callback that always returns
 * FixedWidth, and each change of FixedWidth re-runs that coercion. FixedWidth defaults to NaN,
 * which a GridViewColumn treats as auto width.
 */
using System.Windows;
using System.Windows.Controls;

namespace IRwin.Controls
{
	public class FixedWidthGridViewColumn : GridViewColumn
	{
		public static DependencyProperty FixedWidthProperty;

		public double FixedWidth
		{
			get { return (double)GetValue(FixedWidthProperty); }
			set { SetValue(FixedWidthProperty, value); }
		}

		static FixedWidthGridViewColumn()
		{
			// Registered in the static constructor, before the Width override, because the coerce
			// callback reads this property.
			FixedWidthProperty = DependencyProperty.Register("FixedWidth", 
				typeof(double), typeof (FixedWidthGridViewColumn), 
				new FrameworkPropertyMetadata(double.NaN, OnFixedWidthChanged));

			WidthProperty.OverrideMetadata(typeof (FixedWidthGridViewColumn), 
				new FrameworkPropertyMetadata {CoerceValueCallback = OnCoerceWidth});
		}

		// Triggered when 'FixedWidth' property is changed
		private static void OnFixedWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var target = d as FixedWidthGridViewColumn;
			if (null != target)
			{
				// Coercion does not run by itself when FixedWidth changes, so it is forced here to
				// push the new value into Width.
				target.CoerceValue(WidthProperty);
			}
		}

		// Triggered when 'Width' property is coerced
		private static object OnCoerceWidth(DependencyObject d, object baseValue)
		{
			var target = d as FixedWidthGridViewColumn;
			if (null != target)
			{
				// Any value assigned to Width is discarded; for example, setting Width to 300
				// while FixedWidth is 120 leaves 120.
				return target.FixedWidth;
			}
			return baseValue;
		}
	}
}
