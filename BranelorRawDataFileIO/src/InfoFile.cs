namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Identifier and format version of a raw data file
    /// </summary>
    public class InfoFile
    {
        public InfoFile(string fileID, int fileVersion)
        {
            FileID = fileID;
            FileVersion = fileVersion;
        }

        public string FileID { get; private set; }
        public int FileVersion { get; private set; }
    }
}
