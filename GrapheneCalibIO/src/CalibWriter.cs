/*
 * Writes Header, Device and Headstages under one root element, in the same order CalibReader reads
 * them back; all three properties must be set before Write is called.
 */
using System.IO;
using System.Xml;

namespace GrapheneCalibIO
{
    public class CalibWriter
    {
        private readonly string _fileName;
        private readonly string _fileDirectory;
        /// <summary>
        /// Must equal the root name that CalibReader.Read requires, or written files cannot be read
        /// back.
        /// </summary>
        public const string XmlName = "BRANELOR_GrapheneProject";

        public Header Header { get; set; }

        public Device Device { get; set; }

        public Headstages Headstages { get; set; }

        public CalibWriter(string fileName, string fileDirectory)
        {
            _fileName = fileName;
            _fileDirectory = fileDirectory;
        }

        public IOResult Write()
        {
            var writerSettings = new XmlWriterSettings { Indent = true, IndentChars = "    " };

            var xmlFileFullName = Path.Combine(_fileDirectory, _fileName);
            try
            {
                // XmlWriter.Create replaces an existing file. Any exception, including one from an
                // unset section, is reported as a failed IOResult instead of being thrown.
                using (var writer = XmlWriter.Create(xmlFileFullName, writerSettings))
                {
                    writer.WriteStartElement(XmlName);

                    Header.Write(writer);
                    Device.Write(writer);
                    Headstages.Write(writer);

                    writer.WriteEndElement();
                }
            }
            catch (System.Exception e)
            {
                return new IOResult("Error writing calibration file " + xmlFileFullName + ": " + e.Message);
            }

            return new IOResult();
        }
    }
}
