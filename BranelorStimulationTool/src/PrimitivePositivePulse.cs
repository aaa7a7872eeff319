/*
 * Models a positive rectangular stimulation pulse repeated for Cycles cycles. Each later cycle can
 * grow in width, amplitude and trailing pause by fixed deltas. The values sit in private fields
 * behind properties that call NotifyChange, and DeepCopy and Read clear Notify while they assign
 * them in bulk. Duration and DurationOfCycle give the timing. GetAsRamp, GetAsStep and
 * ExpandOverlay turn the same values into DataPoint lists, and Write and Read store them as XML
 * elements after the base class's data.
 */
using System.Collections.Generic;
using System.Xml;
using Branelor.StimulationTool.OptimalSampling;

namespace Branelor.StimulationTool
{
    public class PrimitivePositivePulse : PrimitiveBase
    {
        /// <summary>
        /// The type name as text, set once in the constructor; Read stops at the closing element
        /// with this name.
        /// </summary>
        readonly string name;
        long durationPulse1;
        int amplitudePulse1;

        /// <summary>
        /// Cycle c, counting from 0, uses DurationPulse1 + c * deltaDurationPulse1 and
        /// AmplitudePulse1 + c * deltaAmplitudePulse1. It is followed by a pause of c *
        /// deltaDurationPause, so cycle 0 never has that pause.
        /// </summary>
        long deltaDurationPulse1;
        int deltaAmplitudePulse1;
        long deltaDurationPause;

        #region Properties
        public long DurationPulse1
        {
            get
            {
                return durationPulse1;
            }
            set
            {
                durationPulse1 = value;
                NotifyChange();
            }
        }

        public int AmplitudePulse1
        {
            get
            {
                return amplitudePulse1;
            }
            set
            {
                amplitudePulse1 = value;
                NotifyChange();
            }
        }

        public long DeltaDurationPulse1
        {
            get
            {
                return deltaDurationPulse1;
            }

            set
            {
                deltaDurationPulse1 = value;
                NotifyChange();
            }
        }

        public long DeltaDurationPause
        {
            get
            {
                return deltaDurationPause;
            }
            set
            {
                deltaDurationPause = value;
                NotifyChange();
            }
        }

        public int DeltaAmplitudePulse1
        {
            get
            {
                return deltaAmplitudePulse1;
            }
            set
            {
                deltaAmplitudePulse1 = value;
                NotifyChange();
            }
        }
        #endregion

        public PrimitivePositivePulse() : base()
        {
            PrimitiveType = enPrimitiveType.PositivePulse;

            name = PrimitiveType.ToString();
        }

        #region Override
        public override void DeepCopy(PrimitiveBaseCore primitive)
        {
            // Notify is cleared for the whole copy and set again at the end, so every setter below
            // runs while it is false.
            Notify = false;
            base.DeepCopy(primitive);

            // Only a PrimitivePositivePulse source has pulse values; for any other type this gives
            // null and only the base data is copied.
            PrimitivePositivePulse positivePulse = primitive as PrimitivePositivePulse;

            if (positivePulse != null)
            {
                DurationPulse1 = positivePulse.DurationPulse1;
                AmplitudePulse1 = positivePulse.AmplitudePulse1;

                DeltaDurationPulse1 = positivePulse.DeltaDurationPulse1;
                DeltaDurationPause = positivePulse.DeltaDurationPause;
                DeltaAmplitudePulse1 = positivePulse.DeltaAmplitudePulse1;
            }

            Notify = true;
        }

        /// <summary>
        /// Sums every cycle's width and pause plus the ISI between cycles, with none after the last. Example:
        /// 3 cycles, DurationPulse1 100, DeltaDurationPulse1 10, ISI 50 gives 100 + 110 + 120 + 2 *
        /// 50 = 430.
        /// </summary>
        public override long Duration()
        {
            long ret = 0;

            for (int i = 0; i < Cycles; i++)
            {
                ret += (DurationPulse1 + i * DeltaDurationPulse1 + i * DeltaDurationPause);

                if (i < Cycles - 1)
                {
                    ret += ISI;
                }
            }

            return ret;
        }

        /// <summary>
        /// The same per-cycle term as Duration, without ISI: cycle 2 with DurationPulse1 100,
        /// DeltaDurationPulse1 10 and DeltaDurationPause 5 gives 100 + 20 + 10 = 130.
        /// </summary>
        public override long DurationOfCycle(int cycle)
        {
            return (DurationPulse1 + cycle * DeltaDurationPulse1 + cycle * DeltaDurationPause);
        }


        /// <summary>
        /// Each DataPoint pairs a segment length with a level, not an absolute time, and each pulse
        /// gets a Tick-long rise and fall. DurationPulse1 100, Tick 10 and amplitude 5 give (10,5),
        /// (80,5), (10,0), which add up to the pulse width.
        /// </summary>
        public override List<DataPoint> GetAsRamp()
        {
            List<DataPoint> retLst = new List<DataPoint>();

            // Cycles are expanded one by one only when they differ or an ISI separates them.
            // Identical back-to-back cycles, including Cycles > 1 with ISI 0, take the shorter
            // else branch.
            if ((Cycles > 1 && ISI > 0) || DeltaDurationPause != 0 || DeltaDurationPulse1 != 0 || DeltaAmplitudePulse1 != 0)
            {
                for (int c = 0; c < Cycles; c++)
                {
                    retLst.Add(new DataPoint(Tick, AmplitudePulse1 + c * DeltaAmplitudePulse1));
                    retLst.Add(new DataPoint(DurationPulse1 + c * DeltaDurationPulse1 - 2 * Tick, AmplitudePulse1 + c * DeltaAmplitudePulse1));
                    retLst.Add(new DataPoint(Tick, 0));

                    // The pause grows with the cycle index, so DeltaDurationPause 5 gives cycle 3
                    // a pause of 15; zero or negative products add no segment.
                    long durationPause = c * DeltaDurationPause;
                    if (durationPause > 0)
                    {
                        retLst.Add(new DataPoint(durationPause, 0));
                    }

                    // The ISI separates cycles and never follows the last one, matching Duration.
                    if (ISI > 0 && c < Cycles - 1)
                    {
                        retLst.Add(new DataPoint(ISI, 0));
                    }
                }
            }
            else
            {
                // In the compact form the cycle count travels in marker points: a zero-length (0,
                // 0) before the single pulse and a zero-length point whose value is Cycles after
                // it.
                if (Cycles > 1)
                {
                    retLst.Add(new DataPoint(0, 0));
                }

                retLst.Add(new DataPoint(Tick, AmplitudePulse1));
                retLst.Add(new DataPoint(DurationPulse1 - 2 * Tick, AmplitudePulse1));
                retLst.Add(new DataPoint(Tick, 0));

                if (Cycles > 1)
                {
                    //Hack for displaying onlny
                    retLst.Add(new DataPoint(0, Cycles));
                }
            }

            return retLst;
        }

        /// <summary>
        /// Like GetAsRamp but without ramps: each cycle is one segment of the full width. Cycle 1
        /// with DurationPulse1 100, DeltaDurationPulse1 10, AmplitudePulse1 5 and
        /// DeltaAmplitudePulse1 2 gives (110, 7).
        /// </summary>
        public override List<DataPoint> GetAsStep()
        {
            List<DataPoint> retLst = new List<DataPoint>();

            if ((Cycles > 1 && ISI > 0) || DeltaDurationPause != 0 || DeltaDurationPulse1 != 0 || DeltaAmplitudePulse1 != 0)
            {
                for (int c = 0; c < Cycles; c++)
                {
                    retLst.Add(new DataPoint(DurationPulse1 + c * DeltaDurationPulse1, AmplitudePulse1 + c * DeltaAmplitudePulse1));

                    long durationPause = c * DeltaDurationPause;
                    // Unlike GetAsRamp, which tests for > 0, this adds a pause segment for any
                    // non-zero product, negative ones included.
                    if (durationPause != 0)
                    {
                        retLst.Add(new DataPoint(durationPause, 0));
                    }

                    if (ISI > 0 && c < Cycles - 1)
                    {
                        retLst.Add(new DataPoint(ISI, 0));
                    }
                }
            }
            else
            {
                if (Cycles > 1)
                {
                    retLst.Add(new DataPoint(0, 0));
                }

                retLst.Add(new DataPoint(DurationPulse1, AmplitudePulse1));

                if (Cycles > 1)
                {
                    //Hack for displaying onlny
                    retLst.Add(new DataPoint(0, Cycles));
                }
            }

            return retLst;
        }

        /// <summary>
        /// Builds one list per cycle for drawing cycles on top of each other. Each list restarts at
        /// time 0 and holds absolute times, and ISI is left out. Tick 10, DurationPulse1 100 and
        /// DeltaDurationPulse1 10 give cycle 1 the times 0, 10, 100 and 110.
        /// </summary>
        public override List<List<DataPoint>> ExpandOverlay()
        {
            List<List<DataPoint>> retLst = new List<List<DataPoint>>();

            for (int c = 0; c < Cycles; c++)
            {
                List<DataPoint> lst = new List<DataPoint>();

                long timeOffset = 0;

                lst.Add(new DataPoint(timeOffset, 0));

                timeOffset += Tick;

                lst.Add(new DataPoint(timeOffset, AmplitudePulse1 + c * DeltaAmplitudePulse1));

                timeOffset += (DurationPulse1 - 2 * Tick) + c * DeltaDurationPulse1;

                lst.Add(new DataPoint(timeOffset, AmplitudePulse1 + c * DeltaAmplitudePulse1));

                timeOffset += Tick;

                lst.Add(new DataPoint(timeOffset, 0));

                long durationPause = c * DeltaDurationPause;
                // Only a positive pause extends the list, by one level-0 point at the pause's end.
                if (durationPause > 0)
                {
                    timeOffset += durationPause;

                    lst.Add(new DataPoint(timeOffset, 0));
                }

                retLst.Add(lst);
            }

            return retLst;
        }



        #endregion

        #region XML
        public override void Write(XmlWriter writer)
        {
            base.Write(writer);

            writer.WriteElementString("AmplitudePulse1", AmplitudePulse1.ToString());
            writer.WriteElementString("DurationPulse1", DurationPulse1.ToString());

            writer.WriteElementString("DeltaAmplitudePulse1", DeltaAmplitudePulse1.ToString());
            writer.WriteElementString("DeltaDurationPulse1", DeltaDurationPulse1.ToString());
            writer.WriteElementString("DeltaDurationPause", DeltaDurationPause.ToString());
        }

        /// <summary>
        /// Reads child elements after base.Read until the closing element named after the primitive
        /// type. Empty and unknown elements leave their values unchanged, and text that int.Parse
        /// or long.Parse cannot read throws.
        /// </summary>
        public override void Read(XmlReader reader)
        {
            Notify = false;

            base.Read(reader);

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    return;
                }

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("AmplitudePulse1" == reader.Name)
                    {
                        AmplitudePulse1 = int.Parse(reader.ReadString());
                    }
                    else if ("DurationPulse1" == reader.Name)
                    {
                        DurationPulse1 = long.Parse(reader.ReadString());
                    }
                    else if ("DeltaAmplitudePulse1" == reader.Name)
                    {
                        DeltaAmplitudePulse1 = int.Parse(reader.ReadString());
                    }
                    else if ("DeltaDurationPulse1" == reader.Name)
                    {
                        DeltaDurationPulse1 = long.Parse(reader.ReadString());
                    }
                    else if ("DeltaDurationPause" == reader.Name)
                    {
                        DeltaDurationPause = long.Parse(reader.ReadString());
                    }
                }

                Notify = true;
            }
        }

        #endregion
    }
}
