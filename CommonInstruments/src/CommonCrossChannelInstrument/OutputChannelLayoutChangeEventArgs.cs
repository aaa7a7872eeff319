using System;
using WelraTra.Helper;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// The channel layout of an operation's output after a change.
	/// </summary>
	public class OutputChannelLayoutChangeEventArgs : EventArgs
	{
		public OutputChannelLayoutChangeEventArgs(IChannelLayoutDescription layout)
		{
			Layout = layout;
		}

		public IChannelLayoutDescription Layout { get; }
	}
}
