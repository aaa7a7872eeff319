/*
 * Keeps two data displays for a cross-channel instrument, one showing its input channels and one
 * its output channels. Layout changes from the base class come in through
 * InputChannelLayoutChangedTo and OutputChannelLayoutChangeTo. Both go through
 * ChannelLayoutChangedTo, which keeps the focused channel where it can and then calls
 * ApplyChannelLayout. ApplyChannelLayout installs the layout and copies sample rate, gains and
 * step factor from the stream settings on the first data port. Changes to the acquisition state
 * and to the theme are passed on to both displays. Every layout call passes the same three scaling
 * flags.
 */
using System.Linq;
using CommonInstruments.CommonCrossChannelInstrument;
using BranelorDisplayControls;
using BranelorDisplayControls.DataDisplay;
using WelraTra.Helper;
using Branelor.MeaConfigurations;
using Branelor.DataStream;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Streams;
using Branelor.DeviceTools;
using BranelorDisplayControls.Common;
using GalteLio;

namespace LorreNia.SelraNor
{
    public class CrossChannelInstrumentViewModel : CrossChannelInstrumentViewModelBase
    {
        #region members

        /// <summary>
        /// Flag passed to every SetChannelLayout call in this class, together with the next two.
        /// </summary>
        private bool usePhysicalUnits;
        private bool alwaysAutoScale;
        private bool useCurrentYScale;
        /// <summary>
        /// Set once in the constructor, from the instrument's input display settings or from fresh
        /// defaults.
        /// </summary>
        private readonly DataDisplayViewModel inputDataDisplayVM;
        private readonly DataDisplayViewModel outputDataDisplayVM;
        private bool isDataAcquisitionRunning;

        #endregion

        #region properties

        public DataDisplayViewModel InputDataDisplayVM => this.inputDataDisplayVM;
        public DataDisplayViewModel OutputDataDisplayVM => this.outputDataDisplayVM;

        /// <summary>
        ///     Indicates whether the data acquisition is running or not.
        /// </summary>
        public bool IsDataAcquisitionRunning
        {
            get => this.isDataAcquisitionRunning;
            // Passes the new state on to both displays and raises the change notification on every
            // assignment, even when the value is the same.
            set
            {
                this.isDataAcquisitionRunning = value;
                if (null != this.OutputDataDisplayVM)
                {
                    ((OverviewZoomDisplayViewModel)this.OutputDataDisplayVM).IsDataAcquisitionRunning = value;
                }

                if (null != this.InputDataDisplayVM)
                {
                    ((OverviewZoomDisplayViewModel)this.InputDataDisplayVM).IsDataAcquisitionRunning = value;
                }

                this.OnChanged("IsDataAcquisitionRunning");
            }
        }

        #endregion

        #region constructor

        public CrossChannelInstrumentViewModel() : base(null)
        {
           
        }

        public CrossChannelInstrumentViewModel(CrossChannelInstrument crossChannelInstrument) : base(crossChannelInstrument)
        {
            // With no instrument, both displays get fresh default settings and the name is set to
            // "CCI"; none of the instrument's settings are read.
            if (null == crossChannelInstrument)
            {
                this.inputDataDisplayVM = new DataDisplayViewModel(new DataDisplaySettings());
                this.outputDataDisplayVM = new DataDisplayViewModel(new DataDisplaySettings());

                this.UserDefinedInstrumentName = "CCI";
                return;
            }

            // Each display is built from its own settings object inside the instrument's settings,
            // so input and output can be configured separately.
            this.inputDataDisplayVM = new DataDisplayViewModel(crossChannelInstrument.CrossChannelInstrumentSettings.InputDataDisplaySettings);
            this.outputDataDisplayVM = new DataDisplayViewModel(crossChannelInstrument.CrossChannelInstrumentSettings.OutputDataDisplaySettings);
        }

        #endregion

        #region methods

        /// <summary>
        /// Installs the layout first, so it stays in place even if no usable stream settings are
        /// found later. The unit handler then supplies the sample rate, the per-channel gains and
        /// the step factor. The input side reads the first stream setting of the first data-in
        /// port, and the output side reads the settings of the first data-out port. Both ports are
        /// indexed at [0], so at least one port of that kind must exist.
        /// </summary>
        private void ApplyChannelLayout(bool isInputChannelLayout, DataDisplayViewModel dataDisplayViewModel, IChannelLayoutDescription channelLayoutDescription)
        {
            dataDisplayViewModel.SetChannelLayout(channelLayoutDescription, this.usePhysicalUnits, this.alwaysAutoScale, this.useCurrentYScale);

            SampledDataStreamSettings sampledDataStreamSettings = null;
            if (isInputChannelLayout)
            {
                var dataInPorts = this.CrossChannelInstrument.Ports.GetDataInPorts();
                if (0 < dataInPorts[0].InPortStreamSettings.Count)
                {
                    sampledDataStreamSettings = (SampledDataStreamSettings)dataInPorts[0].InPortStreamSettings[0];
                }
            }
            else
            {
                var dataOutPorts = this.CrossChannelInstrument.Ports.GetDataOutPorts();
                if (null != dataOutPorts[0].OutPortStreamSettings)
                {
                    sampledDataStreamSettings = (SampledDataStreamSettings)dataOutPorts[0].OutPortStreamSettings;
                }
            }

            // If there are no stream settings or no unit handler, the method returns early and the
            // previous sample rate, gains and step factor are kept.
            if (null == sampledDataStreamSettings?.PhysicalUnitInfoHandler)
            {
                return;
            }

            dataDisplayViewModel.ElectrodeSampleRate = sampledDataStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();

            SetGainValues(dataDisplayViewModel, sampledDataStreamSettings);

            // The conversion factor is divided by one million, so a factor of 2000000 gives 2;
            // SetGainValues scales each channel's factor the same way.
            dataDisplayViewModel.ElectrodeAdcStepFactor =
                sampledDataStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
        }

        /// <summary>
        /// Rebuilds the per-channel calibration from the stream's analog entities; a missing
        /// settings object, unit handler, channel state map or analog info stream leaves the
        /// existing gains untouched.
        /// </summary>
        public static void SetGainValues(BranelorDisplayControls.DataDisplay.DataDisplayViewModel crossChannelDisplayVm, NorneMex.Core.Streams.SampledDataStreamSettings sampledDataStreamSettings)
        {
            // if sampledDataStreamSettings is set set the gain values
            if (null == sampledDataStreamSettings)
            {
                return;
            }

            var physicalUnitInfoHandler = sampledDataStreamSettings.PhysicalUnitInfoHandler;
            if (null == physicalUnitInfoHandler)
            {
                return;
            }

            if (null == sampledDataStreamSettings.ChannelStateMap)
            {
                return;
            }

            var analogStream = sampledDataStreamSettings.InfoStream as InfoStreamAnalog;
            if (null == analogStream)
            {
                return;
            }

            // A new gains object replaces the old one before the loop runs, so gains from an
            // earlier layout never carry over. Only channels marked Valid receive an entry.
            crossChannelDisplayVm.GainValues = new ElectrodeGains();

            foreach (var id in sampledDataStreamSettings.ChannelStateMap.ChannelIDs)
            {
                if (id.Value != NorneMex.Core.Streams.ChannelStateMap.EnChannelState.Valid)
                {
                    continue;
                }

                // The channel ID is used both as the calibration key and as the index into the
                // analog entities, so every valid ID must have an entity. For example, a factor of
                // 500000 with offset 3 is stored as (0.5, 3).
                crossChannelDisplayVm.GainValues.CalibrationData[id.Key] =
                    new ChannelCalibrationData(analogStream.Entities[id.Key].ConversionFactor / 1000000,
                        analogStream.Entities[id.Key].Offset);
            }
        }

        public override void ResetLayout()
        {
            // Both displays are cleared to empty layouts with the current flags, the input one
            // before the base reset and the output one after it.
            this.InputDataDisplayVM.SetChannelLayout(new ChannelLayoutDescription(), this.usePhysicalUnits, this.alwaysAutoScale, this.useCurrentYScale);              
            base.ResetLayout();
            this.OutputDataDisplayVM.SetChannelLayout(new ChannelLayoutDescription(), this.usePhysicalUnits, this.alwaysAutoScale, this.useCurrentYScale);          
        }

        public override void InputChannelLayoutChangedTo(
            DisplayElectrodeArrayLayout displayLayout, string arrayName)
        {
            // A null array layout becomes a null description, which makes ChannelLayoutChangedTo
            // clear the input display.
            var currentLayout = displayLayout != null
                ? ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(displayLayout)
                : (IChannelLayoutDescription)null;

            this.ChannelLayoutChangedTo(true, this.InputDataDisplayVM, currentLayout);
        }

        public override void OutputChannelLayoutChangeTo(IChannelLayoutDescription outputLayout)
        {
            this.ChannelLayoutChangedTo(false, this.OutputDataDisplayVM, outputLayout);
        }

        private void ChannelLayoutChangedTo(bool isInputChannelLayout, DataDisplayViewModel dataDisplayViewModel, IChannelLayoutDescription channelLayoutDescription)
        {
            // A null layout shows an empty layout and clears the focus, and the stream settings
            // are not read.
            if (null == channelLayoutDescription)
            {
                dataDisplayViewModel.SetChannelLayout(new ChannelLayoutDescription(), this.usePhysicalUnits, this.alwaysAutoScale, this.useCurrentYScale);
                dataDisplayViewModel.ResetFocusedChannel();
                return;
            }

            // The new focus must be worked out before ApplyChannelLayout runs, because it maps the
            // focused slot from the old ChannelLayoutDescription, which that call replaces. This
            // only happens when some display item has a hardware ID other than -1 and a channel is
            // focused.
            int? newFocusedChannel = null;
            if (null != dataDisplayViewModel.DisplayItems
                && dataDisplayViewModel.DisplayItems.Any(item => null != item.DisplayIdent && item.DisplayIdent.HardwareID != -1)
                && dataDisplayViewModel.FocusedChannel.HasValue)
            {
                newFocusedChannel = OverviewZoomDisplayViewModel.GetNewChannelForOldSlotOrValidChannel(
                    dataDisplayViewModel.ChannelLayoutDescription,
                    dataDisplayViewModel.FocusedChannel.Value,
                    channelLayoutDescription);
            }

            this.ApplyChannelLayout(isInputChannelLayout, dataDisplayViewModel, channelLayoutDescription);

            // If no channel could be mapped, the focus is reset instead of pointing at a channel
            // the new layout may not have.
            if (newFocusedChannel.HasValue)
            {
                dataDisplayViewModel.FocusedChannel = newFocusedChannel.Value;
            }
            else
            {
                dataDisplayViewModel.ResetFocusedChannel();
            }
        }

        /// <summary>
        /// Both theme arguments are ignored; each display that has a view attached is fully
        /// redrawn, and displays without a view are skipped.
        /// </summary>
        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            if (this.InputDataDisplayVM != null)
            {
                var dataDisplayView = this.InputDataDisplayVM.DataDisplayView;

                if (dataDisplayView != null)
                {
                    this.InputDataDisplayVM.DataDisplayView.CompleteRedraw();
                }
            }

            if (this.OutputDataDisplayVM != null)
            {
                if (this.OutputDataDisplayVM.DataDisplayView != null)
                {
                    this.OutputDataDisplayVM.DataDisplayView.CompleteRedraw();
                }
            }
        }
        #endregion
    }
}
