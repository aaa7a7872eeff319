using System;
using System.IO;

#pragma warning disable CA1416 // Validate platform compatibility // Must compile for all platforms

// Tormera files contain a SessionIdentifier tag in the DataSection
// This is used to re-assign ABET files to their correct BRANELOR files
// the form is GUID*BRANELOR_FILENAME*ABET_FILENAME*VIDEO_FILENAME

namespace LanreRex
{    
    /// <summary>
    /// Holds the parsed parts of a session identifier string; it is valid only when its Guid is not
    /// empty.
    /// </summary>
    public class TormeraSessionIdentifier
    {
        private const char sep = '*';

        public string BranelorFilename  { get; set; }
        public string AbetFilename { get; set; }
        public string VideoFilename  { get; set; }
        public Guid Guid       { get; set; }
        public string PathToVideoFiles  { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="TormeraSessionIdentifier"/> class.
        /// </summary>
        public TormeraSessionIdentifier()
        {
            Guid = Guid.Empty;
        }
        
        /// <summary>
        /// The string stored in the DataSection branelorSessionIdentifier of an BRANELOR file that contains an activation. 
        /// This identifier links the event time-stamp to its activation within the BRANELOR file.
        /// The sid string is of the form 'GUID*MCSFILE*ABETFILE*VIDEOFILE' where GUID is a guid, MCSFILE, ABETFILE and VIDEOFILE are file names, and the asterisks are the literal char '*'.
        /// </summary>
        public TormeraSessionIdentifier(string sidString)
        {
            ParseString(sidString);
        }

         /// <summary>
        /// Initializes a new instance of the <see cref="TormeraSessionIdentifier"/> class.
        /// </summary>
        public TormeraSessionIdentifier(Guid guid, bool needToWriteGuid, string abetFile, string videoFile)
        {
            Guid = guid;
            AbetFilename = abetFile;
            if (string.IsNullOrEmpty(videoFile))
            {
                VideoFilename = string.Empty;
                PathToVideoFiles  = string.Empty;
                return;
            }
            VideoFilename = Path.GetFileName(videoFile);
            PathToVideoFiles  = Path.GetDirectoryName(videoFile);
        }

        private void ParseString(string stringParam)
        {
            // Split always returns at least one element, so case 0 never runs; a null string
            // throws here.
            var splitString = stringParam.Split(sep);

            switch (splitString.Length)
            {
                case 0:
                {
                    Guid = Guid.Empty;
                    break;
                }
                case 1:
                case 2:
                {
                    parseGuid(splitString[0]);
                    // With two parts only the Guid and BRANELOR file name are set, and the other names
                    // stay null.
                    BranelorFilename = splitString.Length > 1 ? splitString[1] : null;
                    break;
                }
                case 3:
                {
                    parseGuid(splitString[0]);
                    BranelorFilename = splitString[1];
                    AbetFilename = splitString[2];
                    break;
                }
                default:
                {
                    parseGuid(splitString[0]);
                    BranelorFilename = splitString[1];
                    AbetFilename = splitString[2];
                    // Fields beyond the fourth are ignored; "g*m*a*v*x" yields video file v.
                    VideoFilename = splitString.Length > 3 ? splitString[3] : null;
                    break;
                }
            }
        }

        private void parseGuid(string guidString)
        {          
            if (string.IsNullOrEmpty(guidString))
            {                
                Guid = Guid.Empty;
                return;
            }

            // An unparsable Guid becomes empty, which makes IsValid false, rather than throwing.
            Guid = Guid.TryParse(guidString, out var guidTemp) ? guidTemp : Guid.Empty;
        }

        public bool IsValid => Guid != Guid.Empty;

        /// <summary>
        /// Gets the session identifier string for an BRANELOR file that has activation data.
        /// </summary>
        public string GetSessionIdentifierString()
        {
            // Null names become empty parts, so the result always has three separators, for
            // example "guid*m**".
            return $"{Guid.ToString("D")}{sep}{BranelorFilename}{sep}{AbetFilename}{sep}{VideoFilename}";
        }
    }
}
