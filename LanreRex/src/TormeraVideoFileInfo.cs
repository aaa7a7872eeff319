using System.IO;

#pragma warning disable CA1416 // Validate platform compatibility // Must compile for all platforms

namespace LanreRex
{
    /// <summary>
    /// Tormera video file info.
    /// </summary>
	public class TormeraVideoFileInfo
    {
        /// <summary>
        /// Gets or sets the filename.
        /// </summary>
        /// <value>The filename.</value>
        public string Filename    { get; set; }
        
        public string FilenameWithoutPath{
            get => Path.GetFileName(Filename);
        }

        /// <summary>
        /// Null when the file is at a drive root or Filename is null.
        /// </summary>
        public string DiretoryName{
            get => Path.GetDirectoryName(Filename);
        }
    }
}
