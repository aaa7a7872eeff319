using System;

using YAXLib;

using BranelorData = Branelor.RawDataFileIO;
using Branelor.MeaConfigurations;

namespace Branelor.DataInterface
{
    /// <summary>
    /// ExperimentFileInfo
    /// </summary>
    public class ExperimentFileInfo
    {
        /// <summary>
        /// FileName
        /// </summary>
        public string FileName { get; set; }


        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }


        /// <summary>
        /// FileDate
        /// </summary>
        public DateTime FileDate { get; set; }

        /// <summary>
        /// FileDirectory
        /// </summary>
        public string FileDirectory { get; set; }
    }
}
