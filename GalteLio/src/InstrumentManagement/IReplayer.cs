/*
 * Contract for a replayer that is given its data file path.
 */
namespace GalteLio.InstrumentManagement
{
    public interface IReplayer
    {
        void SetDataPath(string pathToReplayerDataFiles);
    }
}
