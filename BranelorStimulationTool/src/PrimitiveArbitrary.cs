/*
 * Describes an arbitrary stimulus shape as a user-supplied list of time/value points, scaled in
 * percent by Amplitude and, from cycle to cycle, by DeltaAmplitude. ImportPrototype fills the list
 * from a text file. Duration, GetAsRamp, GetAsStep and ExpandOverlay turn it into totals, relative
 * segment lists or per-cycle absolute curves, repeating it Cycles times with ISI gaps from the
 * base class. Setting the properties and a successful import call NotifyChange, while DeepCopy and
 * Read clear Notify as they fill fields. Write and Read handle the points after the base class's
 * own fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Linq;

namespace Branelor.StimulationTool
{
    /// <summary>
    /// Represents an arbitrary primitive.
    /// </summary>
    public class PrimitiveArbitrary : PrimitiveBase
    {
        #region Members

        /// <summary>
        /// Holds the enum name of the primitive type, which Read uses to recognise the closing tag
        /// of this primitive's element.
        /// </summary>
        private readonly string name;

        private int amplitude;
        private int deltaAmplitude;

        /// <summary>
        /// Times rise from point to point; the duration and segment methods work on the differences
        /// between neighbours.
        /// </summary>
        private List<DataPoint> prototype = new List<DataPoint>();
        #endregion


        #region Constructor

        public PrimitiveArbitrary()
        {
            this.PrimitiveType = enPrimitiveType.Arbitrary;
            this.name = PrimitiveType.ToString();            
        }
        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets the amplitude of the current pattern in percent.
        /// </summary>
        public int Amplitude
        {
            get
            {
                return this.amplitude;
            }

            set
            {
                this.amplitude = value;
                // Each assignment calls NotifyChange, even when the value is unchanged.
                NotifyChange();
            }
        }

        /// <summary>
        /// Gets or sets the amplitude change of the n-th cycle of a multiphasic stimulation protocol in percent.
        /// </summary>
        public int DeltaAmplitude
        {
            get
            {
                return this.deltaAmplitude;
            }

            set
            {
                this.deltaAmplitude = value;
                NotifyChange();
            }
        }

        /// <summary>
        /// Returns the live list, so edits by callers change this primitive without calling
        /// NotifyChange.
        /// </summary>
        public List<DataPoint> Prototype
        {
            get
            {
                return this.prototype;
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Reads one point per line. A line must split into exactly two parts on comma, space or
        /// tab, so "10,5" or "10 5" is accepted, while "10, 5" splits into three parts and is
        /// rejected.
        /// </summary>
        public void ImportPrototype(string fileName)
        {
            char[] splitChars = new char[] { ',', ' ', '\t' };

            try
            {
                // A missing file, and any parse or read exception swallowed below, leave the
                // prototype unchanged and skip NotifyChange.
                if (File.Exists(fileName))
                {
                    using (StreamReader reader = new StreamReader(fileName))
                    {
                        int lineNumber = 0;
                        long lastTime = 0;

                        List<DataPoint> prototypeNew = new List<DataPoint>();

                        // Peek returns -1 at the end of the stream, which ends the loop.
                        while (reader.Peek() >= 0)
                        {
                            string line = reader.ReadLine();
                            string[] splitParts = line.Split(splitChars);

                            if (splitParts.Length != 2)
                            {
                                // A format error shows a message box and returns early, so the
                                // existing prototype is kept.
                                MessageBox.Show("Can not load arbitrary stimulus from file due to an incorrect format. Per line exactly two values are allowed [time, value].");
                                return;
                            }

                            long currentTimeStamp = long.Parse(splitParts[0]);
                            int currentAmplitude = int.Parse(splitParts[1]);

                            // A first line of "50,7" becomes (0,0) then (50,7). A first line of
                            // "0,7" becomes (0,0) then (Tick,7), with lastTime left at 0. A first
                            // line of "0,0" becomes just (0,0).
                            if (lineNumber == 0)
                            {
                                /// The first data point cannot be ignored
                                /// but we have to add an additional point at t=0 if missing

                                if (currentTimeStamp != 0)
                                {
                                    prototypeNew.Add(new DataPoint(0, 0));
                                    prototypeNew.Add(new DataPoint(currentTimeStamp, currentAmplitude));
                                    lastTime = currentTimeStamp;
                                }
                                else if(currentAmplitude != 0)
                                {
                                    prototypeNew.Add(new DataPoint(0, 0));
                                    prototypeNew.Add(new DataPoint(Tick, currentAmplitude));
                                }
                                else if (currentAmplitude == 0)
                                {
                                    prototypeNew.Add(new DataPoint(0, 0));
                                }
                                else
                                {
                                    lastTime = currentTimeStamp;
                                }
                            }
                            else
                            {
                                /// Consecutive timestamps must be larger than the previous entry
                                
                                if (currentTimeStamp - lastTime <= 0)
                                {
                                    // For example, a time of 20 after 30, or a repeated 30,
                                    // rejects the whole file.
                                    MessageBox.Show("Can not load arbitrary stimulus from file due to an incorrect format. Consecutive time stamps must increase.");
                                    return;
                                }

                                prototypeNew.Add(new DataPoint(currentTimeStamp, currentAmplitude));
                                lastTime = currentTimeStamp;
                            }

                            ++lineNumber;
                        }

                        /// Replace current data points only if import was successful

                        this.prototype = new List<DataPoint>(prototypeNew);
                    }

                    // Reached only after the whole file has parsed, so listeners see the complete
                    // new prototype.
                    NotifyChange();
                }
            }
            catch (Exception)
            {
            }
        }

        public override void DeepCopy(PrimitiveBaseCore primitive)
        {
            // Notify is cleared before copying and restored afterwards, so the property setters
            // below run with it off.
            this.Notify = false;
            base.DeepCopy(primitive);
            PrimitiveArbitrary primitiveArbitrary = primitive as PrimitiveArbitrary;
            // A source of another primitive type has only its base fields copied.
            if (primitiveArbitrary != null)
            {
                // The list is new, but it holds the source's own DataPoint instances, so both
                // primitives share those objects.
                this.prototype = new List<DataPoint>();

                for(int i = 0; i < primitiveArbitrary.prototype.Count; ++i)
                {
                    this.prototype.Add(primitiveArbitrary.prototype[i]);
                }

                this.Amplitude = primitiveArbitrary.Amplitude;
                this.DeltaAmplitude = primitiveArbitrary.DeltaAmplitude;
            }
            this.Notify = true;
        }

        public override long Duration()
        {
            // Each cycle adds the prototype's span, which is the last time minus the first, and
            // each gap between cycles adds ISI. Times 0, 10 and 30 with 3 cycles and ISI 5 give
            // 30*3 + 5*2 = 100. Fewer than two points, or no cycles, give 0.
            long duration = 0;

            /// main loop (traverse n times through primitive definition and isi definition)

            for (int n = 0; n < this.Cycles; ++n)
            {
                /// traverse prototype

                for (int i = 1; i < this.prototype.Count; ++i)
                {
                    duration = duration + (this.prototype[i].Time - this.prototype[i - 1].Time);
                }

                if (n < Cycles - 1)
                {
                    duration = duration + ISI;
                }
            }

            return duration;
        }

        /// <summary>
        /// Every cycle has the same length: the prototype span from first to last point.
        /// </summary>
        public override long DurationOfCycle(int cycle)
        {
            long duration = 0;

            for (int i = 1; i < this.prototype.Count; ++i)
            {
                duration = duration + (this.prototype[i].Time - this.prototype[i - 1].Time);
            }

            return duration;
        }

        /// <summary>
        /// Gets the arbitrary primitive as a sequence of ramp segments.
        /// </summary>
        public override List<DataPoint> GetAsRamp()
        {
            // Each entry is a segment whose Time is its length since the previous point and whose
            // Value is the scaled value at its end, so times 0, 10 and 30 give segments of 10 and
            // 20.
            List<DataPoint> result = new List<DataPoint>();

            // repetitive protocols with an ISI or an amplitude change are expanded cycle by cycle

            if (this.Cycles > 1 && (this.ISI > 0 || this.deltaAmplitude != 0))
            {
                for (int n = 0; n < this.Cycles; ++n)
                {
                    for (int k = 1; k < prototype.Count; ++k)
                    {
                        // Scaling uses integer arithmetic, v + v*Amplitude/100 +
                        // n*v*DeltaAmplitude/100. So v=200 with Amplitude 10, DeltaAmplitude 5 and
                        // cycle n=2 gives 200 + 20 + 20 = 240, and v=15 with Amplitude 10 gives
                        // 16.
                        result.Add(new DataPoint(prototype[k].Time - prototype[k-1].Time, (prototype[k].Value + (prototype[k].Value * this.amplitude / 100) + ((n * prototype[k].Value) * this.deltaAmplitude / 100))));
                    }

                    if (this.ISI > 0 && n < this.Cycles - 1)
                    {
                        // The gap is a zero-valued segment of ISI length, placed only between
                        // cycles.
                        result.Add(new DataPoint(this.ISI, 0));
                    }
                }
            }
            else
            {
                // Without ISI or an amplitude change, the prototype is emitted once without
                // DeltaAmplitude, framed by (0,0) and the cycle-count point when Cycles is above
                // 1.
                if (this.Cycles > 1)
                {
                    result.Add(new DataPoint(0, 0));
                }

                for (int k = 1; k < prototype.Count; ++k)
                {
                    // Amplitude 0 leaves prototype values unchanged, and -100 brings every value
                    // to 0.
                    result.Add(new DataPoint(prototype[k].Time - prototype[k-1].Time, (prototype[k].Value + (prototype[k].Value * this.amplitude / 100))));
                }

                // Append a data point at [0, Cycles] for repetitive protocols

                if (this.Cycles > 1)
                {
                    result.Add(new DataPoint(0, this.Cycles));
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the ramp form, each segment carries the value at its start, and the last point's
        /// value is held for one Tick; an empty prototype yields an empty list.
        /// </summary>
        public override List<DataPoint> GetAsStep()
        {
            List<DataPoint> result = new List<DataPoint>();

            if (prototype.Count > 0)
            {
                // repetitive protocols with an ISI or an amplitude change are expanded cycle by cycle

                if (this.Cycles > 1 && (this.ISI > 0 || this.deltaAmplitude != 0))
                {
                    for (int n = 0; n < this.Cycles; ++n)
                    {
                        for (int j = 0; j < prototype.Count - 1; ++j)
                        {
                            // Before scaling, points (0,0), (10,100) and (30,50) give steps (10,0)
                            // and (20,100), followed by (Tick,50) for the last point.
                            result.Add(new DataPoint(prototype[j + 1].Time - prototype[j].Time, (prototype[j].Value + (prototype[j].Value * this.amplitude / 100) + ((n * prototype[j].Value) * this.deltaAmplitude / 100))));
                        }

                        /// persist the value of the last data point for Tick

                        int index = prototype.Count - 1;
                        result.Add(new DataPoint(Tick, (prototype[index].Value + (prototype[index].Value * this.amplitude / 100) + ((n * prototype[index].Value) * this.deltaAmplitude / 100))));

                        // append ISI between cycles (does not apply for the last cycle)

                        if (this.ISI > 0 && n < this.Cycles - 1)
                        {
                            result.Add(new DataPoint(this.ISI, 0));
                        }
                    }
                }
                else
                {
                    if (this.Cycles > 1)
                    {
                        result.Add(new DataPoint(0, 0));
                    }

                    for (int j = 0; j < prototype.Count - 1; ++j)
                    {
                        result.Add(new DataPoint(prototype[j + 1].Time - prototype[j].Time, (prototype[j].Value + (prototype[j].Value * this.amplitude / 100))));
                    }

                    /// persist the value of the last data point for Tick

                    int index = prototype.Count - 1;
                    
                    result.Add(new DataPoint(Tick, (prototype[index].Value + (prototype[index].Value * this.amplitude / 100))));

                    //Append a data point [0, Cyles] for repetitive protocols

                    if (this.Cycles > 1)
                    {
                        result.Add(new DataPoint(0, this.Cycles));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one curve per cycle with the original absolute times rather than segment
        /// lengths. Each curve is scaled by Amplitude and by DeltaAmplitude times the cycle index,
        /// so cycle 0 gets no DeltaAmplitude change. ISI is not applied here.
        /// </summary>
        public override List<List<DataPoint>> ExpandOverlay()
        {
            List<List<DataPoint>> primitives = new List<List<DataPoint>>();

            for (int i = 0; i < this.Cycles; ++i)
            {
                List<DataPoint> cycle = new List<DataPoint>();

                for (int j = 0; j < this.prototype.Count; ++j)
                {
                    cycle.Add(new DataPoint(this.prototype[j].Time, (this.prototype[j].Value + (this.prototype[j].Value * this.amplitude / 100) + ((i * this.prototype[j].Value) * this.deltaAmplitude / 100))));
                }
                primitives.Add(cycle);
            }

            return primitives;
        }

        #endregion


        #region De-/Serialization

        /// <summary>
        /// The points follow the base fields: a PrototypeDataPoints element whose Count attribute
        /// Read relies on, then one DP element per point with T and A attributes.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            base.Write(writer);

            writer.WriteElementString("Amplitude", amplitude.ToString());
            writer.WriteElementString("DeltaAmplitude", deltaAmplitude.ToString());
            
            writer.WriteStartElement("PrototypeDataPoints");
            
            writer.WriteAttributeString("Count", this.prototype.Count.ToString());

            for (int i = 0; i < this.prototype.Count; ++i)
            {
                writer.WriteStartElement("DP");
                writer.WriteAttributeString("T", this.prototype[i].Time.ToString());
                writer.WriteAttributeString("A", this.prototype[i].Value.ToString());
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            // Notify stays off while fields are filled, and the old points are dropped before
            // reading.
            this.Notify = false;
            this.prototype.Clear();

            // The base class reads its own fields first, and the loop below continues from where
            // it left the reader.
            base.Read(reader);

            while (reader.Read())
            {
                // The closing tag is recognised by the primitive's enum name.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;

                // Non-element nodes and empty elements are passed over, so an empty Amplitude
                // element keeps the earlier value.
                if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement)
                    continue;

                if (reader.Name.Equals("Amplitude"))
                {
                    // ReadString returns the element's text content, and int.Parse throws on
                    // anything non-numeric.
                    this.Amplitude = int.Parse(reader.ReadString());
                }
                else if (reader.Name.Equals("DeltaAmplitude"))
                {
                    this.DeltaAmplitude = int.Parse(reader.ReadString());
                }
                else if (reader.Name.Equals("PrototypeDataPoints"))
                {
                    // Count sets how many following nodes are inspected; a missing attribute makes
                    // int.Parse throw.
                    int count = int.Parse(reader.GetAttribute("Count"));

                    for (int i = 0; i < count; ++i)
                    {
                        // Each iteration advances one node and adds a point only when that node is
                        // a DP element.
                        reader.Read();
                        reader.IsStartElement();
                        if (reader.Name.Equals("DP"))
                        {
                            // T and A are both required; a missing attribute makes the parse
                            // throw.
                            long T = long.Parse(reader.GetAttribute("T"));
                            int A = int.Parse(reader.GetAttribute("A"));

                            this.prototype.Add(new DataPoint(T, A));
                        }
                    }
                }
            }

            this.Notify = true;
        }

        #endregion
    }
}
