/*
 * Lets a ComboBox push its Text binding to the source only on commit: pressing Enter, or picking
 * an item while the drop-down is open. Setting CommitOnEnter to true wires KeyUp and
 * SelectionChanged handlers. A selection change then attaches a one-time watcher on Text, and the
 * first Text change afterwards removes the watcher and updates the source. The pending flag is
 * static, so it is shared by every combo box using this behavior.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlnoTra.SysaLio.W2100VideoSync
{
    public static class ComboBoxBehaviors
    {
        public static readonly DependencyProperty CommitOnEnterProperty =
            DependencyProperty.RegisterAttached("CommitOnEnter",
                typeof(bool), typeof(ComboBoxBehaviors), new PropertyMetadata(false, new PropertyChangedCallback(OnCommitOnEnterChanged)));
        public static bool GetCommitOnEnter(ComboBox control)
        {
            return (bool)control.GetValue(CommitOnEnterProperty);
        }
        public static void SetCommitOnEnter(ComboBox control, bool value)
        {
            control.SetValue(CommitOnEnterProperty, value);
        }
        /// <summary>
        /// Handlers come off when the old value was true and go on when the new value is true, so
        /// each combo holds at most one subscription of each.
        /// </summary>
        private static void OnCommitOnEnterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (combo == null) return;

            if ((bool)e.OldValue)
            {
                combo.KeyUp -= ComboBox_EnterKeyUp;
                combo.SelectionChanged -= Combo_SelectionChanged;
            }

            if ((bool)e.NewValue)
            {
                combo.KeyUp += ComboBox_EnterKeyUp;
                combo.SelectionChanged += Combo_SelectionChanged;
            }
        }
        static void ComboBox_EnterKeyUp(object sender, KeyEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
                if (e.Key == Key.Enter)
                {
                    // The null-conditional skips combos whose Text has no binding; marking Enter
                    // handled stops it from reaching later KeyUp handlers.
                    comboBox.GetBindingExpression(ComboBox.TextProperty)?.UpdateSource();
                    e.Handled = true;
                }
        }

        /// <summary>
        /// Static, so at most one Text watcher is pending across all combo boxes at a time.
        /// </summary>
        private static bool isTextWatcherPending = false;
        static void Combo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!isTextWatcherPending)
            {
                DependencyPropertyDescriptor.FromProperty(ComboBox.TextProperty, typeof(ComboBox)).AddValueChanged(sender, Combo_TextChanged);
                isTextWatcherPending = true;
            }
        }

        static void Combo_TextChanged(object sender, System.EventArgs e)
        {
            DependencyPropertyDescriptor.FromProperty(ComboBox.TextProperty, typeof(ComboBox)).RemoveValueChanged(sender, Combo_TextChanged);
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                if (isTextWatcherPending)
                {
                    isTextWatcherPending = false;
                    // Only a text change made while the list is open counts as a pick; with the
                    // list closed the watcher is still removed but nothing is pushed.
                    if (comboBox.IsDropDownOpen)
                    {
                        comboBox.GetBindingExpression(ComboBox.TextProperty)?.UpdateSource();
                    }
                }
            }
        }
    }
}
