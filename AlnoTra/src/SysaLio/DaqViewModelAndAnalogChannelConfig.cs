/*
 * Provides a base view model for data acquisition views, plus event arguments, a per-channel
 * editing wrapper and a header template selector. InitMultiwellButtonPanelVM creates a summary
 * button panel and subscribes to its click events. Each click is turned into hardware IDs through
 * meaLayout and passed to the subclass through HandleChannelSelection or
 * HandleSelectionOfManyChannels. When StateChangeSucceeded is set, the new button state is stored
 * in dataAcquisitionSettings.MultiwellLayoutSettings; otherwise the panel item is marked as
 * failed. Clicks therefore need meaLayout and dataAcquisitionSettings to be set first, as the
 * four-argument constructor does.
 */
using CalibFileHandling;
using CommonInstruments;
using GrapheneCalibIO;
using BranelorDisplayControls;
using WelraTra;
using GalteLio.InstrumentManagement;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using Branelor.DataStream;
using JaldeVia;
using Branelor.MeaConfigurations;
using Microsoft.Win32;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WpfTools;
using WpfTools.MVVM;
using YAXLib;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition : NorneMex.Core.Instruments.Contracts.DataProcessingInstrument, GalteLio.InstrumentManagement.IDevice, GalteLio.InstrumentManagement.IDataAcquisition, GalteLio.InstrumentManagement.IHardwareDataAcquisition, GalteLio.InstrumentManagement.ICapableOfLayoutChange, GalteLio.InstrumentManagement.IDaqW2100Stimulator, GalteLio.InstrumentManagement.IExperimentTimer
    {
        /// <summary>
        /// The delegate takes a list of ratios and a flag that marks the final call.
        /// </summary>
        public delegate void StaMethod(List<double> ratios, bool finalRatio);
    }

    public abstract class DaqViewModel : ViewModelBase
    {
        protected DataSource branelorDataSource;
        protected DataAcquisition dataAcquisition;
        protected DataAcquisitionSettings dataAcquisitionSettings;
        protected MeaLayout meaLayout;

        /// <summary>
        /// The base class reports false and ignores assignments for these status properties unless
        /// a subclass overrides them.
        /// </summary>
        public virtual bool IsDataAcquisitionRunning
        {
            get => false;
            set
            { }
        }

        public virtual bool IsStimulatorRunning
        {
            get => false;
            set
            { }
        }

        public virtual bool IsDataAcquisitionConnected
        {
            get => false;
            set
            { }
        }

        bool isMultiwellLayout;
        public virtual bool IsMultiwellLayout 
        {
            get => isMultiwellLayout;
            set
            {
                isMultiwellLayout = value;
            }
        }
        /// <summary>
        /// The setter derives IsMultiwellLayout: null gives false, a layout with 24 arrays gives
        /// true, and one array gives false. Assigning the field directly, as the four-argument
        /// constructor does, skips this step.
        /// </summary>
        public virtual MeaLayout MeaLayout 
        {
            get => meaLayout;
            set
            {
                meaLayout = value;

                if (meaLayout == null)
                {
                    IsMultiwellLayout = false;
                    return;
                }

                IsMultiwellLayout = meaLayout.GetNumberOfArrays() > 1;
            }
        }


        string meaLayoutTitle;
        public string MeaLayoutTitle
        {
            get => meaLayoutTitle;
            set
            {
                meaLayoutTitle = value;
                // Unlike the other properties here, this one raises change notification, so bound
                // titles refresh.
                OnChanged(nameof(MeaLayoutTitle));
            }
        }

        BranelorUserControls.ButtonPanelViewModel multiwellButtonPanelViewModel;
        public BranelorUserControls.ButtonPanelViewModel MultiwellButtonPanelViewModel 
        {
            get => multiwellButtonPanelViewModel;
            set
            {
                multiwellButtonPanelViewModel = value;
            }
        }

        public bool IsW2100MultiwellMode { get; set; }
        public bool IsW2100SelectDisplayHeadstageVisible { get; set; }
        public bool IsMe2100MultiwellMode { get; set; }

        /// <summary>
        /// Only this constructor sets the three mode flags to true; the four-argument constructor
        /// leaves them false.
        /// </summary>
        protected DaqViewModel()
        {
            IsW2100MultiwellMode = true;
            IsW2100SelectDisplayHeadstageVisible = true;
            IsMe2100MultiwellMode = true;
        }

        protected DaqViewModel(DataSource ds, DataAcquisition dataAcquisition, DataAcquisitionSettings dataAcquisitionSettings, MeaLayout meaLayout)
        {
            this.branelorDataSource = ds;
            this.dataAcquisition = dataAcquisition;
            this.dataAcquisitionSettings = dataAcquisitionSettings;
            this.meaLayout = meaLayout;
        }

        /// <summary>
        /// Must run before panel clicks can reach this class; the panel is created in summary mode.
        /// </summary>
        protected void InitMultiwellButtonPanelVM()
        {
            MultiwellButtonPanelViewModel = new BranelorUserControls.ButtonPanelViewModel() 
            {
                PanelType = BranelorUserControls.ButtonPanelViewModel.EnButtonPanelType.Summary  
            };

            MultiwellButtonPanelViewModel.EvtPanelButtonClicked += OnPanelButtonClicked;
            MultiwellButtonPanelViewModel.EvtManyPanelButtonsClicked += OnManyPanelButtonsClicked;
        }

        /// <summary>
        /// Works in three passes. It builds the args for each item, passes the whole batch to the
        /// subclass in one call, and then applies each result to its item. The tuples keep each
        /// item paired with its args.
        /// </summary>
        private void OnManyPanelButtonsClicked(List<BranelorUserControls.ButtonPanelItem> items)
        {
            // Create the correct eventargs
            List<(BranelorUserControls.ButtonChangedEventArgs eventArgs, BranelorUserControls.ButtonPanelItem item)> list =
                new List<(BranelorUserControls.ButtonChangedEventArgs, BranelorUserControls.ButtonPanelItem)>();

            foreach (BranelorUserControls.ButtonPanelItem item in items)
            {
                // Maps the array index and electrode ID to a hardware ID, then also works out the
                // same ID with the layout offset removed.
                int hardwareID = meaLayout.GetHardwareID(item.MultiwellArrayIndex, item.ElectrodeID);
                int hardwareIDNoOffset = meaLayout.GetHardwareIDWithoutOffset(hardwareID);

                BranelorUserControls.ButtonChangedEventArgs args = new BranelorUserControls.ButtonChangedEventArgs(hardwareID, hardwareIDNoOffset, item.SerialNumber, item.ButtonState);
                list.Add((args, item));

            }

            List<BranelorUserControls.ButtonChangedEventArgs> listPureArgs = new List<BranelorUserControls.ButtonChangedEventArgs>();
            foreach((BranelorUserControls.ButtonChangedEventArgs eventArgs, BranelorUserControls.ButtonPanelItem item) tuple in list)
            {
                listPureArgs.Add(tuple.eventArgs);
            }

            // Results are read back from StateChangeSucceeded on these same args objects after
            // this call returns.
            HandleSelectionOfManyChannels(listPureArgs);

            foreach((BranelorUserControls.ButtonChangedEventArgs eventArgs, BranelorUserControls.ButtonPanelItem item) tuple in list)
            {
                // Inform the Summary panel VM, if it was a success. If not successfull, set this... otherwise, the 
                // button "dancing" is not canceled.
                if (tuple.eventArgs.StateChangeSucceeded)
                {
                    // Only successful changes are stored in the layout settings; failed items are
                    // flagged so the panel drops the pending button state.
                    dataAcquisitionSettings.MultiwellLayoutSettings.SetMeaButtonState(tuple.item.MultiwellArrayIndex, tuple.item.ElectrodeID, tuple.item.ButtonState);
                }
                else
                {
                    tuple.item.ButtonClickSucceeded = false;
                }
            }
        }

        protected abstract void HandleSelectionOfManyChannels(List<BranelorUserControls.ButtonChangedEventArgs> changedButtons);

        /// <summary>
        /// A click that sets the state to SelectedBlack returns early, so the subclass never sees
        /// it and nothing is stored.
        /// </summary>
        private void OnPanelButtonClicked(BranelorUserControls.ButtonPanelItem obj)
        {
            // We are not interested whether the value is set to black...
            if (obj.ButtonState == BranelorUserControls.ButtonPanelItem.EnMeaButtonState.SelectedBlack)
            {
                return;
            }

            int hardwareID = meaLayout.GetHardwareID(obj.MultiwellArrayIndex, obj.ElectrodeID);
            int hardwareIDNoOffset = meaLayout.GetHardwareIDWithoutOffset(hardwareID);
            BranelorUserControls.ButtonChangedEventArgs eventArgs = new BranelorUserControls.ButtonChangedEventArgs(hardwareID, hardwareIDNoOffset, obj.SerialNumber, obj.ButtonState);

            // The subclass reports its outcome through StateChangeSucceeded on eventArgs, which is
            // checked right after this call.
            HandleChannelSelection(eventArgs, obj.MultiwellArrayIndex);

            // Inform the Summary panel VM, if it was a success. If not successfull, set this... otherwise, the 
            // button "dancing" is not canceled.
            if (eventArgs.StateChangeSucceeded)
            {
                dataAcquisitionSettings.MultiwellLayoutSettings.SetMeaButtonState(obj.MultiwellArrayIndex, obj.ElectrodeID, obj.ButtonState);
            }
            else
            {
                obj.ButtonClickSucceeded = false;
            }
        }

        /// <summary>
        /// The default does nothing; subclasses override it to act on a single button change.
        /// </summary>
        protected virtual void HandleChannelSelection(BranelorUserControls.ButtonChangedEventArgs changedEventArgs, int multiwellArrayIndex)
        {
        }
    }

    /// <summary>
    /// Carries the instrument whose configuration changed; the value is set only in the
    /// constructor.
    /// </summary>
    public class DataAcquisitionConfigChangedEventArgs : EventArgs
    {
        public IMultichannelSuiteInstrument Instrument { get; private set; }

        public DataAcquisitionConfigChangedEventArgs(IMultichannelSuiteInstrument instrument) : base()
        {
            this.Instrument = instrument;
        }
    }

    /// <summary>
    /// Binding wrapper for one channel: most properties read and write channelSettings directly,
    /// and none raise change notification.
    /// </summary>
    class AnalogChannelConfigInfo : ViewModelBase
    {
        bool isGainVisible;

        public bool IsGainVisible
        {
            get { return isGainVisible; }
            set { isGainVisible = value; }
        }

        /// <summary>
        /// Public so that GetChannelSettingsFromViewModel can take the wrapped object itself when
        /// it builds the result.
        /// </summary>
        public AuxiliaryChannelSettings channelSettings;

        public bool Enabled
        {
            get { return channelSettings.Enabled; }
            set { channelSettings.Enabled = value; }
        }

        public string Name
        {
            get { return channelSettings.Name; }
            set { channelSettings.Name = value; }
        }

        public string UnitString
        {
            get { return channelSettings.UnitString; }
            set { channelSettings.UnitString = value; }
        }

        public decimal ConversionFactor
        {
            get { return channelSettings.ConversionFactor; }
            set { channelSettings.ConversionFactor = value; }
        }

        public decimal Gain
        {
            get { return channelSettings.Gain; }
            set { channelSettings.Gain = value; }
        }

        /// <summary>
        /// Display position assigned by AnalogChannelsViewModel, starting at 1.
        /// </summary>
        int index;
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        /// <summary>
        /// Read-only; it comes from channelSettings.HardwareID.
        /// </summary>
        public int HardwareID 
        {
            get { return GetHardwareID();  }
        }

        private int GetHardwareID() 
        {
            return channelSettings.HardwareID;
        }

        /// <summary>
        /// Builds a new three-item list on each read, so a stored unit such as the default
        /// "unknown" is not among the choices.
        /// </summary>
        public List<string> AvailableUnits 
        {
            get
            {
                return new List<string>() { AnalogChannelsViewModel.Volt, AnalogChannelsViewModel.Ampere, AnalogChannelsViewModel.Kelvin };
            }
           
        }

        /// <summary>
        /// Starts from fresh default settings with the channel disabled.
        /// </summary>
        public AnalogChannelConfigInfo()
        {
            channelSettings = new AuxiliaryChannelSettings();
            Enabled = false;
        }

        /// <summary>
        /// Keeps the given instance without copying it; whether the source settings are protected
        /// depends on the caller passing a copy.
        /// </summary>
        public AnalogChannelConfigInfo (AuxiliaryChannelSettings auxiliaryChannelSettings, bool isGainVisible)
        {
            IsGainVisible = isGainVisible;
            channelSettings = auxiliaryChannelSettings;
        }
    }

    /// <summary>
    /// Returns the debug header only when the item is an AnalogChannelsViewModel with IsGainVisible
    /// set; a null item or any other type gets the normal header.
    /// </summary>
    public class AnalogChannelsHeaderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AnalogHeaderTemplate { get; set; }
        public DataTemplate AnalogHeaderTemplateDebug { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            AnalogChannelsViewModel analogChannelVM = item as AnalogChannelsViewModel;

            if (analogChannelVM != null)
            {
                if(analogChannelVM.IsGainVisible)
                {
                    return AnalogHeaderTemplateDebug;
                }
            }

            return AnalogHeaderTemplate;
        }
    }

    
}
