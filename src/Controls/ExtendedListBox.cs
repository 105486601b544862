/*
 * Extends the WPF ListBox with two bindable properties. MouseOverItem follows the pointer: each
 * preview mouse move hit-tests the control, climbs the visual tree to the enclosing ListBoxItem
 * and stores its Content, and leaving the control resets it to null. ExtendedSelectedItems exposes
 * the selection as an IList that a binding can supply: selection changes are copied into it, and
 * if the list also raises collection-change notifications, its adds, removes and resets flow back
 * into SelectedItems. Contains checks stop an item from being added twice when a change travels in
 * both directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IRwin.Controls
{
    public class ExtendedListBox : ListBox
    {
        public object MouseOverItem
        {
            get { return GetValue(MouseOverItemProperty); }
            set { SetValue(MouseOverItemProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so it starts as null; only the mouse overrides below assign
        /// it in this class.
        /// </summary>
        public static DependencyProperty MouseOverItemProperty =
  DependencyProperty.Register("MouseOverItem", typeof(object), typeof(ExtendedListBox));


        public IList ExtendedSelectedItems
        {
            get { return (IList)GetValue(ExtendedSelectedItemsProperty); }
            set { SetValue(ExtendedSelectedItemsProperty, value); }
        }
        /// <summary>
        /// Defaults to null, and while it is null OnSelectionChanged copies nothing; the change
        /// callback attaches and detaches the collection listener.
        /// </summary>
        public static DependencyProperty ExtendedSelectedItemsProperty =
            DependencyProperty.Register("ExtendedSelectedItems", typeof(IList), typeof(ExtendedListBox), new PropertyMetadata(ExtendedSelectedItemsPropertyChanged));


        /// <summary>
        /// Subscribes only when the new list raises change notifications; a plain IList is written
        /// to but never read back. The list it replaces no longer alters the selection.
        /// </summary>
        private static void ExtendedSelectedItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= (d as ExtendedListBox).ExtendedListBox_CollectionChanged;
            }
            if (e.NewValue is INotifyCollectionChanged)
            {
                (e.NewValue as INotifyCollectionChanged).CollectionChanged += (d as ExtendedListBox).ExtendedListBox_CollectionChanged;
            }
        }


        /// <summary>
        /// Applies only the first entry of NewItems or OldItems to SelectedItems; Replace and Move
        /// leave the selection as it is.
        /// </summary>
        private void ExtendedListBox_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Adding to SelectedItems raises a selection change that reaches
                    // OnSelectionChanged, where the Contains check finds the item already in the
                    // bound list and skips it. WPF throws if SelectedItems is modified while
                    // SelectionMode is Single.
                    SelectedItems.Add(e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    SelectedItems.Remove(e.OldItems[0]);
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Clearing deselects everything; the resulting selection change tries to
                    // remove those items from the bound list, which finds nothing to remove if the
                    // Reset came from clearing it.
                    SelectedItems.Clear();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts at the parent of from, not from itself, and returns the nearest ancestor of type
        /// T, or null once GetParent reaches the root; each level climbed adds one recursive call.
        /// </summary>
        public static T FindParent<T>(DependencyObject from) where T : class
        {
            T result = null;
            var parent = VisualTreeHelper.GetParent(from);
            if (parent is T)
            {
                result = parent as T;
            }
            else if (parent != null)
            {
                result = FindParent<T>(parent);
            }
            return result;
        }
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // The visual hit can be an element deep inside an item's template, which is why the
            // ancestor search follows.
            var hitTestResult = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            // A null hit leaves MouseOverItem at its previous value.
            if (hitTestResult != null)
            {
                var item = FindParent<ListBoxItem>(hitTestResult.VisualHit);
                // Becomes null over parts of the list outside any item, such as empty space or the
                // scroll bar; with ItemsSource, Content is the bound data item.
                MouseOverItem = item?.Content;
            }

            base.OnPreviewMouseMove(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // No move event arrives after the pointer has left, so the hover value is cleared
            // here.
            MouseOverItem = null;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Updates ExtendedSelectedItems before base raises the SelectionChanged event, so handlers
        /// of that event already see the updated list.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (ExtendedSelectedItems != null)
            {
                if (e.AddedItems.Count > 0)
                {
                    for (int i = 0; i < e.AddedItems.Count; i++)
                    {
                        // Skips items that are already present, as when the change began in the
                        // bound list itself.
                        if (!ExtendedSelectedItems.Contains(e.AddedItems[i]))
                        {
                            ExtendedSelectedItems.Add(e.AddedItems[i]);
                        }
                    }
                }
                if (e.RemovedItems.Count > 0)
                {
                    for (int i = 0; i < e.RemovedItems.Count; i++)
                    {
                        if (ExtendedSelectedItems.Contains(e.RemovedItems[i]))
                        {
                            ExtendedSelectedItems.Remove(e.RemovedItems[i]);
                        }
                    }
                }
            }

            base.OnSelectionChanged(e);
        }
    }
}
