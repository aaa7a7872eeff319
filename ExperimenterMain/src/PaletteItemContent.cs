/*
 * Holds the view state of one device entry in a symbol palette: connection, error, serial-number
 * and headstage fields, plus the icons and tooltips derived from them. Each plain property setter
 * stores its value and passes a property name to OnChanged. The constructor that takes metadata
 * and a DeviceID wires four commands: mouse enter and leave toggle a hover flag that the settings
 * icon depends on, and a double click or a settings request is forwarded to the shared
 * SymbolPaletteHandler. Icon visibility and the USB warning are not stored; they are computed on
 * every read from the DeviceID's device-type checks, the metadata device category and the device's
 * USB info.
 */
using System.Windows;
using System.Windows.Input;
using CommonGui;
using NorneMex.Core.ExtensionDefinitions;
using Branelor.DeviceTools;
using WpfTools.MVVM;

namespace ExperimenterMain
{
    public class PaletteItemContent : PaletteItemContentBase
    {
        /// <summary>
        /// Receives double clicks and settings requests; it stays null when the parameterless
        /// constructor is used.
        /// </summary>
        private readonly SymbolPaletteHandler symbolPaletteHandler;
        private bool isHeadstageConnected;
        private bool isDacqConnected;
        private bool isDataSourceUsedByOtherInstance;
        private bool hideW2100HeadstageModeSettingsIcon;
        private bool isDataSourceUsedAsNode;
        /// <summary>
        /// Hover flag set by CmdMouseEnter and cleared by CmdMouseLeave; SettingsIconVisibility
        /// only returns Visible while it is true.
        /// </summary>
        private bool mouseEntered;
        private string serialNumberOfHeadstage;
        private bool hasError;
        private string errorText;
        private string serialNumber;
        private string headstage;
        private string headstageType;
        private string meaIndex;


        /// <summary>
        /// Both connection flags start as true and every command other than CmdShowConfigDialog is
        /// left null. DeviceID and the handler are also null, so the derived getters return Hidden,
        /// false, string.Empty or null.
        /// </summary>
        public PaletteItemContent()
        {
            this.IsDacqConnected = true;
            this.IsHeadstageConnected = true;
            this.CmdShowConfigDialog = null;
        }

        public PaletteItemContent(IBranelorExtensionMetadata metadata, DeviceID propDeviceId,
            SymbolPaletteHandler symbolPaletteHandler) :
            base(metadata)
        {
            this.symbolPaletteHandler = symbolPaletteHandler;
            this.DeviceID = propDeviceId;

            // All three share CanShowConfigDialog, which always returns true, so none of these
            // commands is ever disabled.
            this.CmdShowConfigDialog = new ActionCommand(this.OnShowConfigDialog, this.CanShowConfigDialog);
            this.CmdMouseEnter = new ActionCommand(this.ExecuteMouseEnter, this.CanShowConfigDialog);
            this.CmdMouseLeave = new ActionCommand(this.ExecuteMouseLeave, this.CanShowConfigDialog);
            this.CmdDoubleClick = new ActionCommand(this.ExecuteMouseDoubleClick, this.CanExecuteDoubleClick);
        }

        public ICommand CmdShowConfigDialog { get; set; }
        public ICommand CmdMouseEnter { get; set; }

        public ICommand CmdMouseLeave { get; set; }

        public ICommand CmdDoubleClick { get; set; }

        /// <summary>
        /// Get-only and set only by the second constructor; every derived getter checks it for null
        /// before calling its device-type methods.
        /// </summary>
        public DeviceID DeviceID { get; }

        /// <summary>
        /// The device category string of the plug-in's metadata.
        /// </summary>
        public string MetadataDeviceCategory => this.instrumentMetadata.DeviceCategory;

        /// <summary>
        /// Like the other plain properties here, the setter stores and notifies on every
        /// assignment, even when the value does not change.
        /// </summary>
        public bool HasError
        {
            get
            {
                return this.hasError;
            }

            set
            {
                this.hasError = value;
                this.OnChanged("HasError");
            }
        }

        public string ErrorText
        {
            get
            {
                return this.errorText;
            }

            set
            {
                this.errorText = value;
                this.OnChanged("ErrorText");
            }
        }

        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }

            set
            {
                this.serialNumber = value;
                this.OnChanged("SerialNumber");
            }
        }

        public string Headstage
        {
            get
            {
                return this.headstage;
            }

            set
            {
                this.headstage = value;
                this.OnChanged("Headstage");
            }
        }

        public string HeadstageType
        {
            get
            {
                return this.headstageType;
            }

            set
            {
                this.headstageType = value;
                this.OnChanged("HeadstageType");
            }
        }

        public string MeaIndex
        {
            get
            {
                return this.meaIndex;
            }

            set
            {
                this.meaIndex = value;
                this.OnChanged("MeaIndex");
            }
        }

        public bool IsDacqConnected
        {
            get
            {
                return this.isDacqConnected;
            }

            set
            {
                this.isDacqConnected = value;
                this.OnChanged("IsDacqConnected");
            }
        }

        public bool IsHeadstageConnected
        {
            get
            {
                return this.isHeadstageConnected;
            }

            set
            {
                this.isHeadstageConnected = value;
                this.OnChanged("IsHeadstageConnected");
            }
        }

        public bool IsDataSourceUsedByOtherInstance
        {
            get
            {
                return this.isDataSourceUsedByOtherInstance;
            }

            set
            {
                this.isDataSourceUsedByOtherInstance = value;
                this.OnChanged("IsDataSourceUsedByOtherInstance");
            }
        }

        public bool HideW2100HeadstageModeSettingsIcon
        {
            get
            {
                return this.hideW2100HeadstageModeSettingsIcon;
            }

            set
            {
                // The notification goes to SettingsIconVisibility because that getter's W2100
                // branch reads this flag and has to be re-evaluated after it changes.
                this.hideW2100HeadstageModeSettingsIcon = value;
                this.OnChanged("SettingsIconVisibility");
            }
        }

        public bool IsDataSourceUsedAsNode
        {
            get
            {
                return this.isDataSourceUsedAsNode;
            }

            set
            {
                this.isDataSourceUsedAsNode = value;
                this.OnChanged("IsDataSourceUsedAsNode");
            }
        }

        /// <summary>
        /// USB-ME 64, 128 and 256 devices and wireless devices show the icon whenever hovered.
        /// W2100 devices show it when hovered only if the metadata category is not StimulatorW2100
        /// and the hide flag is false. For example, a hovered W2100 device with the hide flag set
        /// returns Hidden. Every other case also returns Hidden, which keeps the icon's layout
        /// space.
        /// </summary>
        public override Visibility SettingsIconVisibility
        {
            get
            {
                if (this.DeviceID != null)
                {
                    if (this.DeviceID.IsUsbMe64Device() || this.DeviceID.IsUsbMe128Device() || this.DeviceID.IsUsbMe256Device() || this.DeviceID.IsWirelessDevice())
                    {
                        return this.mouseEntered ? Visibility.Visible : Visibility.Hidden;
                    }

                    if (this.DeviceID.IsW2100Device() && this.instrumentMetadata.DeviceCategory != "StimulatorW2100")
                    {
                        if (this.mouseEntered && !this.hideW2100HeadstageModeSettingsIcon)
                        {
                            return Visibility.Visible;
                        }
                        else
                        {
                            return Visibility.Hidden;
                        }
                    }
                }

                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// True only when all of these hold: the device matches one of the listed types, the
        /// category is none of the three stimulator categories, USB info exists, DeviceSpeed equals
        /// 3, and the vendor ID is neither 32902 nor 7027. For example, speed 3 with vendor 32902
        /// gives false, while speed 3 with any other vendor gives true.
        /// </summary>
        public bool IsUsbWarningIconVisible
        {
            get
            {
                if (this.DeviceID != null)
                {
                    if (this.DeviceID.IsUsbMe64Device() || this.DeviceID.IsUsbMe128Device() || this.DeviceID.IsUsbMe256Device() || this.DeviceID.IsWirelessDevice() || this.DeviceID.IsW2100Device() || this.DeviceID.IsMea21Device() || this.DeviceID.IsScuDevice() || this.DeviceID.IsMea21LiteDevice() || this.DeviceID.IsMea21_256Device())
                    {
                        if (this.instrumentMetadata.DeviceCategory != "StimulatorW2100" && this.instrumentMetadata.DeviceCategory != "StimulatorMEA2100" && this.instrumentMetadata.DeviceCategory != "StimulatorME2100Scu")
                        {
                            if (this.DeviceID.DeviceUsbInfo != null)
                            {
                                return this.DeviceID.DeviceUsbInfo.DeviceSpeed == 3 && (this.DeviceID.DeviceUsbInfo.UsbVendorIdEnum != 32902 && this.DeviceID.DeviceUsbInfo.UsbVendorIdEnum != 7027);
                            }
                            else if (this.DeviceID.IsUsbMe64Device() == true || this.DeviceID.IsUsbMe128Device() == true || this.DeviceID.IsUsbMe256Device() == true)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Uses the same conditions as IsUsbWarningIconVisible, written as nested ifs and with the
        /// device checks in a different order. It returns the message exactly when that icon is
        /// visible and string.Empty otherwise, so a change to one getter has to be mirrored in the
        /// other.
        /// </summary>
        public string WarningIconToolTip
        {
            get
            {
                if (this.DeviceID != null)
                {
                    if (this.DeviceID.IsUsbMe64Device() || this.DeviceID.IsUsbMe128Device() || this.DeviceID.IsUsbMe256Device() || this.DeviceID.IsWirelessDevice() || this.DeviceID.IsW2100Device() || this.DeviceID.IsMea21Device() || this.DeviceID.IsMea21LiteDevice() || this.DeviceID.IsMea21_256Device() || this.DeviceID.IsScuDevice())
                    {
                        if (this.instrumentMetadata.DeviceCategory != "StimulatorW2100" && this.instrumentMetadata.DeviceCategory != "StimulatorMEA2100" && this.instrumentMetadata.DeviceCategory != "StimulatorME2100Scu")
                        {
                            if (this.DeviceID.DeviceUsbInfo != null)
                            {
                                if (this.DeviceID.DeviceUsbInfo.DeviceSpeed == 3)
                                {
                                    if (this.DeviceID.DeviceUsbInfo.UsbVendorIdEnum != 32902)
                                    {
                                        if (this.DeviceID.DeviceUsbInfo.UsbVendorIdEnum != 7027)
                                        {
                                            // Placeholder {0} receives the root hub vendor name
                                            // and {1} the numeric USB vendor ID that the check
                                            // above compared.
                                            return string.Format("This device is connected to an USB port which might cause problems in the data acquisition. USB vendor: {0}, ID {1}", this.DeviceID.DeviceUsbInfo.RootHubVendorName, this.DeviceID.DeviceUsbInfo.UsbVendorIdEnum);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Only MEA21 devices get a headstage tooltip label; every other device, and a null
        /// DeviceID, yields null.
        /// </summary>
        public override string HeadstageToolTip
        {
            get
            {
                if (this.DeviceID != null)
                {
                    if (this.DeviceID.IsMea21Device())
                    {
                        return "Headstage No.";
                    }
                }

                return null;
            }
        }

        public string SerialNumberOfHeadstage
        {
            get
            {
                return this.serialNumberOfHeadstage;
            }

            set
            {
                this.serialNumberOfHeadstage = value;
                this.OnChanged("SerialNumberOfHeadstage");
                // IsSerialNumberOfHeadstageVisible is derived from this value and has no setter of
                // its own, so its notification is raised here.
                this.OnChanged("IsSerialNumberOfHeadstageVisible");
            }
        }

        public bool IsSerialNumberOfHeadstageVisible
        {
            get
            {
                // Only an exact empty string hides the serial number; a null value is unequal to
                // string.Empty and therefore counts as visible.
                return this.SerialNumberOfHeadstage != string.Empty;
            }
        }

        private bool CanExecuteDoubleClick(object obj)
        {
            return true;
        }

        private void ExecuteMouseDoubleClick(object obj)
        {
            // Passes the whole item, so the handler can tell which palette entry was
            // double-clicked.
            this.symbolPaletteHandler.HandlePaletteItemDoubleClick(this);
        }

        private void ExecuteMouseEnter(object obj)
        {
            // The flag is set before notifying, so the re-read of SettingsIconVisibility already
            // sees the hover.
            this.mouseEntered = true;
            this.OnChanged("SettingsIconVisibility");
        }

        private void ExecuteMouseLeave(object obj)
        {
            this.mouseEntered = false;
            this.OnChanged("SettingsIconVisibility");
        }

        private bool CanShowConfigDialog(object obj)
        {
            return true;
        }

        private void OnShowConfigDialog(object obj)
        {
            // Only the DeviceID is passed, so the handler identifies the device to configure by
            // that value and not by this item.
            this.symbolPaletteHandler.HandlePaletteSettingsCommand(this.DeviceID);
        }
    }
}
