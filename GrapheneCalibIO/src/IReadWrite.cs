using System.Xml;

namespace GrapheneCalibIO
{
    /// <summary>
    /// A section of the calibration file that reads and writes its own XML element.
    /// </summary>
    public interface IReadWrite
    {
        void Read(XmlReader reader);

        void Write(XmlWriter writer);
    }
}
