/*
 * Declares two nested state enums: EnStgState has Off, On and Disconnected, and EnRecorderState
 * places Standby between Off and On.
 */
namespace ExperimenterMain
{
    internal partial class MainWindowViewModel : CommonGui.MainWindowViewModelBase
    {
        public enum EnStgState
        {
            Off = 0,
            On = 1,
            Disconnected = 2
        }

        public enum EnRecorderState
        {
            Off = 0,
            Standby = 1,
            On = 2
        }
        
    }
}
