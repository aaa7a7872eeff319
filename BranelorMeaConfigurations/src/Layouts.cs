/*
 * Keeps a registry of MEA layouts, each paired with the adapter type, connector name, connector
 * channel count and layout usage it was registered under. Entries keep insertion order, except
 * that AddLayoutTuple puts its entry at the front. Every lookup walks the list from the front and
 * takes the first match, so order decides which layout counts as the default. Index 0 is the
 * fallback for the default lookups. The listing methods filter by array type, ID prefix or channel
 * count, pass each entry's usage through IsInUsage, and project matches to ID, name, icon and
 * array count.
 */
using System.Collections.Generic;
using Branelor.Tools;
using System.Linq;
using Branelor.DeviceTools;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// Store the Mea configurations here, make them retrieveable by name index
    /// </summary>
    internal class Layouts
    {
        //need this for backward compatibility
        //the AdapterType is needed to determine the correct Layout to use from meaLayouts, now is has to be  stored in the session
        //the Adapter type no longer has to be present (it is saved with the mdf if it exists) but without it we do not know what meaConfigurations are available
        private readonly List<(MeaLayout, (DeviceID.EnAdapterType, string, int, DataSourceMeaConfiguration.EnLayoutUsage))> meaLayouts;

        public Layouts()
        {
            // Item2 holds adapter type, connector name, connector channel count and layout usage
            // in that order; the channel and usage filters read Item2.Item3 and Item2.Item4.
            meaLayouts = new List<(MeaLayout, (DeviceID.EnAdapterType, string, int, DataSourceMeaConfiguration.EnLayoutUsage))>();
        }

        public void Add(MeaLayout layout, DeviceID.EnAdapterType adapterType, string connectorName, int connectorNumberOfChannels, DataSourceMeaConfiguration.EnLayoutUsage layoutUsage)
        {
            // Appending means earlier registrations keep priority in first-match lookups, and the
            // first one added stays at index 0 unless AddLayoutTuple later puts an entry in front.
            meaLayouts.Add((layout, (adapterType, connectorName, connectorNumberOfChannels, layoutUsage)));
        }

        public void AddLayoutTuple((MeaLayout, (DeviceID.EnAdapterType, string, int, DataSourceMeaConfiguration.EnLayoutUsage)) l)
        {
            // Inserting at index 0 makes this entry the result of GetDefaultMeaLayout() and lets
            // it win every first-match search it qualifies for, ahead of entries added with Add.
            meaLayouts.Insert(0, l);
        }

        public void RemoveCustomLayout(string meaID)
        {
            // Single throws unless exactly one entry has this MeaID, so an unknown or duplicated
            // ID ends in an exception; the entry need not be custom to be removed.
            var layTup = meaLayouts.Single(it => it.Item1.MeaID == meaID);
            meaLayouts.Remove(layTup);
        }



        public MeaLayout GetDefaultMeaLayout()
        {
            // Throws when no layout has been added; otherwise returns whatever sits at the front
            // of the list.
            return meaLayouts[0].Item1;
        }

        public MeaLayout GetDefaultMeaLayout(DeviceID.EnAdapterType adapterType, int numberOfChannels)
        {
            foreach (var l in meaLayouts)
            {
                // Both adapter type and connector channel count must match, and the first entry
                // satisfying both wins; with no match the front entry is returned, so a 32-channel
                // request on an adapter registered only with 60 channels yields meaLayouts[0].
                if (l.Item2.Item1 == adapterType && l.Item2.Item3 == numberOfChannels)
                {
                    return l.Item1;
                }
            }
            return meaLayouts[0].Item1;
        }

        public MeaLayout GetDefaultLinearLayout()
        {
            foreach (var l in meaLayouts)
            {
                // Selects by ArrayTypeName and returns null, not the front entry, when none
                // matches; GetAvailableLinearMeaIDs selects by a MeaID prefix instead.
                if (l.Item1.ArrayTypeName == "Linear")
                {
                    return l.Item1;
                }
            }
            return null;
        }

        public MeaLayout GetDefaultLayoutLayout()
        {
            foreach (var l in meaLayouts)
            {
                // Same first-match rule as GetDefaultLinearLayout, with array type "MEA" and null
                // when none matches.
                if (l.Item1.ArrayTypeName == "MEA")
                {
                    return l.Item1;
                }
            }
            return null;
        }

        public MeaLayout GetPredefinedMeaLayoutFromID(string meaID)
        {
            // List.Find on value tuples returns a default tuple when nothing matches, so an
            // unknown ID yields null rather than an exception; with duplicate IDs the earliest
            // entry wins.
            return meaLayouts.Find(l => l.Item1.MeaID == meaID).Item1;
        }


        /// <summary>
        /// Returns a list of MEA IDs (and names) for configurations which are
        /// available for the current EnLayoutUsage. This depends on the
        /// EnLayoutUsages, which are in the connector config files as well.
        ///
        /// </summary>
        public List<(string meaID, string meaName, string iconFile, int numArrays)> GetAvailableMeaIDs(DataSourceMeaConfiguration.EnLayoutUsage layoutUsage)
        {
            var availableMeaIDs = new List<(string meaID, string meaName, string iconFile, int numArrays)>();
            foreach (var it in meaLayouts)
            {
                if (IsInUsage(layoutUsage, it.Item2.Item4))
                {
                    int numArrays;
                    // Layouts without multi-well info count as one array, so a plain layout
                    // reports 1 while one whose MultiWellInfo has 6 arrays reports 6.
                    if (it.Item1.MultiWellInfo != null)
                    {
                        numArrays = it.Item1.MultiWellInfo.NumberOfArrays;
                    }
                    else
                    {
                        numArrays = 1;
                    }
                    var layoutInfo = (it.Item1.MeaID, it.Item1.MeaName, it.Item1.IconFile, numArrays);
                    availableMeaIDs.Add(layoutInfo);
                }
            }
            return availableMeaIDs;
        }


        /// <summary>
        /// Returns a list of MEA IDs (and names) for configurations which are
        /// available Linear configurations only
        /// </summary>
        /// <param name="layoutUsage"></param>
        public List<(string meaID, string meaName, string iconFile, int numArrays)> GetAvailableLinearMeaIDs(DataSourceMeaConfiguration.EnLayoutUsage layoutUsage)
        {
            var availableMeaIDs = new List<(string meaID, string meaName, string iconFile, int numArrays)>();
            foreach (var it in meaLayouts)
            {
                // Selects by the MeaID prefix before checking usage, so an entry whose ID begins
                // with Linear is listed whatever its ArrayTypeName.
                if (it.Item1.MeaID.StartsWith("Linear"))
                {
                    if (IsInUsage(layoutUsage, it.Item2.Item4))
                    {
                        int numArrays;
                        if (it.Item1.MultiWellInfo != null)
                        {
                            numArrays = it.Item1.MultiWellInfo.NumberOfArrays;
                        }
                        else
                        {
                            numArrays = 1;
                        }
                        var layoutInfo = (it.Item1.MeaID, it.Item1.MeaName, it.Item1.IconFile, numArrays);
                        availableMeaIDs.Add(layoutInfo);
                    }
                }
            }
            return availableMeaIDs;
        }

        public List<(string meaID, string meaName, string iconFile, int numArrays)> GetAvailableLayoutMeaIDs(DataSourceMeaConfiguration.EnLayoutUsage layoutUsage)
        {
            var availableMeaIDs = new List<(string meaID, string meaName, string iconFile, int numArrays)>();
            foreach (var it in meaLayouts)
            {
                // Requires array type "MEA" as well as a usage match; array counts are derived as
                // in GetAvailableMeaIDs.
                if (it.Item1.ArrayTypeName == "MEA" && IsInUsage(layoutUsage, it.Item2.Item4))
                {
                    int numArrays;
                    if (it.Item1.MultiWellInfo != null)
                    {
                        numArrays = it.Item1.MultiWellInfo.NumberOfArrays;
                    }
                    else
                    {
                        numArrays = 1;
                    }
                    var layoutInfo = (it.Item1.MeaID, it.Item1.MeaName, it.Item1.IconFile, numArrays);
                    availableMeaIDs.Add(layoutInfo);
                }
            }
            return availableMeaIDs;
        }

        /// <summary>
        /// Decides whether an entry registered with meaUsage is shown to a caller asking for
        /// wantedUsage. Release entries pass for every wanted usage and TestMode passes everything;
        /// each other mode adds only its own usage, so wanted Custom2 accepts Release and Custom2
        /// entries but rejects Custom1 or Experimental ones.
        /// </summary>
        private bool IsInUsage(DataSourceMeaConfiguration.EnLayoutUsage wantedUsage, DataSourceMeaConfiguration.EnLayoutUsage meaUsage)
        {
            bool isInUsage;
            switch (wantedUsage)
            {
                // Unknown, like any wanted usage not listed here, falls back to Release-only.
                case DataSourceMeaConfiguration.EnLayoutUsage.Unknown:
                    isInUsage = meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Release;
                    break;
                case DataSourceMeaConfiguration.EnLayoutUsage.Release:
                    isInUsage = meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Release;
                    break;
                case DataSourceMeaConfiguration.EnLayoutUsage.TestMode:
                    isInUsage = true;
                    break;
                case DataSourceMeaConfiguration.EnLayoutUsage.Experimental:
                    isInUsage = (meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Release || meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Experimental);
                    break;
                case DataSourceMeaConfiguration.EnLayoutUsage.Custom:
                    isInUsage = (meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Release || meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Custom);
                    break;
                case DataSourceMeaConfiguration.EnLayoutUsage.CustomNMI:
                    isInUsage = (meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Release || meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.CustomNMI);
                    break;
                case DataSourceMeaConfiguration.EnLayoutUsage.Custom1:
                    isInUsage = (meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Release || meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Custom1);
                    break;
                case DataSourceMeaConfiguration.EnLayoutUsage.Custom2:
                    isInUsage = (meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Release || meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Custom2);
                    break;
                case DataSourceMeaConfiguration.EnLayoutUsage.Custom3:
                    isInUsage = (meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Release || meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Custom3);
                    break;
                default:
                    isInUsage = meaUsage == DataSourceMeaConfiguration.EnLayoutUsage.Release;
                    break;
            }
            return isInUsage;
        }
        /// <summary>
        /// Returns the first layout registered for exactly numChannels connector channels, or null
        /// if none fits.
        /// </summary>
        public MeaLayout GetDefaultLayoutForChannels(int numChannels, bool isW14Plus2)
        {
            foreach (var l in meaLayouts)
            {
                if (l.Item2.Item3 == numChannels)
                {
                    // In 14+2 mode only the entry with MeaID "Linear14+2" and that channel count
                    // qualifies, so the result is null if that ID is not registered for
                    // numChannels.
                    if (isW14Plus2)
                    {
                        if (l.Item1.MeaID == "Linear14+2")
                        {
                            return l.Item1;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Outside 14+2 mode custom layouts are passed over and the first
                        // non-custom match is taken.
                        if (!l.Item1.IsCustomLayout)
                        {
                            return l.Item1;
                        }
                    }
                }

            }
            return null;
        }

        public List<(string meaID, string meaName, string iconFile, int numArrays)> GetAvailableMeaIDsForChannels(int numChannels, DataSourceMeaConfiguration.EnLayoutUsage layoutUsage)
        {
            var availableMeaIDs = new List<(string meaID, string meaName, string iconFile, int numArrays)>();
            foreach (var it in meaLayouts)
            {
                // Channel count and usage must both match, e.g. 60 channels with usage Release
                // lists only Release entries registered with 60 channels.
                if (it.Item2.Item3 == numChannels && IsInUsage(layoutUsage, it.Item2.Item4))
                {
                    int numArrays;
                    if (it.Item1.MultiWellInfo != null)
                    {
                        numArrays = it.Item1.MultiWellInfo.NumberOfArrays;
                    }
                    else
                    {
                        numArrays = 1;
                    }
                    var layoutInfo = (it.Item1.MeaID, it.Item1.MeaName, it.Item1.IconFile, numArrays);
                    if (it.Item1.IsCustomLayout)
                    {
                        // Item2 is meaName; the tuple is a local copy, so the " (C)" marker
                        // appears only in the returned list and leaves the layout's own MeaName
                        // unchanged.
                        layoutInfo.Item2 += " (C)";
                    }
                    availableMeaIDs.Add(layoutInfo);
                }
            }
            return availableMeaIDs;
        }
    }

}
