using System;
using System.Collections.Generic;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;

namespace GalteLio.PluginManagement
{
  /// <summary>
  /// Gives out the descriptions and new instances of the loaded instrument plug-ins. The three
  /// delegates are set by InstrumentBootstrapper.Start once the plug-ins are composed.
  /// </summary>
  public static class InstrumentFactory
  {
    /// <summary>
    /// Item1 holds (message, metadata) of the descriptions that failed the check, Item2 the valid
    /// ones; null when nothing was loaded.
    /// </summary>
    public static Func<bool, Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>>> GetAllInstrumentDescriptions { get; set; }

    public static Func<Predicate<IBranelorExtensionMetadata>, bool, Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>>> GetAllInstrumentDescriptionsWhere { get; set; }

    /// <summary>
    /// A new instance of the first plug-in whose description matches, or null.
    /// </summary>
    public static Func<Predicate<IBranelorExtensionMetadata>, Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument>> GetInstrumentInstanceByPredicate { get; set; }

    /// <summary>
    /// A new instance of the plug-in with this unique name and Guid, or null.
    /// </summary>
    public static Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> GetInstrumentInstanceOf(string uniqueName, Guid guid)
    {
      return GetInstrumentInstanceByPredicate(m => m.UniqueName == uniqueName && Guid.TryParse(m.Guid, out Guid g) && g == guid);
    }

    /// <summary>
    /// The valid descriptions that match, sorted into lists by their palette category, and the
    /// failed ones with their messages.
    /// </summary>
    public static Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, SortedDictionary<string, List<IBranelorExtensionMetadata>>> GetAllInstrumentDescriptionsGroupedByPaletteCategory(Predicate<IBranelorExtensionMetadata> predicate)
    {
      var groups = new SortedDictionary<string, List<IBranelorExtensionMetadata>>();
      var descriptions = GetAllInstrumentDescriptionsWhere(predicate, true);
      if (descriptions == null)
      {
        return Tuple.Create(new List<Tuple<string, IBranelorExtensionMetadata>>(), groups);
      }

      foreach (IBranelorExtensionMetadata metadata in descriptions.Item2)
      {
        string category = metadata.PaletteCategory ?? string.Empty;
        if (!groups.TryGetValue(category, out var group))
        {
          groups[category] = group = new List<IBranelorExtensionMetadata>();
        }
        group.Add(metadata);
      }

      return Tuple.Create(descriptions.Item1, groups);
    }
  }
}
