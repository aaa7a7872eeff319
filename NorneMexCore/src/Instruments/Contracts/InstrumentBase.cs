using System;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Branelor.Tools;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using NorneMex.Utilities;
using YAXLib;

namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// Base of all instruments: their identity, settings, ports and user interface. The user
    /// interface is created only when it is first asked for, so an instrument can be created and
    /// process data without one.
    /// </summary>
    public abstract class InstrumentBase : IMultichannelSuiteInstrument
    {
        /// <summary>
        /// Typed object, not FrameworkElement, so that the class loads where WPF is missing.
        /// </summary>
        private object ui;

        protected InstrumentBase()
        {
            ID = new InstrumentIdentifier();
            Ports = new InstrumentPorts();
            SyncPorts = new InstrumentSyncPorts();
        }

        public InstrumentIdentifier ID { get; private set; }

        public InstrumentSettings Settings { get; protected set; }

        public InstrumentPorts Ports { get; private set; }

        public InstrumentSyncPorts SyncPorts { get; private set; }

        public GlobalEnvironment GlobalEnvironment { get; private set; }

        /// <summary>
        /// The name the user gave the instrument, kept in its settings. Setting it lets the
        /// instrument take the new name over (HandleUserDefinedInstrumentNameChanged).
        /// </summary>
        public string UserDefinedInstrumentName
        {
            get
            {
                return Settings?.UserDefinedName;
            }

            set
            {
                if (Settings != null)
                {
                    Settings.UserDefinedName = value;
                }

                HandleUserDefinedInstrumentNameChanged();
            }
        }

        /// <summary>
        /// The instrument's user interface, loaded (LoadUI) when it is first asked for; null if the
        /// instrument has none.
        /// </summary>
        public FrameworkElement UI
        {
            get
            {
                if (ui == null)
                {
                    ui = LoadUI();
                }

                return (FrameworkElement)ui;
            }
        }

        public void SetID(IBranelorExtensionMetadata metadata, int instance)
        {
            ID = new InstrumentIdentifier(metadata, instance);
        }

        public void SetID(InstrumentIdentifier id)
        {
            ID = id;
        }

        public void SetUserDefinedName(string userDefinedName)
        {
            UserDefinedInstrumentName = userDefinedName;
        }

        public void SetGlobalEnvironment(GlobalEnvironment globalEnvironment)
        {
            GlobalEnvironment = globalEnvironment;
        }

        /// <summary>
        /// Reads the instrument's settings from the XML string they were saved as. The string wraps
        /// the settings in an outer element; by default YAXLib reads its first child as settings of
        /// the type the instrument holds.
        /// </summary>
        public virtual ResultTuple SetSettingsFromXmlString(string xmlString, string pathToConfigFiles, string pathToUserConfig)
        {
            if (Settings == null)
            {
                return ResultTuple.CreateFailTuple("Instrument Settings object is not initialized");
            }

            try
            {
                string settingsXml = XElement.Parse(xmlString).FirstNode.ToString();
                if (!(new YAXSerializer(Settings.GetType()).Deserialize(settingsXml) is InstrumentSettings settings))
                {
                    return ResultTuple.CreateFailTuple("Could not read the settings of " + ID.UniqueName);
                }

                Settings = settings;
                return ResultTuple.CreateOkTuple();
            }
            catch (Exception e) when (e is XmlException || e is YAXException || e is NullReferenceException)
            {
                return ResultTuple.CreateFailTuple("Could not read the settings of " + ID.UniqueName + ": " + e.Message);
            }
        }

        /// <summary>
        /// Reads the instrument's own data (see GetInstrumentXmlString); by default there is none.
        /// </summary>
        public virtual ResultTuple SetDataFromXmlString(string instrumentDataString)
        {
            return ResultTuple.CreateOkTuple();
        }

        public virtual string GetInstrumentXmlString()
        {
            return null;
        }

        /// <summary>
        /// Marks the instrument's window as open and lets the instrument prepare it (DoOpenUI).
        /// </summary>
        public void OpenUI()
        {
            if (Settings != null)
            {
                Settings.IsInstrumentWindowOpen = true;
            }

            DoOpenUI();
        }

        /// <summary>
        /// Marks the instrument's window as closed and lets the instrument clean up after it
        /// (UiWindowClosing). The diagram passes true when the window closes because the instrument
        /// is removed.
        /// </summary>
        public void HandleUiWindowClose(bool instrumentRemoved)
        {
            if (Settings != null)
            {
                Settings.IsInstrumentWindowOpen = false;
            }

            UiWindowClosing();
        }

        /// <summary>
        /// Lets the instrument release its device when it is removed (DoHandleRemove).
        /// </summary>
        public void HandleRemove()
        {
            DoHandleRemove();
        }

        public virtual void OnRemove()
        {
        }

        public virtual void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
        }

        /// <summary>
        /// Labels the info stream of <paramref name="streamSettings"/> with the instrument's label,
        /// the name the user gave the instrument (between semicolons, if any) and the stream's name,
        /// e.g. "Recorder1;My Recorder; Raw Data".
        /// </summary>
        protected void SetInfoStreamLabel(StreamSettings streamSettings)
        {
            if (streamSettings?.InfoStream == null)
            {
                return;
            }

            string userDefinedName = string.IsNullOrEmpty(UserDefinedInstrumentName) ? string.Empty : ";" + UserDefinedInstrumentName + ";";
            streamSettings.InfoStream.Label = ID.GetLabel() + userDefinedName + " " + streamSettings.StreamID.Name;
        }

        protected virtual void DoOpenUI()
        {
        }

        protected virtual void UiWindowClosing()
        {
        }

        protected virtual void DoHandleRemove()
        {
        }

        protected virtual void HandleUserDefinedInstrumentNameChanged()
        {
        }

        /// <summary>
        /// Creates the instrument's user interface; by default it has none. Declared last, as it
        /// names a WPF type: Mono reads the signatures of the virtual members declared before the
        /// one a subclass overrides, so a subclass where WPF is missing still loads.
        /// </summary>
        protected virtual FrameworkElement LoadUI()
        {
            return null;
        }
    }
}
