/*
 * Diagram node content that carries an instrument's DeviceID, its connection flags and a recorder
 * marker, and exposes display names taken from the device or from the instrument's stored
 * settings.
 */
using System;
using System.Windows;
using Branelor.DeviceTools;
using NorneMex.Core.Instruments;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.ExtensionDefinitions;
using System.Windows.Controls;
using CommonGui;
using System.Runtime.CompilerServices;
#region Additional Namespace Import

#endregion
namespace ExperimenterMain
{
		public class InstrumentNodeContent : InstrumentNodeContentBase
		{
				#region Properties

				private bool isDacqConnected;
				public DeviceID DeviceID { get; private set; }
				public string DeviceName
				{
						// Falls back to the metadata display name while no DeviceID is set.
						get => DeviceID == null ? instrumentMetadata.Item1.DisplayName : DeviceID.ProductName;
				}
				public string UserDefinedInstrumentName
				{
						get
						{
								// A null or empty stored name yields DeviceName; the setter writes
								// into the instrument's settings and also announces the shortened
								// name, since that name is derived from this one.
								if (!string.IsNullOrEmpty(this.Instrument.Settings.UserDefinedName))
								{
										return this.Instrument.Settings.UserDefinedName;
								}
								return DeviceName;
						}
						set
						{
								this.Instrument.Settings.UserDefinedName = value;
								OnChanged(nameof(UserDefinedInstrumentName));
								OnChanged("ShortenedUserDefinedInstrumentName");
						}
				}

				/// <summary>
				/// The user-defined name cut to the docking title's length.
				/// </summary>
				public string ShortenedUserDefinedInstrumentName => Branelor.Tools.StringTools.TruncateWithEllipses(UserDefinedInstrumentName, 16);

				public bool IsDacqConnected
				{
						get => isDacqConnected;
						set
						{
								isDacqConnected = value;
								OnChanged(nameof(IsDacqConnected));
						}
				}
				private bool isHeadstageConnected;
				public bool IsHeadstageConnected
				{
						get => isHeadstageConnected;
						set
						{
								isHeadstageConnected = value;
								OnChanged(nameof(IsHeadstageConnected));
						}
				}
				/// <summary>
				/// Set when the content is filled from palette metadata; it raises no change
				/// notification.
				/// </summary>
				public bool IsRecorderNode
				{
						get;
						set;
				}

				#endregion

				public InstrumentNodeContent()
				{

				}
				public InstrumentNodeContent(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrumentMetadata, DeviceID deviceId) : base(instrumentMetadata)
				{
						DeviceID = deviceId;
				}

				/// <summary>
				/// Used to rebind a node to a reconnected device; it only assigns the property and
				/// raises no OnChanged.
				/// </summary>
				public void SetNewDeviceID(DeviceID devID)
				{
						DeviceID = devID;
				}
		}
}
