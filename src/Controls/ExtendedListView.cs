using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IRwin.Controls
{
	/// <summary>
	/// ListView that exposes the hovered item and mirrors its multi-selection into a bindable list,
	/// ExtendedSelectedItems, in both directions.
	/// </summary>
	public class ExtendedListView : ListView
	{
		/// <summary>
		/// The mouse over item property
		/// </summary>
		public static DependencyProperty MouseOverItemProperty =
			DependencyProperty.Register("MouseOverItem", typeof(object),
			typeof(ExtendedListView));

		/// <summary>
		/// Gets or sets the mouse over item.
		/// </summary>
		/// <value>The mouse over item.</value>
		public object MouseOverItem
		{
			get { return GetValue(MouseOverItemProperty); }
			set { SetValue(MouseOverItemProperty, value); }
		}
        /// <summary>
		/// The extended selected items property
		/// </summary>
		public static DependencyProperty ExtendedSelectedItemsProperty =
            DependencyProperty.Register("ExtendedSelectedItems", typeof(System.Collections.IList),
            typeof(ExtendedListView), new PropertyMetadata(ExtendedSelectedItemsPropertyChanged));

        /// <summary>
        /// Gets or sets the extended selected items.
        /// </summary>
        /// <value>The extended selected items.</value>
        public System.Collections.IList ExtendedSelectedItems
        {
            get { return (IList)GetValue(ExtendedSelectedItemsProperty); }
            set { SetValue(ExtendedSelectedItemsProperty, value); }
        }

		private static void ExtendedSelectedItemsPropertyChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			// Only collections that raise change notifications can push selection changes back
			// into the view. A plain IList is filled from OnSelectionChanged only. The list it
			// replaces no longer alters the selection.
			if (e.OldValue is INotifyCollectionChanged oldItems)
			{
				oldItems.CollectionChanged -= (d as ExtendedListView).ExtendedListView_CollectionChanged;
			}
			if (e.NewValue is INotifyCollectionChanged)
			{
				(e.NewValue as INotifyCollectionChanged).CollectionChanged +=
					(d as ExtendedListView).ExtendedListView_CollectionChanged;
			}
		}

		private void ExtendedListView_CollectionChanged(object sender,
			NotifyCollectionChangedEventArgs e)
		{
			// Only the first item of an Add or Remove is applied. Move and Replace leave the
			// selection unchanged.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					this.SelectedItems.Add(e.NewItems[0]);
					break;
				case NotifyCollectionChangedAction.Reset:
					this.SelectedItems.Clear();
					break;
				case NotifyCollectionChangedAction.Remove:
					this.SelectedItems.Remove(e.OldItems[0]);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Gets the parent from.
		/// </summary>
		/// <param name="from">From.</param>
		public static T FindParent<T>(DependencyObject from) where T : class
		{
			// Walks up the visual tree and returns the nearest ancestor of type T. It returns null
			// (the default) when the root is reached without a match.
			T toRet = default(T);
			DependencyObject parent = VisualTreeHelper.GetParent(from);
			if (parent is T)
			{
				toRet = parent as T;
			}
			else if (parent != null)
			{
				toRet = FindParent<T>(parent);
			}
			return toRet;
		}

		/// <summary>
		/// Overrides MouseOver on to trigger property changes for motion intersection.
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			HitTestResult hit = VisualTreeHelper.HitTest(this,
				e.GetPosition(this));
			// A miss, for example over a transparent area, keeps the previous MouseOverItem.
			if (hit != null)
			{
				ListBoxItem item = FindParent<ListBoxItem>(hit.VisualHit);
				if (item != null)
				{
					// Content is the data item, not the container, so bindings see the same object
					// as in ItemsSource.
					MouseOverItem = item.Content;
				}
				else
				{
					MouseOverItem = null;
				}
			}
			base.OnPreviewMouseMove(e);
		}

		/// <summary>
		/// Clear the current mouse over item on mouse leave
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/>
		/// instance containing the event data.</param>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			MouseOverItem = null;
			base.OnMouseLeave(e);
		}

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (this.ExtendedSelectedItems != null)
            {
                if (e.AddedItems.Count > 0)
                {
                    for (int i = 0; i < e.AddedItems.Count; i++)
                    {
						// The Contains checks keep the list free of duplicates. They also stop the
						// echo from CollectionChanged, which adds to SelectedItems, from feeding
						// back.
						if (!this.ExtendedSelectedItems.Contains(e.AddedItems[i]))
							this.ExtendedSelectedItems.Add(e.AddedItems[i]);
                    }
                }

                if (e.RemovedItems.Count > 0)
                {
                    for (int i = 0; i < e.RemovedItems.Count; i++)
                    {
                        if (this.ExtendedSelectedItems.Contains(e.RemovedItems[i]))
                            this.ExtendedSelectedItems.Remove(e.RemovedItems[i]);
                    }
                }
            }

            base.OnSelectionChanged(e);
        }
    }
}
