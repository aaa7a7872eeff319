using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Branelor.VideoControl.Sync
{
    /// <summary>
    /// The log of a video sync connection, oldest entry first.
    /// </summary>
    public class CommunicationLog : ObservableCollection<LogEntry>
    {
        public override string ToString()
        {
            return string.Join(Environment.NewLine, this.Select(entry => entry.ToString()));
        }
    }
}
