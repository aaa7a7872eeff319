using System.Windows;
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using GalteLio.InstrumentManagement;
using GalteLio.Parameter;

namespace AlnoTra.SysaLio
{
    /// <summary>
    /// DataAcquisition instrument to manage interactions between device and display.
    /// </summary>
    public partial class DataAcquisition : NorneMex.Core.Instruments.Contracts.DataProcessingInstrument, IDevice, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
    {
    }
}
