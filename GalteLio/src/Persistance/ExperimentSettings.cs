/*
 * Models the header element of a saved experiment setup. The constructor fixes Version at 2,
 * HeaderID and FileVersion at 1; the caller fills in the program and culture fields before
 * GetXmlString serializes the object with YaxSerialization. InstrumentSettingsInfo pairs an
 * instrument identifier with two string payloads.
 */
using System;

using YAXLib;

using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Utilities;

using GalteLio.InstrumentManagement;

namespace GalteLio.Persistance
{
  [YAXSerializeAs("ExperimentSetup")]
  public class ExperimentSetupXmlHeader
  {
    [YAXAttributeForClass]
    public int Version { get; private set; }

    public string HeaderID { get; set; }

    public string ProgramName { get; set; }

    public string ProgramVersion { get; set; }

    public int FileVersion { get; set; }

    /// <summary>
    /// The "O" round-trip format keeps the full date precision and DateTimeKind in the XML.
    /// </summary>
    [YAXFormat("O")]
    public DateTime FileDate { get; set; }

    public string CultureName { get; set; }

    public ExperimentSetupXmlHeader()
    {
      this.Version = 2;
      this.HeaderID = "ExperimentSetup";
      this.FileVersion = 1;
    }

    public string GetXmlString()
    {
      return YaxSerialization.ToXmlString(this);
    }
  }

  internal class InstrumentSettingsInfo
  {
    public InstrumentIdentifier InstrumentID { get; set; }

    public string InstrumentData { get; set; }

    public string SettingsData { get; set; }
  
    public InstrumentSettingsInfo()
    {
    }
  }
}
