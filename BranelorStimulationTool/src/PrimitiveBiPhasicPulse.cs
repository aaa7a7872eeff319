/*
 * Models a stimulation primitive made of a first pulse, an optional pause and a second pulse,
 * repeated over Cycles. Each cycle i adds i times a per-field delta to every duration and
 * amplitude. Duration and DurationOfCycle turn these fields into lengths. GetAsRamp and GetAsStep
 * turn them into relative (length, level) segments, and ExpandOverlay turns them into absolute
 * per-cycle polylines. DeepCopy and Read assign all fields through the notifying properties while
 * Notify is cleared, and Write and Read keep the fields as XML elements after the base element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.StimulationTool
{
    /// <summary>
    /// Cycle 0 uses the base values and each later cycle adds its index times each delta. No range
    /// check is made here, so a negative delta can shrink a later cycle's values below zero.
    /// </summary>
    public class PrimitiveBiPhasicPulse : PrimitiveBase
    {
        /// <summary>
        /// Fixed at construction from PrimitiveType; Read stops at the end element that carries
        /// this name.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Durations are Int64 and amplitudes int, and every per-cycle sum below is computed in the
        /// matching type.
        /// </summary>
        private Int64 durationPulse1;
        private int amplitudePulse1;
        private Int64 durationPulse2;
        private int amplitudePulse2;
        private Int64 durationPause;

        /// <summary>
        /// The deltas pair one to one with the five values above and are added once per cycle
        /// index, not once per cycle count.
        /// </summary>
        private Int64 deltaDurationPulse1;
        private int deltaAmplitudePulse1;
        private Int64 deltaDurationPulse2;
        private int deltaAmplitudePulse2;
        private Int64 deltaDurationPause;

        public Int64 DurationPulse1
        {
            get { return durationPulse1; }
            // Every setter calls NotifyChange even when the value does not change, which is why
            // the bulk assignments in DeepCopy and Read clear Notify first.
            set { durationPulse1 = value; NotifyChange(); }
        }

        public Int64 DurationPulse2
        {
            get { return durationPulse2; }
            set { durationPulse2 = value; NotifyChange(); }
        }

        public Int64 DurationPause
        {
            get { return durationPause; }
            set { durationPause = value; NotifyChange(); }
        }

        public int AmplitudePulse1
        {
            get { return amplitudePulse1; }
            set { amplitudePulse1 = value; NotifyChange(); }
        }

        public int AmplitudePulse2
        {
            get { return amplitudePulse2; }
            set { amplitudePulse2 = value; NotifyChange(); }
        }

        public Int64 DeltaDurationPulse1
        {
            get { return deltaDurationPulse1; }
            set { deltaDurationPulse1 = value; NotifyChange(); }
        }

        public Int64 DeltaDurationPulse2
        {
            get { return deltaDurationPulse2; }
            set { deltaDurationPulse2 = value; NotifyChange(); }
        }

        public Int64 DeltaDurationPause
        {
            get { return deltaDurationPause; }
            set { deltaDurationPause = value; NotifyChange(); }
        }

        public int DeltaAmplitudePulse1
        {
            get { return deltaAmplitudePulse1; }
            set { deltaAmplitudePulse1 = value; NotifyChange(); }
        }

        public int DeltaAmplitudePulse2
        {
            get { return deltaAmplitudePulse2; }
            set { deltaAmplitudePulse2 = value; NotifyChange(); }
        }

        public PrimitiveBiPhasicPulse()
        {
            // PrimitiveType has to be set before name is derived from it; swapping these two lines
            // would give name the default enum value's text.
            PrimitiveType = enPrimitiveType.BiPhasicPulse;
            name = PrimitiveType.ToString();
        }

        public override void DeepCopy(PrimitiveBaseCore primitive)
        {
            // Notify stays cleared across the base copy and all ten property assignments, and is
            // set again only at the end.
            Notify = false;

            base.DeepCopy(primitive);

            // For a primitive of another type, or null, the cast yields null, so only the base
            // fields are copied and Notify is still restored.
            PrimitiveBiPhasicPulse biPhasicPulse = primitive as PrimitiveBiPhasicPulse;
            if (biPhasicPulse != null)
            {
                // Assigning through the properties rather than the fields keeps NotifyChange in
                // the path; Notify was cleared above for that reason.
                DurationPulse1 = biPhasicPulse.DurationPulse1;
                DurationPulse2 = biPhasicPulse.DurationPulse2;
                DurationPause = biPhasicPulse.DurationPause;
                AmplitudePulse1 = biPhasicPulse.AmplitudePulse1;
                AmplitudePulse2 = biPhasicPulse.AmplitudePulse2;

                DeltaDurationPulse1 = biPhasicPulse.DeltaDurationPulse1;
                DeltaDurationPulse2 = biPhasicPulse.DeltaDurationPulse2;
                DeltaDurationPause = biPhasicPulse.DeltaDurationPause;

                DeltaAmplitudePulse1 = biPhasicPulse.DeltaAmplitudePulse1;
                DeltaAmplitudePulse2 = biPhasicPulse.DeltaAmplitudePulse2;
            }

            Notify = true;
        }


        /// <summary>
        /// Total length over all cycles, with cycle i stretched by i times each delta and ISI
        /// between cycles but not after the last. Example: 3 cycles of 10+5+10 with no deltas and
        /// ISI 4 give 25*3 + 4*2 = 83.
        /// </summary>
        public override Int64 Duration()
        {
            Int64 res = 0;

            // A Cycles of zero or less skips the loop and returns 0.
            for (int i = 0; i < Cycles; i++)
            {
                // i is widened to Int64 before it is multiplied by the Int64 deltas. Example:
                // pulse 1 of 10 with delta 1, pause 5 with delta 0 and pulse 2 of 10 with delta 2
                // give 25 at i=0 and 31 at i=2.
                res += DurationPulse1 + (i * DeltaDurationPulse1) + DurationPause + (i * DeltaDurationPause) + DurationPulse2 + (i * DeltaDurationPulse2);

                // ISI is added Cycles-1 times, once between each pair of cycles.
                if (i < Cycles - 1)
                    res += ISI;
            }

            return res;
        }

        /// <summary>
        /// The cycle index is zero based, so cycle 0 has no delta added.
        /// </summary>
        public override Int64 DurationOfCycle(int cycle)
        {
            // The index is not checked against Cycles, and ISI is not included. With the values
            // above, cycle 2 gives 12+5+14 = 31.
            return DurationPulse1 + (cycle * DeltaDurationPulse1) + DurationPause + (cycle * DeltaDurationPause) + DurationPulse2 + (cycle * DeltaDurationPulse2);
        }

        /// <summary>
        /// Returns relative segments (length, level) for drawing with ramps. Each pulse gets Tick
        /// of rise and Tick of fall, so a pulse shorter than 2*Tick yields a negative middle
        /// segment.
        /// </summary>
        public override List<DataPoint> GetAsRamp()
        {
            // The entries are relative, with X as a segment length and Y as the level. A caller
            // builds absolute x by summing the lengths.
            List<DataPoint> pts = new List<DataPoint>();

            // Cycles can only be folded into one drawn pulse when every cycle looks the same and
            // no gap lies between them; otherwise each cycle is drawn out in full.
            if ((Cycles > 1 && ISI > 0) || DeltaAmplitudePulse1 != 0 || DeltaAmplitudePulse2 != 0 || DeltaDurationPause != 0 || DeltaDurationPulse1 != 0 || DeltaDurationPulse2 != 0)
            {
                for (int i = 0; i < Cycles; i++)
                {

                    // Rise segment of one Tick, already at the scaled amplitude.
                    pts.Add(new DataPoint(Tick, AmplitudePulse1 + (i * DeltaAmplitudePulse1)));
                    // Plateau. Example: pulse 10 with Tick 1 gives the lengths 1, 8, 1, which sum
                    // back to the full pulse length of 10.
                    pts.Add(new DataPoint(DurationPulse1 + (i * DeltaDurationPulse1) - 2 * Tick, AmplitudePulse1 + (i * DeltaAmplitudePulse1)));
                    pts.Add(new DataPoint(Tick, 0));

                    // A zero or negative pause is left out rather than drawn as an empty segment.
                    if ((DurationPause + (i * DeltaDurationPause)) > 0)
                    {
                        pts.Add(new DataPoint(DurationPause + (i * DeltaDurationPause), 0));
                    }

                    pts.Add(new DataPoint(Tick, AmplitudePulse2 + (i * DeltaAmplitudePulse2)));
                    pts.Add(new DataPoint(DurationPulse2 + (i * DeltaDurationPulse2) - 2 * Tick, AmplitudePulse2 + (i * DeltaAmplitudePulse2)));
                    pts.Add(new DataPoint(Tick, 0));

                    // The gap is added only when ISI is positive and the cycle is not the last.
                    // With ISI 0 and a nonzero delta, cycles are drawn back to back.
                    if (ISI > 0 && i < Cycles - 1)
                    {
                        pts.Add(new DataPoint(ISI, 0));
                    }
                }
            }
            else
            {
                // In the folded form the pulse is bracketed by (0,0) and (0, Cycles) entries,
                // which carry the repeat count instead of a length.
                if (Cycles > 1)
                    pts.Add(new DataPoint(0, 0));

                // Only the base values are used here: no delta is applied, and the unfolded branch
                // is taken whenever any delta is nonzero. Cycles of 1 or less gives no bracket
                // entries, and this single pulse is still drawn when Cycles is 0.
                pts.Add(new DataPoint(Tick, AmplitudePulse1));
                pts.Add(new DataPoint(DurationPulse1 - 2 * Tick, AmplitudePulse1));
                pts.Add(new DataPoint(Tick, 0));

                if (DurationPause > 0)
                {
                    pts.Add(new DataPoint(DurationPause, 0));
                }

                pts.Add(new DataPoint(Tick, AmplitudePulse2));
                pts.Add(new DataPoint(DurationPulse2 - 2 * Tick, AmplitudePulse2));
                pts.Add(new DataPoint(Tick, 0));

                // Example: Cycles 3 with a positive pause gives (0,0), seven segments, then (0,3).
                if (Cycles > 1)
                    pts.Add(new DataPoint(0, Cycles));
            }

            return pts;
        }

        /// <summary>
        /// Same layout as GetAsRamp, but with square edges, so each pulse is one segment at full
        /// length.
        /// </summary>
        public override List<DataPoint> GetAsStep()
        {
            // Uses the same branch test and bracket entries as GetAsRamp, so both forms fold in
            // exactly the same cases.
            List<DataPoint> pts = new List<DataPoint>();

            if ((Cycles > 1 && ISI > 0) || DeltaAmplitudePulse1 != 0 || DeltaAmplitudePulse2 != 0 || DeltaDurationPause != 0 || DeltaDurationPulse1 != 0 || DeltaDurationPulse2 != 0)
            {
                for (int i = 0; i < Cycles; i++)
                {
                    // One segment covers the whole scaled pulse, with no Tick rise or fall taken
                    // off its length.
                    pts.Add(new DataPoint(DurationPulse1 + (i * DeltaDurationPulse1), AmplitudePulse1 + (i * DeltaAmplitudePulse1)));

                    // Unlike the ramp form, a negative pause is kept here and only exactly zero is
                    // skipped.
                    if ((DurationPause + (i * DeltaDurationPause)) != 0)
                    {
                        pts.Add(new DataPoint(DurationPause + (i * DeltaDurationPause), 0));
                    }

                    // The level goes straight from the pause (or from pulse 1 when there is no
                    // pause) to the scaled second amplitude.
                    pts.Add(new DataPoint(DurationPulse2 + (i * DeltaDurationPulse2), AmplitudePulse2 + (i * DeltaAmplitudePulse2)));

                    if (ISI > 0 && i < Cycles - 1)
                    {
                        pts.Add(new DataPoint(ISI, 0));
                    }
                }
            }
            else
            {
                if (Cycles > 1)
                    pts.Add(new DataPoint(0, 0));

                // The folded branch tests the pause with > 0 as the ramp form does, so here a
                // negative pause is left out.
                pts.Add(new DataPoint(DurationPulse1, AmplitudePulse1));

                if (DurationPause > 0)
                {
                    pts.Add(new DataPoint(DurationPause, 0));
                }

                pts.Add(new DataPoint(DurationPulse2, AmplitudePulse2));

                if (Cycles > 1)
                    pts.Add(new DataPoint(0, Cycles));
            }

            return pts;
        }

        /// <summary>
        /// Gives each cycle its own polyline in absolute x starting at 0, so cycles can be drawn on
        /// top of each other to compare how the deltas change them.
        /// </summary>
        public override List<List<DataPoint>> ExpandOverlay()
        {
            // One list per cycle, and Cycles of zero or less returns an empty outer list.
            List<List<DataPoint>> primLinePoints = new List<List<DataPoint>>();

            for (int i = 0; i < Cycles; i++)
            {
                List<DataPoint> linePoints = new List<DataPoint>();
                Int64 xPoint = 0;

                // Each polyline begins at (0,0) with absolute x, unlike the relative segments from
                // GetAsRamp and GetAsStep.
                linePoints.Add(new DataPoint(xPoint, 0));
                xPoint += Tick;
                linePoints.Add(new DataPoint(xPoint, AmplitudePulse1 + (i * DeltaAmplitudePulse1)));
                // Example: Tick 1, pulse 10 and delta 2 at cycle 1 move x through 0, 1, 11, 12, so
                // the pulse spans 12 = 10 + 2.
                xPoint += DurationPulse1 - 2 * Tick + (i * DeltaDurationPulse1);
                linePoints.Add(new DataPoint(xPoint, AmplitudePulse1 + (i * DeltaAmplitudePulse1)));
                xPoint += Tick;
                linePoints.Add(new DataPoint(xPoint, 0));

                Int64 durationPause = DurationPause + (i * DeltaDurationPause);
                // A pause of zero or less adds no point, and pulse 2's rise then starts where
                // pulse 1's fall ended.
                if (durationPause > 0)
                {
                    xPoint += durationPause;
                    linePoints.Add(new DataPoint(xPoint, 0));
                }

                xPoint += Tick;
                linePoints.Add(new DataPoint(xPoint, AmplitudePulse2 + (i * DeltaAmplitudePulse2)));
                xPoint += DurationPulse2 - 2 * Tick + (i * DeltaDurationPulse2);
                linePoints.Add(new DataPoint(xPoint, AmplitudePulse2 + (i * DeltaAmplitudePulse2)));
                xPoint += Tick;
                linePoints.Add(new DataPoint(xPoint, 0));

                // No ISI is added, because each cycle restarts at x = 0 and is meant to be
                // overlaid.
                primLinePoints.Add(linePoints);
            }

            return primLinePoints;
        }

        /// <summary>
        /// Base fields go inside their own element and these fields follow it as siblings, so Read
        /// must take the base element first.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            // The base element is written first; Read depends on this order by calling base.Read
            // before scanning for these elements.
            base.Write(writer);

            // The element order differs from the field order, which is harmless because Read
            // matches elements by name, not by position.
            writer.WriteElementString("AmplitudePulse1", AmplitudePulse1.ToString());
            writer.WriteElementString("DurationPulse1", DurationPulse1.ToString());
            writer.WriteElementString("DurationPause", DurationPause.ToString());
            writer.WriteElementString("AmplitudePulse2", AmplitudePulse2.ToString());
            writer.WriteElementString("DurationPulse2", DurationPulse2.ToString());

            writer.WriteElementString("DeltaAmplitudePulse1", DeltaAmplitudePulse1.ToString());
            writer.WriteElementString("DeltaDurationPulse1", DeltaDurationPulse1.ToString());
            writer.WriteElementString("DeltaDurationPause", DeltaDurationPause.ToString());
            writer.WriteElementString("DeltaAmplitudePulse2", DeltaAmplitudePulse2.ToString());
            writer.WriteElementString("DeltaDurationPulse2", DeltaDurationPulse2.ToString());
        }

        /// <summary>
        /// Relies on the base Read having used up the "Core" element; it then reads until the end
        /// tag named after the type. Any field not found keeps its current value.
        /// </summary>
        public override void Read(XmlReader reader)
        {
            // Notify is cleared for the same reason as in DeepCopy, since each field is set
            // through its property.
            Notify = false;

            base.Read(reader);

            // If no end element matching name appears, this loop runs until the reader reaches the
            // end of the input.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    String CheckElement = reader.Name;
                    if ("AmplitudePulse1" == CheckElement)
                    {
                        // ReadString consumes the text and stops on the end tag, which the next
                        // reader.Read steps past. Non-numeric or out-of-range text makes Parse
                        // throw, and the method then exits with Notify still false.
                        AmplitudePulse1 = int.Parse(reader.ReadString());
                        continue;
                    }
                    if ("DurationPulse1" == CheckElement)
                    {
                        DurationPulse1 = Int64.Parse(reader.ReadString());
                        continue;
                    }
                    if ("DurationPause" == CheckElement)
                    {
                        DurationPause = Int64.Parse(reader.ReadString());
                        continue;
                    }
                    if ("AmplitudePulse2" == CheckElement)
                    {
                        AmplitudePulse2 = int.Parse(reader.ReadString());
                        continue;
                    }
                    if ("DurationPulse2" == CheckElement)
                    {
                        DurationPulse2 = Int64.Parse(reader.ReadString());
                        continue;
                    }



                    // The delta elements follow the same pattern; an int.Parse on a delta
                    // amplitude overflows above Int32.MaxValue even though the durations accept
                    // Int64.
                    if ("DeltaAmplitudePulse1" == CheckElement)
                    {
                        DeltaAmplitudePulse1 = int.Parse(reader.ReadString());
                        continue;
                    }
                    if ("DeltaDurationPulse1" == CheckElement)
                    {
                        DeltaDurationPulse1 = Int64.Parse(reader.ReadString());
                        continue;
                    }
                    if ("DeltaDurationPause" == CheckElement)
                    {
                        DeltaDurationPause = Int64.Parse(reader.ReadString());
                        continue;
                    }
                    if ("DeltaAmplitudePulse2" == CheckElement)
                    {
                        DeltaAmplitudePulse2 = int.Parse(reader.ReadString());
                        continue;
                    }
                    if ("DeltaDurationPulse2" == CheckElement)
                    {
                        DeltaDurationPulse2 = Int64.Parse(reader.ReadString());
                        continue;
                    }
                }
            }

            // Notify is restored only on the normal exit, after the end element has been reached
            // or the input has run out.
            Notify = true;
        }
    }
}
