/*
 * Shows per-instance sweep counters. Each counter holds one count per trigger and renders them as
 * a single string. The outer model keeps the counters sorted by instance index and sets an overall
 * visibility on adds, removals and visibility changes. Updates arrive by instrument identifier and
 * reach every counter whose index equals its Instance.
 */
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorneMex.Core.Instruments.Accessories;
using SciChart.Core.Extensions;
using WpfTools.MVVM;
#region Additional Namespace Import

#endregion
namespace ExperimenterMain
{
		public class SweepNotificationCounterBinding : ViewModelBase
		{
				#region Properties

				private bool isVisible;
				/// <summary>
				/// Holds one count per trigger, all starting at 0; its length is fixed at
				/// construction.
				/// </summary>
				private List<int> sweepCount;
				public int InstanceIndex { get; }
				public bool IsVisible
				{
						get => isVisible;
						set
						{
								isVisible = value;
								OnChanged(nameof(NotificationCounterVisibility));
						}
				}
				public Visibility NotificationCounterVisibility
				{
						get
						{
								if (this.isVisible == false)
								{
										return Visibility.Collapsed;
								}
								return Visibility.Visible;
						}
				}
				public string SweepCountString
				{
						// The index, a colon, then the counts joined by commas: instance 2 with
						// three triggers, after SetSweepCount(1, 5), gives "2:0,5,0".
						get { return InstanceIndex + ":" + string.Join(",", sweepCount); }
				}

				#endregion

				public SweepNotificationCounterBinding(int instanceIndex, int numberOfTrigger)
				{
						InstanceIndex = instanceIndex;
						sweepCount = Enumerable.Repeat(0, numberOfTrigger).ToList();
				}

				/// <summary>
				/// triggerIndex must lie between 0 and numberOfTrigger - 1; outside that range the
				/// list indexer throws ArgumentOutOfRangeException.
				/// </summary>
				public void SetSweepCount(int triggerIndex, int count)
				{
						sweepCount[triggerIndex] = count;
						OnChanged(nameof(SweepCountString));
				}
		}

		internal class SweepNotificationViewModel : ViewModelBase
		{
				#region Properties
				private Visibility notificationCounterVisibility;
				public Visibility NotificationCounterVisibility
				{
						get => notificationCounterVisibility;
						set
						{
								notificationCounterVisibility = value;
								OnChanged(nameof(NotificationCounterVisibility));
						}
				}
				public ObservableCollection<SweepNotificationCounterBinding> NotificationCounterInfos { get; set; }
				#endregion

				public SweepNotificationViewModel()
				{
						notificationCounterVisibility = Visibility.Collapsed;
						NotificationCounterInfos = new ObservableCollection<SweepNotificationCounterBinding>();
				}

				/// <summary>
				/// Applies to every counter with the index; passing true shows the overall area
				/// even when no counter matches.
				/// </summary>
				public void SetVisibilityOfInstance(int instanceIndex, bool visible)
				{
						foreach (SweepNotificationCounterBinding counterInfo in NotificationCounterInfos)
						{
								if (counterInfo.InstanceIndex == instanceIndex)
								{
										counterInfo.IsVisible = visible;
								}
						}
						// The overall area stays shown while any counter is still visible.
						NotificationCounterVisibility = visible || NotificationCounterInfos.Any(c => c.IsVisible) ? Visibility.Visible : Visibility.Collapsed;
				}

				/// <summary>
				/// The area is shown on add, although the new counter itself starts with IsVisible
				/// false.
				/// </summary>
				public void AddNotificationCounterForInstance(int instanceIndex, int numberOfTrigger)
				{
						var counterInfo = new SweepNotificationCounterBinding(instanceIndex, numberOfTrigger);
						InsertSorted(NotificationCounterInfos, counterInfo, new NotificationCounterComparer());
						NotificationCounterVisibility = Visibility.Visible;
				}

				/// <summary>
				/// A linear search places the item ahead of the first element that is not smaller,
				/// so the list stays ascending and an equal key goes ahead of the items already
				/// holding it.
				/// </summary>
				private static void InsertSorted<T>(IList<T> list, T item, IComparer<T> comparer = null)
				{
						if (comparer == null)
						{
								comparer = Comparer<T>.Default;
						}
						var index = 0;
						// Example with indexes 1, 3, 5 and a new 4: the scan stops at position 2,
						// where 5 is not smaller, giving 1, 3, 4, 5.
						while (index < list.Count && comparer.Compare(list[index], item) < 0)
						{
								index++;
						}
						list.Insert(index, item);
				}

				public void RemoveNotificationCounterForInstance(int instanceIndex)
				{
						EnumerableExtensions.RemoveWhere<SweepNotificationCounterBinding>(NotificationCounterInfos, counterInfo => counterInfo.InstanceIndex == instanceIndex);
						// The area collapses only when no counter remains; counters that are still
						// present but hidden do not collapse it here.
						if (NotificationCounterInfos.Count == 0)
						{
								NotificationCounterVisibility = Visibility.Collapsed;
						}
				}

				/// <summary>
				/// An instance that has no counter is ignored.
				/// </summary>
				public void UpdateSweepCount(InstrumentIdentifier instrumentIdentifier, int triggerIndex, int count)
				{
						foreach (SweepNotificationCounterBinding counterInfo in NotificationCounterInfos)
						{
								if (counterInfo.InstanceIndex == instrumentIdentifier.Instance)
								{
										counterInfo.SetSweepCount(triggerIndex, count);
								}
						}
				}

				private class NotificationCounterComparer : IComparer<SweepNotificationCounterBinding>
				{
						public int Compare(SweepNotificationCounterBinding x, SweepNotificationCounterBinding y)
						{
								// Negative, zero or positive by instance index: 2 against 5 gives
								// -3, so 2 sorts first.
								return x.InstanceIndex - y.InstanceIndex;
						}
				}
		}
}
