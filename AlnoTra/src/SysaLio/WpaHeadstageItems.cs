/*
 * Holds view models for wireless headstages: WpaHeadstageItems is a list that starts empty and
 * grows by Add, and WpaHeadstageItem holds one headstage's display state. Each item formats its
 * battery and quality text, owns two LED button view models and a switch-off command, and
 * re-raises their actions as its own events carrying the item's serial number. Only the status,
 * quality and selection setters raise change notifications. Items order themselves by serial
 * number through CompareTo.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static JaldeVia.DataSource;
using Branelor.DeviceTools;
using WpfTools.MVVM;
using BranelorUserControls.LedStateControl;

namespace AlnoTra.SysaLio
{
    /// <summary>
    /// Unlike the fixed-slot ME2100 list, items here are appended, so an item's position is its
    /// insertion order and not its connector index.
    /// </summary>
    public class WpaHeadstageItems : ViewModelBase
    {
        private ObservableCollection<WpaHeadstageItem> myHsItems;

        public ObservableCollection<WpaHeadstageItem> HsItems
        {
            get { return myHsItems; }
            set { myHsItems = value; }
        }


        public WpaHeadstageItems()
        {
            HsItems = new ObservableCollection<WpaHeadstageItem>();
        }

        public int HsItemCount
        {
            get { return HsItems.Count; }
        }

        /// <summary>
        /// Returns the position of the first item whose Connected is true, or -1 when none is
        /// connected or the list is empty.
        /// </summary>
        public int GetFirstConnectedHeadstageIndex()
        {
            int i = 0;
            foreach (WpaHeadstageItem item in HsItems)
            {
                if (item.Connected)
                {
                    return i;
                }
                i++;
            }

            return -1;
        }

        /// <summary>
        /// Builds four sample items labelled A to D with connector indices 0 to 3. Only A passes
        /// true for connected and selected, with its blue LED On and its red LED Blinking.
        /// </summary>
        public static WpaHeadstageItems GetDummyItems()
        {
            WpaHeadstageItems dummyHsItems = new WpaHeadstageItems();

            WpaHeadstageItem headstageItem = null;
            headstageItem = new WpaHeadstageItem("W8Test", "A", "0001", 8, 0, false, "W8Headstage.png", true,
                true, EnWpaLedState.On, EnWpaLedState.Blinking, EnW2100StimulationType.WithoutCurrentStim, false, false);
            dummyHsItems.HsItems.Add(headstageItem);

            headstageItem = new WpaHeadstageItem("W8Test", "B", "0002", 8, 1, false, "W8Headstage.png", false, 
                false, EnWpaLedState.Off, EnWpaLedState.Off, EnW2100StimulationType.WithoutCurrentStim, false, false);
            dummyHsItems.HsItems.Add(headstageItem);

            headstageItem = new WpaHeadstageItem("W8Test", "C", "0003", 8, 2, false, "W8Headstage.png", false, 
                false, EnWpaLedState.On, EnWpaLedState.Off, EnW2100StimulationType.WithoutCurrentStim, false, false);
            dummyHsItems.HsItems.Add(headstageItem);

            headstageItem = new WpaHeadstageItem("W8Test", "D", "0004", 8, 3, false, "W8Headstage.png", false, 
                false, EnWpaLedState.Off, EnWpaLedState.Off, EnW2100StimulationType.WithoutCurrentStim, false, false);
            dummyHsItems.HsItems.Add(headstageItem);

            return dummyHsItems;
        }

        /// <summary>
        /// Builds four items with labels only, so each has a null serial number (shown as "N/A"),
        /// Connected false and the default icon.
        /// </summary>
        public static WpaHeadstageItems GetEmptyItems()
        {
            WpaHeadstageItems dummyHsItems = new WpaHeadstageItems();

            for (char i = 'A'; i <= 'A' + 3; i++)
            {
                WpaHeadstageItem headstageItem = new WpaHeadstageItem(new string(i, 1));
                dummyHsItems.HsItems.Add(headstageItem);
            }

            return dummyHsItems;
        }
    }

    /// <summary>
    /// Sorting uses SerialNumber through CompareTo, not Label or the connector index.
    /// </summary>
    public class WpaHeadstageItem : ViewModelBase, IComparable
    {
        private int myRfConnectionStatus;
        private Brush myRfConnectionStatusColor;
        private string myChargeString;
        private string myQualityString;
        private Brush myQualityLabelBrush;

        private bool myW16isW14;

        #region Properties
        private string myDeviceName;
        private string myLabel;
        private string mySerialNumber;
        public bool W16isW14
        {
            get { return myW16isW14; }
            set { myW16isW14 = value; }
        }

        public string DeviceName
        {
            get { return myDeviceName; }
            set { myDeviceName = value; }
        }
        public string Label
        {
            get { return myLabel; }
            set { myLabel = value; }
        }

        /// <summary>
        /// Readonly, so only the full constructor sets this; the label-only constructor leaves it
        /// at 0.
        /// </summary>
        private readonly int myNumberOfElectrodeChannels = 0;

        /// <summary>
        /// Readonly and set only by the full constructor, so a label-only item reports connector
        /// index 0.
        /// </summary>
        private readonly int myHeadstageConnectorIndex = 0;

        public string SerialNumber
        {
            get { return mySerialNumber; }
            set { mySerialNumber = value; }
        }

        /// <summary>
        /// Only null maps to "N/A"; an empty serial number is shown as is.
        /// </summary>
        public string SerialNumberDisplayString
        {
            get { return SerialNumber == null ? "N/A" : SerialNumber; }
        }

        public int NumberOfElectrodeChannels
        {
            get { return myNumberOfElectrodeChannels; }
        }

        public int HeadstageConnectorIndex
        {
            get { return myHeadstageConnectorIndex; }
        }

        private ImageSource myHeadstageIcon;

        public ImageSource HeadstageIcon
        {
            get { return myHeadstageIcon; }
            set { myHeadstageIcon = value; }
        }

        /// <summary>
        /// These status setters raise OnChanged with the property name, so bound views update when
        /// the values change after construction.
        /// </summary>
        public int RfConnectionStatus
        {
            get { return myRfConnectionStatus; }
            set { myRfConnectionStatus = value; OnChanged("RfConnectionStatus"); }
        }
        public Brush RfConnectionStatusColor
        {
            get { return myRfConnectionStatusColor; }
            set { myRfConnectionStatusColor = value; OnChanged("RfConnectionStatusColor"); }
        }
        /// <summary>
        /// The getter adds the prefix on each read: a stored "80%" reads as "Bat.: 80%", and null
        /// or empty reads as an empty string. The notification names ChargeString so bindings read
        /// the prefixed text again.
        /// </summary>
        public string ChargeString
        {
            get
            {
                return String.IsNullOrEmpty(myChargeString) ? string.Empty : ("Bat.: " + myChargeString);

            }
            set { myChargeString = value; OnChanged("ChargeString"); }
        }
        /// <summary>
        /// Formats the stored quality text the same way, with the prefix "Q.: ", and returns an
        /// empty string for null or empty.
        /// </summary>
        public string QualityString
        {
            get
            {
                return String.IsNullOrEmpty(myQualityString) ? string.Empty : ("Q.: " + myQualityString);

            }
            set { myQualityString = value; OnChanged("QualityString"); }
        }
        public Brush QualityLabelBrush
        {
            get { return myQualityLabelBrush; }
            set { myQualityLabelBrush = value; OnChanged("QualityLabelBrush"); }
        }
        private bool myConnected;
        /// <summary>
        /// The setter calls no OnChanged. GetFirstConnectedHeadstageIndex reads this flag.
        /// </summary>
        public bool Connected
        {
            get { return myConnected; }
            set { myConnected = value; }
        }
        private bool mySelected;
        public bool Selected
        {
            get { return mySelected; }
            set { mySelected = value; OnChanged("Selected"); }
        }

        private LedButtonCtrlViewModel myBlueLedButtonViewModel;

        /// <summary>
        /// Null for items made with the label-only constructor, as are the red LED model and
        /// CmdSwitchOff.
        /// </summary>
        public LedButtonCtrlViewModel BlueLedButtonViewModel
        {
            get { return myBlueLedButtonViewModel; }
            set { myBlueLedButtonViewModel = value; }
        }


        private LedButtonCtrlViewModel myRedLedButtonViewModel;

        public LedButtonCtrlViewModel RedLedButtonViewModel
        {
            get { return myRedLedButtonViewModel; }
            set { myRedLedButtonViewModel = value; }
        }

        private ICommand myCmdSwitchOff;

        public ICommand CmdSwitchOff
        {
            get { return myCmdSwitchOff; }
            set { myCmdSwitchOff = value; }
        }

        /// <summary>
        /// Raised with LedStateChangedEventArgs even though the declared type is EventArgs, so
        /// handlers must cast to read the serial number and state.
        /// </summary>
        public event Action<EventArgs> EvtBlueLedStateChanged;
        public event Action<EventArgs> EvtRedLedStateChanged;

        /// <summary>
        /// Raised with SwitchOffEventArgs when CmdSwitchOff runs.
        /// </summary>
        public event Action<EventArgs> EvtSwitchOff;

        public class LedStateChangedEventArgs : EventArgs
        {
            public string serialNumber;
            public EnWpaLedState ledState;
        }

        public class SwitchOffEventArgs : EventArgs
        {
            public string serialNumber;
        }

        private EnW2100StimulationType myHeadstageStimulationType;

        public EnW2100StimulationType HeadstageStimulationType
        {
            get { return myHeadstageStimulationType; }
            set { myHeadstageStimulationType = value; }
        }

        private bool myHasIMU;

        public bool HasIMU
        {
            get { return myHasIMU; }
            set { myHasIMU = value; }
        }


        private bool myHasOptoStimCurrentChannel;

        public bool HasOptoStimCurrentChannel
        {
            get { return myHasOptoStimCurrentChannel; }
            set { myHasOptoStimCurrentChannel = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Sets only the label, the Connected flag and the default icon. No LED models, command or
        /// event wiring are created, so the events never fire for such an item.
        /// </summary>
        public WpaHeadstageItem(string label)
        {
            Label = label;
            Connected = false;
            HeadstageIcon = GetBitmapImage( 
                "pack://application:,,,/AlnoTra;component/SysaLio/Resources/Images/W8Headstage.png");
        }

        public WpaHeadstageItem(string deviceName, string label, 
            string serialNumber, 
            int numberOfElectrodeChannels, 
            int headstageConnectorIndex,
            bool w16IsW14,
            string iconFilename, 
            bool connected, 
            bool selected,
            EnWpaLedState blueLedState,
            EnWpaLedState redLedState,
            EnW2100StimulationType headstageType,
            bool hasImu,
            bool hasOptoStimCurrentChannel)
        {
            DeviceName = deviceName;
            Label = label;
            SerialNumber = serialNumber;
            myNumberOfElectrodeChannels = numberOfElectrodeChannels;
            myHeadstageConnectorIndex = headstageConnectorIndex;
            W16isW14 = w16IsW14;
            Connected = connected;
            Selected = selected;
            HeadstageStimulationType = headstageType;
            HasIMU = hasImu;
            HasOptoStimCurrentChannel = hasOptoStimCurrentChannel;

            // iconFilename is appended to a pack URI inside the application's resources. For
            // example, "W8Headstage.png" gives the same image path the label-only constructor
            // uses.
            HeadstageIcon = GetBitmapImage(
                "pack://application:,,,/AlnoTra;component/SysaLio/Resources/Images/"+iconFilename );
            
            // The blue model gets true and the red one false as the second argument, with each
            // one's initial state taken from the matching parameter.
            BlueLedButtonViewModel = new LedButtonCtrlViewModel(blueLedState, true);
            // The handler reads SerialNumber and the button model's LedState at the moment the
            // click event fires, so later changes to SerialNumber are carried in the event.
            BlueLedButtonViewModel.EvtLedButtonClick += (args) =>
            {
                if (EvtBlueLedStateChanged != null)
                {
                    EvtBlueLedStateChanged(new LedStateChangedEventArgs { serialNumber = SerialNumber, ledState = BlueLedButtonViewModel.LedState });
                }
            };

            RedLedButtonViewModel = new LedButtonCtrlViewModel(redLedState, false);
            RedLedButtonViewModel.EvtLedButtonClick += (args) =>
            {
                if (EvtRedLedStateChanged != null)
                {
                    EvtRedLedStateChanged(new LedStateChangedEventArgs { serialNumber = SerialNumber, ledState = RedLedButtonViewModel.LedState });
                }
            };

            // CmdSwitchOffCanExecute always returns true, so the command is always enabled.
            CmdSwitchOff = new ActionCommand(CmdSwitchOffExecuted, CmdSwitchOffCanExecute);
        }

        private void CmdSwitchOffExecuted(object obj)
        {
            // The null check skips raising when nothing has subscribed.
            if (EvtSwitchOff != null)
            {
                EvtSwitchOff(new SwitchOffEventArgs { serialNumber = SerialNumber });
            }
        }

        private bool CmdSwitchOffCanExecute(object arg)
        {
            return true;
        }
        #endregion
        /// <summary>
        /// For example, label "A" with serial "0001" gives "A (0001)", and with no serial gives "A
        /// (N/A)".
        /// </summary>
        public override string ToString()
        {
            return Label + " (" + SerialNumberDisplayString + ")";
        }

        public int CompareTo(object obj)
        {
            if (obj != null)
            {
                var otherWpaHeadstageItem = obj as WpaHeadstageItem;

                // Uses invariant-culture string comparison, so a null SerialNumber sorts before
                // any non-null one.
                return string.Compare(SerialNumber, otherWpaHeadstageItem.SerialNumber, StringComparison.InvariantCulture);
            }

            return 1; // Compare with null?
        }

        /// <summary>
        /// Load a Bitmapimage from a given URI-Path
        /// </summary>
        /// <param name="uriImagePath">The queried path to image</param>
        /// <returns>A BitmapImage</returns>
        private static BitmapImage GetBitmapImage(string uriImagePath)
        {
            BitmapImage bmp = new BitmapImage();
            // UriSource must be set between BeginInit and EndInit. EndInit applies the settings
            // and starts loading from the pack URI.
            bmp.BeginInit();
            bmp.UriSource = new Uri(uriImagePath);
            bmp.EndInit();
            return bmp;
        }

    }
}
