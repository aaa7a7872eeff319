/*
 * Keeps the stimulator's saved settings, converts them to and from an XML string, and takes output
 * mode, artefact suppression and input blocking from the attached stimulation tool settings when
 * that object has at least one stimulator. Otherwise these properties fall back to their own
 * backing fields. Writing goes through getXmlString, which emits the fixed fields and then lets
 * the tool settings append their own XML. Reading goes through FromXmlString, which builds a fresh
 * instance. LoadFromXmlString copies the parsed values onto the current instance and always
 * switches list mode off.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Xml;
using System.Xml.Linq;
using YAXLib;
using AlnoTra.Common2100Stimulator;
using Branelor.Tools;
using static AlnoTra.Common2100Stimulator.M2100StimulatorSettings;

using StgMode = AlnoTra.Common2100Stimulator.M2100StimulatorSettings.enStgMode;
using Branelor.StimulationTool;

namespace AlnoTra.PellaRa
{
	public class StimulatorSettings : M2100StimulatorSettings
	{
		private const string Name = "StimulatorSettings";
		private bool _isMultiLinearLayout = false;
		private bool _isMultiWellLayout = false;
		private bool _isListModeActive = false;
		private enStgMode _StgMode;
		private bool _Blanking = true;
		private bool _dedicatedStimulationElectrodes = true;
		private bool _blockUserInputWhileRecording = true;
		private SettingsStimulationTool? _settingsStimulationTool;

		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
		public bool IsMultiLinearLayout { get => _isMultiLinearLayout; set => _isMultiLinearLayout = value; }
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
		public bool IsMultiWellLayout { get => _isMultiWellLayout; set => _isMultiWellLayout = value; }
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
		public bool IsListModeActive { get => _isListModeActive; set => _isListModeActive = value; }


		/// <summary>
		/// Reads the first stimulator's OutputMode, mapping Voltage and Current to the matching
		/// StgMode. Any other output mode, or no usable stimulator, returns the backing field. The
		/// setter pushes the mode to every stimulator, and any StgMode other than Current gives
		/// Voltage output. The backing field always keeps the value as given.
		/// </summary>
		public enStgMode StgMode
		{
			get
			{
				if (IsStimulatorSettingsObjectInitialized())
				{
					var defaultOutputMode = SettingsStimulationTool.Stimulators.Values.First().OutputMode;
					switch (defaultOutputMode)
					{
						case enOutputMode.Voltage:
							{
								return StgMode.Voltage;
							}
						case enOutputMode.Current:
							{
								return StgMode.Current;
							}
					}
				}
				return _StgMode;
			}

			private set
			{
				if (IsStimulatorSettingsObjectInitialized())
				{
					foreach (var stimulator in SettingsStimulationTool.Stimulators.Values)
					{
						switch (value)
						{
							case StgMode.Current:
								{
									stimulator.OutputMode = enOutputMode.Current;
									break;
								}
							case StgMode.Voltage:
								{
									stimulator.OutputMode = enOutputMode.Voltage;
									break;
								};
							default:
								{
									stimulator.OutputMode = enOutputMode.Voltage;
									break;
								}
						}
					}
				}
				_StgMode = value;
			}
		}

		/// <summary>
		/// Derived from the first stimulator's artefact suppression: Blanking and
		/// DedicatedAndBlanking give true. The setter only updates the backing field, so with
		/// stimulators present a set value is not seen by the getter.
		/// </summary>
		public bool Blanking
		{
			get
			{
				// The guard ensures the First() call below has a non-null stimulator to read,
				// because it would otherwise throw on an empty collection.
				if (IsStimulatorSettingsObjectInitialized())
				{
					var localArtefactSuppression = SettingsStimulationTool.Stimulators.Values.First().ArtefactSuppression;
					switch (localArtefactSuppression)
					{
						case SettingsStimulator.enArtefactSuppression.None:
		                case SettingsStimulator.enArtefactSuppression.Dedicated:
							{ return false; }
						case SettingsStimulator.enArtefactSuppression.Blanking:
		                case SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking:
							{ return true; }
                        default:
                            {
                                return false;
                            }
					}
				}
				return _Blanking;
			}
			private set
			{
				_Blanking = value;
			}
		}
		/// <summary>
		/// Derived from the same artefact suppression value as Blanking: Dedicated and
		/// DedicatedAndBlanking give true. Like Blanking, the setter only touches the backing
		/// field.
		/// </summary>
		public bool DedicatedStimulationElectrodes
		{
			get
			{
				if (IsStimulatorSettingsObjectInitialized())
				{
					var localArtefactSuppression = SettingsStimulationTool.Stimulators.Values.First().ArtefactSuppression;
					switch (localArtefactSuppression)
					{
						case SettingsStimulator.enArtefactSuppression.None:
		                case SettingsStimulator.enArtefactSuppression.Blanking:
							{ return false; }
						case SettingsStimulator.enArtefactSuppression.Dedicated:
		                case SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking:
							{ return true; }
                        default:
                            {
                                return false;
                            }
					}
				}
				return _dedicatedStimulationElectrodes;
			}
			private set
			{
				_dedicatedStimulationElectrodes = value;
			}
		}

		/// <summary>
		/// Not serialized and not written by getXmlString. After a load, its value comes from the
		/// tool settings that were read, or from the default of true.
		/// </summary>
		[YAXDontSerialize]
		public bool BlockUserInputWhileRecording
		{
			get
			{
				if (IsStimulatorSettingsObjectInitialized())
				{
					// The tool's value wins over the field, but the setter below updates both so
					// they agree while the tool exists.
					return SettingsStimulationTool.BlockUserInputWhileRecording;
				}
				return _blockUserInputWhileRecording;
			}
			private set
			{
				if (IsStimulatorSettingsObjectInitialized())
				{
					SettingsStimulationTool.BlockUserInputWhileRecording = value;
				}
				_blockUserInputWhileRecording = value;
			}
		}

		[YAXDontSerialize]
		public SettingsStimulationTool? SettingsStimulationTool { get => _settingsStimulationTool; set => _settingsStimulationTool = value; }

		/// <summary>
		/// Version 2 is written as the Version attribute of the root element.
		/// </summary>
		public StimulatorSettings()
		{
			Version = 2;
		}

		public override string GetXmlString()
		{
			return getXmlString();
		}

		private string getXmlString()
		{
			// Writes the XML into memory with indentation and no XML declaration. After the writer
			// is closed, it rewinds the stream and reads the text back as the result.
			MemoryStream textStream = new MemoryStream();
			XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
			settings.Encoding = Encoding.UTF8;
			settings.OmitXmlDeclaration = true;
			using (XmlWriter xmlWriter = XmlWriter.Create(textStream, settings))
			{
				xmlWriter.WriteStartElement(Name);
				xmlWriter.WriteAttributeString("Version", Version.ToString());
				xmlWriter.WriteElementString("UserDefinedName", UserDefinedName);
				xmlWriter.WriteElementString("IsInstrumentWindowOpen", IsInstrumentWindowOpen.ToString());

				xmlWriter.WriteElementString("IsMultiLinearLayout", IsMultiLinearLayout.ToString());
				xmlWriter.WriteElementString("IsMultiWellLayout", IsMultiWellLayout.ToString());
				xmlWriter.WriteElementString("IsListModeActive", IsListModeActive.ToString());

				// These three are computed properties. With stimulators present, the stored values
				// reflect the first stimulator, not the backing fields.
				xmlWriter.WriteElementString("StgMode", StgMode.ToString());
				xmlWriter.WriteElementString("Blanking", Blanking.ToString());
				xmlWriter.WriteElementString("DedicatedStimulationElectrodes", DedicatedStimulationElectrodes.ToString());

				// The tool settings must follow DedicatedStimulationElectrodes, because
				// FromXmlString only starts the tool's Read when it reaches that element.
				// SettingsStimulationTool must be assigned before calling this.
				SettingsStimulationTool!.Write(xmlWriter);

				xmlWriter.WriteEndElement();
				xmlWriter.Flush();
				xmlWriter.Close();
			}
			StreamReader sr = new StreamReader(textStream);
			textStream.Position = 0;
			return sr.ReadToEnd();
		}

		/// <summary>
		/// On any exception, settings is set to null and the message comes back in a fail tuple.
		/// Otherwise the new instance always gets its own SettingsStimulationTool.
		/// </summary>
		public static ResultTuple FromXmlString(string xmlSettingsNodeString, out StimulatorSettings? settings)
		{
			try
			{
				//Create memory buffer from string
				MemoryStream mStream = new MemoryStream();
				StreamWriter sw = new StreamWriter(mStream);
				sw.Write(xmlSettingsNodeString);
				sw.Flush();
				mStream.Position = 0;

				StimulatorSettings stimulatorSettings = new StimulatorSettings();
				stimulatorSettings.SettingsStimulationTool = new SettingsStimulationTool();

				//Read settings
				XmlTextReader xmlReader = new XmlTextReader(mStream);
				// With no resolver, external resources referenced by the document are not fetched.
				xmlReader.XmlResolver = null;
				while (xmlReader.Read())
				{
					// Stops at the closing root element so trailing content is not parsed.
					if (xmlReader.Name == Name && !xmlReader.IsStartElement())
					{
						break;
					}
					if (xmlReader.IsStartElement())
					//Parse main settings
					{
						// Values written with bool.ToString() and enum ToString() are parsed back
						// by Boolean.Parse and Enum.Parse. Unrecognised elements are passed over
						// by the next Read call.
						if (xmlReader.Name == "UserDefinedName") { stimulatorSettings.UserDefinedName = xmlReader.ReadElementString(); }
						else if (xmlReader.Name == "IsInstrumentWindowOpen") { stimulatorSettings.IsInstrumentWindowOpen = Boolean.Parse(xmlReader.ReadElementString()); }
						else if (xmlReader.Name == "IsMultiLinearLayout") { stimulatorSettings.IsMultiLinearLayout = Boolean.Parse(xmlReader.ReadElementString()); }
						else if (xmlReader.Name == "IsMultiWellLayout") { stimulatorSettings.IsMultiWellLayout = Boolean.Parse(xmlReader.ReadElementString()); }
						else if (xmlReader.Name == "IsListModeActive") { stimulatorSettings.IsListModeActive = Boolean.Parse(xmlReader.ReadElementString()); }
						else if (xmlReader.Name == "StgMode") { stimulatorSettings.StgMode = (StgMode)Enum.Parse(typeof(StgMode), xmlReader.ReadElementString()); }
						else if (xmlReader.Name == "Blanking") { stimulatorSettings.Blanking = Boolean.Parse(xmlReader.ReadElementString()); }
						else if (xmlReader.Name == "DedicatedStimulationElectrodes")
						{
							// After this element, the reader is positioned for the tool settings
							// that getXmlString wrote next.
							stimulatorSettings.DedicatedStimulationElectrodes = Boolean.Parse(xmlReader.ReadElementString());
							//Parse stimulation tool settings
							stimulatorSettings.SettingsStimulationTool!.Read(xmlReader);
						}
					}
				}
				settings = stimulatorSettings;
				return ResultTuple.CreateOkTuple();
			}
			catch (Exception e)
			{
				settings = null;
				return ResultTuple.CreateFailTuple(e.Message);
			}
		}

		public ResultTuple LoadFromXmlString(string xmlString)
		{
			// Errors from XElement.Parse are thrown to the caller, not returned as a fail result.
			// Only the outer element's first child node is handed to FromXmlString.
			var xmlSettingsNode = XElement.Parse(xmlString);

			ResultTuple result = FromXmlString(xmlSettingsNode.FirstNode.ToString(), out StimulatorSettings? settings);
			if (result.IsOK())
			{
				//List-Mode needs special handling when loading settings
				settings!.IsListModeActive = false;
				// List mode is forced off in both the parsed object and its tool, so
				// IsListModeActive below always ends up false.
				settings!.SettingsStimulationTool!.ListModeEnabled = false;

				IsMultiLinearLayout = settings.IsMultiLinearLayout;
				IsMultiWellLayout = settings.IsMultiWellLayout;

				// The StgMode setter pushes the mode to the current stimulators. Blanking and
				// DedicatedStimulationElectrodes only set their fields.
				StgMode = settings.StgMode;
				Blanking = settings.Blanking;
				DedicatedStimulationElectrodes = settings.DedicatedStimulationElectrodes;
				BlockUserInputWhileRecording = settings.BlockUserInputWhileRecording;

				// This copies the parsed tool settings into the existing tool object instead of
				// replacing it.
				SettingsStimulationTool!.CopySettingsFrom(settings.SettingsStimulationTool!);

				IsInstrumentWindowOpen = settings.IsInstrumentWindowOpen;
				UserDefinedName = settings.UserDefinedName;
				IsListModeActive = settings.IsListModeActive;
			}
			return result;
		}

		/// <summary>
		/// This is true only when the tool exists, has at least one stimulator, and the first entry
		/// is not null. Every derived property checks it before calling First().
		/// </summary>
		private bool IsStimulatorSettingsObjectInitialized()
		{
			if (SettingsStimulationTool != null && SettingsStimulationTool.Stimulators.Count > 0 && SettingsStimulationTool.Stimulators.Values.First() != null)
			{
				return true;
			}
			return false;
        }
	}
}
