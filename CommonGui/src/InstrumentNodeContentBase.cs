/*
 * Exposes the instrument behind a diagram node and its plug-in metadata for binding; the identity
 * properties all read through one stored pair, and the diagram node handler finds and places nodes
 * by the InstrumentIdentifier given here.
 */
using System;
using System.Windows;
using System.Windows.Media;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using WpfTools.MVVM;

namespace CommonGui
{
    /// <summary>
    /// Binding source of one instrument node of the diagram: the instrument behind the node and
    /// the metadata of its plug-in.
    /// </summary>
    public abstract class InstrumentNodeContentBase : ViewModelBase
    {
        /// <summary>
        /// Item1 is the plug-in metadata and Item2 the instrument.
        /// </summary>
        protected Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrumentMetadata;
        private ImageSource instrumentImage;

        /// <summary>
        /// Leaves the pair null, so a derived class must set instrumentMetadata before any identity
        /// property is read, or that read throws.
        /// </summary>
        protected InstrumentNodeContentBase()
        {
        }

        protected InstrumentNodeContentBase(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrumentMetadata)
        {
            this.instrumentMetadata = instrumentMetadata;
        }

        public IMultichannelSuiteInstrument Instrument => instrumentMetadata.Item2;

        public InstrumentIdentifier InstrumentIdentifier => Instrument.ID;

        public string UniqueName => instrumentMetadata.Item1.UniqueName;

        public string DisplayName => instrumentMetadata.Item1.DisplayName;

        /// <summary>
        /// Both category strings are parsed again on each read, not cached.
        /// </summary>
        public ExtensionEnumerations.DeviceCategory DeviceCategory => ExtensionEnumerations.ParseDeviceCategoryString(instrumentMetadata.Item1.DeviceCategory);

        public ExtensionEnumerations.PaletteCategory PaletteCategory => ExtensionEnumerations.ParsePaletteCategoryString(instrumentMetadata.Item1.PaletteCategory);

        /// <summary>
        /// The instrument's window content, null if it has none.
        /// </summary>
        public FrameworkElement InstrumentUI => (Instrument as InstrumentBase)?.UI;

        public ImageSource InstrumentImage
        {
            get => instrumentImage;
            set
            {
                instrumentImage = value;
                // Notifies so that a bound node picture refreshes when the image is replaced.
                OnChanged(nameof(InstrumentImage));
            }
        }
    }
}
