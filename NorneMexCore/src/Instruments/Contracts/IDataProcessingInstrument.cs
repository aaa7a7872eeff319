using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories;

namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// An instrument that processes the data arriving at its in ports while data processing runs.
    /// </summary>
    public interface IDataProcessingInstrument : IMultichannelSuiteInstrument
    {
        ResultTuple StartDataProcessing(bool startQueue, StartDataProcessingEventArgs args);

        ResultTuple StopDataProcessing(bool miniRecordingFinished);

        ResultTuple SuspendDataProcessing();

        ResultTuple ResumeDataProcessing(long currentTimeStampInNanoSeconds);

        bool InstrumentFinishedInAnalyzerMode();

        bool IsDataQueueEmpty();
    }
}
