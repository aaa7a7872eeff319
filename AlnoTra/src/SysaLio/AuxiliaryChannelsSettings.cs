/*
 * Stores a collection of auxiliary channel settings keyed by hardware ID, which YAXLib serializes
 * as a named dictionary. The collection can be built empty, from an ADC channel group, or as three
 * dummy channels. After it is built, callers can read the gain of each channel, switch offset
 * correction on or off for every channel, or store the correction offset of one channel.
 */
using Branelor.DeviceTools;
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using YAXLib;
using WpfTools;

namespace AlnoTra.SysaLio
{
    public class AuxiliaryChannelsSettings
    {
        private int version;
        private Dictionary<int, AuxiliaryChannelSettings> auxiliaryChannelConfigurations;

        /// <summary>
        /// Both constructors set Version to 1, and the setter is private, so outside code can only
        /// read it.
        /// </summary>
        public int Version 
        {
            get => version;
            private set
            {
                version = value;
            }
        }

        /// <summary>
        /// Sets the XML element names used for each pair, its key and its value.
        /// </summary>
        [YAXDictionary(EachPairName = "AuxiliaryChannelConfiguration", KeyName = "HardwareID", ValueName = "AuxiliaryChannelSettings")]
        public Dictionary<int,AuxiliaryChannelSettings> AuxiliaryChannelConfigurations 
        {
            get => auxiliaryChannelConfigurations;
            set
            {
                auxiliaryChannelConfigurations = value;
            }
        }

        public AuxiliaryChannelsSettings()
        {
            Version = 1;
            AuxiliaryChannelConfigurations = new Dictionary<int, AuxiliaryChannelSettings>();
        }

        /// <summary>
        /// Creates one channel for each available hardware ID. Only the first is enabled, names run
        /// "1", "2", … in enumeration order, and every channel gets the same conversion factor from
        /// infoHandler and the unit "V". For IDs 10 and 11: "1" is enabled and "2" is disabled. A
        /// repeated ID makes Add throw.
        /// </summary>
        public AuxiliaryChannelsSettings(AdcChannelGroup analogChannelGroup, PhysicalUnitInfoHandler infoHandler)
        {
            this.Version = 1;

            AuxiliaryChannelConfigurations = new Dictionary<int, AuxiliaryChannelSettings>();

            int index = 0;
            foreach (int hardwareID in analogChannelGroup.GetAvailableHardwareIDs())
            {
                AuxiliaryChannelSettings analogChannel = new AuxiliaryChannelSettings();
                analogChannel.HardwareID = hardwareID;
                analogChannel.Enabled = index == 0;
                analogChannel.Name = (index + 1).ToString();
                analogChannel.ConversionFactor = infoHandler.GetConversionFactor();
                analogChannel.Gain = 1.0m;
                analogChannel.UnitString = AnalogChannelsViewModel.Volt;
                analogChannel.Offset = 0;

                AuxiliaryChannelConfigurations.Add(hardwareID, analogChannel);
                index++;
            }
        }

        /// <summary>
        /// Builds three default channels under keys 60, 61 and 62, and enables only the first.
        /// Their HardwareID property stays 0, so it differs from the dictionary key.
        /// </summary>
        public static AuxiliaryChannelsSettings GetDummyChannelSettings()
        {
            AuxiliaryChannelsSettings channelsSettings = new AuxiliaryChannelsSettings();
            
            for (int i = 0; i < 3; i++)
            {
                AuxiliaryChannelSettings analogSettings = new AuxiliaryChannelSettings();
                int value = i;

                switch (value)
                {
                    case 0:
                        analogSettings.Enabled = true;
                        break;
                    default:
                        break;
                }
                channelsSettings.AuxiliaryChannelConfigurations.Add(60 + i, analogSettings);    
            }

            return channelsSettings;
        }

        /// <summary>
        /// Returns a new map from each dictionary key to that channel's gain; it uses the key, not
        /// the HardwareID property.
        /// </summary>
        public Dictionary<int, decimal> GetGainSettings()
        {
            Dictionary<int, decimal> hwID2GainDict = new Dictionary<int, decimal>();

            foreach (KeyValuePair<int,AuxiliaryChannelSettings> keyValue in this.AuxiliaryChannelConfigurations)
            {
                hwID2GainDict.Add(keyValue.Key, keyValue.Value.Gain);
            }

            return hwID2GainDict;
        }

        /// <summary>
        /// Sets the flag on every channel. Switching off also sets each stored correction offset to
        /// 0, while switching on keeps the offsets already stored.
        /// </summary>
        public void SetOffsetCorrectionOnOfAll(bool on)
        {
            foreach (KeyValuePair<int,AuxiliaryChannelSettings> keyValPair in this.AuxiliaryChannelConfigurations)
            {
                keyValPair.Value.IsOffsetCorrectionOn = on;

                // Reset the offset value
                if (on == false)
                {
                    keyValPair.Value.OffsetCorrectionOffset = 0;
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when hwid is not a key, and does not change
        /// IsOffsetCorrectionOn.
        /// </summary>
        public void SetOffsetValue(int hwid, long val) 
        {
            this.AuxiliaryChannelConfigurations[hwid].OffsetCorrectionOffset = val;
        }
    }
}
