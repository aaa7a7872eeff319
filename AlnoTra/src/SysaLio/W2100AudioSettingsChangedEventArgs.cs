/*
 * Carries two freely settable values for an audio-settings change: whether audio settings are
 * activated and which virtual device number they concern.
 */
using System.Runtime.CompilerServices;
using System.Windows;

namespace AlnoTra.SysaLio


{
    public class W2100AudioSettingsChangedEventArgs
    {
        private bool myAudioSettingsActivated;
        private int myVirtualDevice;

        public bool AudioSettingsActivated
        {
            get { return myAudioSettingsActivated; }
            set { myAudioSettingsActivated = value; }
        }

        public int VirtualDevice
        {
            get { return myVirtualDevice; }
            set { myVirtualDevice = value; }
        }

    }

}
