/*
 * Chooses between writing all parameters to one file or one file per parameter.
 */
using Branelor.MeaConfigurations;
using System.Runtime;
using System.Xml.Serialization;

namespace CommonInstruments.CommonPSTH
{
	public enum EnAsciiFormat
	{
		AllInOneFile,
		OneFilePerParameter
	}
}
