/*
 * Holds the layout settings for one MEA: its identifier, which headstage connector it sits on, how
 * many electrode channels it has, a selection flag and the offset of its first hardware ID. YAXLib
 * attributes control the XML form: some members are skipped entirely, and others get a default
 * when their element is absent. Copy builds a new instance from the current values.
 */
using System;
using Branelor.DeviceTools;
using GalteLio;
using GalteLio.Layout;
using YAXLib;

namespace AlnoTra.SysaLio
{
    public class MeaLayoutInfo
    {
        MeaIdentifier mea;
        public MeaIdentifier Mea
        {
            get { return mea; }
            set { mea = value; }
        }

        /// <summary>
        /// Starts at 0 when neither constructor sets it.
        /// </summary>
        int headstageConnectorIndex = 0;
        public int HeadstageConnectorIndex
        {
            get { return headstageConnectorIndex; }
            set { headstageConnectorIndex = value; }
        }

        /// <summary>
        /// YAXLib skips this field and property, so their value is never read from XML and must be
        /// set by code.
        /// </summary>
        [YAXDontSerialize]
        int headstageConnectorIndexDeserialized;
        [YAXDontSerialize]
        public int HeadstageConnectorIndexDeserialized
        {
            get { return this.headstageConnectorIndexDeserialized; }
            set { this.headstageConnectorIndexDeserialized = value; }
        }

        private int numChannels;
        public int NumberOfElectrodeChannels
        {
            get { return numChannels; }
            set { numChannels = value; }
        }

        private bool selected;
        /// <summary>
        /// If the element is missing when loading, YAXLib ignores the error and uses false.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        /// <summary>
        /// A read-only alias of HeadstageConnectorIndex, kept out of XML so the index is stored
        /// only once.
        /// </summary>
        [YAXDontSerialize]
        public int W2100TimeSlot { get { return this.HeadstageConnectorIndex; } }

        Int32 offsetOfFirstHardwareID;
        /// <summary>
        /// A missing element loads as -1, but an instance built in code starts at 0.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = -1)]
        public Int32 OffsetOfFirstHardwareID
        {
            get { return offsetOfFirstHardwareID; }
            set { offsetOfFirstHardwareID = value; }
        }

        EnMe2100ReferenceElectrodeSwitchPosition m_me2100ReferenceELectrodeSwitchPosition;

        /// <summary>
        /// Neither ME2100 reference setting is persisted, so after loading both hold the enum's
        /// zero value.
        /// </summary>
        [YAXDontSerialize]
        public EnMe2100ReferenceElectrodeSwitchPosition Me2100ReferenceElectrodeSwitchPosition
        {
            get { return m_me2100ReferenceELectrodeSwitchPosition; }
            set { this.m_me2100ReferenceELectrodeSwitchPosition = value; }
        }

        EnMe2100ReferenceElectrodeMode m_me2100_referenceElectrodeMode;

        [YAXDontSerialize]
        public EnMe2100ReferenceElectrodeMode Me2100ReferenceElectrodeMode
        {
            get { return m_me2100_referenceElectrodeMode; }
            set { m_me2100_referenceElectrodeMode = value; }
        }

        public MeaLayoutInfo()
        {
        }

        public MeaLayoutInfo(string meaID, string meaName,
          int headstageConnectorIndex, int numChannels)
        {
            this.NumberOfElectrodeChannels = numChannels;

            this.Mea = new MeaIdentifier()
            {
                MeaID = meaID,
                MeaName = meaName,
            };
            this.HeadstageConnectorIndex = headstageConnectorIndex;
        }

        public MeaLayoutInfo Copy()
        {
            // Throws NullReferenceException when Mea is null, as it is after the parameterless
            // constructor.
            MeaLayoutInfo info = new MeaLayoutInfo()
            {
                Mea = this.Mea.Copy(),
                HeadstageConnectorIndex = this.HeadstageConnectorIndex,
                NumberOfElectrodeChannels = this.NumberOfElectrodeChannels,
                OffsetOfFirstHardwareID = this.OffsetOfFirstHardwareID,
                Me2100ReferenceElectrodeSwitchPosition = this.Me2100ReferenceElectrodeSwitchPosition,
                Me2100ReferenceElectrodeMode = this.Me2100ReferenceElectrodeMode,
            };

            return info;
        }

    }
}
