/*
 * Collects stimulator events per array index and keeps a colour per stimulation tool with the
 * number of stimulators per headstage. Events are appended without raising a change notification,
 * while each change of the colour table notifies for StimulationToolColors. Clear removes only the
 * events and leaves the colours.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Branelor.DataStream;
using WpfTools.MVVM;

namespace BranelorDisplayControls.DaqDisplay
{
    /// <summary>
    /// The stimulator events of the data acquisition's display, per array, and the colours of the
    /// stimulators that drew them.
    /// </summary>
    public class StimulatorEventViewModel : ViewModelBase
    {
        public Dictionary<int, List<DataEvent<int>>> EventsPerArray { get; } = new Dictionary<int, List<DataEvent<int>>>();

        public int NumberOfStimulatorsPerHeadstage { get; private set; }

        public Dictionary<int, Color> StimulationToolColors { get; private set; } = new Dictionary<int, Color>();

        public void AddEvent(int arrayIndex, DataEvent<int> stimulatorEvent)
        {
            // The list for an array exists only after its first event, so readers of
            // EventsPerArray must expect missing array indices.
            if (!EventsPerArray.ContainsKey(arrayIndex))
            {
                EventsPerArray[arrayIndex] = new List<DataEvent<int>>();
            }

            EventsPerArray[arrayIndex].Add(stimulatorEvent);
        }

        public void SetStimulationToolColors(int numberOfStimulatorsPerHeadstage, Dictionary<int, Color> stimulationToolColors)
        {
            NumberOfStimulatorsPerHeadstage = numberOfStimulatorsPerHeadstage;
            // Copying the caller's dictionary keeps later changes to it out of the colours shown
            // here.
            StimulationToolColors = new Dictionary<int, Color>(stimulationToolColors);
            // Only StimulationToolColors is notified, so listeners should read
            // NumberOfStimulatorsPerHeadstage when this change arrives.
            OnChanged(nameof(StimulationToolColors));
        }

        public void ClearStimulationToolColors()
        {
            NumberOfStimulatorsPerHeadstage = 0;
            StimulationToolColors = new Dictionary<int, Color>();
            OnChanged(nameof(StimulationToolColors));
        }

        public void Clear()
        {
            // The colours and the stimulator count stay as they are.
            EventsPerArray.Clear();
        }
    }
}
