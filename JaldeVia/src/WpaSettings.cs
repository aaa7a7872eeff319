/*
 * Keeps wireless headstage settings (serial, label, connection, LED states, RF power, channel
 * selection) in a list that holds four entries after construction, plus an index that names the
 * selected entry. Most getters and setters act on that selected entry. The whole object
 * round-trips through XML: Write emits a WPASettings element holding a sized Settings block and
 * the selected index. Read clears the list and rebuilds it from that layout.
 */
using Branelor.DataStream;
using Branelor.DeviceTools;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace JaldeVia
{
  public class WpaSettings
  {
    /// <summary>
    /// Number of entries the constructors create; InitializeChannels and InitializeChannelSelection
    /// index Settings up to this count, so the list must hold at least this many.
    /// </summary>
    public static readonly int MaxNumberOfWpaHeadstages = 4;
    
    public int Version { get; private set; }

    public DeviceID DeviceID { get; set; }

    public List<WpaSetting> Settings { get; private set; }

    /// <summary>
    /// Position in Settings read by every Selected getter and setter; it must stay within
    /// 0..Settings.Count-1 or the next access throws ArgumentOutOfRangeException.
    /// </summary>
    public int SelectedHeadstageIndex { get; set; }

    public WpaSettings()
    {
      Initialize();
      this.DeviceID = null;
    }

    public WpaSettings(DeviceID deviceID)
    {
      Initialize();
      this.DeviceID = deviceID;
    }

    private void Initialize()
    {
      Version = 1;
      SelectedHeadstageIndex = 0;
      Settings = new List<WpaSetting>();
      for (int i = 0; i < MaxNumberOfWpaHeadstages; ++i)
      {
        var wpaHeadstageSettings = new WpaSetting();
        Settings.Add(wpaHeadstageSettings);
      }
    }

    /// <summary>
    /// Resets each entry in place; the entry count and SelectedHeadstageIndex are kept.
    /// </summary>
    public void Clear()
    {
        foreach (WpaSetting wpaHeadstageSettings in Settings)
        {
            wpaHeadstageSettings.Clear();
        }
    }

    public WpaSetting GetSelectedWpaHeadstageSettings()
    {
      return Settings[SelectedHeadstageIndex];
    }

    public string GetSelectedHeadstageLabel()
    {
      return Settings[SelectedHeadstageIndex].Label;
    }

    /// <summary>
    /// An unknown serial makes GetHeadstageIndex return -1, and the selection then stays unchanged.
    /// </summary>
    public void SetSelectedHeadstage(string serialNumber)
    {
      var index = GetHeadstageIndex(serialNumber);
      if (index != -1)
      {
        SelectedHeadstageIndex = index;
      }
    }

    public void SetConnected(int hsIndex, bool connected)
    {
      Settings[hsIndex].Connected = connected;
    }

    public int GetNumberofConnectedHeadstages()
    {
      return Settings.Count(a => a.Connected);
    }

    /// <summary>
    /// hardwareID is used as a position in ChannelSelection, so it must lie within the list that
    /// one of the initialize methods built.
    /// </summary>
    public void SetChannelSelected(bool selected, int hardwareID)
    {
      Settings[SelectedHeadstageIndex].ChannelSelection[hardwareID] = selected;
    }

    /// <summary>
    /// Copies into a new array, so changes to the result do not reach the stored list.
    /// </summary>
    public bool[] GetSelectedChannels()
    {
      var selectedChannels = new bool[Settings[SelectedHeadstageIndex].ChannelSelection.Count];
      for (var j = 0; j < Settings[SelectedHeadstageIndex].ChannelSelection.Count; ++j)
        selectedChannels[j] = Settings[SelectedHeadstageIndex].ChannelSelection[j];

      return selectedChannels;
    }

    public void SetSerialNumber(int hsIndex, string serial)
    {
      Settings[hsIndex].SerialNumber = serial;
      // The label comes from the position: index 0 gives "A" and index 2 gives "C".
      Settings[hsIndex].Label = ((char)('A' + hsIndex)).ToString();
    }

    public void SetLedStates(int hsIndex, DataSource.EnWpaLedState blueLed, DataSource.EnWpaLedState redLed)
    {
      Settings[hsIndex].BlueLedState = blueLed;
      Settings[hsIndex].RedLedState = redLed;
    }
    
    public void SetRfPower(int hsIndex, DataSource.EnWpaRfOutputPower rfPower)
    {
        Settings[hsIndex].RfOutputPower = rfPower;
    }
    
    /// <summary>
    /// Resets the selection to the first headstage and gives each headstage channelCount entries,
    /// all true; for example, channelCount 32 gives four lists of 32 trues.
    /// </summary>
    public void InitializeChannels(int channelCount)
    {
      SelectedHeadstageIndex = 0;
      for (var i = 0; i < MaxNumberOfWpaHeadstages; ++i)
      {
        Settings[i].ChannelSelection = new List<bool>();
        for (var j = 0; j < channelCount; ++j)
          Settings[i].ChannelSelection.Add(true);
      }
    }
    
    /// <summary>
    /// Rebuilds only the selected headstage's list; entry i belongs to the i-th ID in the order the
    /// group returns them, not to the ID value.
    /// </summary>
    public void SetChannelSelection(AdcChannelGroup electrodeChannelGroup)
    {
      Settings[SelectedHeadstageIndex].ChannelSelection = new List<bool>();

      foreach (var hardwareID in electrodeChannelGroup.GetAvailableHardwareIDs()) {
        Settings[SelectedHeadstageIndex].ChannelSelection.Add(electrodeChannelGroup.IsChannelEnabled(hardwareID));
      }
    }

    /// <summary>
    /// Gives every headstage an all-true list sized to the available IDs, then overwrites only the
    /// selected headstage's entries with the group's enabled flags; the other headstages stay all
    /// true.
    /// </summary>
    public void InitializeChannelSelection(AdcChannelGroup electrodeChannelGroup)
    {
      var availableChannels = electrodeChannelGroup.GetAvailableHardwareIDs();
      for (var hsIndex = 0; hsIndex < MaxNumberOfWpaHeadstages; ++hsIndex) {
        Settings[hsIndex].ChannelSelection = new List<bool>();
        foreach (var hardwareID in availableChannels) {
            Settings[hsIndex].ChannelSelection.Add(true);
        }
      }
      for (var i = 0; i < availableChannels.Count; i++) {
        Settings[SelectedHeadstageIndex].ChannelSelection[i] = electrodeChannelGroup.IsChannelEnabled(availableChannels[i]);
      }
    }

    public void SetDefaultLedStates()
    {
      foreach (var headstageSettings in Settings) {
        headstageSettings.RedLedState = DataSource.EnWpaLedState.Off;
        headstageSettings.BlueLedState = DataSource.EnWpaLedState.Blinking;
        headstageSettings.RfOutputPower = DataSource.EnWpaRfOutputPower.Zero;
      }
    }

    public DataSource.EnWpaLedState GetBlueLedState()
    {
      return Settings[SelectedHeadstageIndex].BlueLedState;
    }

    public DataSource.EnWpaLedState GetRedLedState()
    {
      return Settings[SelectedHeadstageIndex].RedLedState;
    }
    
    public DataSource.EnWpaRfOutputPower GetRfOutputPower()
    {
        return Settings[SelectedHeadstageIndex].RfOutputPower;
    }

    public void SetSelectedRfOutputPower(DataSource.EnWpaRfOutputPower p)
    {
        Settings[SelectedHeadstageIndex].RfOutputPower = p;
    }
    
    public void SetSelectedBlueLedState(DataSource.EnWpaLedState ledState)
    {
      Settings[SelectedHeadstageIndex].BlueLedState = ledState;
    }

    public void SetSelectedRedLedState(DataSource.EnWpaLedState ledState)
    {
      Settings[SelectedHeadstageIndex].RedLedState = ledState;
    }

    /// <summary>
    /// Returns the position of the first entry whose serial matches, or -1 when none match.
    /// </summary>
    public int GetHeadstageIndex(string serialNumber)
    {
      var headstageIndex = -1;

      foreach (var wpaHeadstageSettings in Settings)
      {
        if (wpaHeadstageSettings.SerialNumber == serialNumber)
        {
          headstageIndex = Settings.IndexOf(wpaHeadstageSettings);
          break;
        }
      }

      return headstageIndex;
    }
    
    public string GetXmlString()
    {
      var builder = new StringBuilder();
      // Indented output with no XML declaration, so the text can be passed back to FromXmlString.
      using (var xmlWriter = XmlWriter.Create(builder, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
      {
        Write(xmlWriter);
      }

      return builder.ToString();
    }

    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement("WPASettings");
      writer.WriteAttributeString("Version", Version.ToString());

      writer.WriteStartElement("Settings");
      // Size tells Read how many WPASetting children to collect.
      writer.WriteAttributeString("Size", Settings.Count.ToString());
      foreach (var wpaSetting in Settings)
      {
        wpaSetting.Write(writer);
      }
      writer.WriteEndElement();

      writer.WriteElementString("SelectedHeadstageIndex", SelectedHeadstageIndex.ToString());

      writer.WriteEndElement();
    }

    public void FromXmlString(string xmlString)
    {
      var reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(xmlString)));

      Read(reader);
    }

    public void Read(XmlReader reader)
    {
      // The list starts empty, so after reading, the entry count comes from the XML and can differ
      // from MaxNumberOfWpaHeadstages.
      Settings.Clear();
      reader.MoveToContent();
      do
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "WPASettings")
          break;

        // Empty elements are skipped; for example, <Settings Size="0"/> leaves Settings empty, and
        // an empty SelectedHeadstageIndex keeps the old index.
        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.IsStartElement())
        {
          if (reader.Name == "WPASettings")
          {
            string strVersion = reader.GetAttribute("Version");
            // int.Parse throws if Version is missing or not numeric.
            Version = int.Parse(strVersion);
          }

          if (reader.Name == "Settings")
          {
            string strNumberOfHeadstages = reader.GetAttribute("Size");
            if (strNumberOfHeadstages != null)
            {
              int numberOfHeadstages = int.Parse(strNumberOfHeadstages);
              int i = 0;
              // Keeps reading until Size WPASetting elements are found or Settings ends; the count
              // comes from the attribute, not from the element contents.
              while (i < numberOfHeadstages)
              {
                // Stops early if the document ends or Settings closes before Size entries are
                // found; for example, Size 4 with three children gives three entries.
                if (!reader.Read() || (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Settings"))
                  break;
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.IsStartElement() &&
                    reader.Name == "WPASetting")
                {
                  var wpaHeadstageSettings = new WpaSetting();
                  wpaHeadstageSettings.Read(reader);
                  Settings.Add(wpaHeadstageSettings);
                  i++;
                }
              }
            }
          }
          if (reader.Name == "SelectedHeadstageIndex")
          {
            // The parsed index is not checked against the number of entries just loaded.
            SelectedHeadstageIndex = int.Parse(reader.ReadString());
          }
        }
      } while (reader.Read());
    }
  }
}
