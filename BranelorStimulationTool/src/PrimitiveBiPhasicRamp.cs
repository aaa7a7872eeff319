/*
 * Models a repeating stimulus in which each cycle rises linearly from zero to an amplitude, may
 * hold there, and falls back to zero. Every ramp, hold and amplitude can grow by a fixed delta per
 * zero-based cycle index. One parameter set yields five forms: total and per-cycle durations, a
 * list of (segment duration, level) ramp points, a Tick-quantised step list, and per-cycle
 * absolute-time traces for overlay. Property setters call NotifyChange, while DeepCopy and Read
 * clear Notify around their bulk assignments and set it true at the end. Write and Read round-trip
 * the eight parameters as XML child elements after the base fields.
 */
using System.Collections.Generic;
using System.Xml;

namespace Branelor.StimulationTool
{
    public class PrimitiveBiPhasicRamp : PrimitiveBase
    {
        /// <summary>
        /// Element name that Read treats as the end of this primitive's XML block; it is set from
        /// PrimitiveType in the constructor.
        /// </summary>
        private readonly string name;

        private long durationRamp1;
        public long DurationRamp1 { get { return durationRamp1; } set { durationRamp1 = value; NotifyChange(); } }

        private long durationRamp2;
        public long DurationRamp2 { get { return durationRamp2; } set { durationRamp2 = value; NotifyChange(); } }

        private long durationPause;
        public long DurationPause { get { return durationPause; } set { durationPause = value; NotifyChange(); } }

        private int amplitude;
        public int Amplitude { get { return amplitude; } set { amplitude = value; NotifyChange(); } }

        /// <summary>
        /// Each delta is multiplied by the zero-based cycle index c, so cycle c uses base + c *
        /// delta, and a negative delta shortens or lowers later cycles.
        /// </summary>
        private long deltaDurationRamp1;
        public long DeltaDurationRamp1 { get { return deltaDurationRamp1; } set { deltaDurationRamp1 = value; NotifyChange(); } }

        private long deltaDurationRamp2;
        public long DeltaDurationRamp2 { get { return deltaDurationRamp2; } set { deltaDurationRamp2 = value; NotifyChange(); } }

        private long deltaDurationPause;
        public long DeltaDurationPause { get { return deltaDurationPause; } set { deltaDurationPause = value; NotifyChange(); } }

        private int deltaAmplitude;
        public int DeltaAmplitude { get { return deltaAmplitude; } set { deltaAmplitude = value; NotifyChange(); } }

        public PrimitiveBiPhasicRamp()
        {
            // name is read from PrimitiveType, so this assignment has to come first.
            PrimitiveType = enPrimitiveType.BiPhasicRamp;
            name = PrimitiveType.ToString();
        }

        public override void DeepCopy(PrimitiveBaseCore primitive)
        {
            // Notify stays false while the base and the eight properties are copied, and each of
            // those setters calls NotifyChange; afterwards it is set to true rather than restored
            // to an earlier value.
            Notify = false;
            base.DeepCopy(primitive);

            // Only a source of the same type supplies the ramp fields; with any other primitive
            // the base fields are still copied and these keep their values.
            if (primitive is PrimitiveBiPhasicRamp s)
            {
                DurationRamp1 = s.DurationRamp1;
                DurationRamp2 = s.DurationRamp2;
                DurationPause = s.DurationPause;
                Amplitude = s.Amplitude;
                DeltaDurationRamp1 = s.DeltaDurationRamp1;
                DeltaDurationRamp2 = s.DeltaDurationRamp2;
                DeltaDurationPause = s.DeltaDurationPause;
                DeltaAmplitude = s.DeltaAmplitude;
            }
            Notify = true;
        }

        /// <summary>
        /// Adds each cycle's length using DurationOfCycle's formula, and adds ISI only between
        /// cycles, so it appears Cycles - 1 times. With Cycles 3, ramps 10 and 10, pause 5, zero
        /// deltas and ISI 20, the result is 3 * 25 + 2 * 20 = 115. Zero or negative Cycles gives 0.
        /// </summary>
        public override long Duration()
        {
            long d = 0l;
            for (int c = 0; c < Cycles; c++)
            {
                d += DurationRamp1 + (c * DeltaDurationRamp1) + (DurationPause + c * DeltaDurationPause) + (DurationRamp2 + c * DeltaDurationRamp2);
                if (c < Cycles - 1)
                    d += ISI;
            }
            return d;
        }

        /// <summary>
        /// Gives the length of one cycle at the given zero-based index, without ISI. With ramp1 10
        /// (delta 2), pause 5 and ramp2 10, cycle 1 is 12 + 5 + 10 = 27.
        /// </summary>
        public override long DurationOfCycle(int cycle)
        {
            return DurationRamp1 + (cycle * DeltaDurationRamp1) + (DurationPause + cycle * DeltaDurationPause) + (DurationRamp2 + cycle * DeltaDurationRamp2);
        }

        /// <summary>
        /// Each point pairs a segment duration with a level: the rise ends at the amplitude, the
        /// hold keeps it, and the fall and ISI sit at 0.
        /// </summary>
        public override List <DataPoint> GetAsRamp()
        {
            List<DataPoint> dataPoints = new List<DataPoint>();

            // Cycles are written out one by one when they differ from each other or are separated
            // by an interval. Otherwise the else branch writes a single cycle.
            if ((Cycles > 1 && ISI > 0) || DeltaDurationRamp1 != 0 || DeltaDurationRamp2 != 0 || DeltaDurationPause != 0 || DeltaAmplitude != 0)
            {
                for (int c = 0; c < Cycles; c++)
                {
                    dataPoints.Add(new DataPoint(DurationRamp1 + c * DeltaDurationRamp1, Amplitude + c * DeltaAmplitude));
                    // A hold segment is emitted only for a positive computed pause, so a zero or
                    // negative pause goes straight from rise to fall.
                    if (DurationPause + c * DeltaDurationPause > 0)
                        dataPoints.Add(new DataPoint(DurationPause + c * DeltaDurationPause, Amplitude + c * DeltaAmplitude));
                    dataPoints.Add(new DataPoint(DurationRamp2 + c * DeltaDurationRamp2, 0));
                    // The interval goes only between cycles, never after the last, which matches
                    // Duration.
                    if (ISI > 0 && c < Cycles - 1)
                        dataPoints.Add(new DataPoint(ISI, 0));
                }
            }
            else
            {
                // With several identical back-to-back cycles, one cycle is emitted between a
                // zero-duration point at level 0 and a zero-duration point whose value is Cycles.
                // With a single cycle, neither point is added.
                if (Cycles > 1)
                    dataPoints.Add(new DataPoint(0, 0));
                dataPoints.Add(new DataPoint(DurationRamp1, Amplitude));
                if (DurationPause > 0)
                    dataPoints.Add(new DataPoint(DurationPause, Amplitude));
                dataPoints.Add(new DataPoint(DurationRamp2, 0));
                if(Cycles > 1)
                    dataPoints.Add(new DataPoint(0, Cycles));
            }
            return dataPoints;
        }

        /// <summary>
        /// Works like GetAsRamp, but each ramp becomes a staircase of Tick-length points at fixed
        /// levels.
        /// </summary>
        public override List<DataPoint> GetAsStep()
        {
            List<DataPoint> dataPoints = new List<DataPoint>();

            if ((Cycles > 1 && ISI > 0) || DeltaAmplitude != 0 || DeltaDurationRamp1 != 0 || DeltaDurationRamp2 != 0 || DeltaDurationPause != 0)
            {
                for (int c = 0; c < Cycles; c++)
                {
                    // The step count truncates: a ramp of 55 with Tick 10 gives 5 steps covering
                    // 50, and the remaining 5 is not represented here.
                    int steps = (int)((DurationRamp1 + c * DeltaDurationRamp1)/Tick); 
                    
                    // Rising levels use integer division and start at 0 without reaching the
                    // amplitude: amplitude 100 over 5 steps gives 0, 20, 40, 60, 80. When steps is
                    // 0, the loop body and its division never run.
                    for (int i = 0; i < steps; i++)
                        dataPoints.Add(new DataPoint(Tick, i * (Amplitude + c * DeltaAmplitude) / steps));

                    // This branch tests for a nonzero pause rather than a positive one, so a
                    // negative computed pause still adds a point.
                    if (DurationPause + c * DeltaDurationPause != 0)
                        dataPoints.Add(new DataPoint(DurationPause + c * DeltaDurationPause, Amplitude + c * DeltaAmplitude));

                    steps = (int)((DurationRamp2 + c * DeltaDurationRamp2) / Tick);
                    // Falling levels count down from the full amplitude and stop one step above
                    // zero, for example 100, 80, 60, 40, 20 for 5 steps.
                    for (int i = 0; i < steps; i++)
                        dataPoints.Add(new DataPoint(Tick, (steps - i) * (Amplitude + c * DeltaAmplitude) / steps));
                    if (ISI > 0 && c < Cycles - 1)
                        dataPoints.Add(new DataPoint(ISI, 0));
                }
            }
            else
            {
                // This compact form uses the same zero-duration start and Cycles markers as
                // GetAsRamp.
                if (Cycles > 1)
                    dataPoints.Add(new DataPoint(0, 0));

                int steps = (int)(DurationRamp1 / Tick);

                for (int i = 0; i < steps; i++)
                    dataPoints.Add(new DataPoint(Tick, i * Amplitude / steps));

                // In this branch, the hold point is added even when DurationPause is 0.
                dataPoints.Add(new DataPoint(DurationPause, Amplitude));

                steps = (int)(DurationRamp2 / Tick);
                for (int i = 0; i < steps; i++)
                    dataPoints.Add(new DataPoint(Tick, (steps - i) * Amplitude / steps));
                if(Cycles>1)
                    dataPoints.Add(new DataPoint(0, Cycles));
            }
            return dataPoints;
        }

        /// <summary>
        /// Produces one trace per cycle, each restarting at time 0 with cumulative times, so the
        /// cycles can be drawn over each other; ISI is not included. For cycle 1 with ramp1 10
        /// (delta 2), pause 5, ramp2 10 and amplitude 100 (delta 10), the trace is (0,0), (12,110),
        /// (17,110), (27,0).
        /// </summary>
        public override List<List<DataPoint>> ExpandOverlay()
        {
            List<List<DataPoint>> trainDataPoints = new List<List<DataPoint>>();

            for (int c = 0; c < Cycles; c++)
            {
                List<DataPoint> dataPoints = new List<DataPoint>();

                long t = 0;
                dataPoints.Add(new DataPoint(t, 0));
                t += DurationRamp1 + c * DeltaDurationRamp1;
                dataPoints.Add(new DataPoint(t, Amplitude + c * DeltaAmplitude));

                t += DurationPause + c * DeltaDurationPause;
                dataPoints.Add(new DataPoint(t, Amplitude + c * DeltaAmplitude));

                t += DurationRamp2 + c * DeltaDurationRamp2;
                dataPoints.Add(new DataPoint(t, 0));
                trainDataPoints.Add(dataPoints);
            }

            return trainDataPoints;
        }

        /// <summary>
        /// These elements follow the base fields. Their order does not matter to Read, which
        /// matches elements by name.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            base.Write(writer);
            writer.WriteElementString("Amplitude", this.Amplitude.ToString());
            writer.WriteElementString("DurationRamp1", this.DurationRamp1.ToString());
            writer.WriteElementString("DurationPause", this.DurationPause.ToString());
            writer.WriteElementString("DurationRamp2", this.DurationRamp2.ToString());

            writer.WriteElementString("DeltaAmplitude", this.DeltaAmplitude.ToString());
            writer.WriteElementString("DeltaDurationRamp1", this.DeltaDurationRamp1.ToString());
            writer.WriteElementString("DeltaDurationPause", this.DeltaDurationPause.ToString());
            writer.WriteElementString("DeltaDurationRamp2", this.DeltaDurationRamp2.ToString());
        }

        /// <summary>
        /// Base fields are read first. Then child elements are consumed until the end tag named
        /// after this primitive type, so the reader stops just past this block.
        /// </summary>
        public override void Read(XmlReader reader)
        {
            Notify = false;
            base.Read(reader);
            // If the stream ends before that end tag, the loop exits and Notify is still set to
            // true below.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        if (reader.Name == name)
                        {
                            Notify = true;
                            return;
                        }
                        break;
                    case XmlNodeType.Element:
                        // Self-closing elements are skipped and keep the current value, and
                        // elements with other names are ignored.
                        if (reader.IsEmptyElement == false)
                        {
                            if ("Amplitude" == reader.Name)
                            {
                                // int.Parse and long.Parse throw on non-numeric or out-of-range
                                // text. In that case Read leaves with Notify still false.
                                Amplitude = int.Parse(reader.ReadString());
                            }
                            else if ("DurationRamp1" == reader.Name)
                            {
                                DurationRamp1 = long.Parse(reader.ReadString());
                            }
                            else if ("DurationPause" == reader.Name)
                            {
                                DurationPause = long.Parse(reader.ReadString());
                            }
                            else if ("DurationRamp2" == reader.Name)
                            {
                                DurationRamp2 = long.Parse(reader.ReadString());
                            }

                            else if ("DeltaAmplitude" == reader.Name)
                            {
                                DeltaAmplitude = int.Parse(reader.ReadString());
                            }
                            else if ("DeltaDurationRamp1" == reader.Name)
                            {
                                DeltaDurationRamp1 = long.Parse(reader.ReadString());
                            }
                            else if ("DeltaDurationPause" == reader.Name)
                            {
                                DeltaDurationPause = long.Parse(reader.ReadString());
                            }
                            else if ("DeltaDurationRamp2" == reader.Name)
                            {
                                DeltaDurationRamp2 = long.Parse(reader.ReadString());
                            }

                        }
                        break;
                }
            }

            Notify = true;
        }
    }
}
