/*
 * Holds the persisted W2100 video-sync options: the enable flag and the frame rate, serialized to
 * XML with YAXLib. The dig-in/out assignment collection travels with the object but is excluded
 * from XML. A new instance has version 1, is disabled, runs at 50 fps and gets an empty assignment
 * collection.
 */
using System;
using System.Collections.ObjectModel;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using YAXLib;

namespace AlnoTra.SysaLio.W2100VideoSync
{
    public class W2100VideoSyncSettings : Settings
    {
        /// <summary>
        /// These are the frame rates offered in the selection list; the list is static and shared
        /// by all instances.
        /// </summary>
        public static ObservableCollection<int> AvailableFrameRates = new ObservableCollection<int> {10, 20, 25, 40, 50};
        public static int MaxNumberOfCameras = 4;

        private bool _isEnabled;
        private int _frameRate;

        private W2100VideoDigInOutAssignmentCollection _digInOutAssignmentCollection;

        public bool IsEnabled
        {
            get => _isEnabled;
            set => _isEnabled = value;
        }

        public int FrameRate
        {
            get => _frameRate;
            set => _frameRate = value;
        }

        /// <summary>
        /// This collection is excluded from the XML, so it is not saved with the other settings;
        /// only this class can replace the instance.
        /// </summary>
        [YAXDontSerializeAttribute]
        public W2100VideoDigInOutAssignmentCollection DigOutAssignment
        {
            get => _digInOutAssignmentCollection;
            private set => _digInOutAssignmentCollection = value;
        }

        public W2100VideoSyncSettings()
        {
            Version = 1;
            IsEnabled = false;
            FrameRate = 50;
            DigOutAssignment = new W2100VideoDigInOutAssignmentCollection();
        }

        public override string GetXmlString()
        {
            // Serializes the whole object through YaxSerialization, which respects the exclusion
            // attribute above.
            return YaxSerialization.ToXmlString(this);
        }
    }
}
