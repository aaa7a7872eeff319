/*
 * Models one end of a loop: a Start and an End marker are linked through SetCounterPart, and the
 * repeat count is held by the End marker, with a linked Start forwarding reads and writes to it.
 * Serialization appends CounterPartID, ElementType and Cycles after the base Core element, and
 * Read restores the partner's ID but not the object link.
 */
using System;
using System.Xml;

namespace Branelor.StimulationTool
{
    public class PrimitiveLoopMarker : PrimitiveBaseCore
    {
        public enum enLoopElementType { Undefined, Start, End };

        private readonly string name;
        private PrimitiveLoopMarker counterPart;

        public enLoopElementType ElementType { get; set; }
        public Guid CounterPartID { get; private set; }

        /// <summary>
        /// Reported only by End markers; Start and Undefined markers read their partner's value or
        /// 1.
        /// </summary>
        private int cycles = 1;

        public int Cycles
        {
            get
            {
                switch (ElementType)
                {
                    case enLoopElementType.End:
                        return cycles;
                    default:
                        if (counterPart != null)
                        {
                            if (counterPart.ElementType == enLoopElementType.End)
                                return counterPart.Cycles;
                        }
                        break;
                }
                return 1;
            }
            // Example: with a Start linked to an End, setting Start.Cycles = 5 stores 5 in the End
            // and raises the End's event, not the Start's; Start.Cycles then reads 5. An unlinked
            // Start stores the value locally but still reads as 1.
            set
            {
                if (counterPart != null)
                {
                    if (counterPart.ElementType == enLoopElementType.End)
                    {
                        counterPart.Cycles = value;
                        return;
                    }
                }

                cycles = value;
                NotifyChange();
            }
        }

        public PrimitiveLoopMarker(enLoopElementType elementType)
        {
            PrimitiveType = enPrimitiveType.Loop;
            ElementType = elementType;
            name = PrimitiveType.ToString();
        }

        /// <summary>
        /// Links only opposite kinds; any other pairing clears the link and sets CounterPartID to
        /// Guid.Empty. The link is one-way, so each marker needs its own call. A null argument
        /// throws on Start or End markers.
        /// </summary>
        public void SetCounterPart(PrimitiveLoopMarker counterPart)
        {
            switch (ElementType)
            {
                case enLoopElementType.Start:
                    switch (counterPart.ElementType)
                    {
                        case enLoopElementType.End:
                            this.counterPart = counterPart;
                            CounterPartID = counterPart.ID;
                            break;
                        default:
                            this.counterPart = null;
                            CounterPartID = Guid.Empty;
                            break;
                    }
                    break;
                case enLoopElementType.End:
                    switch (counterPart.ElementType)
                    {
                        case enLoopElementType.Start:
                            this.counterPart = counterPart;
                            CounterPartID = counterPart.ID;
                            break;
                        default:
                            this.counterPart = null;
                            CounterPartID = Guid.Empty;
                            break;
                    }
                    break;
                default:
                    this.counterPart = null;
                    CounterPartID = Guid.Empty;
                    break;
            }
        }

        /// <summary>
        /// Copies type and cycle count but not ElementType, ID or link. Turning Notify off silences
        /// only this object; a linked Start forwards the count to its End, which still raises its
        /// event.
        /// </summary>
        public override void DeepCopy(PrimitiveBaseCore primitive)
        {
            Notify = false;

            base.DeepCopy(primitive);

            PrimitiveLoopMarker loopMarker = primitive as PrimitiveLoopMarker;
            if (loopMarker != null)
            {
                Cycles = loopMarker.Cycles;
            }

            Notify = true;
        }

        public override void Write(XmlWriter writer)
        {
            base.Write(writer);

            // Cycles goes through the getter, so a linked Start writes its End's count and an
            // unlinked Start writes 1.
            writer.WriteElementString("CounterPartID", CounterPartID.ToString());
            writer.WriteElementString("ElementType", ElementType.ToString());
            writer.WriteElementString("Cycles", Cycles.ToString());
        }

        public override void Read(XmlReader reader)
        {
            // base.Read consumes the Core element first; the loop then reads the following fields
            // until a closing tag named after the type ("Loop") or the end of input. Only
            // CounterPartID is restored, so SetCounterPart is still needed to rebuild the object
            // link.
            base.Read(reader);

            Notify = false;

            while (reader.Read())
            {
                if ((reader.IsStartElement()) && reader.Name == name && reader.GetAttribute("Version") != null)
                {
                    int version = int.Parse(reader.GetAttribute("Version"));
                    continue;
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    String CheckElement = reader.Name;
                    if ("CounterPartID" == CheckElement)
                    {
                        CounterPartID = Guid.Parse(reader.ReadString());
                        continue;
                    }
                    if ("ElementType" == CheckElement)
                    {
                        ElementType = (enLoopElementType)Enum.Parse(typeof(enLoopElementType), reader.ReadString());
                        continue;
                    }
                    if ("Cycles" == CheckElement)
                    {
                        Cycles = int.Parse(reader.ReadString());
                        continue;
                    }
                }
            }

            Notify = true;
        }
    }
}
