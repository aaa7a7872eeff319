/*
 * View models for a row of event-generator LEDs keyed by instance index: the outer model owns the
 * collection and toggles an overall visibility, while each entry exposes its own visibility.
 */
using System.Windows;
using Branelor.DeviceTools;
using NorneMex.Core.Instruments;
using WpfTools.MVVM;
using System.Collections.ObjectModel;
#region Additional Namespace Import

#endregion
namespace ExperimenterMain
{
		class EvGenLedBinding : ViewModelBase
		{
				#region Properties

				public int InstanceIndex { get; set; }
				private bool isVisible;
				/// <summary>
				/// New entries start with IsVisible false, so their LED stays collapsed until
				/// SetVisibilityOfInstance shows it; the setter announces LedVisibility rather than
				/// IsVisible.
				/// </summary>
				public bool IsVisible
				{
						get => isVisible;
						set
						{
								isVisible = value;
								OnChanged(nameof(LedVisibility));
						}
				}
				public Visibility LedVisibility
				{
						get
						{
								if (this.isVisible == false)
								{
										return Visibility.Collapsed;
								}
								return Visibility.Visible;
						}

						#endregion
				}
				/// <summary>
				/// One below InstanceIndex: instance 1 gives 0, and instance 3 gives 2.
				/// </summary>
				public int ColorSchemeIndex
				{ get { return InstanceIndex - 1; } }

				public EvGenLedBinding(int i)
				{
						InstanceIndex = i;
				}
		}
		internal class EvGenLedViewModel : ViewModelBase
		{
				#region Properties
				private Visibility evGenLedsVisibility;
				public Visibility EvGenLedsVisibility
				{
						get => evGenLedsVisibility;
						set
						{
								evGenLedsVisibility = value;
								OnChanged(nameof(EvGenLedsVisibility));
						}
				}
				public ObservableCollection<EvGenLedBinding> EvGenLedInfos { get; set; }
				#endregion
				public EvGenLedViewModel()
				{
						evGenLedsVisibility = Visibility.Collapsed;
						EvGenLedInfos = new ObservableCollection<EvGenLedBinding>();
				}
				public void SetVisibilityOfInstance(int instanceIndex, bool visible)
				{
						foreach (EvGenLedBinding evGenLedInfo in EvGenLedInfos)
						{
								if (evGenLedInfo.InstanceIndex == instanceIndex)
								{
										evGenLedInfo.IsVisible = visible;
								}
						}
				}
				/// <summary>
				/// Adding any LED makes the whole area visible; the same index may be added more
				/// than once.
				/// </summary>
				public void AddLedForInstance(int instanceIndex)
				{
						EvGenLedInfos.Add(new EvGenLedBinding(instanceIndex));
						EvGenLedsVisibility = Visibility.Visible;
				}
				/// <summary>
				/// Removes only the first entry with the index, and collapses the area once the
				/// collection is empty; an unknown index removes nothing.
				/// </summary>
				public void RemoveLedForInstance(int instanceIndex)
				{
						var count = -1;
						var removeIndex = -1;
						foreach (EvGenLedBinding evGenLedInfo in EvGenLedInfos)
						{
								count += 1;
								if (evGenLedInfo.InstanceIndex == instanceIndex)
								{
										removeIndex = count;
										break;
								}
						}
						if (removeIndex != -1)
						{
								EvGenLedInfos.RemoveAt(removeIndex);
						}
						if (EvGenLedInfos.Count == 0)
						{
								EvGenLedsVisibility = Visibility.Collapsed;
						}
				}

		}
}
