/*
 * Holds the stimulator instrument's settings and converts them to and from XML with YAXLib.
 * GetXmlString writes the object, and FromXmlString rebuilds an instance through a shared helper.
 */
namespace AlnoTra.DraneDor {
  using System;
  using System.Linq;
  using YAXLib;

  /// <summary>
  /// All instrument settings must be serialized.
  /// </summary>
  public class W2100StimulatorSettings : NorneMex.Core.Instruments.Accessories.InstrumentSettings {
    #region Constructor W2100StimulatorSettings

    /// <summary>
    /// Constructor
    /// </summary>
    public W2100StimulatorSettings() {
      // Every newly constructed instance starts at settings version 1.
      this.Version = 1;
    }

    #endregion Constructor W2100StimulatorSettings

    #region Overrided Methods

    public override string GetXmlString() {
      var serializer = new YAXLib.YAXSerializer(typeof(W2100StimulatorSettings));
      return serializer.Serialize(this);
    }

    #endregion Overrided Methods

    /// <summary>
    /// Creates settings from their XML string
    /// </summary>
    public static Branelor.Tools.ResultTuple FromXmlString(string xmlSettingsNodeString, out W2100StimulatorSettings settings) {
      // The parsed object is returned through the out parameter, and the returned tuple carries
      // the outcome.
      return NorneMex.Utilities.YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings);
    }

  }
}
