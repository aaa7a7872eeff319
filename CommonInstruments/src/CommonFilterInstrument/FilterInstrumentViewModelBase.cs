/*
 * Presents the filter parameters of one selected array for editing. Every parameter property reads
 * and writes through Parameter, which asks the instrument for the selected array's parameter on
 * each access, so changing SelectedArray switches all values at once. Each parameter setter
 * triggers a recalculation and redraw of the filtered data, followed by a refresh that raises
 * change notifications for every parameter property. The static arrays supply the steps for the
 * spinners and the choices in the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DspFilterNet;
using BranelorUserControls;
using LorreNia.MineRix;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using WpfTools.MVVM;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// Base view model of the filter instrument: the filter parameters of the shown array, which
    /// it reads from and writes to the instrument's settings.
    /// </summary>
    public abstract class FilterInstrumentViewModelBase : ViewModelBase
    {
        /// <summary>
        /// How the arrays of the input are grouped for the filter parameters.
        /// </summary>
        public enum EnMultiChannelGroupMode
        {
            SingleHeadstage,
            MultiMEA,
            MultiArray
        }

        /// <summary>
        /// The frequencies a notch filter can remove, in Hz.
        /// </summary>
        public static readonly decimal[] ResonatorFrequencySelection = { 50m, 60m };

        /// <summary>
        /// The filter orders the spinner steps through.
        /// </summary>
        public static readonly int[] OrderSelection = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

        /// <summary>
        /// The pass band ripples of a Chebyshev filter the spinner steps through, in dB.
        /// </summary>
        public static readonly decimal[] RippleDbSelection = { 0.1m, 0.5m, 1m, 2m, 3m };

        /// <summary>
        /// The cutoff frequencies the spinner steps through, in Hz.
        /// </summary>
        public static readonly decimal[] CutoffFrequencySelection =
            { 1m, 2m, 5m, 10m, 20m, 50m, 100m, 200m, 300m, 500m, 1000m, 2000m, 3000m, 5000m };

        /// <summary>
        /// Owns the per-array filter parameters; all parameter reads and writes go to it.
        /// </summary>
        protected readonly FilterInstrumentBase filterInstrument;
        private string userDefinedInstrumentName;
        private int selectedArray;
        private bool multiArrayLayout;
        private decimal signalSampleFrequency;
        private EnMultiChannelGroupMode multiChannelGroupMode;

        /// <summary>
        /// The pass type list built here is what SelectedFilterPassType searches to find the
        /// current type.
        /// </summary>
        protected FilterInstrumentViewModelBase(FilterInstrumentBase filterInstrument)
        {
            this.filterInstrument = filterInstrument;
            AvailableFilterFamilyTypes = new List<FilterFamilyTypeVM>
            {
                new Butterworth(), new Bessel(), new ChebyshevTypeI(), new Notch()
            };
            AvailableFilterPassTypes = new List<FilterPassTypeVM>
            {
                new FilterPassTypeVM(FilterType.High_Pass, "High Pass"),
                new FilterPassTypeVM(FilterType.Low_Pass, "Low Pass"),
                new FilterPassTypeVM(FilterType.Band_Pass, "Band Pass")
            };
        }

        /// <summary>
        /// Each derived view model supplies its own handling of a theme change from oldTheme to
        /// newTheme.
        /// </summary>
        public abstract void ThemeChanged(Theme oldTheme, Theme newTheme);

        public MultiwellLayoutViewModel MultiwellLayoutViewModel { get; set; }

        public List<FilterFamilyTypeVM> AvailableFilterFamilyTypes { get; }

        public List<FilterPassTypeVM> AvailableFilterPassTypes { get; }

        public string UserDefinedInstrumentName
        {
            // A null name shows as "Filter", and setting null restores that default.
            get => userDefinedInstrumentName ?? "Filter";
            set
            {
                userDefinedInstrumentName = value;
                OnChanged();
            }
        }

        public int SelectedArray
        {
            get => selectedArray;
            set
            {
                // Refreshing, rather than raising one notification, makes the view reread every
                // parameter of the newly selected array.
                selectedArray = value;
                RefreshGui();
            }
        }

        public bool MultiArrayLayout
        {
            get => multiArrayLayout;
            set
            {
                multiArrayLayout = value;
                OnChanged();
            }
        }

        public decimal SignalSampleFrequency
        {
            get => signalSampleFrequency;
            set
            {
                signalSampleFrequency = value;
                OnChanged();
            }
        }

        public EnMultiChannelGroupMode MultiChannelGroupMode
        {
            get => multiChannelGroupMode;
            set
            {
                multiChannelGroupMode = value;
                OnChanged();
            }
        }

        /// <summary>
        /// It is looked up anew on each access, so it follows SelectedArray.
        /// </summary>
        protected FilterParameter Parameter => filterInstrument.GetFilterParameter(SelectedArray);

        public FilterFamilyTypeVM SelectedFilterFamilyType
        {
            // The family view model comes from the factory for the stored family type, not from
            // AvailableFilterFamilyTypes.
            get => FilterFamilyTypeVmFactory.GetFilterFamilyTypeVM(Parameter.FilterFamilyType);
            set
            {
                // A null selection is ignored and leaves the parameter as it is.
                if (value == null)
                {
                    return;
                }

                Parameter.FilterFamilyType = value.Type;
                ParameterChanged();
            }
        }

        public FilterPassTypeVM SelectedFilterPassType
        {
            // If the stored pass type is not among the offered ones, a new entry named after the
            // enum value is returned; equality by type keeps the view's selection matched.
            get => AvailableFilterPassTypes.FirstOrDefault(t => t.Type == Parameter.FilterPassType) ?? new FilterPassTypeVM(Parameter.FilterPassType, Parameter.FilterPassType.ToString());
            set
            {
                if (value == null)
                {
                    return;
                }

                Parameter.FilterPassType = value.Type;
                ParameterChanged();
            }
        }

        public int Order
        {
            get => Parameter.Order;
            set
            {
                Parameter.Order = value;
                ParameterChanged();
            }
        }

        public decimal CutoffFrequencyValue
        {
            get => Parameter.Frequency;
            set
            {
                Parameter.Frequency = value;
                ParameterChanged();
            }
        }

        public decimal BandwidthValue
        {
            get => Parameter.Bandwidth;
            set
            {
                Parameter.Bandwidth = value;
                ParameterChanged();
            }
        }

        public decimal RippleDbValue
        {
            get => Parameter.RippleDb;
            set
            {
                Parameter.RippleDb = value;
                ParameterChanged();
            }
        }

        public decimal ResonanceFrequencyValue
        {
            get => Parameter.ResonanceFrequency;
            set
            {
                Parameter.ResonanceFrequency = value;
                ParameterChanged();
            }
        }

        /// <summary>
        /// Sets the next higher cutoff frequency of <see cref="CutoffFrequencySelection"/>.
        /// </summary>
        public void IncrementCutoffFrequency()
        {
            // FirstOrDefault yields 0 when no step is higher, so at 5000 Hz nothing changes; a
            // value between steps, such as 250, moves up to 300.
            decimal next = CutoffFrequencySelection.FirstOrDefault(f => f > CutoffFrequencyValue);
            if (next > 0)
            {
                CutoffFrequencyValue = next;
            }
        }

        /// <summary>
        /// Sets the next lower cutoff frequency of <see cref="CutoffFrequencySelection"/>.
        /// </summary>
        public void DecrementCutoffFrequency()
        {
            // At or below 1 Hz there is no lower step, the result is 0 and the value stays; from
            // 250 the value moves down to 200.
            decimal next = CutoffFrequencySelection.LastOrDefault(f => f < CutoffFrequencyValue);
            if (next > 0)
            {
                CutoffFrequencyValue = next;
            }
        }

        /// <summary>
        /// Gives every array the filter of the shown array.
        /// </summary>
        public void ApplyFilterParametersToAllArrays()
        {
            // The parameters are copied first, then the data is recalculated with them, and then
            // the view is refreshed.
            filterInstrument.ApplySelectedFilterToAllArrays();
            filterInstrument.RecalculateAndDrawFilteredData();
            RefreshGui();
        }

        /// <summary>
        /// Raises change notifications for the selected array and every parameter property; derived
        /// view models can add their own.
        /// </summary>
        public virtual void RefreshGui()
        {
            OnChanged(nameof(SelectedArray));
            OnChanged(nameof(SelectedFilterFamilyType));
            OnChanged(nameof(SelectedFilterPassType));
            OnChanged(nameof(Order));
            OnChanged(nameof(CutoffFrequencyValue));
            OnChanged(nameof(BandwidthValue));
            OnChanged(nameof(RippleDbValue));
            OnChanged(nameof(ResonanceFrequencyValue));
        }

        /// <summary>
        /// Runs after every parameter setter: the filtered data is recalculated and drawn with the
        /// new value, and then the view rereads all parameters.
        /// </summary>
        private void ParameterChanged()
        {
            filterInstrument.RecalculateAndDrawFilteredData();
            RefreshGui();
        }
    }
}
