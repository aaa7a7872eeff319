using Branelor.DataStream;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Streams;
using System.Collections.Generic;
using System.Linq;

namespace CommonInstruments.CommonRecorder
{
    public class TriggerStreamEntityInfo
    {
        public StreamID StreamID => StreamInfo?.TriggerStreamID;
        public TriggerStreamInfo StreamInfo { get; set; }
        public InfoStreamEvent InfoTriggerStream { get; set; }
        public InfoEvent InfoEvent { get; set; }

        public bool IsSingleInfoEvent { get; set; }

        public string DisplayName
        {
            get
            {
                var text = string.Format("{0} ({1})", StreamInfo.TriggerStreamID.Name, StreamInfo.SourceInstrumentID.Instance);
                if( IsSingleInfoEvent)
                {
                    return text;
                }

                return text + ": " + InfoEvent.Label;
            }
        }
    }

    public class TriggerStreamEntityInfos
    {
        public List<TriggerStreamEntityInfo> Infos { get; set; }
        public TriggerStreamEntityInfos()
        {
            Infos = new List<TriggerStreamEntityInfo>();
        }

        public void AddInfo(TriggerStreamInfo streamInfo,  InfoStreamEvent ise)
        {
            if(ise == null)
            {
                return;
            }

            if(ise.Entities.Count == 0)
            {
                // WORKAROUND: MEArec simulation provides no information => use TriggerInfo to add a "default" entry
                var defaultEntry = new TriggerStreamEntityInfo {
                    StreamInfo = streamInfo,
                    InfoEvent = null,
                    IsSingleInfoEvent = true,       // no suffix is appended at info text,
                    InfoTriggerStream = ise
                };

                Infos.Add(defaultEntry);
                return;
            }

            bool isSingleInfoEvent = ise.Entities.Count == 1;

            foreach (var ie in ise.Entities.GetItems().OrderBy(e => e.Key))     // kind of Cast. GetItems returns entities of types InfoUserEvent, InfoSystemEvent and InfoTTL; the latter 2 does not contain a label
            {
                var tsei = new TriggerStreamEntityInfo {
                    StreamInfo = streamInfo,
                    InfoEvent = ie.Value,
                    InfoTriggerStream = ise,
                    IsSingleInfoEvent = isSingleInfoEvent
                };
                Infos.Add(tsei);
            }
        }

        public void AddInfo(TriggerStreamInfo streamInfo, InfoStreamEvent ise, int groupID)
        {
            if (ise == null)
            {
                return;
            }

            if (ise.Entities.Count == 0)
            {
                // WORKAROUND: MEArec simulation provides no information => use TriggerInfo to add a "default" entry
                var defaultEntry = new TriggerStreamEntityInfo
                {
                    StreamInfo = streamInfo,
                    InfoEvent = null,
                    IsSingleInfoEvent = true,       // no suffix is appended at info text,
                    InfoTriggerStream = ise
                };

                Infos.Add(defaultEntry);
                return;
            }

            bool isSingleInfoEvent = ise.Entities.Count == 1;

            foreach (var ie in ise.Entities.GetItems().OrderBy(e=>e.Key))     // kind of Cast. GetItems returns entities of types InfoUserEvent, InfoSystemEvent and InfoTTL; the latter 2 does not contain a label
            {
                if( ie.Value.GroupID == groupID)
                {
                    var tsei = new TriggerStreamEntityInfo
                    {
                        StreamInfo = streamInfo,
                        InfoEvent = ie.Value,
                        InfoTriggerStream = ise,
                        IsSingleInfoEvent = isSingleInfoEvent
                    };
                    Infos.Add(tsei);
                }
            }
        }
    }
}
