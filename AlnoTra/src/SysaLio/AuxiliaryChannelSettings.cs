/*
 * Holds the stored settings for one auxiliary analog channel and a view model that shows a list of
 * such channels for editing. AnalogChannelsViewModel wraps each AuxiliaryChannelSettings in an
 * AnalogChannelConfigInfo and numbers the entries from 1 in the dictionary's enumeration order.
 * The constructor that takes real settings wraps copies made by AuxiliaryChannelSettings.Copy, so
 * edits do not reach the caller's collection. GetChannelSettingsFromViewModel then places the
 * edited objects into a new AuxiliaryChannelsSettings keyed by HardwareID. The parameterless
 * constructor wraps dummy settings without copying.
 */
using System;
using YAXLib;
using WpfTools;
using WpfTools.MVVM;
using System.Collections.ObjectModel;
using Branelor.DeviceTools;
using Branelor.DataStream;

namespace AlnoTra.SysaLio
{
    /// <summary>
    /// Plain data for one channel, serialized through YAXLib; every property reads and writes its
    /// backing field directly and raises no change notification.
    /// </summary>
    public class AuxiliaryChannelSettings
    {
        private int hardwareId;
        private bool enabled;
        private string name;
        private string unit;
        private decimal conversionFactor;
        private decimal gain;
        private long offset;
        private long offsetCorrectionOffset;
        private bool isOffsetCorrectionOn;

        public int HardwareID 
        {
            get => hardwareId;
            set
            {
                hardwareId = value;
            }

        }

        public bool Enabled 
        { 
            get => enabled;
            set
            {
                enabled = value;
            }
        }

        public string Name 
        {
            get => name;
            set
            {
                name = value;
            }
        }

        public string UnitString 
        {
            get => unit;
            set
            {
                unit = value;
            }
        }

        public decimal ConversionFactor 
        {
            get => conversionFactor;
            set
            {
                conversionFactor = value;
            }
        }

        public decimal Gain 
        {
            get => gain;
            set
            {
                gain = value;
            }
        }

        public long Offset 
        {
            get => offset;
            set
            {
                offset = value;
            }
        }

        /// <summary>
        /// When a settings file has no element for this property, YAXLib does not raise an error
        /// and uses 0, so files written without offset correction still load.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public long OffsetCorrectionOffset 
        {
            get => offsetCorrectionOffset;
            set
            {
                offsetCorrectionOffset = value;
            }
        }

        /// <summary>
        /// When the element is missing, the value defaults to false, so offset correction starts
        /// off for settings files written without this field.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsOffsetCorrectionOn
        {
            get => isOffsetCorrectionOn;
            set
            {
                isOffsetCorrectionOn = value;
            }
        }

        /// <summary>
        /// A new channel gets the unit "unknown" and a gain of 1; Name stays null, and the
        /// conversion factor, offsets and Enabled keep their type defaults.
        /// </summary>
        public AuxiliaryChannelSettings()
        {
            UnitString = "unknown";
            Gain = 1.0m;
        }

        /// <summary>
        /// Copies each property one by one. All of them are value types or strings, so later edits
        /// to the copy never change the source.
        /// </summary>
        public static AuxiliaryChannelSettings Copy(AuxiliaryChannelSettings analogChannelSettings)
        {
            return new AuxiliaryChannelSettings()
            {
                HardwareID = analogChannelSettings.HardwareID,
                Enabled = analogChannelSettings.Enabled,
                Name = analogChannelSettings.Name,
                UnitString = analogChannelSettings.UnitString,
                ConversionFactor = analogChannelSettings.ConversionFactor,
                Gain = analogChannelSettings.Gain,
                Offset = analogChannelSettings.Offset,
                OffsetCorrectionOffset = analogChannelSettings.OffsetCorrectionOffset,
                IsOffsetCorrectionOn = analogChannelSettings.IsOffsetCorrectionOn
            };
        }
    }

    /// <summary>
    /// The unit constants are shared with AnalogChannelConfigInfo.AvailableUnits and with the
    /// default unit in AuxiliaryChannelsSettings.
    /// </summary>
    internal class AnalogChannelsViewModel : ViewModelBase
    {
        public const string Volt = "V";
        public const string Ampere = "A";
        public const string Kelvin = "K";

        private ObservableCollection<AnalogChannelConfigInfo> analogChannelConfigInfos;
        private bool isGainVisible;

        public ObservableCollection<AnalogChannelConfigInfo> AnalogChannelConfigInfos
        {
            get => analogChannelConfigInfos;
            set
            {
                analogChannelConfigInfos = value;
            }
        }

        /// <summary>
        /// The getter reports only the first channel's factor, or 1 when the list is empty, while
        /// the setter writes to every channel; for example, with factors 2 and 3 it reads 2, and
        /// setting 5 makes both 5.
        /// </summary>
        public decimal OverallConversionFactor
        {
            get
            {
                if (AnalogChannelConfigInfos.Count > 0)
                { 
                    return AnalogChannelConfigInfos[0].ConversionFactor;    
                }
                return 1;

            }
            set
            {
                foreach (AnalogChannelConfigInfo analogChannelConfigInfo in AnalogChannelConfigInfos)
                {
                    analogChannelConfigInfo.ConversionFactor = value;
                }
            }
        }

        public bool IsGainVisible
        {
            get => isGainVisible;
            set
            {
                isGainVisible = value;
            }
        }

        /// <summary>
        /// Fills the list from GetDummyChannelSettings (three channels keyed 60 to 62) and wraps
        /// those objects directly without copying; IsGainVisible stays false.
        /// </summary>
        public AnalogChannelsViewModel()
        {
            AnalogChannelConfigInfos = new ObservableCollection<AnalogChannelConfigInfo>();

            AuxiliaryChannelsSettings channelsSettings = AuxiliaryChannelsSettings.GetDummyChannelSettings();
            PhysicalUnitInfoHandler handler = PhysicalUnitInfoHandler.GetDummyHandler();

            int i = 0;
            foreach (AuxiliaryChannelSettings auxiliaryChannelSettings in channelsSettings.AuxiliaryChannelConfigurations.Values)
            {
                AnalogChannelConfigInfo analogChannelConfigInfo = new AnalogChannelConfigInfo(auxiliaryChannelSettings,false); 
                // Index is a 1-based display position that has nothing to do with HardwareID; the
                // third channel enumerated gets 3.
                analogChannelConfigInfo.Index = i+1;
                this.AnalogChannelConfigInfos.Add(analogChannelConfigInfo);
                i++;
            }
        }

        /// <summary>
        /// debugMode sets IsGainVisible, and each wrapper receives the same flag.
        /// </summary>
        public AnalogChannelsViewModel(AuxiliaryChannelsSettings channelsSettings, PhysicalUnitInfoHandler handler, bool debugMode)
        {
            IsGainVisible = debugMode;
            AnalogChannelConfigInfos = new ObservableCollection<AnalogChannelConfigInfo>();
            int i = 0;
            foreach (AuxiliaryChannelSettings auxiliaryChannelSettings in channelsSettings.AuxiliaryChannelConfigurations.Values)
            {
                // Wrapping a copy keeps edits in the view out of channelsSettings until
                // GetChannelSettingsFromViewModel is called.
                AnalogChannelConfigInfo analogChannelConfigInfo = new AnalogChannelConfigInfo(AuxiliaryChannelSettings.Copy(auxiliaryChannelSettings), IsGainVisible);
                analogChannelConfigInfo.Index = i+1; 
                this.AnalogChannelConfigInfos.Add(analogChannelConfigInfo);
                i++;
            }
        }

        /// <summary>
        /// The returned collection has Version 1 and holds the wrapped objects themselves, not
        /// copies, so later edits in the view still change it. Two wrappers with the same
        /// HardwareID make Dictionary.Add throw.
        /// </summary>
        public AuxiliaryChannelsSettings GetChannelSettingsFromViewModel()
        {
            AuxiliaryChannelsSettings channelsSettingsVMCopy = new AuxiliaryChannelsSettings();

            foreach (AnalogChannelConfigInfo analogChannelConfigInfo in AnalogChannelConfigInfos)
            {
                channelsSettingsVMCopy.AuxiliaryChannelConfigurations.Add(analogChannelConfigInfo.channelSettings.HardwareID, analogChannelConfigInfo.channelSettings);
            }

            return channelsSettingsVMCopy;
        
        }

    }
}
