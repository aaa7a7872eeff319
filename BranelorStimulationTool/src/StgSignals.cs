/*
 * Groups three data point lists and a loop flag as plain settable properties.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Branelor.StimulationTool
{
	public class StgSignals
	{
		/// <summary>
		/// Each list stays null until assigned, since nothing here initializes them.
		/// </summary>
		public List<DataPoint> Stimulus
		{
			get;
			set;
		}

		public List<DataPoint> Marker
		{
			get;
			set;
		}
		public List<DataPoint> Blank
		{
			get;
			set;
		}

		public bool Loop
		{
			get;
			set;
		}
	}
}
