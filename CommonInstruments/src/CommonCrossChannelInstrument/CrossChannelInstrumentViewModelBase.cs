/*
 * Base view model for the cross-channel instrument, offering a fixed set of three operation view
 * models (simple reference, complex reference, pairwise) and tracking which one is selected. Only
 * the selected view model's layout-changed and sync events are subscribed. Each selection change
 * moves those handlers, and the instrument's current operation is rebuilt from the chosen settings
 * through CrossChannelOperationTypeFactory. A layout change first updates the instrument's output
 * layout settings and then calls the derived class's OutputChannelLayoutChangeTo. After a
 * selection through the index setter, a one-shot timer re-announces the new operation's output
 * layout on the UI thread.
 */
using BranelorDisplayControls;
using WelraTra.Helper;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using WpfTools.MVVM;
using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Streams;
using NorneMex.Core.Instruments;
using System.Threading;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	public abstract class CrossChannelInstrumentViewModelBase : ViewModelBase
	{
		/// <summary>
		/// A new one-shot timer replaces this field on each index change, and the field keeps a
		/// reference to the latest one.
		/// </summary>
		private Timer timer;
		public int SelectedArray { get; set; }
		protected readonly CrossChannelInstrumentBase CrossChannelInstrument;
		private string userDefinedInstrumentName;
		private decimal signalSamplingFrequency;
		private int selectedCrossChannelOperationIndex;

		public abstract void ThemeChanged(Theme oldTheme, Theme newTheme);

		public abstract void InputChannelLayoutChangedTo(DisplayElectrodeArrayLayout displayLayout,
			string arrayName);

		public abstract void OutputChannelLayoutChangeTo(IChannelLayoutDescription outputLayout);

		public string UserDefinedInstrumentName
		{
			get
			{
				if (userDefinedInstrumentName == null)
				{
					// Without a user-defined name, a default label is shown, and setting null
					// returns to it.
					return "Cross-Channel Instr.";
				}
				return userDefinedInstrumentName;
			}
			set
			{
				userDefinedInstrumentName = value;
				OnChanged("UserDefinedInstrumentName");
			}
		}

		public decimal SignalSampleFrequency
		{
			get => signalSamplingFrequency;

			set
			{
				// Notifying only on a real change avoids needless binding updates.
				if (signalSamplingFrequency != value)
				{
					signalSamplingFrequency = value;
					OnChanged("SignalSampleFrequency");
				}
			}
		}

		public ObservableCollection<ICrossChannelOperationViewModel> CrossChannelOperationVMs { get; set; }

		/// <summary>
		/// Indexes the list directly, so it relies on the index having been kept within range by
		/// the selection code.
		/// </summary>
		public ICrossChannelOperationViewModel CurrentCrossChannelOperationViewModel => CrossChannelOperationVMs[selectedCrossChannelOperationIndex];

		public int SelectedCrossChannelOperationIndex
		{
			get => selectedCrossChannelOperationIndex;
			set
			{
				// Indices at or past the end are ignored, and so is reselecting the current index;
				// a negative value is ignored as well.
				if (value >= 0 && value < CrossChannelOperationVMs.Count && selectedCrossChannelOperationIndex != value)
				{
					// Moves the handlers off the previously selected view model, so that an
					// unselected operation can no longer change the output layout or sync the
					// instrument.
					if (selectedCrossChannelOperationIndex > -1 && selectedCrossChannelOperationIndex < CrossChannelOperationVMs.Count)
					{
						CurrentCrossChannelOperationViewModel.OutputChannelLayoutChanged -= OnOutputChannelLayoutChanged;
						CurrentCrossChannelOperationViewModel.EvtSyncVm -= OnEvtSyncVm;
					}
					selectedCrossChannelOperationIndex = value;
					// The instrument gets a new operation built from the newly selected view
					// model's settings.
					CrossChannelInstrument.CurrentCrossChannelOperation =
						CrossChannelOperationTypeFactory.GetCrossChannelOperationType(CrossChannelOperationVMs[selectedCrossChannelOperationIndex].Settings);
					// Due in 1 ms with an infinite period, so the callback runs once on a
					// thread-pool thread; that is why OnChangedTimer dispatches to the UI.
					timer = new Timer(OnChangedTimer, null, 1, Timeout.Infinite);
					CurrentCrossChannelOperationViewModel.OutputChannelLayoutChanged += OnOutputChannelLayoutChanged;
					CurrentCrossChannelOperationViewModel.EvtSyncVm += OnEvtSyncVm;

					OnChanged("SelectedCrossChannelOperationIndex");
					OnChanged("CurrentCrossChannelOperationViewModel");
				}
			}
		}

        void OnEvtSyncVm(object sender, EventArgs e)
        {
			CrossChannelInstrument.SyncVm();
        }

        public CrossChannelInstrumentViewModelBase() : this(null) { }

		public CrossChannelInstrumentViewModelBase(CrossChannelInstrumentBase crossChannelInstrument)
		{
			CrossChannelInstrument = crossChannelInstrument;
			CrossChannelOperationVMs = new ObservableCollection<ICrossChannelOperationViewModel>()
			{
				new SimpleReferenceViewModel(), new ComplexReferenceViewModel(),new PairwiseChannelViewModel()
			};
			// Index 0 is preselected and wired directly, without using the setter, so the
			// instrument's current operation is not set here and no timer is started.
			selectedCrossChannelOperationIndex = 0;
			CrossChannelOperationVMs[0].OutputChannelLayoutChanged += OnOutputChannelLayoutChanged;
			CrossChannelOperationVMs[0].EvtSyncVm += OnEvtSyncVm;
		}

		void OnOutputChannelLayoutChanged(object sender ,OutputChannelLayoutChangeEventArgs e)
		{
			OnOutputChannelLayoutChanged(e.Layout);
		}

		/// <summary>
		/// The instrument's output layout settings are updated before the derived class reacts to
		/// the new layout.
		/// </summary>
		void OnOutputChannelLayoutChanged(IChannelLayoutDescription layout)
		{
			CrossChannelInstrument.ChangeOutputLayoutSettings();
			OutputChannelLayoutChangeTo(layout);
		}


		/// <summary>
		/// Selects the first view model whose settings type matches and hands it the given
		/// settings. Unlike the index setter, it notifies even when the same index is chosen again,
		/// and it starts no timer. If no type matches, nothing changes.
		/// </summary>
		public void SelectCrossChannelOperation(CrossChannelOperationSettings crossChannelOperationSettings)
		{
			for (var index = 0; index < CrossChannelOperationVMs.Count; index++)
			{
				var ccoViewModel = CrossChannelOperationVMs[index];
				if (ccoViewModel.Settings.Type == crossChannelOperationSettings.Type)
				{
					CurrentCrossChannelOperationViewModel.OutputChannelLayoutChanged -= OnOutputChannelLayoutChanged;
					CurrentCrossChannelOperationViewModel.EvtSyncVm -= OnEvtSyncVm;
					selectedCrossChannelOperationIndex = index;

					CrossChannelInstrument.CurrentCrossChannelOperation =
					CrossChannelOperationTypeFactory.GetCrossChannelOperationType(crossChannelOperationSettings);

					// The operation is built from the given settings themselves, and the view
					// model is then given the same settings.
					CurrentCrossChannelOperationViewModel.Settings = crossChannelOperationSettings;

					CurrentCrossChannelOperationViewModel.OutputChannelLayoutChanged += OnOutputChannelLayoutChanged;
					CurrentCrossChannelOperationViewModel.EvtSyncVm += OnEvtSyncVm;
					OnChanged("SelectedCrossChannelOperationIndex");
					OnChanged("CurrentCrossChannelOperationViewModel");
					break;
				}
			}
		}

		/// <summary>
		/// Every operation view model is updated, not only the selected one, so switching later
		/// finds current channel info.
		/// </summary>
		public void SetChannelInfo(string arrayName, IChannelLayoutDescription channelLayoutDescription, ChannelStateMap channelStateMap)
		{
			foreach (var ccoVM in CrossChannelOperationVMs)
			{
				ccoVM.SetChannelInfo(arrayName, channelLayoutDescription, channelStateMap);
			}
		}

		public virtual void ResetLayout()
		{
			foreach (var ccoVM in CrossChannelOperationVMs)
			{
				ccoVM.ResetChannelInfo();
			}
		}

        private void OnChangedTimer(object state)
        {
			// The layout description is fetched on the timer thread, when the argument is
			// evaluated, and the handler then runs on the UI thread through BeginInvoke.
			UIAction.BeginInvoke(OnOutputChannelLayoutChanged, CurrentCrossChannelOperationViewModel.GetOutputChannelLayoutDescription());
		}
    }
}
