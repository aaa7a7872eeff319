using System;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// The header at the start of a raw data file. Text fields start empty; -1 marks a value not
    /// yet known.
    /// </summary>
    public class FileHeader
    {
        public string Magic { get; set; } = "";
        public int FileVersion { get; set; } = -1;
        public string FileType { get; set; } = "";
        internal long FPosFirstRecordingHdr { get; set; } = -1;

        public string MeaName { get; set; } = "";
        public string MeaSN { get; set; } = "";
        public string MeaLayout { get; set; } = "";

        public DateTime Date { get; set; }
        public long DateTicks { get; set; }

        public string ProgramName { get; set; } = "";
        public string ProgramVersion { get; set; } = "";
        public Guid Guid { get; set; }

        /// <summary>
        /// Unit of the time stamps; microseconds unless the file says otherwise
        /// </summary>
        public Unit TickUnit { get; set; } = new Unit(enUnit.s, -6);

        public string Comment { get; set; } = "";
        public long CheckSum { get; set; } = -1;
    }
}
