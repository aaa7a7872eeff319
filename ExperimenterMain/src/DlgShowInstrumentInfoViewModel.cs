/*
 * Five plain string properties for displaying an instrument's details; no setter calls OnChanged,
 * so values need to be assigned before a binding reads them.
 */
using System;
using System.Windows;
using WpfTools.MVVM;
#region Additional Namespace Import

#endregion
namespace ExperimenterMain
{
		public class DlgShowInstrumentInfoViewModel : ViewModelBase
		{
				#region Properties

				public string DeviceName { get; set; }
				public string SerialNumber { get; set; }
				public string AdapterType { get; set; }
				public string UserDefinedInstrumentName { get; set; }

				public string Version { get; set; }

				#endregion
		} 
}
