/*
 * Dialog built from a GasRangeModel and a FilterStrategyModel through a
 * SelectFilterServiceViewModel. The five text boxes accept only unsigned whole numbers: keystrokes
 * are screened before they reach a box, and any edit whose result does not parse as an int loses
 * the characters it added. When the view model raises its apply event, the whole logical tree is
 * checked for validation errors and the dialog closes with DialogResult true.
 */
using IRwin.Model;
using IRwin.Properties;
using IRwin.Tools;
using IRwin.ViewModel;
using IRwin.Models;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IRwin.Views
{
    public partial class SelectFilterServiceWindow : Window
    {
        public SelectFilterServiceWindow(GasRangeModel gasRangeModel, FilterStrategyModel filterStrategyModel)
        {
            InitializeComponent();

            SelectFilterServiceViewModel viewModel = new SelectFilterServiceViewModel(gasRangeModel, filterStrategyModel);
            viewModel.ApplyEventHandler += Apply;
            DataContext = viewModel;

            GreenFromTextBox.PreviewTextInput += AssertValidNumber;
            YellowFromTextBox.PreviewTextInput += AssertValidNumber;
            OrangeFromTextBox.PreviewTextInput += AssertValidNumber;
            RedFromTextBox.PreviewTextInput += AssertValidNumber;
            DifferenceTextBox.PreviewTextInput += AssertValidNumber;

            GreenFromTextBox.TextChanged += ChangeToValidNumber;
            YellowFromTextBox.TextChanged += ChangeToValidNumber;
            OrangeFromTextBox.TextChanged += ChangeToValidNumber;
            RedFromTextBox.TextChanged += ChangeToValidNumber;
            DifferenceTextBox.TextChanged += ChangeToValidNumber;
        }

        /// <summary>
        /// Handles the view model's ApplyEventHandler. It throws ArgumentException if the event
        /// carries false or if any control still has a validation error. Otherwise, setting
        /// DialogResult closes a window that was opened with ShowDialog.
        /// </summary>
        private void Apply(object sender, BoolEventArgs e)
        {
            if (!e.Value)
            {
                throw new ArgumentException("Shouldn't come here, args should always be true");
            }
            if (!IsValid(this))
            {
                throw new ArgumentException("Shouldn't come here, it should always be valid.");
            }
            DialogResult = true;
        }

        /// <summary>
        /// Marking the input handled stops it from reaching the box whenever it contains any
        /// character outside 0-9. Typing "5" passes, while "-" or "," is dropped. Pasted text does
        /// not raise this event and is cleaned in ChangeToValidNumber instead.
        /// </summary>
        private void AssertValidNumber(object sender, TextCompositionEventArgs e)
        {
            e.Handled = NotNumberRegex.IsMatch(e.Text);
        }

        private void ChangeToValidNumber(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Empty text is kept so a field can be cleared. Otherwise each added span is removed
            // again, for example "12ab" with "ab" added at 2 goes back to "12". Digits that
            // overflow int, such as "99999999999", and a sign or spaces are removed the same way.
            if (!string.IsNullOrEmpty(textBox.Text) && !int.TryParse(textBox.Text, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out _))
            {
                foreach (TextChange change in e.Changes)
                {
                    // Setting Text raises TextChanged again, and that nested call does nothing
                    // once the text parses or is empty.
                    textBox.Text = textBox.Text.Remove(change.Offset, change.AddedLength);
                    textBox.CaretIndex = change.Offset;
                }
            }
        }

        /// <summary>
        /// Walks the logical tree depth first from node. A node with a validation error that is an
        /// IInputElement gets keyboard focus and ends the walk with false. An erroring node that is
        /// not an input element is passed over, and its children are still checked. Children that
        /// are not DependencyObjects, such as plain string content, are skipped, and a tree with no
        /// errors gives true.
        /// </summary>
        public static bool IsValid(DependencyObject node)
        {
            node.RequireNonNull();
            if (System.Windows.Controls.Validation.GetHasError(node))
            {
                if (node is IInputElement inputElement)
                {
                    Keyboard.Focus(inputElement);
                    return false;
                }
            }
            foreach (var child in LogicalTreeHelper.GetChildren(node))
            {
                if (child is DependencyObject dependency)
                {
                    if (!IsValid(dependency))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Matches one or more characters outside 0-9 anywhere in the text, so "1a" matches, while
        /// empty text does not.
        /// </summary>
        private static readonly Regex NotNumberRegex = new Regex("[^0-9]+");
    }
}
