using System;
using System.Collections.Generic;
using System.Linq;
using NorneMex.Core.Streams;
using WelraTra.Helper;
using WpfTools.MVVM;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// Common part of the operation view models: the channels of the shown array, and the settings
	/// of the operation for them. The output has the channel layout of the input.
	/// </summary>
	public abstract class CrossChannelOperationViewModelBase : ViewModelBase, ICrossChannelOperationViewModel
	{
		private CrossChannelOperationSettings settings;

		protected CrossChannelOperationViewModelBase(string operationName, CrossChannelOperationSettings settings)
		{
			OperationName = operationName;
			this.settings = settings;
		}

		public string OperationName { get; }

		/// <summary>
		/// No icon image is shipped; the view shows the name.
		/// </summary>
		public System.Windows.Media.Brush OperationIcon => null;

		public string ArrayName { get; private set; }

		public IChannelLayoutDescription ChannelLayoutDescription { get; private set; }

		public ChannelStateMap ChannelStateMap { get; private set; }

		public CrossChannelOperationSettings Settings
		{
			get => settings;
			set
			{
				settings = value;
				OnChanged();
				RaiseOutputChannelLayoutChanged();
			}
		}

		public event EventHandler<OutputChannelLayoutChangeEventArgs> OutputChannelLayoutChanged;

		public event EventHandler EvtSyncVm;

		public void SetChannelInfo(string arrayName, IChannelLayoutDescription channelLayoutDescription, ChannelStateMap channelStateMap)
		{
			ArrayName = arrayName;
			ChannelLayoutDescription = channelLayoutDescription;
			ChannelStateMap = channelStateMap;
			settings = CreateSettingsForDomain(settings, GetDomain());
			OnChanged(nameof(Settings));
			RaiseOutputChannelLayoutChanged();
		}

		public IChannelLayoutDescription GetOutputChannelLayoutDescription()
		{
			return ChannelLayoutDescription;
		}

		public void ResetChannelInfo()
		{
			ArrayName = null;
			ChannelLayoutDescription = null;
			ChannelStateMap = null;
		}

		/// <summary>
		/// The settings of the operation for the channels of <paramref name="domain"/>, keeping what
		/// of <paramref name="current"/> still applies.
		/// </summary>
		protected abstract CrossChannelOperationSettings CreateSettingsForDomain(CrossChannelOperationSettings current, List<ChannelIdentifier> domain);

		/// <summary>
		/// Tells the instrument that the settings were changed here.
		/// </summary>
		protected void RaiseEvtSyncVm()
		{
			EvtSyncVm?.Invoke(this, EventArgs.Empty);
		}

		private List<ChannelIdentifier> GetDomain()
		{
			if (ChannelLayoutDescription == null)
			{
				return new List<ChannelIdentifier>();
			}

			return ChannelLayoutDescription.Channels.Select(c => new ChannelIdentifier(c, ChannelLayoutDescription.GetDisplayNameOfChannel(c))).ToList();
		}

		private void RaiseOutputChannelLayoutChanged()
		{
			OutputChannelLayoutChanged?.Invoke(this, new OutputChannelLayoutChangeEventArgs(GetOutputChannelLayoutDescription()));
		}
	}
}
