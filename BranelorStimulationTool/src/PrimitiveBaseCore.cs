/*
 * Defines the shared base for stimulation primitives: each instance gets a fresh GUID and a
 * primitive type, and raises EvtState through NotifyChange unless Notify is off. Write emits a
 * versioned Core element holding ID and PrimitiveType, and Read consumes that same element, so
 * derived types call the base first and then handle the fields that follow it.
 */
using System;
using System.Xml;

namespace Branelor.StimulationTool
{
    public abstract class PrimitiveBaseCore
    {
        private const string name = "Core";
        private const int writeVersion = 1;

        public class StateEventArgs : EventArgs
        {
            public StateEventArgs(PrimitiveBaseCore primitive)
            {
                this.Primitive = primitive;
            }

            public PrimitiveBaseCore Primitive { get; private set; }
        }

        public event System.Action<StateEventArgs> EvtState;

        public Guid ID { get; private set; }

        public bool Notify { get; set; }

        public enPrimitiveType PrimitiveType { get; protected set; }

        public PrimitiveBaseCore()
        {
            ID = System.Guid.NewGuid();
            Notify = true;
            PrimitiveType = enPrimitiveType.Undefined;
        }

        /// <summary>
        /// Raises EvtState only while Notify is true and at least one handler is attached; Read and
        /// the loop marker's DeepCopy turn Notify off so their updates stay silent.
        /// </summary>
        public void NotifyChange()
        {
            if (!Notify)
                return;

            if (EvtState != null)
            {
                EvtState(new StateEventArgs(this));
            }
        }

        /// <summary>
        /// Copies only the primitive type; the ID stays the one generated for this instance.
        /// </summary>
        public virtual void DeepCopy(PrimitiveBaseCore primitive)
        {
            PrimitiveType = primitive.PrimitiveType;
        }

        public virtual void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("PrimitiveType", PrimitiveType.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader to sit before the Core element and stops on its closing tag.
        /// Guid.Parse and Enum.Parse throw on malformed text. Notify is switched back on at the end
        /// without raising EvtState.
        /// </summary>
        public virtual void Read(XmlReader reader)
        {
            Notify = false;

            while (reader.Read())
            {
                if ((reader.IsStartElement()) && reader.Name == name && reader.GetAttribute("Version") != null)
                {
                    int version = int.Parse(reader.GetAttribute("Version"));
                }
                else if (reader.Name == name && reader.NodeType == XmlNodeType.EndElement)
                    break;
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    String CheckElement = reader.Name;
                    if ("ID" == CheckElement)
                    {
                        ID = Guid.Parse(reader.ReadString());
                        continue;
                    }
                    if ("PrimitiveType" == CheckElement)
                    {
                        PrimitiveType = (enPrimitiveType)Enum.Parse(typeof(enPrimitiveType), reader.ReadString());
                        continue;
                    }
                }
            }

            Notify = true;
        }
    }
}
