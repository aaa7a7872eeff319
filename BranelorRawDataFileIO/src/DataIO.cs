namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// What Reader and Writer share: the layout of the raw data file. Every header value is a
    /// text field "key=value" of fixed width, padded with spaces and ended by eol.
    /// </summary>
    public abstract class DataIO
    {
        /// <summary>
        /// Widths of the header fields
        /// </summary>
        protected enum FieldSize
        {
            /// <summary>
            /// A plain text field; labels and names take multiples of it
            /// </summary>
            Text = 50
        }

        /// <summary>
        /// The version of the file format that Writer writes; Reader reads this one and older ones.
        /// </summary>
        public const int FileVersion = 18;

        /// <summary>
        /// End of each header field
        /// </summary>
        protected const string eol = "\r\n";

        /// <summary>
        /// Width of the comment fields of the file and recording headers
        /// </summary>
        protected const int fieldCommentSize = 1000;

        /// <summary>
        /// Gets/sets the file identifier that Writer writes as FileID; the recorder sets it
        /// </summary>
        public string Magic { get; set; } = "";
    }
}
