/*
 * Control that pops up a message box with its Message each time Show changes from false to true.
 * The constructor sets Show to true, and a later false-then-true toggle shows the message again.
 */
using System.Windows;
using System.Windows.Controls;

namespace IRwin.Controls
{
	public class InfoControl : Control
	{
		public static DependencyProperty MessageProperty =
			DependencyProperty.Register("Message", typeof(string),
			typeof(InfoControl));

		public static DependencyProperty ShowProperty =
			DependencyProperty.Register("Show", typeof(bool),
			typeof(InfoControl), new PropertyMetadata(ShowChanged));

		public string Message
		{
			get { return (string)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); }
		}

		public bool Show
		{
			get { return (bool)GetValue(ShowProperty); }
			set { SetValue(ShowProperty, value); }
		}

		public InfoControl()
		{
			// Show registers with a default of false, so this raises ShowChanged; Message is still
			// null here, so no box appears.
			this.Show = true;
		}

		private static void ShowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			InfoControl infoControl = d as InfoControl;
			// Only a false-to-true change with a non-empty Message shows the box; setting true
			// again while already true does nothing.
			if ((bool)e.NewValue &&
				!(bool)e.OldValue &&
				!string.IsNullOrEmpty(infoControl.Message))
			{
				MessageBox.Show(infoControl.Message);
			}
		}
	}
}
