/*
 * Models a flat segment held at one amplitude for Length, in the same output forms as the other
 * primitives: duration, ramp segments, a single step, an overlay trace and XML. None of the
 * methods here use Cycles or ISI, so Duration and DurationOfCycle both return Length.
 */
using System.Collections.Generic;
using System.Xml;

namespace Branelor.StimulationTool
{
    public class PrimitiveConstant : PrimitiveBase
    {
        /// <summary>
        /// End tag name that Read waits for; it is derived from PrimitiveType in the constructor.
        /// </summary>
        private readonly string name;

        private long length;
        public long Length { get { return length; } set { length = value; NotifyChange(); } }

        private int amplitude;
        public int Amplitude { get { return amplitude; } set { amplitude = value; NotifyChange(); } }

        public PrimitiveConstant()
        {
            PrimitiveType = enPrimitiveType.Constant;
            name = PrimitiveType.ToString();
        }

        /// <summary>
        /// Base fields are copied with Notify cleared. Amplitude and Length are copied only from
        /// another PrimitiveConstant.
        /// </summary>
        public override void DeepCopy(PrimitiveBaseCore primitive)
        {
            Notify = false;
            base.DeepCopy(primitive);

            if (primitive is PrimitiveConstant s)
            {
                Amplitude = s.Amplitude;
                Length = s.Length;
            }
            Notify = true;
        }

        public override long Duration() { return Length; }

        public override long DurationOfCycle(int cycle) { return Length; }

        /// <summary>
        /// A nonzero level is split into a Tick-long point and a Length - Tick point at the same
        /// level, which together add up to Length. For example, Length 100, Tick 10 and amplitude 5
        /// give (10, 5) and (90, 5). A zero level is a single segment.
        /// </summary>
        public override List <DataPoint> GetAsRamp()
        {
            List<DataPoint> dataPoints = new List<DataPoint>();
            if (Amplitude != 0)
            {
                dataPoints.Add(new DataPoint(Tick, Amplitude));
                dataPoints.Add(new DataPoint(Length - Tick, Amplitude));
            }
            else
            {
                dataPoints.Add(new DataPoint(Length, Amplitude));
            }
            return dataPoints;
        }

        /// <summary>
        /// The whole constant is one step of duration Length.
        /// </summary>
        public override List<DataPoint> GetAsStep()
        {
            return new List<DataPoint>() { new DataPoint(Length, Amplitude) };
        }

        /// <summary>
        /// Returns one trace with absolute times 0 and Length, both at Amplitude, so there is no
        /// rise from zero.
        /// </summary>
        public override List<List<DataPoint>> ExpandOverlay()
        {
            List<List<DataPoint>> trainDataPoints = new List<List<DataPoint>>();

            List<DataPoint> dataPoints = new List<DataPoint>();
            dataPoints.Add(new DataPoint(0, Amplitude));
            dataPoints.Add(new DataPoint(Length, Amplitude));
            trainDataPoints.Add(dataPoints);
            return trainDataPoints;
        }

        public override void Write(XmlWriter writer)
        {
            base.Write(writer);
            writer.WriteElementString("Amplitude", this.Amplitude.ToString());
            // Length is stored under the element name Duration, which Read maps back to Length.
            writer.WriteElementString("Duration", this.Length.ToString());
        }

        public override void Read(XmlReader reader)
        {
            Notify = false;

            base.Read(reader);
            // Reads until the end tag matching name. Self-closing and unknown elements are
            // skipped, and a parse failure throws before Notify is set to true.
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
                        if (reader.IsEmptyElement == false)
                        {
                            if ("Amplitude" == reader.Name)
                            {
                                Amplitude = int.Parse(reader.ReadString());
                            }
                            else if ("Duration" == reader.Name)
                            {
                                Length = long.Parse(reader.ReadString());
                            }
                        }
                        break;
                }
            }

            Notify = true;
        }
    }
}
