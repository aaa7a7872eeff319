using Branelor.Tools;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Ports;
using NorneMex.Utilities;

namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// An instrument as the program sees it: a plug-in exports its instruments under this type
    /// (see BranelorExtensionMetadataAttribute).
    /// </summary>
    public interface IMultichannelSuiteInstrument
    {
        InstrumentIdentifier ID { get; }

        InstrumentSettings Settings { get; }

        InstrumentPorts Ports { get; }

        InstrumentSyncPorts SyncPorts { get; }

        GlobalEnvironment GlobalEnvironment { get; }

        /// <summary>
        /// Gives a new instrument its identity: the plug-in's unique name and Guid, and its instance number.
        /// </summary>
        void SetID(IBranelorExtensionMetadata metadata, int instance);

        /// <summary>
        /// Gives a loaded instrument the identity it was saved with.
        /// </summary>
        void SetID(InstrumentIdentifier id);

        void SetUserDefinedName(string userDefinedName);

        void SetGlobalEnvironment(GlobalEnvironment globalEnvironment);

        ResultTuple SetSettingsFromXmlString(string xmlString, string pathToConfigFiles, string pathToUserConfig);

        ResultTuple SetDataFromXmlString(string instrumentDataString);

        /// <summary>
        /// The instrument's own data to be saved with an experiment, null if it has none.
        /// </summary>
        string GetInstrumentXmlString();

        void OpenUI();

        void ThemeChanged(Theme oldTheme, Theme newTheme);

        /// <summary>
        /// Is called when the instrument is removed from the experiment.
        /// </summary>
        void OnRemove();
    }
}
