/*
 * A view model for one stimulator that handles list mode, the electrode view width and the
 * test-mode checkbox for disabling blanking. Turning list mode on widens ElectrodeViewWidth by a
 * fixed amount, and turning it off narrows it again. The checkbox state is passed to subscribers
 * through EvtDisableBlankingChanged.
 */
using System;
using System.Windows;
using Branelor.StimulationTool;

namespace AlnoTra.PellaRa
{
	public class StimulatorViewModel : AlnoTra.Common2100Stimulator.M2100StimulatorViewModel
	{
		private readonly Stimulator mStimulator;
		
		bool mTestModeEnabled = false;
		
		private bool _checkBoxNoBlankingChecked = false;

		private bool _listModeOn = false;
		private bool _listModeToggleEnabled = false;

		private const int LIST_MODE_ELECTRODE_WIDTH_EXTENSION  = 150;

		internal event Action<bool> EvtDisableBlankingChanged;
		/// <summary>
		/// Each set forwards the value to the stimulator and adjusts the width by 150, even when
		/// the value is unchanged. For example, setting true on 400 gives 550 and setting false
		/// then gives 400, but setting true twice gives 700.
		/// </summary>
		public bool ListModeOn
		{
			get { return _listModeOn; }
			set
			{
				_listModeOn = value;
				mStimulator.SetListMode(value);
				if(value == true)
				{
                    ElectrodeViewWidth = ElectrodeViewWidth + LIST_MODE_ELECTRODE_WIDTH_EXTENSION;
                }
				else
				{
                    ElectrodeViewWidth = ElectrodeViewWidth - LIST_MODE_ELECTRODE_WIDTH_EXTENSION;
                }
			}
		}

       /// <summary>
       /// Updates only the field and width without calling the stimulator. When turning off during
       /// a load, the width is left as is. Turning on always adds 150.
       /// </summary>
       public void SetListModeOn(bool on, bool fromLoad)
       {
            _listModeOn = on;
			if(on)
			{
                ElectrodeViewWidth = ElectrodeViewWidth + LIST_MODE_ELECTRODE_WIDTH_EXTENSION;
				return;
			}
			else
			{
				if (fromLoad)
				{
					return;
				}
				else
				{
                    ElectrodeViewWidth = ElectrodeViewWidth - LIST_MODE_ELECTRODE_WIDTH_EXTENSION;
                }
			}
        }

		public bool ListModeToggleEnabled
		{
			get { return _listModeToggleEnabled; }
			set { _listModeToggleEnabled = value; OnChanged("ListModeToggleEnabled"); }
		}

		public bool HasListMode
		{
			get
			{
				// List mode is available only for the device families checked here. All other
				// devices return false.
				var deviceId = mStimulator.GetDeviceID();
				bool hasListMode;
				if (deviceId.IsMea21Device() || deviceId.IsMea21_256Device() || deviceId.IsMe2100OrMea2100LpMultiInstance())
				{
					hasListMode = true;
				}
				else
				{
					hasListMode = false;
				}
				return hasListMode;
			}
		}

		public override bool TestModeEnabled
		{

			get { return mTestModeEnabled; }
			// Test mode shows the checkbox. Otherwise it is Hidden, which still keeps its layout
			// space.
			set { mTestModeEnabled = value; CheckBoxNoBlankingVisibility = (mTestModeEnabled == true) ? Visibility.Visible : Visibility.Hidden; OnChanged("TestModeEnabled"); }
		}

		private Visibility _checkBoxNoBlankingVisibility;
		public Visibility CheckBoxNoBlankingVisibility 
		{
			get { return _checkBoxNoBlankingVisibility; }
			private set { _checkBoxNoBlankingVisibility = value; OnChanged("CheckBoxNoBlankingVisibility"); }
		}

		public override bool CheckBoxNoBlankingChecked
		{
			get { return _checkBoxNoBlankingChecked; }
			// Subscribers get the new checked state after the property change is announced.
			set { _checkBoxNoBlankingChecked = value; OnChanged("CheckBoxNoBlankingChecked"); EvtDisableBlankingChanged?.Invoke(_checkBoxNoBlankingChecked); }
		}

		/// <summary>
		/// The stimulator stored here is used by ListModeOn and HasListMode.
		/// </summary>
		public StimulatorViewModel(Stimulator stimulator, StimulationTool stimulationTool)
		{
			mStimulator = stimulator;
		}
	}
}
