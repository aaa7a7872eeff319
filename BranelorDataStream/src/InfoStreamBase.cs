using System;

namespace Branelor.DataStream
{
    /// <summary>
    /// Base of the stream infos: the stream's ID and type, the stream it derives from, and a
    /// notification when the stream's entities change.
    /// </summary>
    public abstract class InfoStreamBase : InfoBase
    {
        /// <summary>
        /// Arguments of EvtEntities
        /// </summary>
        public class EntitiesEventArgs : EventArgs
        {
        }

        /// <summary>
        /// Raised whenever the entities of the stream change
        /// </summary>
        public event Action<EntitiesEventArgs> EvtEntities;

        /// <summary>
        /// Gets/sets the stream ID
        /// </summary>
        public Guid Stream { get; set; }

        /// <summary>
        /// Gets/sets the stream type
        /// </summary>
        public enStreamType StreamType { get; set; }

        /// <summary>
        /// Gets/sets the ID of the stream this one derives from
        /// </summary>
        public Guid SourceStream { get; set; }

        public override void Copy(InfoBase info)
        {
            // The cast throws if the info passed in is not an InfoStreamBase.
            InfoStreamBase infoStream = (InfoStreamBase)info;
            base.Copy(infoStream);
            Stream = infoStream.Stream;
            StreamType = infoStream.StreamType;
            SourceStream = infoStream.SourceStream;
        }

        /// <summary>
        /// Create a copy of this info
        /// </summary>
        public abstract InfoStreamBase Copy();

        /// <summary>
        /// Notifies the observers of EvtEntities
        /// </summary>
        protected void SendEvtEntities()
        {
            EvtEntities?.Invoke(new EntitiesEventArgs());
        }
    }
}
