using Branelor.MeaConfigurations;
using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Every instrument is capable of Layout Change is using this as own interface.
    /// </summary>
    public interface ICapableOfLayoutChange
    {
        /// <summary>
        /// Informs about MEA layout changes.
        /// </summary>
        event Action<MeaLayoutChangedEventArgs> EvtMeaLayoutChanged;

        /// <summary>
        /// Informs about MEA array changes.
        /// </summary>
        event Action<MeaArrayChangedEventArgs> EvtMeaArrayChanged;

        /// <summary>
        /// Returns the currently selected order of MEA arrays and its index. or a special Layout.
        /// </summary>
        /// <returns>Current MEA layout and the MEA array index.</returns>
        (MeaLayout, int) GetCurrentMeaLayout();
    }
}
