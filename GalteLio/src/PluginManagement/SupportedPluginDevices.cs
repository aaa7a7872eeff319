using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GalteLio.PluginManagement
{
  /// <summary>
  /// The USB devices a plug-in supports, written as "[(vendor, product);(vendor, product);...]"
  /// with hexadecimal (0x...) or decimal ids.
  /// </summary>
  public class SupportedPluginDevices
  {
    private readonly List<Tuple<ushort, ushort>> additionalDevices = new List<Tuple<ushort, ushort>>();

    /// <summary>
    /// Adds the devices of the list to those every plug-in supports.
    /// </summary>
    public void Deserialize(string devices)
    {
      additionalDevices.AddRange(Parse(devices));
    }

    /// <summary>
    /// The devices of the plug-in's list and the added ones, each once.
    /// </summary>
    public List<Tuple<ushort, ushort>> GetSupportedDevices(string pluginDevices)
    {
      return Parse(pluginDevices).Concat(additionalDevices).Distinct().ToList();
    }

    private static List<Tuple<ushort, ushort>> Parse(string devices)
    {
      var list = new List<Tuple<ushort, ushort>>();
      foreach (string entry in (devices ?? string.Empty).Trim().TrimStart('[').TrimEnd(']').Split(';'))
      {
        string[] ids = entry.Trim().TrimStart('(').TrimEnd(')').Split(',');
        if (ids.Length == 2)
        {
          list.Add(Tuple.Create(ParseId(ids[0]), ParseId(ids[1])));
        }
      }
      return list;
    }

    private static ushort ParseId(string id)
    {
      id = id.Trim();
      return id.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
        ? ushort.Parse(id.Substring(2), NumberStyles.HexNumber)
        : ushort.Parse(id);
    }
  }
}
