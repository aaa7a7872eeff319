/*
 * View model for a filter instrument, built on FilterInstrumentViewModelBase and reading most of
 * its values from the instrument's filter settings. Turning down-sampling on or off writes the
 * setting, makes the instrument recalculate and redraw, and then announces the dependent
 * sample-rate properties. With an instrument, the constructor builds the display and multiwell
 * layout view models from its settings and forwards channel button changes to the instrument. The
 * acquisition flag locks the array layout and is passed on to the display.
 */
using System;
using System.Diagnostics;
using CommonInstruments.CommonFilterInstrument;
using BranelorDisplayControls;
using BranelorDisplayControls.FilterDisplay;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using BranelorUserControls;

namespace LorreNia.MineRix
{
    public class FilterInstrumentViewModel : FilterInstrumentViewModelBase
    {
        #region ~Fields
        private readonly FilterDisplayViewModel _filterDisplayViewModel;
        private bool _isDataAcquisitionRunning;
        #endregion

        #region ~Properties
        public bool IsDownSamplingApplicable
        {
            // Down-sampling is offered only when no pass filter is selected and the chosen filter
            // family supports it.
            get { return (this.SelectedFilterPassType.Type == Branelor.DspFilterNet.FilterType.None) && this.SelectedFilterFamilyType.IsDownSamplingApplicable; }
        }

        public bool DownSampling
        {
            get { return this.filterInstrument.FilterSettings.DownSamplingEnabled; }
            // The setter casts to the concrete FilterSettings type to write the flag. The
            // recalculation runs before the notifications, so the sample rates the bindings read
            // back already reflect the new setting.
            set
            {
                ((FilterSettings)this.filterInstrument.FilterSettings).DownSamplingEnabled = value;
                this.filterInstrument.RecalculateAndDrawFilteredData();
                OnChanged("DownSampling");
                OnChanged("OutputSampleRate");
                OnChanged("InputSampleRate");
            }
        }

        public string InputSampleRate
        {
            // Reads the rate from the concrete FilterInstrument; an instrument of another type
            // makes this cast throw.
            get { return ((FilterInstrument)this.filterInstrument).GetInputSampleRate().ToString(); }
        }

        public string OutputSampleRate
        {
            get { return this.filterInstrument.FilterSettings.OutputSampleRate.ToString(); }
        }

        public FilterDisplayViewModel FilterDisplayViewModel => _filterDisplayViewModel;

        public bool IsDataAcquisitionRunning
        {
            get => _isDataAcquisitionRunning;
            set
            {
                _isDataAcquisitionRunning = value;
                // The array layout can't be changed while acquisition runs and is enabled again
                // when the flag is cleared.
                MultiwellLayoutViewModel.IsArrayLayoutEnabled = !value;

                // The display can be null when the parameterless constructor was used, since that
                // constructor sets no display view model.
                if (_filterDisplayViewModel != null)
                    ((OverviewZoomDisplayViewModel)_filterDisplayViewModel).IsDataAcquisitionRunning = value;

                OnChanged("IsDataAcquisitionRunning");
            }
        }

        #endregion

        #region ~Construction

        public FilterInstrumentViewModel() : base(null)
        { }

        /// <summary>
        /// A null instrument only trips the assertion in debug builds; the else branch still gives
        /// default display settings and a fixed name, but creates no layout view model.
        /// </summary>
        public FilterInstrumentViewModel(FilterInstrument filterInstrument) : base(filterInstrument)
        {
            Debug.Assert(filterInstrument != null, "filterInstrument != null");

            if (filterInstrument != null)
            {
                _filterDisplayViewModel = new FilterDisplayViewModel(filterInstrument.FilterSettings.FilterDisplaySettings);
                this.MultiwellLayoutViewModel = new MultiwellLayoutViewModel(filterInstrument.FilterSettings.MultiwellLayoutSettings);
                // Subscribed here, so only instances built with an instrument forward channel
                // button changes.
                MultiwellLayoutViewModel.EvtChannelButtonChanged += MultiwellLayoutViewModelEvtChannelButtonChanged;
            }
            else
            {
                _filterDisplayViewModel = new FilterDisplayViewModel(new FilterDisplaySettings());
                UserDefinedInstrumentName = "FilterInstrument";
            }
        }

        #endregion

        #region ~Event-Callbacks

        /// <summary>
        /// Only the Enabled state counts as selected; every other button state deselects the
        /// channel with that hardware ID.
        /// </summary>
        private void MultiwellLayoutViewModelEvtChannelButtonChanged(BranelorUserControls.ButtonChangedEventArgs result)
        {
            filterInstrument.UpdateChannelSelected(result.HardwareID,
                result.ButtonState == ButtonPanelItem.EnMeaButtonState.Enabled);
        }
        #endregion

        #region ~Methods

        /// <summary>
        /// Both themes are ignored; the display is fully redrawn if it and its view exist.
        /// </summary>
        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            _filterDisplayViewModel?.FilterDisplayView?.CompleteRedraw();
        }

        public override void RefreshGui()
        {
            base.RefreshGui();

            // Added after the base refresh so these properties, which this class reads from the
            // instrument, are re-read by bindings as well.
            this.OnChanged("AssignedInputs");
            this.OnChanged("InputSampleRate");
            this.OnChanged("DownSampling");
            this.OnChanged("OutputSampleRate");
        }

        #endregion
    }
}
