/*
 * Code-behind for a filter settings view whose handlers read the view model from DataContext and
 * do nothing when it is not a FilterInstrumentViewModel. The order, resonator frequency and ripple
 * spinners each step through a fixed array of allowed values on FilterInstrumentViewModelBase:
 * they find the box's current value in the array, move one index up or down, clamp it to the
 * array's ends, and write the chosen entry to the view model. The cutoff spinner has no array and
 * leaves each step to the view model. The apply button hands the current filter parameters to the
 * view model to copy to all arrays.
 */
using System;
using System.Windows;
using System.Globalization;
using Xceed.Wpf.Toolkit;

namespace LorreNia.MineRix
{
    /// <summary>
    ///     Interaction logic for FilterInstrumentUI.xaml
    /// </summary>
    public partial class FilterInstrumentUI
    {
        #region ~Properties
        #endregion

        #region ~Construction

        public FilterInstrumentUI()
        {
            InitializeComponent();
        }

        #endregion

        #region ~Event-Callbacks

        /// <summary>
        /// Expects the sender to be a ButtonSpinner whose Content is a TextBox; any other sender or
        /// content makes the casts throw.
        /// </summary>
        private void SpinnerOrder_OnSpin(object s, SpinEventArgs e)
        {
            var vm = this.DataContext as FilterInstrumentViewModel;
            if (vm == null) return;
            var spinner = (Xceed.Wpf.Toolkit.ButtonSpinner)s;
            var tb = (System.Windows.Controls.TextBox)spinner.Content;

            // If the box text is not an int or not one of OrderSelection, the index is
            // -1, so Increase jumps to the first entry and Decrease is clamped to it.
            int parsedOrder;
            int valueIndex = int.TryParse(tb.Text, out parsedOrder) ? Array.IndexOf(CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.OrderSelection, parsedOrder) : -1;
            
            if (e.Direction == SpinDirection.Increase) ++valueIndex;
            else --valueIndex;

            // Clamping makes the ends sticky: with a five-entry array, Increase from the last
            // entry gives index 5, which is set back to 4, so the value stays on the last entry.
            if (valueIndex < 0)
            {
                valueIndex = 0;
            }
            else if (valueIndex >= CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.OrderSelection.Length)
            {
                valueIndex = CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.OrderSelection.Length - 1;
            }

            vm.Order = CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.OrderSelection[valueIndex];


            // Besides setting Order, this handler writes the chosen value back into the box
            // itself; the two decimal handlers below only set the view model property.
            tb.Text = CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.OrderSelection[valueIndex].ToString();
        }

        private void SpinnerResonatorFrequency_OnSpin(object s, SpinEventArgs e)
        {
            var vm = this.DataContext as FilterInstrumentViewModel;
            if (vm == null) return;
            var spinner = (Xceed.Wpf.Toolkit.ButtonSpinner)s;
            var tb = (System.Windows.Controls.TextBox)spinner.Content;

            decimal parsedFrequency;
            // Parsing with en-US means the box text is read with '.' as the decimal point whatever
            // the user's culture. The decimal match compares by value, so text "1.50" finds an
            // entry of 1.5. Text that fails to parse or matches no entry gives -1, as in the order
            // handler.
            int valueIndex = decimal.TryParse(tb.Text, NumberStyles.Number, CultureInfo.CreateSpecificCulture("en-US"), out parsedFrequency) ? Array.IndexOf(CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.ResonatorFrequencySelection, parsedFrequency) : -1;

            if (e.Direction == SpinDirection.Increase) ++valueIndex;
            else --valueIndex;

            if (valueIndex < 0)
            {
                valueIndex = 0;
            }
            else if (valueIndex >= CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.ResonatorFrequencySelection.Length)
            {
                valueIndex = CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.ResonatorFrequencySelection.Length - 1;
            }

            vm.ResonanceFrequencyValue = CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.ResonatorFrequencySelection[valueIndex];
        }

        private void SpinnerRippleDb_OnSpin(object s, SpinEventArgs e)
        {
            var vm = this.DataContext as FilterInstrumentViewModel;
            if (vm == null) return;
            var spinner = (Xceed.Wpf.Toolkit.ButtonSpinner)s;
            var tb = (System.Windows.Controls.TextBox)spinner.Content;

            decimal parsedRipple;
            int valueIndex = decimal.TryParse(tb.Text, NumberStyles.Number, CultureInfo.CreateSpecificCulture("en-US"), out parsedRipple) ? Array.IndexOf(CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.RippleDbSelection, parsedRipple) : -1;

            if (e.Direction == SpinDirection.Increase) ++valueIndex;
            else --valueIndex;

            if (valueIndex < 0)
            {
                valueIndex = 0;
            }
            else if (valueIndex >= CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.RippleDbSelection.Length)
            {
                valueIndex = CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.RippleDbSelection.Length - 1;
            }

            vm.RippleDbValue = CommonInstruments.CommonFilterInstrument.FilterInstrumentViewModelBase.RippleDbSelection[valueIndex];
        }

        /// <summary>
        /// Cutoff values are not taken from a fixed list, so this handler neither reads the box nor
        /// clamps.
        /// </summary>
        private void SpinnerCutoffFrequency_OnSpin(object s, SpinEventArgs e)
        {
            var vm = this.DataContext as FilterInstrumentViewModel;

            if (vm != null)
            {
                if (e.Direction == SpinDirection.Increase) { vm.IncrementCutoffFrequency(); }
                else { vm.DecrementCutoffFrequency(); }
            }
        }

        private void ButtonApplyToAll_OnClick(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as FilterInstrumentViewModel;

            if (vm != null) { vm.ApplyFilterParametersToAllArrays(); }
        }
        #endregion
    }
}
