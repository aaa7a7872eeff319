/*
 * Presents hardware details of a connected device, all read from a DataSource supplied at
 * construction. Each property computes its value at read time from the DataSource and returns a
 * placeholder such as "N/A", 0, -1 or null when no DataSource exists, as after the parameterless
 * constructor. The filter-info command opens a separate modal dialog listing the DataSource's
 * filter configurations, owned by the currently active window.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JaldeVia;
using Branelor.Tools;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.HardwareInfoDialog
{
    public class DisplayHardwareSettingsViewModel : ViewModelBase
    {
        // Constructor
        public DisplayHardwareSettingsViewModel()
        {
        }
        // Constructor
        public DisplayHardwareSettingsViewModel(DataSource dataSource)
        {
            // Only this constructor creates the filter-info command; after the parameterless
            // constructor CmdShowHardwareFilterInfo stays null.
            mDataSource = dataSource;

            // Command for show general filter info should be open as a new dialog
            CmdShowHardwareFilterInfo = new ActionCommand(DoCmdShowHardwareFilterInfo, CanDoCmdShowHardwareFilterInfo);
        }

        #region Commands

        // Debug variable
        private bool mDebugMode;

        // Command for show general filter info should be open as a new dialog
        public ICommand CmdShowHardwareFilterInfo { get; set; }

        // Local Private Data
        private readonly DataSource mDataSource;
        /// <summary>
        /// Returns false when there is no DataSource, which disables any control bound to the
        /// command.
        /// </summary>
        private bool CanDoCmdShowHardwareFilterInfo(object arg)
        {
            return mDataSource != null;
        }
        /// <summary>
        /// Builds a fresh FilterInfoViewModel filled from the DataSource, makes it the new dialog's
        /// DataContext, and shows the dialog modally.
        /// </summary>
        private void DoCmdShowHardwareFilterInfo(object obj)
        {
            var filterInfoDialog = new DlgFilterInfo();
            var newFilterInfoDialogInfoViewModel = new FilterInfoViewModel();
            newFilterInfoDialogInfoViewModel.FilterInfoList = mDataSource.GetFilterConfigurations();

            filterInfoDialog.DataContext = newFilterInfoDialogInfoViewModel;
            // SingleOrDefault returns null when no window is active, and the dialog then opens
            // without an owner.
            var window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
            filterInfoDialog.Owner = window;
            filterInfoDialog.ShowDialog();
        }
        #endregion
        #region Device Hardware Information

        public bool HardwareHasFilterSettings
        {
            get
            {
                if (mDataSource == null)
                {
                    return false;
                }

                // True when the device matches any of these six device-family checks; every other
                // device gives false.
                return mDataSource.DeviceID.IsW2100Device()
                    || mDataSource.DeviceID.IsMea21Device()
                    || mDataSource.DeviceID.IsMea21LiteDevice()
                    || mDataSource.DeviceID.IsScuDevice()
                    || mDataSource.DeviceID.IsMea21_256Device()
                    || mDataSource.DeviceID.IsPeltavikDevice();
            }
        }

        public string DeviceName
        {
            get
            {
                if (mDataSource == null)
                {
                    return "DeviceName";
                }
                else if (mDataSource.DeviceID.IsUsb3Ifb())
                {
                    // USB 3 interface-board devices get a suffix that tells the board types apart:
                    // a device named N shows as "N (IFB 2)" when IsIfb2 holds and as "N (USB 3)"
                    // otherwise.
                    if (mDataSource.DeviceID.IsIfb2())
                    {
                        return mDataSource.DeviceID.DeviceName + " (IFB 2)";
                    }
                    else
                    {
                        return mDataSource.DeviceID.DeviceName + " (USB 3)";
                    }
                }
                else
                {
                    return mDataSource.DeviceID.DeviceName;
                }
            }
        }

        public string DeviceSerialNumber
        {
            get
            {
                if (mDataSource == null)
                {
                    return "DeviceSerialNumber";
                }
                else
                {
                    string ret = mDataSource.DeviceID.SerialNumber;

                    // For a multi-instance SCU device, the serial of the selected instance is
                    // appended in parentheses, so serial S with selected instance T reads "S (T)".
                    if (mDataSource.DeviceID.IsScuDevice())
                    {
                        if (mDataSource.DeviceID.IsScuMultiInstance())
                        {
                            ret += " (" + mDataSource.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber + ")";
                        }
                    }

                    return ret;
                }
            }
        }

        public string AdapterType
        {
            get
            {
                if (mDataSource == null)
                {
                    return "AdapterType";
                }
                {
                    // SCU devices with the interface or InVitro headstage id get fixed labels.
                    // Other SCU headstages and all other devices fall through to the generic
                    // adapter string below.
                    if (mDataSource.DeviceID.IsScuDevice())
                    {
                        if (mDataSource.DeviceID.PropDeviceConfig.HeadstageId == Branelor.DeviceTools.DeviceID.EnHeadstageId.USB_SCU_Interface)
                        {
                            return "SCU";
                        }

                        if (mDataSource.DeviceID.PropDeviceConfig.HeadstageId == Branelor.DeviceTools.DeviceID.EnHeadstageId.USB_SCU_InVitro)
                        {
                            return "InVitro SCU";
                        }

                    }
                }

                return mDataSource.DeviceID.PropDeviceConfig.GetAdapterTypeString();
            }
        }

        public int VirtualDevice
        {
            get
            {
                if (mDataSource == null)
                {
                    return -1;
                }
                // Uses -1 as the value for "no DataSource" and otherwise returns the index given
                // by the DeviceID.
                return mDataSource.DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();
            }
        }
        public string VoltageRangeElectrodesString
        {
            get
            {
                if (mDataSource == null)
                {
                    return "N/A";
                }
                return mDataSource.Property.VoltageRangesDisplayStringElectrodeGroup;
            }
        }

        public string VoltageRangeAnalogString
        {
            get
            {
                if (mDataSource == null)
                {
                    return "N/A";
                }
                return mDataSource.Property.VoltageRangesDisplayStringAnalogGroup;
            }
        }

        public decimal MicroVoltPerDigitElectrodes
        {
            get
            {
                if (mDataSource == null)
                {
                    return 0;
                }
                // Decimal division by 1,000,000, so a conversion factor of 2,500,000 yields 2.5.
                return mDataSource.PhysicalUnitFactorsElectrodes.GetConversionFactor() / 1000000;
            }
        }

        public decimal MicroVoltPerDigitAnalogGroup
        {
            get
            {
                if (mDataSource == null)
                {
                    return 0;
                }
                // Uses the same scaling as the electrode value, but with the auxiliary group's
                // factors.
                return mDataSource.PhysicalUnitFactorsAuxiliary.GetConversionFactor() / 1000000;
            }
        }

        public ObservableCollection<FirmwareInfo> FirmwareInfo
        {
            get
            {
                if (mDataSource == null)
                {
                    return null;
                }
                // Each read builds a new collection from the current firmware info, so every
                // binding refresh gets its own copy.
                return new ObservableCollection<FirmwareInfo>(mDataSource.GetFirmwareInfo());
            }
        }

        // Debug variable
        public bool DebugMode
        {
            get
            {
                return mDebugMode;
            }
            set
            {
                mDebugMode = value;
            }
        }

        public Visibility DebugModeVisibility
        {
            get
            {
                // Collapsed rather than Hidden, so elements bound to this take up no layout space
                // while DebugMode is false.
                return DebugMode ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion
    }
}
