/*
 * Builds and controls the diagram's instrument palette. AddInstrumentsToPalette walks the
 * categories, finds or adds one group per category label, and fills it with items from
 * CreateStandardPaletteItem. Each item's content object comes from the subclass through
 * CreateNewPaletteItemContent and is set as both the item's Content and its DataContext. The
 * lookups and the per-item enable methods read the items back through AllItems, which flattens
 * every group of the palette. They then cast each item's Content to PaletteItemContentBase to
 * compare its fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DeviceTools;
using GalteLio.InstrumentManagement;
using NorneMex.Core.ExtensionDefinitions;
using Syncfusion.Windows.Diagram;

namespace CommonGui
{
    /// <summary>
    /// Keeps the instrument palette of the diagram: its groups, one per palette category, and an
    /// item per plug-in or device that can be dropped into the diagram.
    /// </summary>
    public abstract class SymbolPaletteHandlerBase
    {
        /// <summary>
        /// The palette lives in this control's SymbolPalette; Groups and AddSymbolPaletteGroup read
        /// and change it directly.
        /// </summary>
        protected DiagramControl diagramControl;
        protected string defaultInstrumentImagePath;
        protected string defaultInstrumentImagePathNotFound;
        protected string pluginPath;

        protected SymbolPaletteHandlerBase(DiagramControl diagramControl, string defaultInstrumentImagePath, string defaultInstrumentImagePathNotFound, string pluginPath)
        {
            this.diagramControl = diagramControl;
            this.defaultInstrumentImagePath = defaultInstrumentImagePath;
            this.defaultInstrumentImagePathNotFound = defaultInstrumentImagePathNotFound;
            this.pluginPath = pluginPath;
        }

        /// <summary>
        /// Supplies the subclass's content object for a new item; CreateStandardPaletteItem then
        /// overwrites its label, Guid, names, image and categories.
        /// </summary>
        protected abstract PaletteItemContentBase CreateNewPaletteItemContent(IBranelorExtensionMetadata metaData);

        public virtual Uri GetInstrumentImageUri(IBranelorExtensionMetadata metaData)
        {
            // Subclasses may pick a per-plug-in image; by default every plug-in gets the same
            // default image.
            return GetDefaultInstrumentImageUri(metaData);
        }

        protected Uri GetDefaultInstrumentImageUri(IBranelorExtensionMetadata metaData)
        {
            // The metadata is not consulted, so every call yields a Uri of the same
            // defaultInstrumentImagePath.
            return new Uri(defaultInstrumentImagePath);
        }

        protected IEnumerable<SymbolPaletteGroup> Groups => diagramControl.SymbolPalette.SymbolGroups;

        /// <summary>
        /// Only entries of type SymbolPaletteItem are yielded, in group order and then item order,
        /// so FirstOrDefault searches return the first match in that order.
        /// </summary>
        protected IEnumerable<SymbolPaletteItem> AllItems => Groups.SelectMany(group => group.Items.OfType<SymbolPaletteItem>());

        protected void AddSymbolPaletteGroup(SymbolPaletteGroup group, string label)
        {
            group.Label = label;
            diagramControl.SymbolPalette.SymbolGroups.Add(group);
        }

        /// <summary>
        /// Adds an item for every plug-in, into the group of its palette category; a group that
        /// does not exist yet is added after the others.
        /// </summary>
        public void AddInstrumentsToPalette(SortedDictionary<string, List<IBranelorExtensionMetadata>> instrumentsByPaletteCategory)
        {
            // SortedDictionary enumerates its keys in sorted order, so groups that have to be
            // created are appended in alphabetical order of their labels.
            foreach (KeyValuePair<string, List<IBranelorExtensionMetadata>> category in instrumentsByPaletteCategory)
            {
                // A group is matched by its label, so calling this again with an existing category
                // adds to that group instead of creating a second one.
                SymbolPaletteGroup group = Groups.FirstOrDefault(g => g.Label == category.Key);
                if (group == null)
                {
                    group = new SymbolPaletteGroup();
                    AddSymbolPaletteGroup(group, category.Key);
                }

                foreach (IBranelorExtensionMetadata metaData in category.Value)
                {
                    // Nothing checks for duplicates: the same metadata passed twice yields two
                    // items.
                    group.Items.Add(CreateStandardPaletteItem(metaData));
                }
            }
        }

        /// <summary>
        /// An item for a plug-in that drives no device: it is named and tagged by the plug-in's
        /// unique name and carries no DeviceID.
        /// </summary>
        protected SymbolPaletteItem CreateStandardPaletteItem(IBranelorExtensionMetadata metaData)
        {
            var item = new SymbolPaletteItem();
            try
            {
                // If setting the name throws ArgumentException (as a name that is not valid for a
                // WPF element does), the item falls back to the fixed name below; the content
                // keeps the real unique name either way.
                item.Name = metaData.UniqueName;
            }
            catch (ArgumentException)
            {
                item.Name = "Instrument";
            }

            PaletteItemContentBase content = CreateNewPaletteItemContent(metaData);
            content.LabelTag = metaData.UniqueName;
            // A missing or unparsable Guid string becomes Guid.Empty instead of failing.
            content.Guid = Guid.TryParse(metaData.Guid, out Guid guid) ? guid : Guid.Empty;
            // A standard item carries no device, so its NameWithDeviceID is just the unique name;
            // FindPaletteItem with a plug-in's unique name finds this item.
            content.NameWithDeviceID = metaData.UniqueName;
            content.InstrumentDisplayName = metaData.DisplayName;
            content.ImageUri = GetInstrumentImageUri(metaData);
            content.PaletteCategory = ExtensionEnumerations.ParsePaletteCategoryString(metaData.PaletteCategory);
            content.DeviceCategory = ExtensionEnumerations.ParseDeviceCategoryString(metaData.DeviceCategory);

            // Content and DataContext share one object, so bindings in the item template and the
            // casts in the lookups see the same values.
            item.DataContext = content;
            item.Content = content;
            return item;
        }

        public SymbolPaletteItem FindPaletteItem(string nameWithDeviceID)
        {
            // Compares the whole NameWithDeviceID, so a device item is found only by its exact
            // name, including any device part.
            return AllItems.FirstOrDefault(item => ((PaletteItemContentBase)item.Content).NameWithDeviceID == nameWithDeviceID);
        }

        /// <summary>
        /// The item of the same instrument for the same device, whatever headstage serial number
        /// its name carries.
        /// </summary>
        protected SymbolPaletteItem FindPaletteItemWithoutSelectedSerialNumberCheck(string nameWithDeviceID, DeviceID deviceID)
        {
            // Two items match when their DeviceID tags are equal and the name prefixes agree,
            // regardless of the rest of their names.
            return FindDevicePaletteItem(nameWithDeviceID, tagDeviceID => tagDeviceID.Equals(deviceID));
        }

        /// <summary>
        /// The item of the same instrument for a device on the same interface board.
        /// </summary>
        protected SymbolPaletteItem FindPaletteItemWithoutIFBSerialNumberCheck(string nameWithDeviceID, DeviceID deviceID)
        {
            // Here the tag only has to be on the same interface board (IsSameIFB) as the given
            // device.
            return FindDevicePaletteItem(nameWithDeviceID, tagDeviceID => tagDeviceID.IsSameIFB(deviceID));
        }

        private SymbolPaletteItem FindDevicePaletteItem(string nameWithDeviceID, Predicate<DeviceID> match)
        {
            string prefix = InstrumentControl.GetPrefixFromNameWithDeviceID(nameWithDeviceID);
            // Only items whose Tag holds a DeviceID can match; CreateStandardPaletteItem sets no
            // Tag, so standard items are never returned. Both sides are reduced to the prefix
            // returned by GetPrefixFromNameWithDeviceID before comparing.
            return AllItems.FirstOrDefault(item => item.Tag is DeviceID tagDeviceID && match(tagDeviceID) &&
                InstrumentControl.GetPrefixFromNameWithDeviceID(((PaletteItemContentBase)item.Content).NameWithDeviceID) == prefix);
        }

        public void EnableEntirePalette(bool enable)
        {
            // Works on whole groups, whereas the two methods below set IsEnabled on single items.
            foreach (SymbolPaletteGroup group in Groups)
            {
                group.IsEnabled = enable;
            }
        }

        public void EnableRecorderPalette(bool enable)
        {
            // Selects items by the PaletteCategory parsed from their metadata, so every recorder
            // item is switched, in whichever group it sits.
            foreach (SymbolPaletteItem item in AllItems.Where(i => ((PaletteItemContentBase)i.Content).PaletteCategory == ExtensionEnumerations.PaletteCategory.Recorder))
            {
                item.IsEnabled = enable;
            }
        }

        public void EnableSingleInstrument(string uniqueName, bool enable)
        {
            // Matches on UniqueName, which reads the metadata passed to the content; every item
            // built from the same plug-in is switched together.
            foreach (SymbolPaletteItem item in AllItems.Where(i => ((PaletteItemContentBase)i.Content).UniqueName == uniqueName))
            {
                item.IsEnabled = enable;
            }
        }
    }
}
