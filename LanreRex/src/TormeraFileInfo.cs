using System;
using System.IO;

#pragma warning disable CA1416 // Validate platform compatibility // Must compile for all platforms

namespace LanreRex
{
    /// <summary>
    /// Tormera file info.
    /// </summary>
    public class TormeraFileInfo
    {
        /// <summary>
        /// Gets or sets the abet file.
        /// </summary>
        /// <value>The abet file.</value>
        public string Filename    { get; set; }
        
        /// <summary>
        /// Null when Filename is null.
        /// </summary>
        public string FilenameWithoutPath{
            get => Path.GetFileName(Filename);
        }

        /// <summary>
        /// Null for a root path or when Filename is null.
        /// </summary>
        public string DiretoryName{
            get => Path.GetDirectoryName(Filename);
        }
        /// <summary>
        /// Gets or sets the database.
        /// </summary>
        /// <value>The database.</value>
        public string Database    { get; set; }

        /// <summary>
        /// Gets or sets the date time string.
        /// </summary>
        /// <value>The date time string.</value>
        public string DateTimeString    { get; set; }

        /// <summary>
        /// Gets or sets the environment.
        /// </summary>
        /// <value>The environment.</value>
        public string Environment    { get; set; }
    }
}
