using System;
using System.Windows.Media.Imaging;

namespace CommonGui
{
    /// <summary>
    /// An experiment setup file as the load dialog and the list of recently used setups show it:
    /// the file's information with the name it was first saved under, its preview picture and when
    /// it was last used.
    /// </summary>
    public class ExperimentFileInfo : Branelor.DataInterface.ExperimentFileInfo
    {
        public string OriginalFileName { get; set; }

        public BitmapImage SetupBitmapImage { get; set; }

        public DateTime LastUsedTime { get; set; }
    }
}
