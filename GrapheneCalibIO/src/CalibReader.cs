/*
 * Loads one calibration XML file into Header, Device and Headstages objects. Read opens the file,
 * checks the root element and passes the same XmlReader to each section's Read in a fixed order,
 * so each section must consume exactly its own element and leave the reader on the next one.
 * Errors of the four caught exception types become a failed IOResult. The properties keep whatever
 * sections were read before the failure.
 */
using System;
using System.IO;
using System.Xml;

namespace GrapheneCalibIO
{
    /// <summary>
    /// Reads Graphene calibration files
    /// </summary>
    public class CalibReader
    {
        private readonly string _fileName;
        private readonly string _fileDirectory;
        public Header Header { get; private set; }

        public Device Device { get; private set; }

        public Headstages Headstages { get; set; }

        /// <summary>
        /// create the reader
        /// </summary>
        public CalibReader(string fileNameWithPath)
        {
            // The path is split here and recombined in Read, so both constructors end up opening
            // the same file.
            _fileName = Path.GetFileName(fileNameWithPath);
            _fileDirectory = Path.GetDirectoryName(fileNameWithPath);
        }

        public CalibReader(string fileName, string fileDirectory)
        {
            _fileName = fileName;
            _fileDirectory = fileDirectory;
        }


        /// <summary>
        /// Read the calibration file
        /// </summary>
        /// <returns>Result of the read</returns>
        public IOResult Read()
        {
            // Whitespace must be skipped because the section readers call ReadStartElement and
            // ReadElementContentAs back to back and expect the next node to be an element.
            var settings = new XmlReaderSettings
            {
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true
            };

            var xmlFileFullName = Path.Combine(_fileDirectory, _fileName);
            try
            {
                using (var reader = XmlReader.Create(xmlFileFullName, settings))
                {
                    // MoveToContent skips the XML declaration; ReadStartElement then throws
                    // XmlException if the root has a different name.
                    reader.MoveToContent();
                    reader.ReadStartElement("BRANELOR_GrapheneProject");

                    //header
                    ReadHeader(reader);
                    ReadDevice(reader);
                    ReadHeadstages(reader);
                    reader.ReadEndElement();
                }
            }
            catch (InvalidOperationException e)
            {
                return new IOResult("Error loading calibration file " + xmlFileFullName + ": " + e.Message);
            }
            catch (XmlException e)
            {
                return new IOResult("Error loading calibration file " + xmlFileFullName + ": " + e.Message);
            }
            catch (ArgumentException e)
            {
                return new IOResult("Error loading calibration file " + xmlFileFullName + ": " + e.Message);
            }
            catch (FormatException e)
            {
                return new IOResult("Error loading calibration file " + xmlFileFullName + ": " + e.Message);
            }

            return new IOResult();
        }

        private void ReadHeadstages(XmlReader reader)
        {
            Headstages = new Headstages();
            Headstages.Read(reader);
        }

        private void ReadHeader(XmlReader reader)
        {
            Header = new Header();
            Header.Read(reader);
        }

        private void ReadDevice(XmlReader reader)
        {
            Device = new Device();
            Device.Read(reader);
        }

        /// <summary>
        /// Returns null when the headstages section held no headstages, and otherwise the newest
        /// CalibrationDate among them.
        /// </summary>
        public DateTime? GetLatestCalibrationUpdate()
        {
            return Headstages.GetLatestCalibrationUpdate();
        }
    }
}
