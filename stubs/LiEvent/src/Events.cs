// Stand-in for the LiEvent library that reads the event files exported by the behaviour system
// (outside code that no registry serves). It reads the plain form of such a file:
//   <LiEvent SessionDuration="60000000">
//     <ExportInformation><SessionIdentifier>GUID*DATAFILE*EVENTFILE*VIDEOFILE</SessionIdentifier></ExportInformation>
//     <Marker Name="Lever" StartTime="1000000" Duration="500000" />
//   </LiEvent>
// Times are in microseconds from the start of the session.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LiEvent
{
    /// <summary>
    /// The markers of one event file
    /// </summary>
    public class Events
    {
        private readonly List<Marker> markers = new List<Marker>();

        /// <summary>
        /// Length of the session by the behaviour system's own clock
        /// </summary>
        public long SessionDuration { get; private set; }

        /// <summary>
        /// Length of the same session measured elsewhere (the recording); when set, the scaled times
        /// of the markers are stretched from SessionDuration to it.
        /// </summary>
        public long CorrectionDuration { get; set; }

        /// <summary>
        /// The marker names, each once, in the order in which they first occur
        /// </summary>
        public IEnumerable<string> MarkerNames => markers.Select(m => m.Name).Distinct().ToList();

        public static Events FromFile(string fileName)
        {
            var root = XDocument.Load(fileName).Root;
            var events = new Events { SessionDuration = (long?)root.Attribute("SessionDuration") ?? 0 };
            foreach (var element in root.Elements("Marker"))
                events.markers.Add(new Marker(events, (string)element.Attribute("Name"), (long)element.Attribute("StartTime"), (long?)element.Attribute("Duration") ?? 0));
            return events;
        }

        public IEnumerable<Marker> GetMarkers(string name) => markers.Where(m => m.Name == name).ToList();

        internal long Scale(long time)
        {
            if (CorrectionDuration <= 0 || SessionDuration <= 0)
                return time;
            return (long)((decimal)time * CorrectionDuration / SessionDuration);
        }
    }
}
