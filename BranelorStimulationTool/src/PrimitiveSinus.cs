/*
 * Models a sine stimulation waveform repeated for Cycles cycles, where each later cycle can change
 * amplitude and period by fixed deltas. Phase and Shift keep stored values, but under
 * PositiveRange their getters return 270 and Amplitude / 2 instead. Their setters ignore writes
 * under any restriction other than None. GetAsRamp and ExpandOverlay pick sample points through
 * OptimalHarmonicSampling and snap their times to multiples of Tick, and GetAsStep samples once
 * per Tick. Write and Read store the values as XML elements after the base data.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Branelor.StimulationTool.OptimalSampling;

namespace Branelor.StimulationTool
{
    public class PrimitiveSinus : PrimitiveBase
    {
        /// <summary>
        /// The type name as text; Read stops at the closing element with this name.
        /// </summary>
        readonly string name;
        int amplitude;
        long periode;
        int deltaAmplitude;
        long deltaPeriode;

        /// <summary>
        /// Phase is in degrees, as GetAsRamp and ExpandOverlay convert it with Math.PI / 180; shift
        /// is added as the offset of the half-amplitude sine.
        /// </summary>
        int phase;
        int shift;

        #region Properties

        public int Amplitude
        {
            get
            {
                return amplitude;
            }
            set
            {
                amplitude = value;
                NotifyChange();
            }
        }

        public long Periode
        {
            get
            {
                return periode;
            }
            set
            {
                periode = value;
                NotifyChange();
            }
        }

        public int Phase
        {
            get
            {
                // The sine of 270 degrees is -1, so with an offset of half the amplitude the wave
                // starts at 0. For Amplitude 100 the start is 100 * -1 / 2 + 50 = 0.
                if (OutputRestriction == enOutputRestriciton.PositiveRange)
                {
                    return 270;
                }
                return phase;
            }
            set
            {
                // Writes are dropped unless the output is unrestricted. The stored value is kept
                // and shows again when the restriction returns to None.
                if (OutputRestriction != enOutputRestriciton.None)
                {
                    return;
                }

                phase = value;
                NotifyChange();
            }
        }

        public int Shift
        {
            get
            {
                if (OutputRestriction == enOutputRestriciton.PositiveRange)
                {
                    // Integer division, so Amplitude 101 gives 50. This uses the base amplitude,
                    // and the generators work out a per-cycle offset of their own.
                    return Amplitude / 2;
                }
                return shift;
            }
            set
            {
                if (OutputRestriction != enOutputRestriciton.None)
                {
                    return;
                }

                shift = value;
                NotifyChange();
            }
        }

        public int DeltaAmplitude
        {
            get
            {
                return deltaAmplitude;
            }
            set
            {
                deltaAmplitude = value;
                NotifyChange();
            }
        }

        public long DeltaPeriode
        {
            get
            {
                return deltaPeriode;
            }
            set
            {
                deltaPeriode = value;
                NotifyChange();
            }
        }

        #endregion

        public PrimitiveSinus() : base()
        {
            PrimitiveType = enPrimitiveType.Sinus;

            name = PrimitiveType.ToString();
        }

        #region Override

        public override void DeepCopy(PrimitiveBaseCore primitive)
        {
            Notify = false;
            base.DeepCopy(primitive);

            PrimitiveSinus sinusPrimitive = primitive as PrimitiveSinus;

            if (sinusPrimitive != null)
            {
                Amplitude = sinusPrimitive.Amplitude;
                Periode = sinusPrimitive.Periode;
                // Phase and Shift go through their setters, so they are copied only if this
                // object's OutputRestriction is None at this point. They receive the source's
                // getter values, which under PositiveRange are 270 and half the amplitude.
                Phase = sinusPrimitive.Phase;
                Shift = sinusPrimitive.Shift;

                DeltaAmplitude = sinusPrimitive.DeltaAmplitude;
                DeltaPeriode = sinusPrimitive.DeltaPeriode;
            }

            Notify = true;
        }

        /// <summary>
        /// Sums each period plus the ISI between cycles, none after the last: 3 cycles, Periode
        /// 1000, DeltaPeriode 100 and ISI 50 give 1000 + 1100 + 1200 + 2 * 50 = 3400.
        /// </summary>
        public override long Duration()
        {
            long ret = 0;

            for (int i = 0; i < Cycles; i++)
            {
                ret += (Periode + i * DeltaPeriode);

                if (i < Cycles - 1)
                {
                    ret += ISI;
                }
            }

            return ret;
        }

        public override long DurationOfCycle(int cycle)
        {
            return Periode + cycle * DeltaPeriode;
        }

        public override List<DataPoint> GetAsRamp()
        {
            List<DataPoint> retLst = new List<DataPoint>();

            double offsetShift = Shift;
            double phaseShift = Phase * Math.PI / 180.0;

            // Cycles are expanded one by one only when they differ or an ISI separates them.
            // Otherwise one period is sampled, with the same Cycles marker points as
            // PrimitivePositivePulse.
            if ((Cycles > 1 && ISI > 0) || DeltaAmplitude != 0 || DeltaPeriode != 0)
            {
                for (int c = 0; c < Cycles; c++)
                {
                    long periode = Periode + c * DeltaPeriode;
                    // Number of Tick steps in one period, e.g. 1000 / 10 = 100. The sampling starts
                    // from that many points per period.
                    int samplesPerPeriod = (int)(periode / Tick);

                    // The halving is done in int before conversion to double, so an odd amplitude
                    // of 101 gives 50. The tolerance passed on is a thousandth of this value.
                    double halfAmplitude = (Amplitude + c * DeltaAmplitude) / 2;
                    double tolerance = halfAmplitude / 1000.0;

                    // In PositiveRange the offset follows this cycle's amplitude, not the base
                    // amplitude that the Shift getter uses.
                    if (OutputRestriction == enOutputRestriciton.PositiveRange)
                    {
                        offsetShift = halfAmplitude;
                    }

                    OptimalHarmonicSampling ohs = OptimalHarmonicSampling.FindOptimalSampling(halfAmplitude, phaseShift, offsetShift, tolerance, samplesPerPeriod);

                    // Samples from index 1 on become segments. X is treated as an angle over the
                    // period, so the gap to the previous sample times periode / 2π is a duration,
                    // rounded down to a multiple of Tick. Periode 1000 with a gap of π/4 gives
                    // 125; with Tick 10 that is 12.5, cut to 12, giving 120.
                    for (int i = 1; i < ohs.X.Count; i++)
                    {
                        long t = (long)(Math.Round(periode * (ohs.X[i] - ohs.X[i - 1]) / (2 * Math.PI)) / Tick) * Tick;

                        retLst.Add(new DataPoint(t, (int)ohs.Y[i]));
                    }

                    // The ISI segment holds the last sample's level, and the Count check keeps an
                    // empty list from being indexed.
                    if (ISI > 0 && c < Cycles - 1 && retLst.Count > 0)
                    {
                        retLst.Add(new DataPoint(ISI, retLst[retLst.Count - 1].Value));
                    }
                }
            }
            else
            {
                if (Cycles > 1)
                {
                    retLst.Add(new DataPoint(0, 0));
                }

                int samplesPerPeriod = (int)(Periode / Tick);

                double halfAmplitude = Amplitude / 2;
                // The single-period path asks for a tighter tolerance, a five-thousandth of the
                // half amplitude.
                double tolerance = halfAmplitude / 5000.0;

                if (OutputRestriction == enOutputRestriciton.PositiveRange)
                {
                    offsetShift = halfAmplitude;
                }

                OptimalHarmonicSampling ohs = OptimalHarmonicSampling.FindOptimalSampling(halfAmplitude, phaseShift, offsetShift, tolerance, samplesPerPeriod);

                for (int i = 1; i < ohs.X.Count; i++)
                {
                    long t = (long)(Math.Round(Periode * (ohs.X[i] - ohs.X[i - 1]) / (2 * Math.PI)) / Tick) * Tick;

                    retLst.Add(new DataPoint(t, (int)ohs.Y[i]));
                }
                //Hack for displaying single
                if (Cycles > 1)
                {
                    retLst.Add(new DataPoint(0, Cycles));
                }
            }
            return retLst;
        }

        /// <summary>
        /// Emits one Tick-long segment per step through each period, so a period of 1000 with Tick
        /// 10 gives 100 segments. When the period is not a multiple of Tick, the last segment runs
        /// past it.
        /// </summary>
        public override List<DataPoint> GetAsStep()
        {
            List<DataPoint> retLst = new List<DataPoint>();

            double phaseShift = 0.017453292519943295 * Phase;

            if ((Cycles > 1 && ISI > 0) || DeltaAmplitude != 0 || DeltaPeriode != 0)
            {
                int step = 0;
                long toggleTime;
                double piByPeriode;
                for (int c = 0; c < Cycles; c++)
                {
                    step = 0;

                    toggleTime = Periode + c * DeltaPeriode;
                    piByPeriode = (2.0 * Math.PI) / toggleTime;

                    // One segment per Tick across the period. The level is (amplitude * sin) / 2 +
                    // shift, truncated to int at each step; in PositiveRange the shift is half
                    // this cycle's amplitude.
                    for (long t = 0; t < toggleTime; t += Tick)
                    {
                        // The product is cut to int before the halving, which is also integer
                        // division, so each level is truncated toward zero twice.
                        step = (int)((Amplitude + c * DeltaAmplitude) * Math.Sin(phaseShift + t * piByPeriode));
                        step /= 2;
                        // Under a restriction other than None or PositiveRange, the stored shift
                        // field is used here.
                        step += OutputRestriction == enOutputRestriciton.PositiveRange ? (Amplitude + c * DeltaAmplitude) / 2 : shift;

                        retLst.Add(new DataPoint(Tick, step));
                    }
                    if (ISI > 0 && c < Cycles - 1 && retLst.Count > 0)
                    {
                        retLst.Add(new DataPoint(ISI, retLst[retLst.Count - 1].Value));
                    }
                }
            }
            else
            {
                //Hack for displaying single
                if (Cycles > 1)
                {
                    retLst.Add(new DataPoint(0, 0));
                }

                int step = 0;
                double piByPeriode = (2.0 * Math.PI) / Periode;

                for (long t = 0; t < Periode; t += Tick)
                {
                    step = (int)(Amplitude * Math.Sin(phaseShift + t * piByPeriode));
                    step /= 2;
                    // The Shift getter gives Amplitude / 2 under PositiveRange, which equals the
                    // expanded path's offset when DeltaAmplitude is zero.
                    step += Shift;

                    retLst.Add(new DataPoint(Tick, step));
                }
                //Hack for displaying single
                if (Cycles > 1)
                {
                    retLst.Add(new DataPoint(0, Cycles));
                }
            }

            return retLst;
        }

        /// <summary>
        /// Builds one list per cycle with absolute times from 0, for drawing cycles on top of each
        /// other, and leaves out ISI. Every sample, index 0 included, is kept, and its angle times
        /// periode / 2π is rounded down to a multiple of Tick. Periode 1000, X = π and Tick 10 give
        /// 500.
        /// </summary>
        public override List<List<DataPoint>> ExpandOverlay()
        {
            List<List<DataPoint>> retLst = new List<List<DataPoint>>();

            double offsetShift = Shift;
            double phaseShift = Phase * Math.PI / 180.0;

            for (int c = 0; c < Cycles; c++)
            {
                List<DataPoint> lst = new List<DataPoint>();

                int samplesPerPeriod = (int)((Periode + c * DeltaPeriode) / Tick);

                double halfAmplitude = ((Amplitude + c * DeltaAmplitude) / 2);
                // The tolerance is a ten-thousandth of the half amplitude, tighter than in
                // GetAsRamp.
                double tolerance = halfAmplitude / 10000.0;

                if (OutputRestriction == enOutputRestriciton.PositiveRange)
                {
                    offsetShift = halfAmplitude;
                }

                OptimalHarmonicSampling ohs = OptimalHarmonicSampling.FindOptimalSampling(halfAmplitude, phaseShift, offsetShift, tolerance, samplesPerPeriod);

                long periode = Periode + c * DeltaPeriode;

                for (int i = 0; i < ohs.X.Count; i++)
                {
                    long t = (long)((Math.Round(periode * ohs.X[i] / (2 * Math.PI)) / Tick)) * Tick;

                    lst.Add(new DataPoint(t, (int)ohs.Y[i]));
                }

                retLst.Add(lst);
            }

            return retLst;
        }

        #endregion

        #region XML
        /// <summary>
        /// Phase and Shift are written through their getters, so under PositiveRange the XML holds
        /// 270 and Amplitude / 2, not the stored fields.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            base.Write(writer);

            writer.WriteElementString("Amplitude", Amplitude.ToString());
            writer.WriteElementString("Periode", Periode.ToString());
            writer.WriteElementString("Phase", Phase.ToString());
            writer.WriteElementString("Shift", Shift.ToString());
            writer.WriteElementString("DeltaAmplitude", DeltaAmplitude.ToString());

            writer.WriteElementString("DeltaPeriode", DeltaPeriode.ToString());
        }

        /// <summary>
        /// Reads child elements after base.Read until the closing element named after the primitive
        /// type, skipping empty and non-element nodes; Notify is set again after the loop.
        /// </summary>
        public override void Read(XmlReader reader)
        {
            Notify = false;

            base.Read(reader);

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }

                if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement)
                {
                    continue;
                }

                if ("Amplitude" == reader.Name)
                {
                    Amplitude = int.Parse(reader.ReadString());
                }
                else if ("Periode" == reader.Name)
                {
                    // Periode and DeltaPeriode are parsed as int, so text outside the int range
                    // throws OverflowException even though the properties are long.
                    Periode = int.Parse(reader.ReadString());
                }
                else if ("Phase" == reader.Name)
                {
                    // Phase and Shift reach their fields only if OutputRestriction is None when
                    // they are read.
                    Phase = int.Parse(reader.ReadString());
                }
                else if ("Shift" == reader.Name)
                {
                    Shift = int.Parse(reader.ReadString());
                }
                else if ("DeltaAmplitude" == reader.Name)
                {
                    DeltaAmplitude = int.Parse(reader.ReadString());
                }
                else if ("DeltaPeriode" == reader.Name)
                {
                    DeltaPeriode = int.Parse(reader.ReadString());
                }
            }

            Notify = true;
        }
        #endregion

    }
}
