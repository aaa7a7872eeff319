/*
 * Models the timing settings shared by stimulus primitives and derives two parallel step sequences
 * from them, a marker track and a blank track, whose spans follow the per-cycle lengths that
 * subclasses supply through DurationOfCycle. Most property setters store the value and call
 * NotifyChange. The DataAcquisitionTick setter also resets MarkerSignalDuration to two ticks, the
 * lower bound used by every marker check and limit. GetMarker and GetBlank rebuild both lists from
 * the current settings on each call. Write and Read persist the settings as one versioned XML
 * element, so older layouts can still be loaded.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;


namespace Branelor.StimulationTool
{
    public abstract class PrimitiveBase : PrimitiveBaseCore
    {
        /// <summary>
        /// Written into the Version attribute; on reading, only versions above 2 hand over to
        /// base.Read.
        /// </summary>
        const int writeVersion = 3;

        public enOutputRestriciton OutputRestriction { get; set; }

        public abstract List<List<DataPoint>> ExpandOverlay();
        public abstract List<DataPoint> GetAsRamp();
        public abstract List<DataPoint> GetAsStep();
        public abstract long Duration();
        public abstract long DurationOfCycle(int cycle);

        /// <summary>
        /// Element name used when writing and when recognising the start and end elements on
        /// reading.
        /// </summary>
        readonly string name = "Base";

        long tick;
        public long Tick
        {
            get { return tick; }
            set
            {
                tick = value;
                NotifyChange();
            }
        }

        long dataAcquisitionTick;
        public long DataAcquisitionTick
        {
            get
            {
                return dataAcquisitionTick;
            }

            set
            {
                dataAcquisitionTick = value;
                // Changing the tick discards any chosen marker duration and sets it to the new
                // minimum, e.g. tick 10 gives 20; the change goes through the setter and is
                // therefore notified.
                MarkerSignalDuration = MinimumMarkerSignalDuration;

                // Only a warning is shown here; the marker stays enabled even when the check
                // fails.
                if (MarkerSignal)
                {
                    if (!isMarkerSignalDurationValid())
                    {
                        System.Windows.Forms.MessageBox.Show("Stimulation Tool conflict. Due to the selected data acquisition sample rate the marker duration is too short to be detected. Please choose a higher sample rate.");
                    }
                }
            }
        }

        int range;
        public int Range
        {
            get { return range; }
            set
            {
                range = value;
                NotifyChange();
            }
        }

        int resolution;
        public int Resolution
        {
            get { return resolution; }
            set
            {
                resolution = value;
                NotifyChange();
            }
        }

        bool markerSignal;
        public bool MarkerSignal
        {
            get { return markerSignal; }
            set
            {
                markerSignal = value;
                NotifyChange();
            }
        }

        bool markerSignalRepeat;
        public bool MarkerSignalRepeat
        {
            get { return markerSignalRepeat; }
            set
            {
                markerSignalRepeat = value;
                NotifyChange();
            }
        }

        long markerSignalOffset;
        public long MarkerSignalOffset
        {
            get { return markerSignalOffset; }
            set
            {
                markerSignalOffset = value;
                NotifyChange();
            }
        }

        public long MinimumMarkerSignalDuration
        {
            // Example: a tick of 10 gives 20. isMarkerSignalDurationValid and
            // AdjustMarkerSignalDuration both use this value as their lower bound.
            get { return DataAcquisitionTick * 2; }
        }

        long markerSignalDuration;
        public long MarkerSignalDuration
        {
            get { return markerSignalDuration; }
            set
            {
                markerSignalDuration = value;
                NotifyChange();
            }
        }

        /// <summary>
        /// Starts at one, so the marker logic covers at least cycle index 0 on a new object.
        /// </summary>
        int cycles = 1;
        public int Cycles
        {
            get { return cycles; }
            set
            {
                cycles = value;
                NotifyChange();
            }
        }

        long isi;
        public long ISI
        {
            get { return isi; }
            set
            {
                isi = value;
                NotifyChange();
            }
        }

        /// <summary>
        /// createMarkerAndBlank replaces both lists on each GetMarker or GetBlank call, so the
        /// empty initial lists are never returned.
        /// </summary>
        List<DataPoint> marker = new List<DataPoint>();
        List<DataPoint> blank = new List<DataPoint>();

        public PrimitiveBase()
        {
            OutputRestriction = enOutputRestriciton.None;
        }

        public override void DeepCopy(PrimitiveBaseCore primitive)
        {
            base.DeepCopy(primitive);

            PrimitiveBase pb = primitive as PrimitiveBase;

            if (pb != null)
            {
                OutputRestriction = pb.OutputRestriction;
                Tick = pb.Tick;
                Range = pb.Range;
                Resolution = pb.Resolution;
                Cycles = pb.Cycles;
                ISI = pb.ISI;
                MarkerSignal = pb.MarkerSignal;
                MarkerSignalRepeat = pb.MarkerSignalRepeat;
                MarkerSignalOffset = pb.MarkerSignalOffset;
                // The field is written directly because the setter would replace MarkerSignalDuration
                // with two of the copied ticks. The duration copied below is kept.
                dataAcquisitionTick = pb.DataAcquisitionTick;
                MarkerSignalDuration = pb.MarkerSignalDuration;
            }
        }

        public List<DataPoint> GetMarker()
        {
            createMarkerAndBlank();
            return marker;
        }

        public List<DataPoint> GetBlank()
        {
            createMarkerAndBlank();

            // Only Constant primitives get special handling, and the cast assumes such a primitive
            // is a PrimitiveConstant.
            switch (PrimitiveType)
            {
                case enPrimitiveType.Constant:

                    // At zero amplitude every blank point's level is set to 0, so the blank track
                    // stays low throughout.
                    if (((PrimitiveConstant)this).Amplitude == 0)
                    {
                        for (int i = 0; i < blank.Count; i++)
                        {
                            blank[i].Value = 0;
                        }
                    }
                    break;
            }

            return blank;
        }

        public void ShowDlgSyncSignalDefinition()
        {
            // The check fails when a checked cycle is shorter than three acquisition ticks, the
            // minimum duration plus the minimum on/off time. In that case MarkerSignal is switched
            // off and no dialog opens.
            if (!isMarkerSignalDurationValid())
            {
                System.Windows.Forms.MessageBox.Show("Can not define a marker because the primitive duration is shorter than the minimum marker duration. The minimum marker duration is two times the data acquisition tick. Either select a higher sample rate or a longer primitive duration.");
                MarkerSignal = false;
                return;
            }

            DlgSyncSignalDefinition dlg = new DlgSyncSignalDefinition(this);
            dlg.ShowDialog();
        }

        /// <summary>
        /// With MarkerSignalRepeat every cycle must fit; otherwise only cycle 0 is checked.
        /// Example: with tick 10, each checked cycle needs at least 30, so cycles of 100 and 25
        /// fail when repeating but pass when only the first counts.
        /// </summary>
        private bool isMarkerSignalDurationValid()
        {
            bool valid = true;

            if (MarkerSignalRepeat)
            {
                for (int i = 0; i < Cycles; i++)
                {
                    if (DurationOfCycle(i) < MinimumMarkerSignalDuration + GetMarkerMinOnOffTime())
                    {
                        valid = false;
                    }
                }
            }
            else
            {
                if (DurationOfCycle(0) < MinimumMarkerSignalDuration + GetMarkerMinOnOffTime())
                {
                    valid = false;
                }
            }

            return valid;
        }

        /// <summary>
        /// Returns the room available for offset plus duration: the shortest cycle minus one
        /// acquisition tick, never below 0. Example: cycles of 100 and 80 with tick 10 give 70. If
        /// even the shortest cycle is under one tick, MarkerSignalRepeat is turned off as a side
        /// effect.
        /// </summary>
        public long GetMarkerMaxDurationOffsetSum()
        {
            long shortestCycle = long.MaxValue;

            for (int i = 0; i < Cycles; i++)
            {
                if (DurationOfCycle(i) < shortestCycle)
                {
                    shortestCycle = DurationOfCycle(i);
                }
            }

            if (shortestCycle < GetMarkerMinOnOffTime())
            {
                MarkerSignalRepeat = false;
            }

            return Math.Max(0, shortestCycle - GetMarkerMinOnOffTime());
        }

        /// <summary>
        /// One acquisition tick, kept free after offset plus duration within each cycle.
        /// </summary>
        public long GetMarkerMinOnOffTime()
        {
            return DataAcquisitionTick;
        }

        /// <summary>
        /// Largest offset that still leaves room for a minimum-length marker; with room 70 and tick
        /// 10 this is 70 - 20 = 50.
        /// </summary>
        public long GetMarkerOffsetMaximum()
        {
            return Math.Max(0, GetMarkerMaxDurationOffsetSum() - MinimumMarkerSignalDuration);
        }

        public void AdjustMarkerSignalDuration()
        {
            long offsetPlusDuration = MarkerSignalOffset + MarkerSignalDuration;
            long room = GetMarkerMaxDurationOffsetSum();

            // Acts only when offset plus duration exceeds the room given by
            // GetMarkerMaxDurationOffsetSum.
            if (offsetPlusDuration > room)
            {
                // If the offset plus one tick no longer fits, the offset drops to 0 and the
                // duration is capped at the room. Otherwise the duration shrinks to the room minus
                // the offset, but not below one tick. Example with room 70 and tick 10: offset 30
                // with duration 50 becomes duration 40, while offset 65 becomes offset 0 with the
                // duration capped at 70.
                long minSum = MarkerSignalOffset + GetMarkerMinOnOffTime();
                long maxD = GetMarkerMaxDurationOffsetSum();
                if (minSum > maxD)
                {
                    MarkerSignalOffset = 0;
                    MarkerSignalDuration = Math.Min(MarkerSignalDuration, GetMarkerMaxDurationOffsetSum());
                }
                else
                {
                    MarkerSignalDuration = Math.Max(GetMarkerMinOnOffTime(), GetMarkerMaxDurationOffsetSum() - MarkerSignalOffset);
                }
            }

            // A duration still under two ticks disables the marker through the field rather than
            // the setter, then restores the minimum duration and a zero offset.
            if (MarkerSignalDuration < MinimumMarkerSignalDuration)
            {
                markerSignal = false;
                MarkerSignalDuration = MinimumMarkerSignalDuration;
                MarkerSignalOffset = 0;
            }
        }

        /// <summary>
        /// Each point pairs a span length with a level. The marker is 1 only during the marker
        /// span; the blank is 1 over the cycles and 0 over ISI gaps. Example: one cycle of 100 with
        /// offset 10 and duration 20 gives marker (10,0),(20,1),(70,0) and blank
        /// (10,1),(20,1),(70,1).
        /// </summary>
        void createMarkerAndBlank()
        {
            marker = new List<DataPoint>();
            blank = new List<DataPoint>();

            // Set when any two neighbouring cycles differ in length; with fewer than two cycles
            // the loop never runs and the flag stays false.
            bool differentCycleDurations = false;

            for (int i = 1; i < Cycles; i++)
            {
                if (DurationOfCycle(i) != DurationOfCycle(i - 1))
                {
                    differentCycleDurations = true;
                    break;
                }
            }

            if (MarkerSignal)
            {
                if (MarkerSignalRepeat)
                {
                    // Equal cycles with no gaps are described once as a single cycle. With more
                    // than one cycle that description is bracketed by zero-length points, and the
                    // closing point carries Cycles as its value.
                    if (ISI == 0 && !differentCycleDurations)
                    {
                        if (Cycles > 1)
                        {
                            marker.Add(new DataPoint(0, 0));
                            blank.Add(new DataPoint(0, 0));
                        }

                        if (MarkerSignalOffset > 0)
                        {
                            marker.Add(new DataPoint(MarkerSignalOffset, 0));
                            blank.Add(new DataPoint(MarkerSignalOffset, 1));
                        }

                        marker.Add(new DataPoint(MarkerSignalDuration, 1));
                        blank.Add(new DataPoint(MarkerSignalDuration, 1));

                        marker.Add(new DataPoint(DurationOfCycle(0) - MarkerSignalDuration - MarkerSignalOffset, 0));
                        blank.Add(new DataPoint(DurationOfCycle(0) - MarkerSignalDuration - MarkerSignalOffset, 1));

                        if (Cycles > 1)
                        {
                            marker.Add(new DataPoint(0, Cycles));
                            blank.Add(new DataPoint(0, Cycles));
                        }
                    }
                    else
                    {
                        // Otherwise each cycle gets its own offset, marker and remainder, with an
                        // ISI gap between cycles but none after the last.
                        for (int i = 0; i < Cycles; i++)
                        {
                            if (MarkerSignalOffset > 0)
                            {
                                marker.Add(new DataPoint(MarkerSignalOffset, 0));
                                blank.Add(new DataPoint(MarkerSignalOffset, 1));
                            }

                            marker.Add(new DataPoint(MarkerSignalDuration, 1));
                            blank.Add(new DataPoint(MarkerSignalDuration, 1));

                            marker.Add(new DataPoint(DurationOfCycle(i) - MarkerSignalDuration - MarkerSignalOffset, 0));
                            blank.Add(new DataPoint(DurationOfCycle(i) - MarkerSignalDuration - MarkerSignalOffset, 1));

                            if (i < Cycles - 1 && ISI > 0)
                            {
                                marker.Add(new DataPoint(ISI, 0));
                                blank.Add(new DataPoint(ISI, 0));
                            }
                        }
                    }
                }
                else
                {
                    // Without repeat, only cycle 0 carries the marker; later cycles are emitted as
                    // plain spans with marker 0 and blank 1.
                    if (MarkerSignalOffset > 0)
                    {
                        marker.Add(new DataPoint(MarkerSignalOffset, 0));
                        blank.Add(new DataPoint(MarkerSignalOffset, 1));
                    }

                    marker.Add(new DataPoint(MarkerSignalDuration, 1));
                    blank.Add(new DataPoint(MarkerSignalDuration, 1));

                    // The remainder of cycle 0 is added only when positive, so a marker that fills
                    // the whole cycle leaves no zero-length point.
                    if ((DurationOfCycle(0) - MarkerSignalDuration - MarkerSignalOffset) > 0)
                    {
                        marker.Add(new DataPoint(DurationOfCycle(0) - MarkerSignalDuration - MarkerSignalOffset, 0));
                        blank.Add(new DataPoint(DurationOfCycle(0) - MarkerSignalDuration - MarkerSignalOffset, 1));
                    }

                    // The gap after cycle 0 is added only when more cycles follow.
                    if (Cycles > 1 && ISI > 0)
                    {
                        marker.Add(new DataPoint(ISI, 0));
                        blank.Add(new DataPoint(ISI, 0));
                    }



                    for (int i = 1; i < Cycles; i++)
                    {
                        marker.Add(new DataPoint(DurationOfCycle(i), 0));
                        blank.Add(new DataPoint(DurationOfCycle(i), 1));


                        if (i < Cycles - 1 && ISI > 0)
                        {
                            marker.Add(new DataPoint(ISI, 0));
                            blank.Add(new DataPoint(ISI, 0));
                        }
                    }
                }
            }
            else
            {
                // Without a marker, both lists still describe every cycle and gap, with the marker
                // held at 0.
                for (int i = 0; i < Cycles; i++)
                {
                    marker.Add(new DataPoint(DurationOfCycle(i), 0));
                    blank.Add(new DataPoint(DurationOfCycle(i), 1));

                    if (i < Cycles - 1 && ISI > 0)
                    {
                        marker.Add(new DataPoint(ISI, 0));
                        blank.Add(new DataPoint(ISI, 0));
                    }
                }
            }
        }

        public override void Write(XmlWriter writer)
        {
            // Opens a Base element with the version attribute, lets the base class write its
            // content inside it, then writes each setting as a child element through ToString.
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            base.Write(writer);

            writer.WriteElementString("Tick", Tick.ToString());
            writer.WriteElementString("Range", Range.ToString());
            writer.WriteElementString("Resolution", Resolution.ToString());
            writer.WriteElementString("Cycles", Cycles.ToString());
            writer.WriteElementString("ISI", ISI.ToString());
            writer.WriteElementString("MarkerSignal", MarkerSignal.ToString());
            writer.WriteElementString("MarkerSignalRepeat", MarkerSignalRepeat.ToString());
            writer.WriteElementString("MarkerSignalOffset", MarkerSignalOffset.ToString());
            writer.WriteElementString("MarkerSignalDuration", MarkerSignalDuration.ToString());

            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            // IsStartElement is called for its move-to-content effect, which skips whitespace or
            // comments before the element; its return value is not used.
            reader.Read();
            reader.IsStartElement();

            // Stays 0 for an unrecognised element. A Base element with a Version attribute
            // supplies its own number, and an Arbitrary element without attributes counts as
            // version 1.
            int version = 0;

            if (reader.Name == name && reader.GetAttribute("Version") != null)
            {
                version = int.Parse(reader.GetAttribute("Version"));
            }
            else if (reader.Name == "Arbitrary" && !reader.HasAttributes)
            {
                version = 1;
            }

            // For lower versions PrimitiveType is instead read as a child element in the loop
            // below.
            if (version > 2)
            {
                base.Read(reader);
            }



            Notify = false;

            while (true)
            {
                // The loop stops at the matching end element, Arbitrary for versions 0 and 1 and
                // Base from version 2 on, or when the input runs out.
                if ((reader.NodeType == XmlNodeType.EndElement) &&
                    ((version < 2 && reader.Name == "Arbitrary") ||
                     (version > 1 && reader.Name == name))
                   )
                {
                    break;
                }

                // Empty elements are skipped, so a property whose element is empty keeps its
                // current value; unknown element names are ignored.
                if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    if ("PrimitiveType" == reader.Name && version < 3)
                    {
                        PrimitiveType = (enPrimitiveType)Enum.Parse(typeof(enPrimitiveType), reader.ReadString());
                    }
                    else if ("Tick" == reader.Name)
                    {
                        Tick = long.Parse(reader.ReadString());
                    }
                    else if ("Range" == reader.Name)
                    {
                        Range = int.Parse(reader.ReadString());
                    }
                    else if ("Resolution" == reader.Name)
                    {
                        Resolution = int.Parse(reader.ReadString());
                    }
                    else if ("Cycles" == reader.Name)
                    {
                        Cycles = int.Parse(reader.ReadString());
                    }
                    else if ("ISI" == reader.Name)
                    {
                        ISI = int.Parse(reader.ReadString());
                    }
                    else if ("MarkerSignal" == reader.Name)
                    {
                        MarkerSignal = bool.Parse(reader.ReadString());
                    }
                    else if ("MarkerSignalRepeat" == reader.Name)
                    {
                        MarkerSignalRepeat = bool.Parse(reader.ReadString());
                    }
                    else if ("MarkerSignalOffset" == reader.Name)
                    {
                        MarkerSignalOffset = long.Parse(reader.ReadString());
                    }
                    else if ("MarkerSignalDuration" == reader.Name)
                    {
                        // DataAcquisitionTick is not read here, so the stored duration is not
                        // overwritten by the two-tick reset in that setter.
                        MarkerSignalDuration = long.Parse(reader.ReadString());
                    }


                }
                // ReadString leaves the reader on the element's end tag, and this Read moves past
                // it; a false return ends the loop at the end of input.
                if (!reader.Read())
                {
                    break;
                }
            }

            Notify = true;
        }
    }
}
