/*
 * Keeps the connection flags and device identity of instrument nodes in a Syncfusion diagram in
 * step with attached hardware, and finds or removes those nodes. Every lookup scans
 * diagramControl.Model.Nodes, skips palette items and casts each remaining node's Content to
 * InstrumentNodeContent, so any other content type makes the cast throw. The data-acquisition node
 * is found by its identifier with the instance ignored, and it counts only when exactly one such
 * node exists. Device-family nodes are found by DeviceID and by category Dacq, HsVersion1 or
 * HsVersion2. DeviceManager must be assigned before GetDataAcquisitionNode or GetOriginNode is
 * called.
 */
using CommonGui;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using JaldeVia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using WpfTools.MVVM;
using Syncfusion.Windows.Diagram;
using Branelor.DeviceTools;
using ExperimenterMain;
using DeviceCategory = NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations.DeviceCategory;
#region Additional Namespace Import

#endregion
namespace ExperimenterMain
{
		internal class DiagramNodeHandler : DiagramNodeHandlerBase
		{
				#region Constants, Enums, Fields and Properties

				/// <summary>
				/// Supplies DataAcquisitionMetaData for the data-acquisition lookups; while it is
				/// null those lookups throw NullReferenceException.
				/// </summary>
				public DeviceManager DeviceManager { get; set; }

				#endregion

				public DiagramNodeHandler(DiagramControl diagram, ConnectorType connectionOption, bool modifyConnectionsOnNodeRemoval) : base(diagram, connectionOption, modifyConnectionsOnNodeRemoval)
						{
						}

				/// <summary>
				/// Writes dacqConnected and hsConnected to the data-acquisition node, then writes
				/// hsConnected to both flags of the device's family nodes, chosen by device kind.
				/// If there is not exactly one data-acquisition node it returns at once, and no
				/// family node is touched.
				/// </summary>
				public void UpdateDacqAndHsConnectionStateAfterAssistantSetup(DeviceID deviceId, bool dacqConnected, bool hsConnected)
						{
								#region Update status light of the dacq node
								var dacqNode = GetDataAcquisitionNode();
								if (dacqNode == null)
								{
										return;
								}
								var dacqBinding = (InstrumentNodeContent)dacqNode.Content;
								dacqBinding.IsDacqConnected = dacqConnected;
								dacqBinding.IsHeadstageConnected = hsConnected;
								#endregion
								// If the data-acquisition node itself matches the family query,
								// this later pass overwrites its IsDacqConnected with hsConnected;
								// for example, dacqConnected true and hsConnected false leave it
								// false.
								if (deviceId.IsMea21Device() || deviceId.IsMea21LiteDevice() || deviceId.IsMea21_256Device())
								{
										UpdateDacqAndHsConnectionStateMea21DeviceFamily(deviceId, hsConnected);
										return;
								}
								// For a W2100 only the single HsVersion2 node of the device is
								// updated; when zero or several such nodes exist, nothing changes.
								if (deviceId.IsW2100Device())
								{
										UpdateDacqAndHsConnectionStateUhsDevice(deviceId, hsConnected);
										return;
								}
								// An SCU device runs both family passes, which select the same
								// categories with the same query, so the same nodes receive the
								// same value. A device kind matched by none of these checks gets
								// only the data-acquisition update above.
								if (deviceId.IsScuDevice())
								{
										UpdateDacqAndHsConnectionStateMea21DeviceFamily(deviceId, hsConnected);
										UpdateDacqAndHsConnectionStateW2100Device(deviceId, hsConnected);
								}
						}

				/// <summary>
				/// Marks the given node fully connected; a node whose Content is not
				/// InstrumentNodeContent makes the cast throw.
				/// </summary>
				public void UpdateConnectedDacqStateAfterModuleControl(Node node)
						{
								#region Update status light of this node in diagram
								var binding = (InstrumentNodeContent)node.Content;
								binding.IsDacqConnected = true;
								binding.IsHeadstageConnected = true;
								#endregion
						}

				/// <summary>
				/// Sets both flags of every Dacq, HsVersion1 and HsVersion2 node whose DeviceID
				/// equals deviceId apart from the virtual device; an empty match leaves the diagram
				/// unchanged.
				/// </summary>
				public void UpdateDacqAndHsConnectionStateMea21DeviceFamily(DeviceID deviceId, bool connectedBoolean)
						{
								#region Get all affected nodes
								HashSet<DeviceCategory> mea21DeviceFamily = new HashSet<DeviceCategory>
								{
									DeviceCategory.Dacq,
									DeviceCategory.HsVersion1,
									DeviceCategory.HsVersion2
								};
								var mea21DeviceFamily_Nodes = GetAllNodesFrom(deviceId, false, mea21DeviceFamily);

								#endregion
								#region Update status light of nodes in diagram
								foreach (var node in mea21DeviceFamily_Nodes)
								{
										var mea21_dacqBinding = (InstrumentNodeContent)node.Content;
										mea21_dacqBinding.IsDacqConnected = connectedBoolean;
										mea21_dacqBinding.IsHeadstageConnected = connectedBoolean;
								}
								#endregion
						}

				/// <summary>
				/// Same selection and update as the MEA21 family pass; the Count check only skips
				/// an empty loop.
				/// </summary>
				public void UpdateDacqAndHsConnectionStateW2100Device(DeviceID deviceId, bool connectedBoolean)
						{
								HashSet<DeviceCategory> DeviceFamilyIncludingUhs = new HashSet<DeviceCategory>();
								DeviceFamilyIncludingUhs.Add(DeviceCategory.Dacq);
								DeviceFamilyIncludingUhs.Add(DeviceCategory.HsVersion1);
								DeviceFamilyIncludingUhs.Add(DeviceCategory.HsVersion2);
								#region Get all affected nodes
								var affectedAllNodes = GetAllNodesFrom(deviceId, false, DeviceFamilyIncludingUhs);
								#endregion
								#region Update status light of nodes in diagram
								if (affectedAllNodes.Count > 0)
								{
										foreach (var node in affectedAllNodes)
										{
												InstrumentNodeContent dacqBinding = (InstrumentNodeContent)node.Content;
												dacqBinding.IsDacqConnected = connectedBoolean;
												dacqBinding.IsHeadstageConnected = connectedBoolean;
										}
								}
								#endregion
						}
				/// <summary>
				/// Updates the one HsVersion2 node of the device, found ignoring the virtual
				/// device; a missing or ambiguous node is left alone.
				/// </summary>
				public void UpdateDacqAndHsConnectionStateUhsDevice(DeviceID deviceId, bool connectedBoolean)
						{
								#region Get all affected nodes
								Node originNode_uhs = GetHsVersion2Node(deviceId);
								#endregion
								#region Update status light of nodes in diagram
								if (originNode_uhs != null)
								{
										InstrumentNodeContent uhsBinding = (InstrumentNodeContent)originNode_uhs.Content;
										uhsBinding.IsDacqConnected = connectedBoolean;
										uhsBinding.IsHeadstageConnected = connectedBoolean;
								}
								#endregion
						}

				/// <summary>
				/// Removes from the diagram model every Dacq, HsVersion1 and HsVersion2 node of the
				/// device, but only when IsMea21Device, IsMea21LiteDevice, IsW2100Device,
				/// IsScuDevice or IsMea21_256Device holds; for any other device it does nothing.
				/// </summary>
				public void UnugisterAndRemoveDeviceFamilyNodesFrom(DeviceID deviceId)
						{
								#region Check if device has been removed physically
								var removeDeviceFamily = false;
								if (deviceId.IsMea21Device() || deviceId.IsMea21LiteDevice()
										|| deviceId.IsW2100Device() || deviceId.IsScuDevice() || deviceId.IsMea21_256Device())
								{
										removeDeviceFamily = true;
								}
								#endregion
								#region Get all affected nodes and remove them
								if (removeDeviceFamily == true)
								{
										HashSet<DeviceCategory> mea21DeviceFamily = new HashSet<DeviceCategory>();
										mea21DeviceFamily.Add(DeviceCategory.Dacq);
										mea21DeviceFamily.Add(DeviceCategory.HsVersion1);
										mea21DeviceFamily.Add(DeviceCategory.HsVersion2);

										var mea21DeviceFamily_Nodes = GetAllNodesFrom(deviceId, false, mea21DeviceFamily);

										// The loop walks the separate list returned by
										// GetAllNodesFrom, so removing from Model.Nodes does not
										// change the collection being enumerated.
										foreach (var node in mea21DeviceFamily_Nodes)
										{
												this.diagramControl.Model.Nodes.Remove(node);
										}
								}
								#endregion
						}

				/// <summary>
				/// True only when exactly one data-acquisition node exists and both of its flags
				/// are set; every other case, including no node at all, gives false.
				/// </summary>
				public bool CheckAreAllNodesConnected()
						{
								bool connectionState = false;

								Node dacqNode = GetDataAcquisitionNode();
								if (dacqNode != null)
								{
										var dacqBinding = (InstrumentNodeContent)dacqNode.Content;
										if (dacqBinding.IsDacqConnected)
										{
												if (dacqBinding.IsHeadstageConnected)
												{
														return true;
												}
										}
										return false;
								}
								return connectionState;
						}

				/// <summary>
				/// Replaces the node's content with a fresh InstrumentNodeContent; a UniqueName
				/// ending in "Recorder", compared case-sensitively, marks it as a recorder node.
				/// </summary>
				public void FillPalettenItemWithContents(Node newNode, Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrumentMetadata, DeviceID originDeviceId, ImageSource img)
						{
								var binding = new InstrumentNodeContent(instrumentMetadata, originDeviceId);
								binding.InstrumentImage = img;
								if (instrumentMetadata.Item1.UniqueName.EndsWith("Recorder"))
								{
										binding.IsRecorderNode = true;
								}
								newNode.Content = binding;
						}

				/// <summary>
				/// Points an existing node at a new DeviceID while keeping its connection flags and
				/// other content, so later DeviceID lookups match the new id.
				/// </summary>
				public void UpdateReconnectedNodeContent(Node node, DeviceID originDeviceId)
						{
								var binding = (InstrumentNodeContent)node.Content;
								binding.SetNewDeviceID(originDeviceId);
						}

				/// <summary>
				/// Sets the two flags independently, unlike the family updates, which write one
				/// value to both.
				/// </summary>
				public void SetIsConnectedIntoNodeContent(Node node, bool dacqConnected, bool headstageConnected)
						{
								var binding = (InstrumentNodeContent)node.Content;
								binding.IsDacqConnected = dacqConnected;
								binding.IsHeadstageConnected = headstageConnected;
						}

				/// <summary>
				/// Builds the data-acquisition identifier and matches it ignoring the instance;
				/// returns null when no node or more than one node matches, so callers treat
				/// duplicates like absence.
				/// </summary>
				public Node GetDataAcquisitionNode()
						{
								InstrumentIdentifier instrumentId = new InstrumentIdentifier(DeviceManager.DataAcquisitionMetaData,
													 GalteLio.InstrumentManagement.InstanceManager.DataAcquisitionInstance);
								List<Node> matchingNodes = GetNodesFromDiagramWithoutInstance(instrumentId);
								if (matchingNodes.Count == 1)
								{
										return matchingNodes[0];
								}

								return null;
						}

				/// <summary>
				/// Classifies the data-acquisition node against deviceId and returns it with a
				/// code: 0 when there is not exactly one such node, -1 when it exists but fails the
				/// chosen test, otherwise 1, 2 or 3 for the test that passed. checkDeviceId wins
				/// over checkDeviceFamily; with both false the test is equality apart from the
				/// virtual device.
				/// </summary>
				public Tuple<Node, int> GetOriginNode(DeviceID deviceId, bool checkDeviceId, bool checkDeviceFamily)
						{
								InstrumentIdentifier instrumentId = new InstrumentIdentifier(DeviceManager.DataAcquisitionMetaData,
													 GalteLio.InstrumentManagement.InstanceManager.DataAcquisitionInstance);
								List<Node> matchingNodes = GetNodesFromDiagramWithoutInstance(instrumentId);
								if (matchingNodes.Count == 1)
								{
										InstrumentNodeContent binding = (InstrumentNodeContent)matchingNodes[0].Content;
										if (checkDeviceId)
										{
												// Case 1 needs full DeviceID equality; a miss here
												// goes straight to -1 without trying the looser
												// tests.
												if (binding.DeviceID.Equals(deviceId))
												{
														// Return case 1
														return Tuple.Create(matchingNodes[0], 1);
												}
										}
										else if (checkDeviceFamily)
										{
												// Case 2 needs the same product and the same virtual
												// device configuration.
												if (binding.DeviceID.IsSameProduct(deviceId))
												{
														if (binding.DeviceID.GetDeviceConfigVirtualDevice() == deviceId.GetDeviceConfigVirtualDevice())
														{
																// Return case 2
																return Tuple.Create(matchingNodes[0], 2);
														}
												}
										}
										else
										{
												if (binding.DeviceID.EqualsWithoutVirtualDevice(deviceId))
												{
														// Return case 3
														return Tuple.Create(matchingNodes[0], 3);
												}
										}
										// Return case -1: Dacq not found
										return Tuple.Create<Node, int>(null, -1);
								}
								else
								{
										// Return case 0: Dacq Node is not existing within palette items
										return Tuple.Create<Node, int>(null, 0);
								}
						}

				/// <summary>
				/// Returns Dacq, HsVersion1 and HsVersion2 nodes alike, not only HsVersion2,
				/// matched ignoring the virtual device.
				/// </summary>
				public List<Node> GetHsVersion2Nodes(DeviceID deviceId)
						{
								HashSet<DeviceCategory> DeviceFamilyIncludingUhs = new HashSet<DeviceCategory>();
								DeviceFamilyIncludingUhs.Add(DeviceCategory.Dacq);
								DeviceFamilyIncludingUhs.Add(DeviceCategory.HsVersion1);
								DeviceFamilyIncludingUhs.Add(DeviceCategory.HsVersion2);

								return GetAllNodesFrom(deviceId, false, DeviceFamilyIncludingUhs);
						}
						#region Get nodes of the whole device family (without UHS)
						/// <summary>
						/// Collects every non-palette node whose identifier equals the given one
						/// apart from the instance, in model order; the result may be empty.
						/// </summary>
						private List<Node> GetNodesFromDiagramWithoutInstance(InstrumentIdentifier instrumentIdentifier)
						{
								var matchingNodes = new List<Node>();

								foreach (Node node in this.diagramControl.Model.Nodes)
								{
										if (node.Content is PaletteItemContent)
										{
												continue;
										}

										InstrumentNodeContent binding = (InstrumentNodeContent)node.Content;
										if (binding.InstrumentIdentifier.EqualsWithoutInstance(instrumentIdentifier) == true)
										{
												matchingNodes.Add(node);
										}
								}
								return matchingNodes;
						}

						/// <summary>
						/// Keeps non-palette nodes that have a DeviceID and one of the given
						/// categories, then matches by vendor and product id when checkDeviceId is
						/// set, else by DeviceID equality apart from the virtual device. Every call
						/// in this file passes false.
						/// </summary>
						private List<Node> GetAllNodesFrom(DeviceID deviceId, bool checkDeviceId, HashSet<DeviceCategory> deviceFamily)
						{
								var foundNodes = new List<Node>();

								foreach (Node node in this.diagramControl.Model.Nodes)
								{
										// Like the instance lookup, this skips palette items,
										// whose content is not an InstrumentNodeContent.
										if (node.Content is PaletteItemContent)
										{
												continue;
										}
										InstrumentNodeContent binding = (InstrumentNodeContent)node.Content;
										// A node without a DeviceID cannot match any device and is
										// skipped before any comparison.
										if (binding.DeviceID == null)
										{
												continue;
										}
										if (!deviceFamily.Contains(binding.DeviceCategory))
										{
												continue;
										}
										if (checkDeviceId)
										{
												// With checkDeviceId only VendorID and ProductID
												// count; any other parts of the DeviceID are
												// ignored.
												if (binding.DeviceID.VendorID != deviceId.VendorID)
												{
														continue;
												}
												if (binding.DeviceID.ProductID == deviceId.ProductID)
												{
														foundNodes.Add(node);
												}
										}
										else if (binding.DeviceID.EqualsWithoutVirtualDevice(deviceId) == true)
										{
												foundNodes.Add(node);
										}
								}
								return foundNodes;
						}

						/// <summary>
						/// Returns the HsVersion2 node matching deviceId apart from the virtual
						/// device, or null when none or more than one node matches.
						/// </summary>
						private Node GetHsVersion2Node(DeviceID deviceId)
						{
								var foundNodes = new List<Node>();

								foreach (Node node in this.diagramControl.Model.Nodes)
								{
										if (node.Content is PaletteItemContent)
										{
												continue;
										}
										InstrumentNodeContent binding = (InstrumentNodeContent)node.Content;
										if (binding.DeviceID == null)
										{
												continue;
										}
										if (binding.DeviceID.EqualsWithoutVirtualDevice(deviceId) == true)
										{
												if (binding.DeviceCategory == DeviceCategory.HsVersion2)
												{
														foundNodes.Add(node);
												}
										}
								}
								if (foundNodes.Count == 1)
								{
										return foundNodes[0];
								}
								return null;
						}
						#endregion
				}
		}
