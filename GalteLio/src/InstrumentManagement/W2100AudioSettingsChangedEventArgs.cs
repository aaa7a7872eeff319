/*
 * Event marker for W2100 audio settings changes. It carries no data.
 */
namespace GalteLio.InstrumentManagement
{
    public class W2100AudioSettingsChangedEventArgs
    {
        public W2100AudioSettingsChangedEventArgs()
        {

        }
    }
}
