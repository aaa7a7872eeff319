/*
 * Defines an export file-splitting choice and a delegate that appends histogram text for given
 * electrodes to a StringBuilder.
 */
using Branelor.MeaConfigurations;
using System.Collections.Generic;
using System.Text;

namespace CommonInstruments.CommonSpikeAnalyzer
{
	public enum EnAsciiFormat
	{
		AllInOneFile,
		OneFilePerParameter
	}

	internal delegate void ExportHistograms(List<MeaElectrode> electrodes, StringBuilder sb, SpikeAnalyzerBase thisPointer);
}
