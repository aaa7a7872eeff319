using System;
using System.Collections.Generic;
using System.Linq;
using NorneMex.Core.Streams;
using Branelor.MeaConfigurations;

namespace AlnoTra.SysaLio.RealtimeFeedback
{
    /// <summary>
    /// The settings for the realtime feedback.
    /// </summary>
    public class RealtimeFeedbackSettings : NorneMex.Core.Instruments.Accessories.Settings
    {
        #region Public Properties

        /// <summary> 
        /// Gets the realtime feedback filter settings.
        /// </summary>
        public RealtimeFeedbackFilterSettings RealtimeFeedbackFilterSettings { get; set; }

        /// <summary>
        /// Gets the realtime feedback detection settings.
        /// </summary>
        public RealtimeFeedbackDetectionSettings RealtimeFeedbackDetectionSettings { get; set; }

        /// <summary>
        /// Gets the realtime feedback logic settings.
        /// </summary>
        public RealtimeFeedbackLogicSettings RealtimeFeedbackLogicSettings { get; set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RealtimeFeedbackSettings"/> class.
        /// </summary>
        public RealtimeFeedbackSettings()
        {
            this.Version = 1;
            this.RealtimeFeedbackFilterSettings = new RealtimeFeedbackFilterSettings();
            this.RealtimeFeedbackDetectionSettings = new RealtimeFeedbackDetectionSettings();
            this.RealtimeFeedbackLogicSettings = new RealtimeFeedbackLogicSettings();
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Initializes the specified MEA layout.
        /// </summary>
        /// <param name="meaLayout">The MEA layout.</param>
        /// <param name="channelStateMap">The channel state map.</param>
        public void Initialize(MeaLayout meaLayout, ChannelStateMap channelStateMap)
        {
            this.RealtimeFeedbackDetectionSettings.Initialize(meaLayout, channelStateMap);
            this.RealtimeFeedbackLogicSettings.Initialize(channelStateMap);
        }

        /// <summary>
        /// Checks whether new settings can be used for old layout or they should be reinitialized.
        /// </summary>
        /// <param name="meaLayout"></param>
        /// <param name="initialChannelStateMap"></param>
        /// <param name="newChannelStateMap"></param>
        public void CheckedInitialization(MeaLayout meaLayout, ChannelStateMap initialChannelStateMap, ChannelStateMap newChannelStateMap)
        {
            // Always starts true, so the layout check below always runs.
            bool useCurrentSettings = true;

            if (useCurrentSettings)
            {
                // check if IDs in the settings are consistent with the loaded layout
                int numOfArrays = meaLayout.GetNumberOfArrays();
                List<int> HWIDs = new List<int>();
                for (int i = 0; i < numOfArrays; i++)
                {
                    List<int> ids = meaLayout.GetHardwareIDsForArray(i);
                    HWIDs.AddRange(ids);
                }
                List<int> elHWIDs = meaLayout.GetElectrodeHardwareIDs();
                // The check compares against the initial map's keys, not the new map; the new map
                // is used only when reinitializing.
                List<int> IDs = initialChannelStateMap.ChannelIDs.Keys.ToList();
                // Both directions are checked: an ID present in the layout but not in the map
                // fails, as does one in the map but not in the layout, so only identical ID sets
                // keep the settings.
                foreach (int id in HWIDs)
                {
                    if (!IDs.Contains(id))
                        useCurrentSettings = false;
                }

                IDs = initialChannelStateMap.ChannelIDs.Keys.ToList();
                foreach (int id in IDs)
                {
                    if (!HWIDs.Contains(id))
                        useCurrentSettings = false;
                }
            }

            // On a mismatch all channel-related settings are rebuilt from the new map, discarding
            // any previous channel selection.
            if (!useCurrentSettings)
                this.Initialize(meaLayout, newChannelStateMap);
        }

        #endregion Public Methods
    }
}
