/*
 * Code-behind for a data acquisition control that binds its device-specific sub-controls once the
 * device is known. InitDataContext expects DataContext to already be a DataAcquisitionViewModel.
 * It picks a branch by device family: the matching configuration control receives the shared
 * DaqViewModel, and each other configuration control gets a new default view model. Digital-out
 * and realtime feedback panels are bound only for devices that have them. The remaining handlers
 * toggle the right audio channel controls and refresh the digital-out generator when its tab is
 * opened.
 */
namespace AlnoTra.SysaLio
{
	using System.Windows;
	using System.Windows.Controls;
	using Branelor.DeviceTools;
	using BranelorUserControls.Mea24WellArraySelector;
	using BranelorUserControls.Mea6WellArraySelector;
	using BranelorUserControls.Mea9WellArraySelector;

	/// <summary>
	/// This class encapsulates a user control for data acquisition and producing a control for the page
	/// for devices without device manager.
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class SysaLioUI
	{
		private DeviceID deviceId;

		#region C`tor

		public SysaLioUI()
		{
			this.InitializeComponent();
		}

		#endregion C`tor

		/// <summary>
		/// The branches are tested in order, so a device matching several checks takes the first. A
		/// device matching none leaves the configuration controls unset here. If DataContext is not
		/// a DataAcquisitionViewModel, the "as" casts yield null and the member access throws.
		/// </summary>
		public void InitDataContext(DeviceID devID, Mea6WellArraySelector mea6WellArraySelector, Mea9WellArraySelector mea9WellArraySelector, Mea24WellArraySelector mea24WellArraySelector)
		{
			this.deviceId = devID;

			// PELTAVIK devices share the MEA branch, so they get the MEA config control and the
			// multiwell array selectors.
			if (this.deviceId.IsMeaLayoutDevice() || devID.IsPeltavikDevice())
			{
				MeaConfigCtrl.DataContext = (this.DataContext as DataAcquisitionViewModel).DaqViewModel;

				// Setting fresh view models on the unused controls stops them from inheriting this
				// control's DataAcquisitionViewModel as their DataContext.
				WpaConfigCtrl.DataContext = new DaqConfiguration.WpaConfigCtrlViewModel();
				W2100ConfigCtrl.DataContext = new DaqConfiguration.W2100ConfigCtrlViewModel();
				Ci4600VdiConfigCtrl.DataContext = new DaqConfiguration.Ci4600VDIConfigCtrlViewModel();

				// This assumes the DaqViewModel for these devices is a MeaConfigCtrlViewModel. If
				// it is not, meaViewModel is null and the next call throws.
				var meaViewModel = MeaConfigCtrl.DataContext as DaqConfiguration.MeaConfigCtrlViewModel;
				meaViewModel.SetMea6WellArraySelector(mea6WellArraySelector);
				meaViewModel.SetMea9WellArraySelector(mea9WellArraySelector);
				meaViewModel.SetMea24WellArraySelector(mea24WellArraySelector);

				// PELTAVIK devices are repeated here because the outer condition admits them
				// without an MEA layout, and they need digital out as well.
				if (this.deviceId.IsMea21Device() || this.deviceId.IsMea21LiteDevice() || this.deviceId.IsMea21_256Device() || this.deviceId.IsPeltavikDevice())
				{
					DigitalOutSelect.DataContext = ((DataAcquisitionViewModel)this.DataContext).DigitalOutViewModel.DigitalOutSelectViewModel;
					DigitalOutGenerator.DataContext = ((DataAcquisitionViewModel)this.DataContext).DigitalOutViewModel.DigitalOutGeneratorViewModel;
				}
			}
			else if (this.deviceId.IsWirelessDevice())
			{
				WpaConfigCtrl.DataContext = (this.DataContext as DataAcquisitionViewModel).DaqViewModel;

				MeaConfigCtrl.DataContext = new DaqConfiguration.MeaConfigCtrlViewModel();
				W2100ConfigCtrl.DataContext = new DaqConfiguration.W2100ConfigCtrlViewModel();
				Ci4600VdiConfigCtrl.DataContext = new DaqConfiguration.Ci4600VDIConfigCtrlViewModel();
			}
			else if (this.deviceId.IsCi4600VDIDevice())
			{
				MeaConfigCtrl.DataContext = new DaqConfiguration.MeaConfigCtrlViewModel();
				WpaConfigCtrl.DataContext = new DaqConfiguration.WpaConfigCtrlViewModel();
				W2100ConfigCtrl.DataContext = new DaqConfiguration.W2100ConfigCtrlViewModel();

				Ci4600VdiConfigCtrl.DataContext = (this.DataContext as DataAcquisitionViewModel).DaqViewModel;
			}
			else if (this.deviceId.IsW2100Device())
			{
				W2100ConfigCtrl.DataContext = (this.DataContext as DataAcquisitionViewModel).DaqViewModel;

				MeaConfigCtrl.DataContext = new DaqConfiguration.MeaConfigCtrlViewModel();
				WpaConfigCtrl.DataContext = new DaqConfiguration.WpaConfigCtrlViewModel();
				Ci4600VdiConfigCtrl.DataContext = new DaqConfiguration.Ci4600VDIConfigCtrlViewModel();

				((DaqConfiguration.W2100ConfigCtrlViewModel)((DataAcquisitionViewModel)this.DataContext).DaqViewModel).W2100ConfigCtrl = W2100ConfigCtrl;
				W2100ConfigCtrl.InitVideoSync();

				DigitalOutSelect.DataContext = ((DataAcquisitionViewModel)this.DataContext).DigitalOutViewModel.DigitalOutSelectViewModel;
				DigitalOutGenerator.DataContext = ((DataAcquisitionViewModel)this.DataContext).DigitalOutViewModel.DigitalOutGeneratorViewModel;
			}
			else if (this.deviceId.IsScuDevice())
			{
				Me2100ConfigCtrl.DataContext = (this.DataContext as DataAcquisitionViewModel).DaqViewModel;

				W2100ConfigCtrl.DataContext = new DaqConfiguration.W2100ConfigCtrlViewModel();
				MeaConfigCtrl.DataContext = new DaqConfiguration.MeaConfigCtrlViewModel();
				WpaConfigCtrl.DataContext = new DaqConfiguration.WpaConfigCtrlViewModel();
				Ci4600VdiConfigCtrl.DataContext = new DaqConfiguration.Ci4600VDIConfigCtrlViewModel();

				// SCU devices that report a beta-screen device skip the digital-out binding.
				if (!this.deviceId.IsBetaScreenDevice())
				{
					this.DigitalOutSelect.DataContext = ((DataAcquisitionViewModel)this.DataContext).DigitalOutViewModel.DigitalOutSelectViewModel;
					this.DigitalOutGenerator.DataContext = ((DataAcquisitionViewModel)this.DataContext).DigitalOutViewModel.DigitalOutGeneratorViewModel;
				}
			}

			// This check is independent of the family branch above and runs for every device.
			if (this.deviceId.IsRealtimeFeedbackAvailable())
			{
				this.RealtimeFeedback.DataContext = ((DataAcquisitionViewModel)this.DataContext).RealtimeFeedbackViewModel;
				this.RealtimeFeedback.FeedbackMeaLayoutButtonPanel.DataContext = ((DataAcquisitionViewModel)this.DataContext).RealtimeFeedbackViewModel.FeedbackMultiwellButtonPanelViewModel;
			}
		}

		private void Me2100DifferentialAudioButton_Checked(object sender, RoutedEventArgs e)
		{
			// Differential audio uses no separate right channel, so its label, combo box and panel
			// are collapsed.
			this.SetRightChannelVisibility(false);
		}

		public void SetRightChannelVisibility(bool visible)
		{
			// Collapsed also removes the controls from layout, unlike Hidden.
			Visibility visibility = visible ? Visibility.Visible : Visibility.Collapsed;
			this.RightChannelLabel.Visibility = visibility;
			this.RightChannelComboBox.Visibility = visibility;

			this.RightChannelStackPanel.Visibility = visibility;
		}

		private void Me2100SingleAudioButton_Checked(object sender, RoutedEventArgs e)
		{
			// These three lines match SetRightChannelVisibility(true).
			this.RightChannelLabel.Visibility = Visibility.Visible;
			this.RightChannelComboBox.Visibility = Visibility.Visible;
			this.RightChannelStackPanel.Visibility = Visibility.Visible;
		}

		private void DataAcquisitionTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var vm = (DataAcquisitionViewModel)this.DataContext;
			// SelectionChanged is a bubbling routed event, so combo boxes and inner tab controls
			// raise it here too. The OriginalSource check keeps their changes from refreshing the
			// generator.
			if (vm != null && e.OriginalSource.Equals(this.DataAcquisitionTabControl) && ((TabControl)e.OriginalSource).SelectedItem.Equals(this.DigitalOutGeneratorTab))
			{
				vm.DigitalOutViewModel.DigitalOutGeneratorViewModel.Update();
			}
		}
	}
}
