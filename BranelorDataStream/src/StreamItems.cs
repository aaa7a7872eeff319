using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// abstract container for infos of known type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class StreamItems<T> : IEnumerable<T> where T : InfoBase, new() {
        private const string name = "StreamItems";
        private const int writeVersion = 1;

        /// <summary>
        /// items dictionary by id
        /// </summary>
        private Dictionary<int, T> items { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public StreamItems() {
            Notify = true;
            items = new Dictionary<int, T>();
        }

        /// <summary>
        /// Notify observers if set
        /// </summary>
        public event Action EvtState;

        /// <summary>
        /// gets or sets state notification
        /// </summary>
        public bool Notify { get; set; }

        /// <summary>
        /// contains id?
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns>returns true if exist else false</returns>
        public bool Contains(int id) {
            return items.ContainsKey(id);
        }

        /// <summary>
        /// number of items
        /// </summary>
        public int Count {
            get { return items.Count; }
            private set { }
        }

        /// <summary>
        /// add an item to the container
        /// </summary>
        /// <param name="info">Info</param>
        public void Add(T info) {
            // A duplicate ID is ignored without a notification, so the item already stored stays
            // in place.
            if (items.ContainsKey(info.ID)) return;

            items.Add(info.ID, info);
            if (Notify && EvtState != null) EvtState();
        }

        /// <summary>
        /// add a list of items to the container
        /// </summary>
        /// <param name="infos">List</param>
        public void AddRange(List<T> infos) {
            // IDs already present, including duplicates within the list, are skipped and the first
            // one wins. Observers get a single notification for the whole batch, even when the
            // list is empty or nothing was added.
            foreach (var i in infos) if (!items.ContainsKey(i.ID)) items.Add(i.ID, i);
            if (Notify && EvtState != null) EvtState();
        }

        /// <summary>
        /// clears all items
        /// </summary>
        public void Clear() {
            // Keys are taken from a snapshot list so the dictionary is not changed while it is
            // being enumerated. Observers are notified even when the container was already empty.
            foreach (var k in new List<int>(items.Keys)) items.Remove(k);
            if (Notify && EvtState != null) EvtState();
        }

        /// <summary>
        /// remove an item from the container
        /// </summary>
        /// <param name="id">Id</param>
        public void Remove(int id) {
            if (!items.ContainsKey(id)) return;

            items.Remove(id);
            if (Notify && EvtState != null) EvtState();
        }

        /// <summary>
        /// remove an item from the container
        /// </summary>
        /// <param name="info">Info</param>
        public void Remove(T info) {
            if (!items.ContainsKey(info.ID)) return;

            items.Remove(info.ID);
            if (Notify && EvtState != null) EvtState();
        }

        /// <summary>
        /// gets an item from container
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns>Item</returns>
        public T GetItem(int id) {
            return items.ContainsKey(id) ? items[id] : null;
        }

        /// <summary>
        /// gets/sets item from/to container
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns>Item</returns>
        public T this[int id] {
            // An unknown id throws KeyNotFoundException here, whereas GetItem returns null.
            get { return items[id]; }
            set {
                // The entry is keyed by the id argument, not value.ID, so the key and the item's
                // own ID can differ. An existing entry is replaced, and observers are always
                // notified.
                if (items.ContainsKey(id))
                    items[id] = value;
                else
                    items.Add(id, value);

                if (Notify && EvtState != null) EvtState();
            }
        }

        /// <summary>
        /// gets enumerator of container
        /// </summary>
        /// <returns>Enumerator</returns>
        public IEnumerator<T> GetEnumerator() {
            return items.Values.GetEnumerator();
        }

        /// <summary>
        /// gets enumerator of container
        /// </summary>
        /// <returns>Enumerator</returns>
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// returns a copy of an item
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns>Copy</returns>
        public T CopyItem(int id) {
            if (!items.ContainsKey(id)) return null;
            // The result is a new T filled by T.Copy, not the stored instance.
            var t = new T();
            t.Copy(items[id]);
            return t;
        }

        /// <summary>
        /// returns the dictionary of items
        /// </summary>
        /// <returns>items</returns>
        public Dictionary<int, T> GetItems() {
            // This returns the live dictionary, so edits made through it skip the duplicate check
            // and send no notification.
            return items;
        }

        /// <summary>
        /// returns the list of item ids
        /// </summary>
        /// <returns>ids</returns>
        public List<int> GetIDs() {
            return new List<int>(items.Keys);
        }

        /// <summary>
        /// gets a list of all group Ids
        /// </summary>
        /// <returns>list of group Ids</returns>
        public List<int> GetGroupIDs() {
            var li = new List<int>();
            foreach (var item in items.Values) {
                // Each group ID appears once, in first-seen order. The List.Contains check makes
                // this quadratic in the number of groups.
                if (!li.Contains(item.GroupID)) li.Add(item.GroupID);
            }
            return li;
        }

        /// <summary>
        /// returns a list of items for a given GroupID
        /// </summary>
        /// <param name="groupID">GroupID</param>
        /// <returns>Items</returns>
        public List<T> GetItems(int groupID) {
            var li = new List<T>();
            foreach (var item in items.Values) {
                if (item.GroupID != groupID) continue;
                li.Add(item);
            }
            return li;
        }

        /// <summary>
        /// returns a list of ids for a given GroupID
        /// </summary>
        /// <param name="groupID">GroupID</param>
        /// <returns>ids</returns>
        public List<int> GetIDs(int groupID) {
            var li = new List<int>();
            foreach (var item in items.Values) {
                if (item.GroupID != groupID) continue;
                li.Add(item.ID);
            }
            return li;
        }

        /// <summary>
        /// write items to xml stream
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public void Write(XmlWriter writer) {
            writer.WriteStartElement(name);
            {
                writer.WriteAttributeString("Version", writeVersion.ToString());

                writer.WriteStartElement("Items");
                writer.WriteAttributeString("Count", items.Count.ToString());
                foreach (var i in items.Values) i.Write(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// read items from xml stream
        /// </summary>
        /// <param name="reader">XmlReader</param>
        public void Read(XmlReader reader) {
            // The reader must sit just before the StreamItems element: this Read moves onto it,
            // and any other element name throws FieldAccessException.
            reader.Read();
            reader.IsStartElement();
            if (name != reader.Name) throw new FieldAccessException("Cannot read " + name);

            // The version is only parsed, so a non-numeric value throws FormatException.
            var version = reader.GetAttribute("Version"); if (version != null) int.Parse(version);
            // Existing items are dropped without a notification before loading.
            items.Clear();

            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;
                // An empty Items element is skipped, so a container written with Count 0 reads
                // back empty.
                if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement || "Items" != reader.Name) continue;

                // The Count attribute decides how many items are read, and each item reads its own
                // XML. A repeated ID in the data makes Dictionary.Add throw.
                var itmcnt = int.Parse(reader.GetAttribute("Count"));
                for (var i = 0; i < itmcnt; i++) {
                    var info = new T();
                    info.Read(reader);
                    items.Add(info.ID, info);
                }
            }
        }
    }
}
