/*
 * Holds the configuration for the realtime feedback logic as a set of lists indexed by digital
 * channel, alongside scalar timing values, and is written to and read from XML through YAXLib
 * attributes. The constructor fills every list for a single digital channel, so a fresh instance
 * is already consistent before anything else runs. Initialize must be called after
 * NumberOfDigitalChannels changes so that the channel state map, the layout and the associated
 * lists are rebuilt with one entry per channel. The properties store and return the list
 * references they are given, so callers share those lists with this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorneMex.Core.Streams;
using YAXLib;

namespace AlnoTra.SysaLio.RealtimeFeedback
{
    /// <summary>
    /// The settings for the realtime feedback logic. 
    /// </summary>
    public class RealtimeFeedbackLogicSettings : NorneMex.Core.Instruments.Accessories.Settings
    {
        #region Constants

        /// <summary>
        /// Stored in the inherited Version property by the constructor.
        /// </summary>
        const int VERSION = 1;

        #endregion Constants

        #region Private Fields

        private int _NumberOfDigitalChannels;
        /// <summary>
        /// One entry per digital channel once Initialize has run; empty straight after
        /// construction.
        /// </summary>
        private List<ChannelStateMap> _ChannelStateMap;
        private int _TimeWindow;
        private int _EventDuration;
        /// <summary>
        /// Like RateMode, RateCombination and DigOut, sized to NumberOfDigitalChannels only in the
        /// constructor; Initialize leaves these four lists as they are.
        /// </summary>
        private List<int> _SpikeCount;
        private List<EnRateMode> _RateMode;
        private List<EnRateCombination> _RateCombination;
        private int _Deadtime;
        private List<int> _DigOut;
        private List<BranelorUserControls.MultiwellLayoutSettings> _MultiwellLayoutSettings;
        /// <summary>
        /// Marked YAXDontSerialize, so it is never written to XML and a loaded instance holds
        /// whatever the constructor or a later Initialize put there.
        /// </summary>
        private List<List<int>> _AssociatedList;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Gets or sets the number digital channels.
        /// </summary>
        public int NumberOfDigitalChannels
        {
            get 
            {
                return this._NumberOfDigitalChannels;
            }
            set
            {
               this._NumberOfDigitalChannels = value;
            }
        }

        /// <summary>
        /// Gets or sets the ChannelStateMap.
        /// </summary>
        public List<ChannelStateMap> ChannelStateMap
        {
            get
            {
                return this._ChannelStateMap;
            }
            set
            {
                this._ChannelStateMap = value;
            }
        }

        /// <summary>
        /// Gets or sets the time window length.
        /// </summary>
        public int TimeWindow
        {
            get
            {
                return this._TimeWindow;
            }
            set
            {
                this._TimeWindow = value;
            }
        }

        /// <summary>
        /// Gets or sets the event duration.
        /// </summary>
        public int EventDuration
        {
            get
            {
                return this._EventDuration;
            }
            set
            {
                this._EventDuration = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of spikes.
        /// </summary>
        public List<int> SpikeCount
        {
            get
            {
                return this._SpikeCount;
            }
            set
            {
                this._SpikeCount = value;
            }
        }

        /// <summary>
        /// Gets or sets the rate modes.
        /// </summary>
        public List<EnRateMode> RateMode
        {
            get
            {
                return this._RateMode;
            }
            set
            {
                this._RateMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the rate combination.
        /// </summary>
        public List<EnRateCombination> RateCombination
        {
            get
            {
                return this._RateCombination;
            }
            set
            {
                this._RateCombination = value;
            }
        }

        /// <summary>
        /// Gets or sets the deadtime.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 1)]
        public int Deadtime
        {
            // When the Deadtime element is missing from the XML, YAXLib raises no error and uses
            // the default value of 1.
            get
            {
                return this._Deadtime;
            }
            set
            {
                this._Deadtime = value;
            }
        }

        /// <summary>
        /// Gets or sets the digital output channels.
        /// </summary>
        public List<int> DigOut
        {
            get
            {
                return this._DigOut;
            }
            set
            {
                this._DigOut = value;
            }
        }

        /// <summary>
        /// Gets or sets the layout settings.
        /// </summary>
        public List<BranelorUserControls.MultiwellLayoutSettings> MultiwellLayoutSettings
        {
            get
            {
                return this._MultiwellLayoutSettings;
            }
            set
            {
                this._MultiwellLayoutSettings = value;
            }
        }

        /// <summary>
        /// Gets or sets the associated list.
        /// </summary>
        [YAXDontSerialize]
        public List<List<int>> AssociatedList
        {
            get
            {
                return this._AssociatedList;
            }
            set
            {
                this._AssociatedList = value;
            }
        }

        #endregion Public Properties

        #region Contructors
        /// <summary>
        /// Default instance for one digital channel: TimeWindow 50, EventDuration 1, Deadtime 1.
        /// </summary>
        public RealtimeFeedbackLogicSettings()
        {
            this.Version = VERSION;
            this.TimeWindow = 50;
            this.EventDuration = 1;
            this.Deadtime = 1;
            // Must be set before the Enumerable calls below, which read it to decide how many
            // entries to create.
            this.NumberOfDigitalChannels = 1;
            this.ChannelStateMap = new List<ChannelStateMap>();
            // Starts with one default layout to match the single default channel.
            this.MultiwellLayoutSettings = new List<BranelorUserControls.MultiwellLayoutSettings> { new BranelorUserControls.MultiwellLayoutSettings() };
            this.AssociatedList = new List<List<int>> { new List<int>() };
            // With one channel this gives SpikeCount [1], RateMode [OverallRate], RateCombination
            // [And] and DigOut [0].
            this.SpikeCount = Enumerable.Repeat(1, this.NumberOfDigitalChannels).ToList();
            this.RateMode = Enumerable.Repeat(EnRateMode.OverallRate, this.NumberOfDigitalChannels).ToList();
            this.RateCombination = Enumerable.Repeat(EnRateCombination.And, this.NumberOfDigitalChannels).ToList();
            // Assigns output channels 0 to N-1 in order; with three channels this would give [0,
            // 1, 2].
            this.DigOut = Enumerable.Range(0, this.NumberOfDigitalChannels).ToList();
        }
        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Initialize the RealtimeFeedbackLogicSettings.
        /// </summary>
        /// <param name="channelStateMap">The channel state map.</param>
        public void Initialize(ChannelStateMap channelStateMap)
        {
            // Clearing first means repeated calls replace the entries instead of appending more;
            // the three lists must not be null, which holds unless a setter has replaced them with
            // null.
            this.ChannelStateMap.Clear();
            this.MultiwellLayoutSettings.Clear();
            this.AssociatedList.Clear();
            for (int i = 0; i < this.NumberOfDigitalChannels; i++)
            {
                // The passed map is never added itself; each channel gets the result of its own
                // Copy() with all channels deselected, so selections start empty for every digital
                // channel.
                this.ChannelStateMap.Add(channelStateMap.Copy().SetAllChannelsSelected(false));
                this.MultiwellLayoutSettings.Add(new BranelorUserControls.MultiwellLayoutSettings());
                this.AssociatedList.Add(new List<int>());
            }
        }
        #endregion Public Methods
    }
}
