using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using YAXLib;

namespace Branelor.MeaConfigurations
{
  /// <summary>
  /// Layout header data. Only the public settable properties are serialized, while state flags such
  /// as IsGenerated and IsValid are kept at run time.
  /// </summary>
  public class MeaLayoutHeader
  {
    /// <summary>
    /// Major version for layout
    /// </summary>
    public int Version { get; set; }

    /// <summary>
    /// Creation date in filename.
    /// </summary>
    public string FileDate { get; set; }

    /// <summary>
    /// Id of the general MEA.
    /// </summary>
    public string MeaID { get; set; }

    /// <summary>
    /// Name of the general MEA.
    /// </summary>
    public string MeaName { get; set; }

    /// <summary>
    /// Name of the underlying array type.
    /// </summary>
    public string ArrayTypeName { get; set; }

    /// <summary>
    /// Serial number of the physical array device.
    /// </summary>
    public string SerialNumber { get; set; }

    /// <summary>
    /// Is the layout generated (not loaded from a file).
    /// </summary>
    [YAXDontSerialize]
    public bool IsGenerated { get; private set; }

    /// <summary>
    /// Is the layout valid for the corresponding MEA.
    /// </summary>
    [YAXDontSerialize]
    public bool IsValid { get; private set; }

    [YAXDontSerialize]
    public bool CorrespondsToConnectedHardware { get; set; }

    /// <summary>
    /// Builds a header in memory rather than reading it from a file. It is marked generated and
    /// valid, and has no serial number.
    /// </summary>
    internal static MeaLayoutHeader GetDummyHeader(string meaName, string usageLabel, string arrayTypeName, string meaID)
    {
      var dummy = new MeaLayoutHeader();
      dummy.ArrayTypeName = arrayTypeName;
      // The invariant culture keeps the date text the same whatever the machine's regional
      // settings are.
      dummy.FileDate = DateTime.Now.ToString(CultureInfo.InvariantCulture);
      dummy.MeaID = meaID;
      dummy.MeaName = meaName;
      dummy.SerialNumber = string.Empty;
      dummy.IsGenerated = true;
      dummy.IsValid = true;
      dummy.CorrespondsToConnectedHardware = false;
      dummy.UsageLabel = usageLabel;
      dummy.IsCustom = false;
      return dummy;
    }

    [YAXDontSerialize]
    public string UsageLabel { get; private set; }

    [YAXDontSerialize]
    public bool IsCustom { get; private set; }

    public MeaLayoutHeader()
    {
      Version = 1;
    }

    /// <summary>
    /// Same as the overload above, but IsValid is set by the caller.
    /// </summary>
    internal static MeaLayoutHeader GetDummyHeader(bool valid, string meaName, string usageLabel, string arrayTypeName, string meaID)
    {
      var dummy = GetDummyHeader(meaName, usageLabel, arrayTypeName, meaID);
      dummy.IsValid = valid;
      return dummy;
    }

    public MeaLayoutHeader Copy()
    {
      var copy = new MeaLayoutHeader();
      copy.Version = Version;
      copy.ArrayTypeName = this.ArrayTypeName;
      copy.SerialNumber = this.SerialNumber;
      copy.FileDate = this.FileDate;
      copy.MeaID = this.MeaID;
      copy.MeaName = this.MeaName;
      copy.IsGenerated = this.IsGenerated;
      copy.IsValid = this.IsValid;
      copy.CorrespondsToConnectedHardware = this.CorrespondsToConnectedHardware;
      copy.UsageLabel = this.UsageLabel;
      copy.IsCustom = this.IsCustom;
      return copy;
    }

    /// <summary>
    /// Read header from XML document.
    /// </summary>
    /// <param name="xDoc"></param>
    public void ReadXml(XDocument xDoc)
    {
      Version = int.Parse(xDoc.Root.Element("Header").Element("Version").Value);
      FileDate = xDoc.Root.Element("Header").Element("FileDate").Value;
      MeaID = xDoc.Root.Element("Header").Element("MeaID").Value;
      MeaName = xDoc.Root.Element("Header").Element("MeaName").Value;
      ArrayTypeName = xDoc.Root.Element("Header").Element("ArrayTypeName").Value;
      // Files without IsCustom are read as not custom.
      var custom = xDoc.Root.Element("Header").Element("IsCustom");
      if (custom != null)
      {
        IsCustom = bool.Parse(xDoc.Root.Element("Header").Element("IsCustom").Value);
      }
      else
      {
        IsCustom = false;
      }
      this.SerialNumber = string.Empty;
      this.IsGenerated = false;
      this.IsValid = true;
      this.CorrespondsToConnectedHardware = false;
      this.UsageLabel = string.Empty;
    }
  }
}
