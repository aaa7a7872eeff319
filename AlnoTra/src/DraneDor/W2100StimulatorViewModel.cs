/*
 * Presents the W2100 stimulator's settings to a WPF view by routing each bound property to one of
 * two child view models, picked by the stimulation type of the selected headstage: LedOnly goes to
 * the opto child and NeuroOnly to the neuro child. Selecting a headstage loads that headstage's
 * property objects from the controller by serial number, gives the type to both children, raises
 * change notifications for the derived properties and, when connected, selects the headstage's
 * timeslot on the device. Commands download, start, stop, load and save through the controller,
 * and the download, start and stop actions first select the headstage by timeslot. The sampling
 * flag gates the commands and locks editing in both children, while controller status events
 * refresh the two channel-running indicators.
 */
namespace AlnoTra.DraneDor
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using static JaldeVia.StimulatorW2100;
    using Branelor.DeviceTools;
    using WpfTools.MVVM;

    /// <summary>
    /// Notifications go through OnChanged from ViewModelBase, using property names as string
    /// literals. Renaming a property therefore means updating every matching string in this class,
    /// including the long lists in the SelectedStgInfo setter and in Load.
    /// </summary>
    internal class W2100StimulatorViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Device controller that every command, the LED getters and the selection setter call
        /// into. It is null when the parameterless constructor is used, so those members only work
        /// on instances built with the other constructor.
        /// </summary>
        private readonly W2100Stimulator m_W2100Ctrl;

        /// <summary>
        /// Null means no custom name has been set, and the getter then returns the built-in default
        /// text.
        /// </summary>
        private string m_UserDefinedInstrumentName = null;

        /// <summary>
        /// The two child view models are created once in each constructor and never replaced. Views
        /// bound through OptoStimulatorCtrlViewModel and NeuroStimulatorCtrlViewModel therefore
        /// keep the same instances, and only the property objects inside them change when the
        /// selection changes.
        /// </summary>
        private readonly OptoStimulatorCtrlViewModel m_OptoStimulatorCtrlViewModel;
        private readonly NeuroStimulatorCtrlViewModel m_NeuroStimulatorCtrlViewModel;

        /// <summary>
        /// List of headstages offered for selection. IsHeadstageSelectionVisible reads its Count,
        /// so the list must be assigned before that binding is evaluated.
        /// </summary>
        private List<W2100StgInfo> m_StgInfos;
        /// <summary>
        /// Currently selected headstage. Nearly every getter and setter below switches on its
        /// StimulationType and dereferences it directly, so a non-null selection is a precondition
        /// for reading or writing them.
        /// </summary>
        private W2100StgInfo m_SelectedStgInfo;

        /// <summary>
        /// Backing field for IsDacqSampling. Its value decides which commands can execute and
        /// whether the children allow editing.
        /// </summary>
        private bool m_IsDacqSampling;

        #endregion

        #region Constructor

        /// <summary>
        /// constructor only for xaml in vs designer
        /// </summary>
        public W2100StimulatorViewModel()
        {
            // Parameterless constructor: no controller and no commands are created here. Both
            // start-delay displays are switched on in each child so that those fields appear.
            this.m_W2100Ctrl = null;
            this.m_OptoStimulatorCtrlViewModel = new OptoStimulatorCtrlViewModel();
            this.m_NeuroStimulatorCtrlViewModel = new NeuroStimulatorCtrlViewModel();
            this.m_OptoStimulatorCtrlViewModel.DisplayStartDelay1 = true;
            this.m_NeuroStimulatorCtrlViewModel.DisplayStartDelay1 = true;
            this.m_OptoStimulatorCtrlViewModel.DisplayStartDelay2 = true;
            this.m_NeuroStimulatorCtrlViewModel.DisplayStartDelay2 = true;
        }

        /// <summary>
        /// Runtime constructor. Start and Stop are paired with checks that need sampling to be
        /// active, while Download, Load and Save are paired with checks that need sampling to be
        /// off. All four edge-toggle commands share a check that always allows execution.
        /// </summary>
        public W2100StimulatorViewModel(W2100Stimulator w2100Stimulator)
        {
            this.m_W2100Ctrl = w2100Stimulator;
            // Each status change from the controller re-announces both LED properties, and their
            // getters then query the controller again for the current headstage state.
            w2100Stimulator.EvtStatusChanged += this.W2100Stimulator_OnEvtStatusChanged;

            this.m_OptoStimulatorCtrlViewModel = new OptoStimulatorCtrlViewModel();
            this.m_NeuroStimulatorCtrlViewModel = new NeuroStimulatorCtrlViewModel();

            // Commands are created only here, so with the parameterless constructor every Cmd
            // property stays null.
            this.CmdDownload = new ActionCommand(this.Download, this.CanDownload);
            this.CmdStart = new ActionCommand(this.Start, this.CanStart);
            this.CmdStop = new ActionCommand(this.Stop, this.CanStop);
            this.CmdLoad = new ActionCommand(this.Load, this.CanLoad);
            this.CmdSave = new ActionCommand(this.Save, this.CanSave);
            this.CmdTriggerEdgeStart1Click = new ActionCommand(this.TriggerEdgeStartClick1, this.CanToggleTriggerEdge);
            this.CmdTriggerEdgeStart2Click = new ActionCommand(this.TriggerEdgeStartClick2, this.CanToggleTriggerEdge);
            this.CmdTriggerEdgeStop1Click = new ActionCommand(this.TriggerEdgeStopClick1, this.CanToggleTriggerEdge);
            this.CmdTriggerEdgeStop2Click = new ActionCommand(this.TriggerEdgeStopClick2, this.CanToggleTriggerEdge);
        }

        #endregion

        #region Properties

        public string UserDefinedInstrumentName
        {
            // Example: after UserDefinedInstrumentName is set to null, the getter returns the
            // default text again.
            get { return this.m_UserDefinedInstrumentName ?? "W2100 Stimulator"; }
            set
            {
                this.m_UserDefinedInstrumentName = value;
                OnChanged("UserDefinedInstrumentName");
            }
        }
      
        /// <summary>
        /// Pass-through to the opto child's property object. This setter raises no change
        /// notification itself.
        /// </summary>
        public OptoStimulatorProperty OptoStimulatorProperty
        {
            get
            {
                return this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty;
            }

            set
            {
                this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty = value;
            }
        }

        /// <summary>
        /// Pass-through to the neuro child's property object. As with the opto counterpart, this
        /// setter raises no notification itself.
        /// </summary>
        public NeuroStimulatorProperty NeuroStimulatorProperty
        {
            get
            {
                return this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty;
            }

            set
            {
                this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty = value;
            }
        }

        /// <summary>
        /// Read-only mirror of the neuro child's tab index. This class never announces a change to
        /// it.
        /// </summary>
        public int CurrentNeuroStimulatorTabIndex
        {
            get { return this.m_NeuroStimulatorCtrlViewModel.CurrentTabIndex; }
        }

        public string StimulationTypeName
        {
            get
            {
                // Chained conditions map the type to a caption. LedOnly yields LED text, NeuroOnly
                // yields electrical text, and AnimalCage or NoneConnected yield "No Stimulation".
                // Any other enum value falls through to an empty string.
                return SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                         ? "LED Stimulation"
                         : SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly
                         ? "Electrical Stimulation"
                         : SelectedStgInfo.StimulationType == EnW2100StimulationType.AnimalCage ||
                           SelectedStgInfo.StimulationType == EnW2100StimulationType.NoneConnected
                             ? "No Stimulation" : string.Empty;
            }
        }

        public Visibility IsHeadstageSelectionVisible
        {
            // Example: a list of one headstage gives Collapsed, and a list of two gives Visible.
            // This value is re-announced only by the StgInfos setter.
            get { return this.StgInfos.Count > 1 ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility IsStimulationVisible
        {
            get
            {
                // Only the two stimulating types show the stimulation area. AnimalCage,
                // NoneConnected and any other value collapse it.
                return this.SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly ||
                                this.SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool StgLedGreenOn
        {
            get
            {
                // The controller is queried by serial number on every read, and the state is not
                // cached. A null state, for example when no state exists for that serial, reads as
                // not running.
                HeadstageState state = this.m_W2100Ctrl.GetHeadstageState(this.m_SelectedStgInfo.SerialNumber);
                return state != null ? state.Channel1Running : false;
            }
        }

        public bool StgLedBlueOn
        {
            get
            {
                // Same query as StgLedGreenOn, but this property reports channel 2's running flag
                // instead of channel 1's.
                HeadstageState state = this.m_W2100Ctrl.GetHeadstageState(this.m_SelectedStgInfo.SerialNumber);
                return state != null ? state.Channel2Running : false;
            }
        }

        public List<W2100StgInfo> StgInfos
        {
            get
            {
                return this.m_StgInfos;
            }

            set
            {
                // Headstage selection visibility depends on the list's Count, so it is
                // re-announced together with the list.
                this.m_StgInfos = value;
                OnChanged("StgInfos");
                OnChanged("IsHeadstageSelectionVisible");
            }
        }

        public W2100StgInfo SelectedStgInfo
        {
            get
            {
                return this.m_SelectedStgInfo;
            }

            set
            {
                // Assigning the same selection again does nothing, so the device call and the
                // notification burst are not repeated.
                if (this.m_SelectedStgInfo != value)
                {
                    // The new value is stored before the null check. A null selection is therefore
                    // kept, but no notifications are raised and the children keep the property
                    // objects of the previously selected headstage.
                    this.m_SelectedStgInfo = value;
                    if (this.m_SelectedStgInfo == null)
                    {
                        return;
                    }

                    // Only the child that matches the type receives new property objects from the
                    // controller. The other child keeps whatever objects it held before.
                    if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                    {
                        this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty = 
                        this.m_W2100Ctrl.OptoStimulatorProperties[this.m_SelectedStgInfo.SerialNumber];
                    }
                    else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                    {
                        this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty = 
                        this.m_W2100Ctrl.NeuroStimulatorProperties[this.m_SelectedStgInfo.SerialNumber];
                        
                        // The I/O curve is assigned before the update call below, and the update
                        // reads the current range from the neuro property assigned just above. The
                        // pulse amplitude list is therefore rebuilt from the new headstage, not
                        // the previous one.
                        this.m_NeuroStimulatorCtrlViewModel.IoCurveProperty = 
                        this.m_W2100Ctrl.IoCurveProperties[this.m_SelectedStgInfo.SerialNumber];
                        
                        this.m_NeuroStimulatorCtrlViewModel.UpdateIoCurveAvailablePulseAmplitudes(
                        this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.CurrentRangeInNanoAmp);
                    }

                    // Both children receive the type whichever one got new property objects, so
                    // each can react to the current selection.
                    this.m_OptoStimulatorCtrlViewModel.StimulationType = this.m_SelectedStgInfo.StimulationType;
                    this.m_NeuroStimulatorCtrlViewModel.StimulationType = this.m_SelectedStgInfo.StimulationType;

                    // These are the properties whose getters branch on the selection or read the
                    // swapped property objects. Any new property of that kind must be added here
                    // and, except for the selection-only ones, to the list in Load.
                    OnChanged("IsStimulationVisible");
                    OnChanged("StimulationTypeName");
                    OnChanged("SelectedStgInfo");
                    OnChanged("StartDelay1");
                    OnChanged("StartDelay2");
                    OnChanged("AvailableStartDelayUnits1");
                    OnChanged("AvailableStartDelayUnits2");
                    OnChanged("SelectedStartDelayUnit1");
                    OnChanged("SelectedStartDelayUnit2");
                    OnChanged("AvailableStartModes");
                    OnChanged("StartMode1");
                    OnChanged("StartMode2");
                    OnChanged("IconIndexStartTrigger1");
                    OnChanged("IconIndexStartTrigger2");
                    OnChanged("IconStartTrigger1Visible");
                    OnChanged("IconStartTrigger2Visible");
                    OnChanged("AvailableStopModes");
                    OnChanged("StopMode1");
                    OnChanged("StopMode2");
                    OnChanged("IconIndexStopTrigger1");
                    OnChanged("IconIndexStopTrigger2");
                    OnChanged("IconStopTrigger1Visible");
                    OnChanged("IconStopTrigger2Visible");
                    OnChanged("DigInExplanationVisible");
                    OnChanged("ShowDownloadChannel1");
                    OnChanged("ShowDownloadChannel2");
                    OnChanged("ContMode");
                    OnChanged("StgLedGreenOn");
                    OnChanged("StgLedBlueOn");

                    // set selected stimulation box if stimulator is connected
                    if (this.m_W2100Ctrl.IsConnected())
                    {
                        // This runs after the notifications, so the view already shows the new
                        // headstage even if the device call fails. A failed result is only shown
                        // in a message box, and the selection is kept.
                        var selectBoxNrResult = this.m_W2100Ctrl.SetSelectedTimeslotNr(this.SelectedStgInfo.TimeslotNumber);
                        if (!selectBoxNrResult.IsOK())
                        {
                            MessageBox.Show(selectBoxNrResult.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the delay from the child that matches the type, and returns 0 for any type other
        /// than LedOnly or NeuroOnly.
        /// </summary>
        public long StartDelay1
        {
            get
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    return this.m_OptoStimulatorCtrlViewModel.StartDelay1;
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    return this.m_NeuroStimulatorCtrlViewModel.StartDelay1;
                }
                else
                {
                    return 0;
                }
            }

            set
            {
                // For other types the value is dropped. A real change re-announces only the paired
                // unit, not StartDelay1 itself, while the unit setter does the reverse, so an edit
                // on either side refreshes the other.
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    if (this.m_OptoStimulatorCtrlViewModel.StartDelay1 != value)
                    {
                        this.m_OptoStimulatorCtrlViewModel.StartDelay1 = value;
                        OnChanged("SelectedStartDelayUnit1");
                    }
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    if (this.m_NeuroStimulatorCtrlViewModel.StartDelay1 != value)
                    {
                        this.m_NeuroStimulatorCtrlViewModel.StartDelay1 = value;
                        OnChanged("SelectedStartDelayUnit1");
                    }
                }
            }
        }

        public List<string> AvailableStartDelayUnits1
        {
            get
            {
                // Falls back to a new empty list for types other than LedOnly and NeuroOnly. For
                // those two types, the child's own list instance is returned.
                List<string> list = new List<string>();
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    list = this.m_OptoStimulatorCtrlViewModel.AvailableStartDelayUnits1;
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    list = this.m_NeuroStimulatorCtrlViewModel.AvailableStartDelayUnits1;
                }

                return list;
            }
        }

        public string SelectedStartDelayUnit1
        {
            get
            {
                // Unlike StartDelay1, any non-LED type reads the neuro child here. For AnimalCage
                // the unit therefore comes from the neuro child while the delay reads 0.
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? this.m_OptoStimulatorCtrlViewModel.SelectedStartDelayUnit1
                       : this.m_NeuroStimulatorCtrlViewModel.SelectedStartDelayUnit1;
            }

            set
            {
                // A real change re-announces StartDelay1, mirroring the delay setter. Types other
                // than LedOnly and NeuroOnly are ignored.
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    if (this.m_OptoStimulatorCtrlViewModel.SelectedStartDelayUnit1 != value)
                    {
                        this.m_OptoStimulatorCtrlViewModel.SelectedStartDelayUnit1 = value;
                        OnChanged("StartDelay1");
                    }
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    if (this.m_NeuroStimulatorCtrlViewModel.SelectedStartDelayUnit1 != value)
                    {
                        this.m_NeuroStimulatorCtrlViewModel.SelectedStartDelayUnit1 = value;
                        OnChanged("StartDelay1");
                    }
                }
            }
        }

        /// <summary>
        /// The getter falls back to the neuro child for every non-LED type, while the setter
        /// ignores types other than LedOnly and NeuroOnly.
        /// </summary>
        public bool DisplayStartDelay1
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly ?
                       this.m_OptoStimulatorCtrlViewModel.DisplayStartDelay1 :
                       this.m_NeuroStimulatorCtrlViewModel.DisplayStartDelay1;
            }
            set
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                   this.m_OptoStimulatorCtrlViewModel.DisplayStartDelay1 = value;
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    this.m_NeuroStimulatorCtrlViewModel.DisplayStartDelay1 = value;
                }
            }
        }
        /// <summary>
        /// Same routing as StartDelay1, applied to channel 2.
        /// </summary>
        public long StartDelay2
        {
            get
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    return this.m_OptoStimulatorCtrlViewModel.StartDelay2;
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    return this.m_NeuroStimulatorCtrlViewModel.StartDelay2;
                }
                else
                {
                    return 0;
                }
            }

            // A real change re-announces SelectedStartDelayUnit2. For types other than LedOnly and
            // NeuroOnly the value is dropped.
            set
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    if (this.m_OptoStimulatorCtrlViewModel.StartDelay2 != value)
                    {
                        this.m_OptoStimulatorCtrlViewModel.StartDelay2 = value;
                        OnChanged("SelectedStartDelayUnit2");
                    }
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    if (this.m_NeuroStimulatorCtrlViewModel.StartDelay2 != value)
                    {
                        this.m_NeuroStimulatorCtrlViewModel.StartDelay2 = value;
                        OnChanged("SelectedStartDelayUnit2");
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as AvailableStartDelayUnits1, applied to channel 2, with an empty list for
        /// other types.
        /// </summary>
        public List<string> AvailableStartDelayUnits2
        {
            get
            {
                List<string> list = new List<string>();
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    list = this.m_OptoStimulatorCtrlViewModel.AvailableStartDelayUnits2;
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    list = this.m_NeuroStimulatorCtrlViewModel.AvailableStartDelayUnits2;
                }

                return list;
            }
        }

        /// <summary>
        /// The getter uses the neuro child for every non-LED type. The setter re-announces
        /// StartDelay2 on a real change.
        /// </summary>
        public string SelectedStartDelayUnit2
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? this.m_OptoStimulatorCtrlViewModel.SelectedStartDelayUnit2
                       : this.m_NeuroStimulatorCtrlViewModel.SelectedStartDelayUnit2;
            }

            set
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    if (this.m_OptoStimulatorCtrlViewModel.SelectedStartDelayUnit2 != value)
                    {
                        this.m_OptoStimulatorCtrlViewModel.SelectedStartDelayUnit2 = value;
                        OnChanged("StartDelay2");
                    }
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    if (this.m_NeuroStimulatorCtrlViewModel.SelectedStartDelayUnit2 != value)
                    {
                        this.m_NeuroStimulatorCtrlViewModel.SelectedStartDelayUnit2 = value;
                        OnChanged("StartDelay2");
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as DisplayStartDelay1, applied to channel 2.
        /// </summary>
        public bool DisplayStartDelay2
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly ?
                   this.m_OptoStimulatorCtrlViewModel.DisplayStartDelay2 :
                   this.m_NeuroStimulatorCtrlViewModel.DisplayStartDelay2;
            }
            set
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    this.m_OptoStimulatorCtrlViewModel.DisplayStartDelay2 = value;
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    this.m_NeuroStimulatorCtrlViewModel.DisplayStartDelay2 = value;
                }
            }
        }

        /// <summary>
        /// Returns true for types other than LedOnly and NeuroOnly. ProcessDigInIsOkForStart and
        /// ProcessDigInIsOkForStop read this flag to decide which channels count.
        /// </summary>
        public bool ShowDownloadChannel1
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly ?
                       this.m_OptoStimulatorCtrlViewModel.ShowDownloadChannel1 :
                       this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly ?
                       this.m_NeuroStimulatorCtrlViewModel.ShowDownloadChannel1 : true;
            }

            set
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    this.m_OptoStimulatorCtrlViewModel.ShowDownloadChannel1 = value;
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    this.m_NeuroStimulatorCtrlViewModel.ShowDownloadChannel1 = value;
                }
            }
        }

        /// <summary>
        /// Channel 2 counterpart of ShowDownloadChannel1, with the same true fallback for other
        /// types.
        /// </summary>
        public bool ShowDownloadChannel2
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly ?
                       this.m_OptoStimulatorCtrlViewModel.ShowDownloadChannel2 :
                       this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly ?
                       this.m_NeuroStimulatorCtrlViewModel.ShowDownloadChannel2 : true;
            }

            set
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    this.m_OptoStimulatorCtrlViewModel.ShowDownloadChannel2 = value;
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    this.m_NeuroStimulatorCtrlViewModel.ShowDownloadChannel2 = value;
                }
            }
        }

        /// <summary>
        /// One list serves both StartMode1 and StartMode2. Types other than LedOnly and NeuroOnly
        /// get an empty list.
        /// </summary>
        public List<string> AvailableStartModes
        {
            get
            {
                List<string> list = new List<string>();
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    list = this.m_OptoStimulatorCtrlViewModel.AvailableStartModes;
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    list = this.m_NeuroStimulatorCtrlViewModel.AvailableStartModes;
                }

                return list;
            }
        }

        /// <summary>
        /// The getter uses the neuro child for any non-LED type. A real change re-announces channel
        /// 1's start-edge icon visibility and the DigIn explanation, which reads StartMode1
        /// directly.
        /// </summary>
        public string StartMode1
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? this.m_OptoStimulatorCtrlViewModel.StartMode1
                       : this.m_NeuroStimulatorCtrlViewModel.StartMode1;
            }

            set
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    if (this.m_OptoStimulatorCtrlViewModel.StartMode1 != value)
                    {
                        this.m_OptoStimulatorCtrlViewModel.StartMode1 = value;
                        OnChanged("IconStartTrigger1Visible");
                        OnChanged("DigInExplanationVisible");
                    }
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    if (this.m_NeuroStimulatorCtrlViewModel.StartMode1 != value)
                    {
                        this.m_NeuroStimulatorCtrlViewModel.StartMode1 = value;
                        OnChanged("IconStartTrigger1Visible");
                        OnChanged("DigInExplanationVisible");
                    }
                }
            }
        }

        /// <summary>
        /// Channel 2 version of StartMode1, re-announcing IconStartTrigger2Visible and
        /// DigInExplanationVisible on a real change.
        /// </summary>
        public string StartMode2
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? this.m_OptoStimulatorCtrlViewModel.StartMode2
                       : this.m_NeuroStimulatorCtrlViewModel.StartMode2;
            }

            set
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    if (this.m_OptoStimulatorCtrlViewModel.StartMode2 != value)
                    {
                        this.m_OptoStimulatorCtrlViewModel.StartMode2 = value;
                        OnChanged("IconStartTrigger2Visible");
                        OnChanged("DigInExplanationVisible");
                    }
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    if (this.m_NeuroStimulatorCtrlViewModel.StartMode2 != value)
                    {
                        this.m_NeuroStimulatorCtrlViewModel.StartMode2 = value;
                        OnChanged("IconStartTrigger2Visible");
                        OnChanged("DigInExplanationVisible");
                    }
                }
            }
        }

        /// <summary>
        /// One list serves both StopMode1 and StopMode2. Types other than LedOnly and NeuroOnly get
        /// an empty list.
        /// </summary>
        public List<string> AvailableStopModes
        {
            get
            {
                List<string> list = new List<string>();
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    list = this.m_OptoStimulatorCtrlViewModel.AvailableStopModes;
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    list = this.m_NeuroStimulatorCtrlViewModel.AvailableStopModes;
                }

                return list;
            }
        }

        /// <summary>
        /// The getter uses the neuro child for any non-LED type. A real change re-announces channel
        /// 1's stop-edge icon visibility and the DigIn explanation.
        /// </summary>
        public string StopMode1
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? this.m_OptoStimulatorCtrlViewModel.StopMode1
                       : this.m_NeuroStimulatorCtrlViewModel.StopMode1;
            }

            set
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    if (this.m_OptoStimulatorCtrlViewModel.StopMode1 != value)
                    {
                        this.m_OptoStimulatorCtrlViewModel.StopMode1 = value;
                        OnChanged("IconStopTrigger1Visible");
                        OnChanged("DigInExplanationVisible");
                    }
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    if (this.m_NeuroStimulatorCtrlViewModel.StopMode1 != value)
                    {
                        this.m_NeuroStimulatorCtrlViewModel.StopMode1 = value;
                        OnChanged("IconStopTrigger1Visible");
                        OnChanged("DigInExplanationVisible");
                    }
                }
            }
        }

        /// <summary>
        /// Channel 2 version of StopMode1, with the same two re-announced dependants.
        /// </summary>
        public string StopMode2
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? this.m_OptoStimulatorCtrlViewModel.StopMode2
                       : this.m_NeuroStimulatorCtrlViewModel.StopMode2;
            }

            set
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    if (this.m_OptoStimulatorCtrlViewModel.StopMode2 != value)
                    {
                        this.m_OptoStimulatorCtrlViewModel.StopMode2 = value;
                        OnChanged("IconStopTrigger2Visible");
                        OnChanged("DigInExplanationVisible");
                    }
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    if (this.m_NeuroStimulatorCtrlViewModel.StopMode2 != value)
                    {
                        this.m_NeuroStimulatorCtrlViewModel.StopMode2 = value;
                        OnChanged("IconStopTrigger2Visible");
                        OnChanged("DigInExplanationVisible");
                    }
                }
            }
        }

        /// <summary>
        /// Casts the edge enum of trigger index 0, which is channel 1, to an int for the view.
        /// Types other than LedOnly and NeuroOnly return 2. The edge-click handlers re-announce
        /// this value after toggling.
        /// </summary>
        public int IconIndexStartTrigger1
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly ?
                       (int)this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StartTrigger[0].TriggerEdge :
                       this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly ?
                       (int)this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StartTrigger[0].TriggerEdge : 2;
            }
        }

        /// <summary>
        /// Same cast as IconIndexStartTrigger1, applied to the stop trigger at index 0, with 2 for
        /// other types.
        /// </summary>
        public int IconIndexStopTrigger1
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly ?
                       (int)this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StopTrigger[0].TriggerEdge :
                       this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly ?
                       (int)this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StopTrigger[0].TriggerEdge : 2;
            }
        }

        /// <summary>
        /// Same cast, applied to the start trigger at index 1, which is channel 2.
        /// </summary>
        public int IconIndexStartTrigger2
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly ?
                       (int)this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StartTrigger[1].TriggerEdge :
                       this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly ?
                       (int)this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StartTrigger[1].TriggerEdge : 2;
            }
        }

        /// <summary>
        /// Same cast, applied to the stop trigger at index 1.
        /// </summary>
        public int IconIndexStopTrigger2
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly ?
                       (int)this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StopTrigger[1].TriggerEdge :
                       this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly ?
                       (int)this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StopTrigger[1].TriggerEdge : 2;
            }
        }

        /// <summary>
        /// Reads the trigger type from the property object rather than from StartMode1. For types
        /// other than LedOnly and NeuroOnly the icon is also hidden.
        /// </summary>
        public Visibility IconStartTrigger1Visible
        {
            get
            {
                // The edge icon is hidden, not collapsed, unless the trigger type is DigIn,
                // so the layout keeps its space.
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? (this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StartTrigger[0].TriggerType == enTrigger.DigIn)
                             ? Visibility.Visible : Visibility.Hidden
                       : this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly
                             ? (this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StartTrigger[0].TriggerType == enTrigger.DigIn)
                                   ? Visibility.Visible : Visibility.Hidden
                             : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Channel 2 version of IconStartTrigger1Visible, using index 1 of StartTrigger.
        /// </summary>
        public Visibility IconStartTrigger2Visible
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? (this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StartTrigger[1].TriggerType == enTrigger.DigIn)
                             ? Visibility.Visible : Visibility.Hidden
                       : this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly
                             ? (this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StartTrigger[1].TriggerType == enTrigger.DigIn)
                                   ? Visibility.Visible : Visibility.Hidden
                             : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same rule as the start icons, applied to StopTrigger index 0.
        /// </summary>
        public Visibility IconStopTrigger1Visible
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? (this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StopTrigger[0].TriggerType == enTrigger.DigIn)
                             ? Visibility.Visible : Visibility.Hidden
                       : this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly
                             ? (this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StopTrigger[0].TriggerType == enTrigger.DigIn)
                                 ? Visibility.Visible : Visibility.Hidden
                             : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same rule as the start icons, applied to StopTrigger index 1.
        /// </summary>
        public Visibility IconStopTrigger2Visible
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? (this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StopTrigger[1].TriggerType == enTrigger.DigIn)
                             ? Visibility.Visible : Visibility.Hidden
                       : this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly
                             ? (this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StopTrigger[1].TriggerType == enTrigger.DigIn)
                                 ? Visibility.Visible : Visibility.Hidden
                             : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Visible when any of the four modes is neither the manual label nor the feedback label.
        /// Example: Manual, Feedback, Manual and a third label give Visible, while four Manual or
        /// Feedback values give Hidden. The modes are read through the getters above, so non-LED
        /// types use the neuro child.
        /// </summary>
        public Visibility DigInExplanationVisible
        {
            get
            {
                return (this.StartMode1 != Trigger.LabelManual && this.StartMode1 != Trigger.LabelFeedback) ||
                       (this.StartMode2 != Trigger.LabelManual && this.StartMode2 != Trigger.LabelFeedback) ||
                       (this.StopMode1 != Trigger.LabelManual && this.StopMode1 != Trigger.LabelFeedback) ||
                       (this.StopMode2 != Trigger.LabelManual && this.StopMode2 != Trigger.LabelFeedback)
                       ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// The getter reads the neuro property object for any non-LED type. The setter writes
        /// straight into the matching property object, so the flag stays with that headstage's
        /// object, and it raises no notification here.
        /// </summary>
        public bool ContMode
        {
            get
            {
                return this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.ContinuousMode
                       : this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.ContinuousMode;
            }

            set
            {
                if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
                {
                    if (this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.ContinuousMode != value)
                    {
                        this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.ContinuousMode = value;
                    }
                }
                else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
                {
                    if (this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.ContinuousMode != value)
                    {
                        this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.ContinuousMode = value;
                    }
                }
            }
        }

        /// <summary>
        /// The setter always notifies, even when the value is unchanged. It also flips
        /// AllowUserEditSettings, so editing is locked while sampling and unlocked otherwise.
        /// </summary>
        public bool IsDacqSampling
        {
            get
            {
                return this.m_IsDacqSampling;
            }

            set
            {
                this.m_IsDacqSampling = value;
                this.AllowUserEditSettings = !this.m_IsDacqSampling;
                OnChanged("IsDacqSampling");
            }
        }

        /// <summary>
        /// Editing is allowed until sampling starts. The setter is private, so only IsDacqSampling
        /// changes this value, and each change is pushed into both children before the
        /// notification.
        /// </summary>
        private bool m_allowUserEditSettings = true;
        public bool AllowUserEditSettings
        {
            get
            {
                return this.m_allowUserEditSettings;
            }

            private set
            {
                this.m_allowUserEditSettings = value;
                this.m_NeuroStimulatorCtrlViewModel.AllowUserEditSettings = this.m_allowUserEditSettings;
                this.m_OptoStimulatorCtrlViewModel.AllowUserEditSettings = this.m_allowUserEditSettings;
                OnChanged("AllowUserEditSettings");
            }
        }

        /// <summary>
        /// Both children receive the rate whatever the selection is, so switching headstage type
        /// needs no second call.
        /// </summary>
        public void DisplaySampleRate(decimal sampleRate)
        {
            this.m_NeuroStimulatorCtrlViewModel.DisplaySampleRate = sampleRate;
            this.m_OptoStimulatorCtrlViewModel.DisplaySampleRate = sampleRate;
        }

        /// <summary>
        /// These properties stay null under the parameterless constructor.
        /// </summary>
        public ICommand CmdDownload { get; set; }
        public ICommand CmdStart { get; set; }
        public ICommand CmdStop { get; set; }
        public ICommand CmdLoad { get; set; }
        public ICommand CmdSave { get; set; }
        public ICommand CmdTriggerEdgeStart1Click { get; set; }
        public ICommand CmdTriggerEdgeStart2Click { get; set; }
        public ICommand CmdTriggerEdgeStop1Click { get; set; }
        public ICommand CmdTriggerEdgeStop2Click { get; set; }

        /// <summary>
        /// Exposes the child instances so that nested views can bind to them directly.
        /// </summary>
        public OptoStimulatorCtrlViewModel OptoStimulatorCtrlViewModel
        {
            get
            {
                return this.m_OptoStimulatorCtrlViewModel;
            }
        }

        public NeuroStimulatorCtrlViewModel NeuroStimulatorCtrlViewModel
        {
            get
            {
                return this.m_NeuroStimulatorCtrlViewModel;
            }
        }
        #endregion

        #region Event handling methods

        /// <summary>
        /// The event arguments are not used. Only the two LED properties are re-announced, and
        /// their getters fetch fresh state.
        /// </summary>
        private void W2100Stimulator_OnEvtStatusChanged(GalteLio.InstrumentManagement.StgW2100StatusChangedEventArgs e)
        {
            OnChanged("StgLedGreenOn");
            OnChanged("StgLedBlueOn");
        }

        #endregion

        #region Implementation of ICommand methods

        /// <summary>
        /// Downloading is blocked while sampling, and the same rule gates Load and Save.
        /// </summary>
        private bool CanDownload(object arg)
        {
            return !this.IsDacqSampling;
        }

        private void Download(object obj)
        {
            // The wait cursor is set inside the try, so the finally block restores the normal
            // cursor even if a controller call throws.
            Cursor cursor = Cursors.Wait;
            try
            {
                Mouse.OverrideCursor = cursor;
                // The order is: select the headstage, send its trigger configuration, then send
                // the stimulus. Only the stimulus result is checked.
                this.m_W2100Ctrl.SelectW2100HeadStage(this.SelectedStgInfo.TimeslotNumber);
                this.m_W2100Ctrl.DownloadTriggerConfig(this.SelectedStgInfo);
                var downloadResult = this.m_W2100Ctrl.DownloadStimulus(false);
                // The cursor is cleared before any message box so the dialog does not appear under
                // a wait cursor. The finally block clears it again for the exception path.
                Mouse.OverrideCursor = null;
                if (!downloadResult.IsOK())
                {
                    MessageBox.Show(downloadResult.Message);
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Start is only enabled when at least one shown channel has a Manual start trigger.
        /// Channels started by other triggers are not started from this button.
        /// </summary>
        private bool CanStart(object arg)
        {
            // Besides the manual-trigger check described above, sampling must be active.
            return this.IsDacqSampling && this.ProcessDigInIsOkForStart();
        }

        /// <summary>
        /// Example: LedOnly with channel 1 shown on a DigIn start and channel 2 shown on a Manual
        /// start gives true. If channel 2 were hidden, the result would be false. Every non-LED
        /// type takes the neuro branch.
        /// </summary>
        private bool ProcessDigInIsOkForStart()
        {
            return this.SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                       ? (this.ShowDownloadChannel1 && this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StartTrigger[0].TriggerType == enTrigger.Manual) ||
                         (this.ShowDownloadChannel2 && this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StartTrigger[1].TriggerType == enTrigger.Manual)
                       : (this.ShowDownloadChannel1 && this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StartTrigger[0].TriggerType == enTrigger.Manual) ||
                         (this.ShowDownloadChannel2 && this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StartTrigger[1].TriggerType == enTrigger.Manual);
        }

        private void Start(object obj)
        {
            // The headstage is selected by timeslot first, and then the controller is given the
            // selected info to start.
            this.m_W2100Ctrl.SelectW2100HeadStage(this.SelectedStgInfo.TimeslotNumber);
            this.m_W2100Ctrl.Start(this.m_SelectedStgInfo);
        }

        private bool CanStop(object arg)
        {
            // Mirrors CanStart but checks the stop triggers instead of the start triggers.
            return this.IsDacqSampling && this.ProcessDigInIsOkForStop();
        }

        /// <summary>
        /// Example: NeuroOnly with channel 1 hidden on a Manual stop and channel 2 shown on a DigIn
        /// stop gives false. Hidden channels never enable Stop.
        /// </summary>
        private bool ProcessDigInIsOkForStop()
        {
            return this.SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly
                      ? (this.ShowDownloadChannel1 && this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StopTrigger[0].TriggerType == enTrigger.Manual) ||
                        (this.ShowDownloadChannel2 && this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StopTrigger[1].TriggerType == enTrigger.Manual)
                      : (this.ShowDownloadChannel1 && this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StopTrigger[0].TriggerType == enTrigger.Manual) ||
                        (this.ShowDownloadChannel2 && this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StopTrigger[1].TriggerType == enTrigger.Manual);
        }

        private void Stop(object obj)
        {
            // The controller's Stop takes no headstage info, so the selection call just before it
            // decides which headstage is addressed.
            this.m_W2100Ctrl.SelectW2100HeadStage(this.SelectedStgInfo.TimeslotNumber);
            this.m_W2100Ctrl.Stop();
        }

        private bool CanLoad(object arg)
        {
            // Loading is blocked while sampling.
            return !this.IsDacqSampling;
        }

        /// <summary>
        /// The notifications sit in a finally block, so they are raised even if Load throws, and
        /// the exception still propagates afterwards.
        /// </summary>
        private void Load(object obj)
        {
            try
            {
                this.m_W2100Ctrl.Load();
            }
            finally
            {
                // This list matches the one in the SelectedStgInfo setter minus the selection-only
                // entries: IsStimulationVisible, StimulationTypeName, SelectedStgInfo and the LED
                // flags.
                OnChanged("StartDelay1");
                OnChanged("StartDelay2");
                OnChanged("AvailableStartDelayUnits1");
                OnChanged("AvailableStartDelayUnits2");
                OnChanged("SelectedStartDelayUnit1");
                OnChanged("SelectedStartDelayUnit2");
                OnChanged("AvailableStartModes");
                OnChanged("StartMode1");
                OnChanged("StartMode2");
                OnChanged("IconIndexStartTrigger1");
                OnChanged("IconIndexStartTrigger2");
                OnChanged("IconStartTrigger1Visible");
                OnChanged("IconStartTrigger2Visible");
                OnChanged("AvailableStopModes");
                OnChanged("StopMode1");
                OnChanged("StopMode2");
                OnChanged("IconIndexStopTrigger1");
                OnChanged("IconIndexStopTrigger2");
                OnChanged("IconStopTrigger1Visible");
                OnChanged("IconStopTrigger2Visible");
                OnChanged("DigInExplanationVisible");
                OnChanged("ShowDownloadChannel1");
                OnChanged("ShowDownloadChannel2");
                OnChanged("ContMode");
            }
        }

        private bool CanSave(object arg)
        {
            // Saving is blocked while sampling.
            return !this.IsDacqSampling;
        }

        private void Save(object obj)
        {
            // Raises no notifications, since only the controller is involved.
            this.m_W2100Ctrl.Save();
        }

        private bool CanToggleTriggerEdge(object arg)
        {
            // Always allowed, so trigger edges can be toggled even while sampling, unlike
            // Download, Load and Save.
            return true;
        }

        /// <summary>
        /// Toggles channel 1's start edge in the matching child's property object. The icon index
        /// is re-announced even for other types, where nothing was toggled and the index stays 2.
        /// </summary>
        private void TriggerEdgeStartClick1(object obj)
        {
            if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
            {
                this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StartTrigger[0].ToggleTriggerEdge();
            }
            else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
            {
                this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StartTrigger[0].ToggleTriggerEdge();
            }

            OnChanged("IconIndexStartTrigger1");
        }

        /// <summary>
        /// Toggles channel 2's start edge, using index 1, and then re-announces that channel's icon
        /// index.
        /// </summary>
        private void TriggerEdgeStartClick2(object obj)
        {
            if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
            {
                this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StartTrigger[1].ToggleTriggerEdge();
            }
            else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
            {
                this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StartTrigger[1].ToggleTriggerEdge();
            }

            OnChanged("IconIndexStartTrigger2");
        }

        /// <summary>
        /// Toggles channel 1's stop edge, using index 0, and then re-announces that channel's icon
        /// index.
        /// </summary>
        private void TriggerEdgeStopClick1(object obj)
        {
            if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
            {
                this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StopTrigger[0].ToggleTriggerEdge();
            }
            else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
            {
                this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StopTrigger[0].ToggleTriggerEdge();
            }

            OnChanged("IconIndexStopTrigger1");
        }

        /// <summary>
        /// Toggles channel 2's stop edge, using index 1, and then re-announces that channel's icon
        /// index.
        /// </summary>
        private void TriggerEdgeStopClick2(object obj)
        {
            if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.LedOnly)
            {
                this.m_OptoStimulatorCtrlViewModel.OptoStimulatorProperty.StopTrigger[1].ToggleTriggerEdge();
            }
            else if (this.m_SelectedStgInfo.StimulationType == EnW2100StimulationType.NeuroOnly)
            {
                this.m_NeuroStimulatorCtrlViewModel.NeuroStimulatorProperty.StopTrigger[1].ToggleTriggerEdge();
            }

            OnChanged("IconIndexStopTrigger2");
        }

        #endregion

        /// <summary>
        /// Applied to both children whatever the current selection, so each child holds the same
        /// feedback setting.
        /// </summary>
        public void ChangeFeedbackTriggerEnabled(bool feedbackAsTriggerEnabled)
        {
            this.m_OptoStimulatorCtrlViewModel.SetFeedbackAsStartModeEnabled(feedbackAsTriggerEnabled);
            this.m_NeuroStimulatorCtrlViewModel.EnableFeedbackAsStartMode(feedbackAsTriggerEnabled);
        }
    }
}
