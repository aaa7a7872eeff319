using System.Collections.Generic;
using System.Linq;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// The data ports of an instrument: its out ports, its data in ports, and its trigger in port.
    /// Ports are found by the type (and specific type) of their stream.
    /// </summary>
    public class InstrumentPorts
    {
        private readonly List<DataOutPort> dataOutPorts = new List<DataOutPort>();
        private readonly List<DataInPort> dataInPorts = new List<DataInPort>();
        private TriggerInPort triggerInPort;
        private TriggeredDataInPort triggeredDataInPort;

        public void AddDataOutPort(IMultichannelSuiteInstrument owner, EnPortMultiplicity multiplicity, StreamSettings streamSettings)
        {
            dataOutPorts.Add(new DataOutPort(CreatePortID(owner, Port.EnPortType.OutPort, streamSettings), multiplicity, streamSettings));
        }

        public void RemoveDataOutPort(Port outPort)
        {
            dataOutPorts.Remove(outPort as DataOutPort);
        }

        public void AddDataInPort(IMultichannelSuiteInstrument owner, EnPortMultiplicity multiplicity, StreamSettings streamSettings)
        {
            dataInPorts.Add(new DataInPort(CreatePortID(owner, Port.EnPortType.InPort, streamSettings), multiplicity));
        }

        /// <summary>
        /// Adds an in port for each of the streams; each takes streams of every type.
        /// </summary>
        public void AddContinuousDataInPort(IMultichannelSuiteInstrument owner, EnPortMultiplicity multiplicity, List<StreamSettings> streamSettings)
        {
            foreach (StreamSettings settings in streamSettings)
            {
                dataInPorts.Add(new ContinuousDataInPort(CreatePortID(owner, Port.EnPortType.InPort, settings), multiplicity));
            }
        }

        /// <summary>
        /// Adds the instrument's triggered data in port, for the stream type of the first of the streams.
        /// </summary>
        public void AddTriggeredDataInPort(IMultichannelSuiteInstrument owner, EnPortMultiplicity multiplicity, List<StreamSettings> streamSettings)
        {
            triggeredDataInPort = new TriggeredDataInPort(CreatePortID(owner, Port.EnPortType.InPort, streamSettings.First()), multiplicity);
            dataInPorts.Add(triggeredDataInPort);
        }

        public void AddTriggerInPort(IMultichannelSuiteInstrument owner, StreamSettings streamSettings, EnPortMultiplicity multiplicity)
        {
            triggerInPort = new TriggerInPort(CreatePortID(owner, Port.EnPortType.TriggerInPort, streamSettings), multiplicity);
        }

        public List<DataOutPort> GetDataOutPorts()
        {
            return new List<DataOutPort>(dataOutPorts);
        }

        public List<DataInPort> GetDataInPorts()
        {
            return new List<DataInPort>(dataInPorts);
        }

        /// <summary>
        /// The first out port of the stream type, null if there is none.
        /// </summary>
        public DataOutPort GetDataOutPort(EnStreamType enStreamType)
        {
            return dataOutPorts.FirstOrDefault(p => p.ID.StreamType == enStreamType);
        }

        /// <summary>
        /// The out port of the stream type and specific type, null if there is none.
        /// </summary>
        public DataOutPort GetDataOutPort(EnStreamType enStreamType, EnStreamSpecificType enStreamSpecificType)
        {
            return dataOutPorts.FirstOrDefault(p => p.ID.StreamType == enStreamType && p.ID.StreamSpecificType == enStreamSpecificType);
        }

        /// <summary>
        /// The first in port of the stream type; else the first in port that takes every stream
        /// type; null if there is none.
        /// </summary>
        public DataInPort GetDataInPort(EnStreamType enStreamType)
        {
            return dataInPorts.FirstOrDefault(p => p.ID.StreamType == enStreamType) ?? GetInPortForAllTypes();
        }

        /// <summary>
        /// The in port of the stream type and specific type; else, as the diagram links ports by
        /// stream type alone, the first in port of the stream type; else the first in port that
        /// takes every stream type; null if there is none.
        /// </summary>
        public DataInPort GetDataInPort(EnStreamType enStreamType, EnStreamSpecificType enStreamSpecificType)
        {
            return dataInPorts.FirstOrDefault(p => p.ID.StreamType == enStreamType && p.ID.StreamSpecificType == enStreamSpecificType)
                ?? GetDataInPort(enStreamType);
        }

        public TriggerInPort GetTriggerInPort()
        {
            return triggerInPort;
        }

        public TriggeredDataInPort GetTriggeredDataInPort()
        {
            return triggeredDataInPort;
        }

        private DataInPort GetInPortForAllTypes()
        {
            return dataInPorts.OfType<ContinuousDataInPort>().FirstOrDefault();
        }

        private static PortID CreatePortID(IMultichannelSuiteInstrument owner, Port.EnPortType portType, StreamSettings streamSettings)
        {
            return new PortID(owner, streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType, portType);
        }
    }
}
