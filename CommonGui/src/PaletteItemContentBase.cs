using System;
using System.Windows;
using NorneMex.Core.ExtensionDefinitions;
using WpfTools.MVVM;

namespace CommonGui
{
    /// <summary>
    /// Binding source of one item of the instrument palette: which plug-in it adds (LabelTag, the
    /// plug-in's unique name, and its Guid) and for which device.
    /// </summary>
    public abstract class PaletteItemContentBase : ViewModelBase
    {
        protected IBranelorExtensionMetadata instrumentMetadata;

        protected PaletteItemContentBase()
        {
        }

        protected PaletteItemContentBase(IBranelorExtensionMetadata metadata)
        {
            instrumentMetadata = metadata;
        }

        public string LabelTag { get; set; }

        public Guid Guid { get; set; }

        public string NameWithDeviceID { get; set; }

        public string HeadstageSerialNumber { get; set; }

        /// <summary>
        /// The unique name of the plug-in whose instrument the item adds.
        /// </summary>
        public string UniqueName => instrumentMetadata?.UniqueName;

        public string InstrumentDisplayName { get; set; }

        public Uri ImageUri { get; set; }

        public ExtensionEnumerations.PaletteCategory PaletteCategory { get; set; }

        public ExtensionEnumerations.DeviceCategory DeviceCategory { get; set; }

        public virtual Visibility SettingsIconVisibility => Visibility.Hidden;

        public virtual string HeadstageToolTip => null;
    }
}
