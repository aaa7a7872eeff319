/*
 * Contract for starting and stopping stimulation, closing down, and tool connection state.
 */
using Branelor.Tools;

namespace GalteLio.InstrumentManagement
{
    public interface IStimulator
    {
        ResultTuple StartAllStimulators();

        ResultTuple StopStimulation();

        void HandleCloseDown();

        void SetStimulationToolStimulatorConnected(bool connected);
    }
}
