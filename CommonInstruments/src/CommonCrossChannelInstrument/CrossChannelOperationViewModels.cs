/*
 * Declares the three kinds of cross-channel operation and the contract for an operation's view
 * model: its name, icon and settings, the input channel layout it is given, and the output layout
 * it reports.
 */
using WelraTra.Helper;
using NorneMex.Core.Streams;
using System;
using System.Windows.Media;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	public enum CrossChannelOperationTypeEnum
	{
		SimpleReference,
		ComplexReference,
		PairwiseChannel,
	}

	public interface ICrossChannelOperationViewModel
	{
		string OperationName { get; }
		System.Windows.Media.Brush OperationIcon { get; }
		CrossChannelOperationSettings Settings { get; set; }

		void SetChannelInfo(string arrayName, IChannelLayoutDescription channelLayoutDescription, ChannelStateMap channelStateMap);
		IChannelLayoutDescription GetOutputChannelLayoutDescription();

		void ResetChannelInfo();
		/// <summary>
		/// Raised when the output channel layout reported by the operation changes.
		/// </summary>
		event EventHandler<OutputChannelLayoutChangeEventArgs> OutputChannelLayoutChanged;
		event EventHandler EvtSyncVm;
	}
}
