/*
 * Builds the data behind the analog output dialog: one input channel list per headstage slot and
 * two output lists of numbered slots, each naming the source channel that feeds its output. A
 * source channel is encoded as headstage*512 plus a per-headstage number, made from layout
 * display-name keys by subtracting the electrode counts of earlier headstages. The output lists
 * undo that encoding to find labels. Input entries start selected when their encoded ID appears
 * among the given source channels. SetAnalogOutSource forwards each later change to the callback
 * given at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;

namespace AlnoTra.SysaLio.ScuAnalogOutDialog
{
    public class DlgScuAnalogOutViewModel
    {
        private Action<int,int> _evtSourceChannelChanged;
        /// <summary>
        /// Enabled, SerialNumbers and InChannelLists run in parallel, with one entry per slot below
        /// maxNumberOfHeadstages, in slot order.
        /// </summary>
        private ObservableCollection<bool> _enabled;
        private ObservableCollection<string> _serialNumbers;
        private List<ObservableCollection<ChannelInfo>> _inChannelLists;
        /// <summary>
        /// Always two lists after construction: the first half of the source channels goes to the
        /// first, the rest to the second.
        /// </summary>
        private List<ObservableCollection<ExtendedChannelInfo>> _outChannelLists;

        public Action<int, int> EvtSourceChannelChanged { get => _evtSourceChannelChanged; set => _evtSourceChannelChanged = value; }
        public ObservableCollection<bool> Enabled { get => _enabled; set => _enabled = value; }
        public ObservableCollection<string> SerialNumbers { get => _serialNumbers; set => _serialNumbers = value; }
        public List<ObservableCollection<ChannelInfo>> InChannelLists { get => _inChannelLists; set => _inChannelLists = value; }
        public List<ObservableCollection<ExtendedChannelInfo>> OutChannelLists { get => _outChannelLists; set => _outChannelLists = value; }

        /// <summary>
        /// headstageInfos tuples are (headstage ID, serial number, electrode count); sourceChannels
        /// holds the encoded source of each output, in output order.
        /// </summary>
        public DlgScuAnalogOutViewModel(
            int maxNumberOfHeadstages, 
            List<(int, string, int)> headstageInfos,
            List<int> sourceChannels,
            MeaLayout meaLayout,
            Action<int, int> sourceChannelChangedHandler)
        {
            EvtSourceChannelChanged += sourceChannelChangedHandler;
            Enabled = new ObservableCollection<bool>();
            SerialNumbers = new ObservableCollection<string>();
            InChannelLists = new List<ObservableCollection<ChannelInfo>>();

            var cumSumNumberOfElectrodes = 0;
            for (var i = 0; i < maxNumberOfHeadstages; ++i)
            {
                foreach (var (headstageID, serialNumber, numberOfElectrodes) in headstageInfos)
                {
                    if (i == headstageID)
                    {
                        // The SortedDictionary puts each input list in display-key order.
                        var channelNames = new SortedDictionary<int, string>(
                            meaLayout.GetDisplayElectrodeArrayLayout(i).GetChannelDisplayNames(false));
                        Enabled.Add(true);
                        SerialNumbers.Add(serialNumber);
                        // Example: slot 0 with 32 electrodes yields IDs 0..31 and raises the
                        // running sum to 32; on slot 1, key 40 becomes 1*512 + 40 - 32 = 520.
                        InChannelLists.Add(new ObservableCollection<ChannelInfo>(
                            channelNames.Select(kvp => new ChannelInfo(i, i*512 + kvp.Key - cumSumNumberOfElectrodes, kvp.Value, sourceChannels.Contains(i*512 + kvp.Key - cumSumNumberOfElectrodes))).ToList()));
                        cumSumNumberOfElectrodes += numberOfElectrodes;
                        break;
                    }
                }
                // No tuple had this slot's ID, so a disabled placeholder of 32 invalid channels
                // keeps the three collections aligned with slot numbers.
                if (InChannelLists.Count <= i)
                {
                    Enabled.Add(false);
                    SerialNumbers.Add(Me2100HeadstageSetting.MakeInvalidMe2100HeadstageSerialNumber(i + 1));
                    InChannelLists.Add(new ObservableCollection<ChannelInfo>(
                        Enumerable.Range(0, 32).Select(i => ChannelInfo.MakeInvalidChannel()).ToList()));
                }
            }

            OutChannelLists = new List<ObservableCollection<ExtendedChannelInfo>>
            {
                new ObservableCollection<ExtendedChannelInfo>(),
                new ObservableCollection<ExtendedChannelInfo>()
            };
            for (var i = 0; i < sourceChannels.Count; ++i)
            {
                // Decoding 520 gives headstage 520/512 = 1 and channel 520 % 512 = 8.
                var headstageID = sourceChannels[i]/512;
                var sourceChannelID = sourceChannels[i] % 512;
                ChannelInfo channelInfo;
                // A value above the largest ID in that headstage's input list cannot name one of
                // its channels and becomes the invalid channel.
                if (sourceChannels[i] <= InChannelLists[headstageID].Max(j => j.SourceChannelID))
                {
                    var channelNames = new SortedDictionary<int, string>(
                        meaLayout.GetDisplayElectrodeArrayLayout(headstageID).GetChannelDisplayNames(false));
                    // Adding back the electrode counts of lower-numbered headstages restores the
                    // display key, 8 + 32 = 40 in the example.
                    cumSumNumberOfElectrodes = headstageInfos.Where(x=>x.Item1 < headstageID).Sum(x => x.Item3);
                    if (channelNames.ContainsKey(sourceChannelID+cumSumNumberOfElectrodes))
                    {
                        var label = channelNames[sourceChannelID+cumSumNumberOfElectrodes];
                        channelInfo = new ChannelInfo(headstageID, sourceChannels[i], label, false);
                    }
                    else
                    {
                        channelInfo = ChannelInfo.MakeInvalidChannel();
                    }
                }
                else
                {
                    channelInfo = ChannelInfo.MakeInvalidChannel();
                }

                // With 64 source channels, positions 0..31 fill the first list as Index 1..32 and
                // 32..63 the second as Index 1..32; an odd count gives the second list the extra
                // entry.
                if (i < sourceChannels.Count / 2)
                {
                    OutChannelLists[0].Add(new ExtendedChannelInfo(i + 1, channelInfo));
                }
                else
                {
                    OutChannelLists[1].Add(new ExtendedChannelInfo(i - sourceChannels.Count / 2 + 1, channelInfo));
                }
            }
        }

        /// <summary>
        /// outChannelId is the flattened number the dialog computes; nothing happens when no
        /// handler is attached.
        /// </summary>
        public void SetAnalogOutSource(int outChannelId, int sourceChannelId)
        {
            EvtSourceChannelChanged?.Invoke(outChannelId, sourceChannelId);
        }

        /// <summary>
        /// Identity is the headstage ID plus source channel ID; only IsSelected can change, and
        /// only its setter raises PropertyChanged.
        /// </summary>
        public class ChannelInfo : INotifyPropertyChanged
        {
            private bool m_IsSelected;
            private readonly int m_HeadstageID;
            private readonly int m_SourceChannelID;
            private readonly string m_Label;

            /// <summary>
            /// Each call returns a new object, so callers compare invalid channels with Equals,
            /// which treats all of them as equal.
            /// </summary>
            public static ChannelInfo MakeInvalidChannel()
            {
                return new ChannelInfo(-1, 2047, "X", false);
            }

            public int HeadstageID => m_HeadstageID;
            public int SourceChannelID => m_SourceChannelID;
            public string Label => m_Label;
            public bool IsSelected
            {
                get => this.m_IsSelected;
                set
                {
                    this.m_IsSelected = value;
                    OnNotifyPropertyChanged();
                }
            }

            public ChannelInfo(int headstageId, int sourceChannelID, string label, bool isSelected)
            {
                this.m_HeadstageID = headstageId;
                this.m_SourceChannelID = sourceChannelID;
                this.m_Label = label;
                this.IsSelected = isSelected;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Label and IsSelected are ignored, so a relabelled copy of an input entry equals the
            /// original.
            /// </summary>
            protected bool Equals(ChannelInfo other)
            {
                return m_HeadstageID == other.m_HeadstageID && m_SourceChannelID == other.m_SourceChannelID;
            }

            public override bool Equals(object obj)
            {
                if (obj is null) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((ChannelInfo) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Hashes the same two fields Equals compares, so equal channels hash alike;
                    // unchecked lets the multiplication wrap.
                    return (m_HeadstageID * 397) ^ m_SourceChannelID;
                }
            }

            /// <summary>
            /// CallerMemberName fills in the calling property's name, here IsSelected.
            /// </summary>
            private void OnNotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        /// <summary>
        /// Pairs a 1-based output slot number with the channel feeding it; the dialog replaces
        /// whole instances rather than setting these properties.
        /// </summary>
        public class ExtendedChannelInfo
        {
            private int _index;
            private ChannelInfo _channelInfo;

            public int Index
            {
                get => _index;
                set => _index = value;
            }

            public ChannelInfo ChannelInfo
            {
                get => _channelInfo;
                set => _channelInfo = value;
            }

            public ExtendedChannelInfo(int index, ChannelInfo channelInfo)
            {
                this.Index = index;
                this.ChannelInfo = channelInfo;
            }
        }
    }
}
