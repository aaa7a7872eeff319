/*
 * Keeps the chosen MEA type and well index in the shared acquisition settings, switches which
 * multiwell array selector is shown, and forwards channel and array selections to the data
 * acquisition object. Choosing an MEA through SelectedMeaID or SetSelectedMeaID sets the array
 * index back to 0, updates selector visibility, raises EvtSelectedMeaChanged and then applies the
 * new layout to the acquisition. The three well selector view models report clicks back through
 * handlers here, while SelectedArrayIndex pushes an index the other way.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Branelor.MeaConfigurations;
using JaldeVia;
using BranelorUserControls;
using BranelorUserControls.Mea6WellArraySelector;
using BranelorUserControls.Mea9WellArraySelector;
using Branelor.DeviceTools;
using BranelorUserControls.Mea24WellArraySelector;
using GalteLio.Layout;

namespace AlnoTra.SysaLio.DaqConfiguration
{
    /// <summary>
    /// Event payload that carries the identifier of the newly chosen MEA to EvtSelectedMeaChanged
    /// subscribers.
    /// </summary>
    public class SelectedMeaEventArgs : EventArgs
    {

        private MeaIdentifier m_meaID;
        public MeaIdentifier MeaID
        {
            get { return m_meaID; }
            set { m_meaID = value; }
        }

        public SelectedMeaEventArgs(MeaIdentifier meaID)
        {
            this.MeaID = meaID;
        }

    }


    public class MeaConfigCtrlViewModel : DaqViewModel
    {
        private bool m_mea6WellSelectorVisible = false;
        public bool Mea6WellSelectorVisible
        {
            get { return m_mea6WellSelectorVisible; }
            set
            {
                m_mea6WellSelectorVisible = value;
                OnChanged("Mea6WellSelectorVisible");
            }
        }

        private bool m_mea9WellSelectorVisible = false;
        public bool Mea9WellSelectorVisible
        {
            get { return m_mea9WellSelectorVisible; }
            set
            {
                m_mea9WellSelectorVisible = value;
                OnChanged("Mea9WellSelectorVisible");
            }
        }

        public event Action<SelectedMeaEventArgs> EvtSelectedMeaChanged;
        protected virtual void OnEvtSelectedMeaChanged(SelectedMeaEventArgs obj)
        {
            EvtSelectedMeaChanged?.Invoke(obj);
        }

        private bool m_isDataAcquisitionRunning = false;
        public override bool IsDataAcquisitionRunning
        {
            get { return m_isDataAcquisitionRunning; }
            set
            {
                m_isDataAcquisitionRunning = value;
                // IsDataAcquisitionConnected writes the same IsEnabled flag, so whichever setter
                // runs last decides it. A running acquisition locks the channel buttons.
                this.MultiwellButtonPanelViewModel.IsEnabled = !value;
                OnChanged("IsDataAcquisitionRunning");
            }
        }

        private bool m_isDataAcquisitionConnected;
        public override bool IsDataAcquisitionConnected
        {
            get { return m_isDataAcquisitionConnected; }
            set
            {
                m_isDataAcquisitionConnected = value;
                // Connecting enables the button panel and disconnecting disables it, whatever the
                // running state was.
                this.MultiwellButtonPanelViewModel.IsEnabled = value;
                OnChanged("IsDataAcquisitionConnected");
            }
        }

        private bool m_isStimulatorRunning = false;
        public override bool IsStimulatorRunning
        {
            get { return m_isStimulatorRunning; }
            set
            {
                m_isStimulatorRunning = value;
                OnChanged("IsStimulatorRunning");
            }
        }

        private bool m_isMultiwellLayout = false;
        public override bool IsMultiwellLayout
        {
            get { return m_isMultiwellLayout; }
            set
            {
                m_isMultiwellLayout = value;
                OnChanged("IsMultiwellLayout");
            }
        }

        public Mea6WellArraySelectorViewModel Mea6WellArraySelectorViewModel { get; set; }

        public Mea9WellArraySelectorViewModel Mea9WellArraySelectorViewModel { get; set; }

        public Mea24WellArraySelectorViewModel Mea24WellArraySelectorViewModel { get; set; }

        /// <summary>
        /// A device ID that is null, or a data source that is null, gives the generic MEA label.
        /// The text is computed on each read and raises no change notification.
        /// </summary>
        public string ConfigurationLabelText
        {
            get
            {
                if (this.branelorDataSource?.DeviceID != null)
                {
                    if (this.branelorDataSource.DeviceID.IsPeltavikDevice())
                    {
                        return "Configuration";
                    }
                }

                return "MEA Configuration";
            }
        }

        private MeaGuiItems m_availableMeaItems;

        public MeaGuiItems AvailableMeaItems
        {
            get { return m_availableMeaItems; }
            set { m_availableMeaItems = value; }
        }


        public override MeaLayout MeaLayout
        {
            get
            {
                return meaLayout;
            }
            set
            {
                this.meaLayout = value;

                // A null layout clears the multiwell flag and returns early, so the selector
                // visibilities keep their previous values.
                if (this.meaLayout == null)
                {
                    this.IsMultiwellLayout = false;
                    return;
                }
                else
                {
                    // Example: a layout reporting 6 arrays gives true, and a single-array layout
                    // gives false.
                    this.IsMultiwellLayout = (this.meaLayout.GetNumberOfArrays() > 1);
                }

                this.SetLayoutDependentVisibilities(this.meaLayout.MeaID);
            }
        }

        public MeaGuiItem SelectedMeaID
        {
            get
            {
                if (this.dataAcquisitionSettings == null)
                {
                    // Without settings there is nothing to look up, so a new item is built with
                    // fixed ID and name and a well count of 1.
                    return new MeaGuiItem(("testID", "testname", (string)null, 1));
                }
                
                // Looks the stored ID up in AvailableMeaItems, so InitMeaIDs must have added that
                // ID for a match to be found.
                return this.AvailableMeaItems.FindMea(this.dataAcquisitionSettings.SelectedMeaID.MeaID);
            }
            // Order matters here. The settings are updated and the array index reset before
            // listeners are told, and the acquisition switches its layout after the event has been
            // raised.
            set
            {
                // Update the DataAcquisitionSettings
                this.dataAcquisitionSettings.SelectedMeaID = new MeaIdentifier(value.MeaID.MeaID, value.MeaID.MeaName);

                // The array index is reset to 0 in the multiwell settings and in the first RT
                // feedback settings. An index from the old MEA could exceed the new well count.
                this.dataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex = 0;

                this.dataAcquisitionSettings.GetRtFeedbackLayoutSettings()[0].SelectedArrayIndex = 0;

                // Writes the field, not the property, so the three selector view models are not
                // told about the reset here.
                this.m_selectedArrayIndex = 0;

                this.SetLayoutDependentVisibilities(value.MeaID.MeaID);

                this.OnEvtSelectedMeaChanged(new SelectedMeaEventArgs(value.MeaID));
                dataAcquisition.SetSelectedMeaDeviceMeaLayout(value.MeaID);
                OnChanged("SelectedMeaID");
            }
        }

        private void SetLayoutDependentVisibilities(string meaID)
        {
            this.Mea6WellSelectorVisible = true;

            // Each 9-well ID shows only the 9-well selector, and each 6-well ID shows only the
            // 6-well selector. The 24-well ID and unknown IDs hide both. The 24-well selector's
            // visibility is not handled here.
            switch (meaID)
            {
                case "256_9wellMEA2100":
                case "9Well_MEA2100_256":
                case "MEA_9Well_MEA2100_252_9":
                    this.Mea6WellSelectorVisible = false;
                    this.Mea9WellSelectorVisible = true;
                    break;
                case "256_6wellMEA2100":
                case "6Well_MEA2100_256":
                case "MEA_6Well_MEA2100_252_6":
                case "6Well_60MEA_200_30":
                    this.Mea6WellSelectorVisible = true;
                    this.Mea9WellSelectorVisible = false;
                    break;
                case "120_6wellMEA200_30iR":
                    this.Mea6WellSelectorVisible = true;
                    this.Mea9WellSelectorVisible = false;
                    break;
                case "24Well_288MEA_200_30":
                    this.Mea6WellSelectorVisible = false;
                    this.Mea9WellSelectorVisible = false;
                    break;
                default:
                    this.Mea6WellSelectorVisible = false;
                    this.Mea9WellSelectorVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Goes through the SelectedMeaID setter, so all of its side effects run. The item is built
        /// with a null description and a well count of 1.
        /// </summary>
        public void SetSelectedMeaID(MeaIdentifier meaID)
        {
            this.SelectedMeaID = new MeaGuiItem((meaID.MeaID, meaID.MeaName, (string)null, 1));
        }

        private int m_selectedArrayIndex = 0;
        /// <summary>
        /// Pushes the index into all three selector view models so whichever one is visible shows
        /// it. It does not call the acquisition and raises no change notification.
        /// </summary>
        public int SelectedArrayIndex
        {
            get { return m_selectedArrayIndex; }
            set
            {
                m_selectedArrayIndex = value;

                this.Mea6WellArraySelectorViewModel.SelectedArrayIndex = value;
                this.Mea9WellArraySelectorViewModel.SelectedArrayIndex = value;
                this.Mea24WellArraySelectorViewModel.SelectedArrayIndex = value;
            }
        }

        public MeaConfigCtrlViewModel()
        {
            this.Initialize();
        }

        public MeaConfigCtrlViewModel(DataSource ds, DataAcquisition dataAcquisition, DataAcquisitionSettings dataAcquisitionSettings, MeaLayout meaLayout) : base(ds, dataAcquisition, dataAcquisitionSettings, meaLayout)
        {
            this.Initialize();
        }

        /// <summary>
        /// Shared by both constructors. It creates each selector view model and subscribes to its
        /// selection event, so the handlers below can forward clicks. AvailableMeaItems starts
        /// empty until InitMeaIDs fills it.
        /// </summary>
        private void Initialize()
        {
            this.Mea6WellArraySelectorViewModel = new Mea6WellArraySelectorViewModel();
            this.Mea6WellArraySelectorViewModel.EvtSelectedElectrodeArrayChanged += this.OnMea6WellArraySelectionChanged;

            this.Mea9WellArraySelectorViewModel = new Mea9WellArraySelectorViewModel();
            this.Mea9WellArraySelectorViewModel.EvtSelectedElectrodeArrayChanged += this.OnMea9WellArraySelectionChanged;

            this.Mea24WellArraySelectorViewModel = new Mea24WellArraySelectorViewModel();
            this.Mea24WellArraySelectorViewModel.EvtSelectedElectrodeArrayChanged += this.OnMea24WellArraySelectionChanged;

            this.InitMultiwellButtonPanelVM();
            this.AvailableMeaItems = new MeaGuiItems();
        }

        /// <summary>
        /// Hands the view to its view model and makes that view model the view's DataContext. The
        /// setters for 9 and 24 wells do the same.
        /// </summary>
        public void SetMea6WellArraySelector(Mea6WellArraySelector mea6WellArraySelector)
        {
            this.Mea6WellArraySelectorViewModel.SetMea6WellArraySelector(mea6WellArraySelector);
            mea6WellArraySelector.DataContext = this.Mea6WellArraySelectorViewModel;
        }

        public void SetMea9WellArraySelector(Mea9WellArraySelector selector)
        {
            this.Mea9WellArraySelectorViewModel.SetMea9WellArraySelector(selector);
            selector.DataContext = this.Mea9WellArraySelectorViewModel;
        }

        public void SetMea24WellArraySelector(Mea24WellArraySelector mea24WellArraySelector)
        {
            this.Mea24WellArraySelectorViewModel.SetMea24WellArraySelector(mea24WellArraySelector);
            mea24WellArraySelector.DataContext = this.Mea24WellArraySelectorViewModel;
        }

        /// <summary>
        /// A click in a selector stores the index without writing back through SelectedArrayIndex,
        /// then tells the acquisition which array is selected.
        /// </summary>
        private void OnMea6WellArraySelectionChanged(int arrayIndex)
        {
            this.m_selectedArrayIndex = arrayIndex;
            
            this.dataAcquisition.SetSelectedElectrodeArray(arrayIndex, -1, true, false);
        }

        private void OnMea9WellArraySelectionChanged(int arrayIndex)
        {
            this.m_selectedArrayIndex = arrayIndex;
            
            this.dataAcquisition.SetSelectedElectrodeArray(arrayIndex, -1, true, false);
        }

        private void OnMea24WellArraySelectionChanged(int arrayIndex)
        {
            this.m_selectedArrayIndex = arrayIndex;

            this.dataAcquisition.SetSelectedElectrodeArray(arrayIndex, -1, true, false);
        }

        protected override void HandleChannelSelection(ButtonChangedEventArgs args, int multiwellArrayIndex = -1)
        {
            // A button in the Selected state asks to select its channel; any other state asks to
            // deselect it. The acquisition's result goes back to the button panel through
            // StateChangeSucceeded.
            args.StateChangeSucceeded = this.dataAcquisition.UpdateChannelSelected(args.HardwareID, (args.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected));
        }
        

        protected override void HandleSelectionOfManyChannels(List<ButtonChangedEventArgs> changedButtons)
        {
            dataAcquisition.UpdateManyChannelsSelected(changedButtons);
        }

        /// <summary>
        /// Adds each tuple to the collection that already exists without clearing it, so items from
        /// earlier calls stay.
        /// </summary>
        public void InitMeaIDs(List<(string meaID, string meaName, string description, int numWells)> availableMeaIDs)
        {
            foreach ((string meaID,string meaName,string description,int numWells) meaItem in availableMeaIDs)
            {
                this.AvailableMeaItems.Add(meaItem, 0);
            }
        }
    }
}
