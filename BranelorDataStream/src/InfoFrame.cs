/*
 * Describes a rectangular block of sensors. It holds a Frame giving column and row bounds, a
 * ReferenceFrame, a sensor spacing, and one long conversion factor per location, stored in a grid
 * indexed relative to the frame's Left and Top. Replacing Frame through its setter reallocates
 * that grid with every factor set to 1, so factors must be set after the frame. Write stores the
 * grid as a single space-separated SensorGains string with columns as the outer loop. Read gathers
 * the bounds into a local frame, assigns it after its loop, and then parses the gains back in that
 * same order. Inherited unit, AD and filter settings travel through the same Write and Read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace Branelor.DataStream
{
    [Serializable()]
    public class InfoFrame : InfoBaseAnalog
    {
        /// <summary>
        /// The constructor replaces this value through the Frame setter, and that setter is what
        /// allocates SensorConversionFactors; until then the grid is null.
        /// </summary>
        private Frame frame = new Frame(1, 1, 1, 1);
        /// <summary>
        /// Must be positive, because GetSelectedSensors steps both of its loops by this value.
        /// </summary>
        private int sensorSpacing = 1;

        #region Properties
        /// <summary>
        /// Only copied, written and read in this class; selection and conversion-factor lookups use
        /// Frame instead.
        /// </summary>
        public Frame ReferenceFrame { get; set; }
        public int SensorSpacing
        {
            get { return this.sensorSpacing; }
            set
            {
                this.sensorSpacing = value;
            }
        }
        public Frame Frame { 
            get { return this.frame; } 
            set 
            {
                this.frame = value;
                // The grid is indexed [column - Left, row - Top], and any factors set for the
                // previous frame are discarded.
                this.SensorConversionFactors = new long[this.frame.Width, this.frame.Height];
                for (int x = 0; x < this.frame.Width; x++)
                {
                    for (int y = 0; y < this.frame.Height; y++)
                    {
                        this.SensorConversionFactors[x, y] = 1;
                    }
                }
            } 
        }
        public long[,] SensorConversionFactors { get; private set; }
        #endregion

        /// <summary>
        /// Creates an empty InfoFrame
        /// </summary>
        public InfoFrame()
        {
            this.writeVersion = 1;
            this.name = "InfoFrame";
            this.ReferenceFrame = new Frame(1, 1, 1, 1);
            this.SensorSpacing = 1;
            // Assigned through the property so that the factor grid exists before any Get or Set
            // call.
            this.Frame = new Frame(1, 1, 1, 1);
            // Default unit, which Read replaces only when the XML contains a UnitExponent element.
            this.Unit = new Unit(enUnit.V, -9);
        }

        /// <summary>
        /// Determines whether or not a given location is within the frame
        /// </summary>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public bool IsSelected(Int32 column, Int32 row)
        {
            // Builds the full selection list on every call and tests it with List.Contains, which
            // uses Location's equality. With Left 0, Right 4 and spacing 2, column 3 is not
            // selected even though it lies inside the frame.
            return this.GetSelectedSensors().Contains(new Location(column, row));
        }

        /// <summary>
        /// Gets a list of all the selected sensors within the frame
        /// </summary>
        public List<Location> GetSelectedSensors()
        {
            List<Location> result = new List<Location>();
            // Both loops start at Left and Top and reach Right and Bottom only when the spacing
            // lands on them: Left 0, Right 5, spacing 2 yields columns 0, 2 and 4.
            for (int x = this.Frame.Left; x <= this.Frame.Right; x += this.SensorSpacing)
            {
                for (int y = this.Frame.Top; y <= this.Frame.Bottom; y += this.SensorSpacing)
                {
                    result.Add(new Location(x, y));
                }
            }
            return result;
        }

        public void SetSensorConversionFactor(int column, int row, long conversionFactor)
        {
            // Locations that Frame.Containes rejects are ignored without error.
            if (this.Frame.Containes(column, row))
            {
                // Example: with Left 10 and Top 5, column 12, row 5 writes grid index [2, 0].
                int x = column - this.Frame.Left;
                int y = row - this.Frame.Top;
                this.SensorConversionFactors[x, y] = conversionFactor;
            }
        }

        public long GetSensorConversionFactor(int column, int row)
        {
            if (this.Frame.Containes(column, row))
            {
                int x = column - this.Frame.Left;
                int y = row - this.Frame.Top;
                return this.SensorConversionFactors[x, y];
            }
            // Returns 0 for a location outside the frame, which differs from the default factor of
            // 1 inside it.
            return 0;
        }

        /// <summary>
        /// Copies the InfoFrame
        /// </summary>
        /// <param name="info"></param>
        public override void Copy(InfoBase info)
        {
            // Hard cast: a non-InfoFrame argument throws InvalidCastException.
            InfoFrame infoFrame = (InfoFrame)info;
            base.Copy(infoFrame);
            // Bounds are copied into the existing Frame objects field by field, so the Frame
            // setter does not run and the grid is not resized by these assignments.
            this.ReferenceFrame.Top = infoFrame.ReferenceFrame.Top;
            this.ReferenceFrame.Left = infoFrame.ReferenceFrame.Left;
            this.ReferenceFrame.Bottom = infoFrame.ReferenceFrame.Bottom;
            this.ReferenceFrame.Right = infoFrame.ReferenceFrame.Right;
            this.Frame.Top = infoFrame.Frame.Top;
            this.Frame.Left = infoFrame.Frame.Left;
            this.Frame.Bottom = infoFrame.Frame.Bottom;
            this.Frame.Right = infoFrame.Frame.Right;
            this.SensorSpacing = infoFrame.SensorSpacing;

            // For that reason the grid is rebuilt from the source array's dimensions and every
            // factor is copied, so this instance gets its own array rather than the source's.
            int width = infoFrame.SensorConversionFactors.GetLength(0);
            int height = infoFrame.SensorConversionFactors.GetLength(1);
            this.SensorConversionFactors = new long[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    this.SensorConversionFactors[x, y] = infoFrame.SensorConversionFactors[x, y];
                }
            }

        }

        /// <summary>
        /// Copies the InfoFrame member-by-member and returns a cloned InfoFrame
        /// </summary>
        /// <returns>a copy of the InfoFrame</returns>
        public InfoFrame Copy()
        {
            InfoFrame result = new InfoFrame();
            result.Copy(this);
            return result;
        }

        /// <summary>
        /// Writes the InfoFrame to an opened Xml writer
        /// </summary>
        /// <param name="writer">An initialized Xml writer</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", this.writeVersion.ToString());

            writer.WriteElementString("ID", this.ID.ToString());
            writer.WriteElementString("GroupID", this.GroupID.ToString());
            writer.WriteElementString("Label", this.Label);
            writer.WriteElementString("Tick", this.Tick.ToString());
            writer.WriteElementString("UnitExponent", this.Unit.Exponent.ToString());
            writer.WriteElementString("UnitType", this.Unit.Type.ToString());
            writer.WriteElementString("RawDataType", this.RawDataType.ToString());
            writer.WriteElementString("ADZero", this.ADZero.ToString());
            writer.WriteElementString("ADCBits", this.ADCBits.ToString());
            writer.WriteElementString("HighPassFilterType", this.HighPassFilterType);
            writer.WriteElementString("HighPassFilterOrder", this.HighPassFilterOrder.ToString());
            // Decimals use the invariant culture, so Read's invariant parse round-trips them
            // whatever the current locale; the integer fields are written with the current
            // culture.
            writer.WriteElementString("HighPassFilterCutOffFrequency", this.HighPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("LowPassFilterType", this.LowPassFilterType);
            writer.WriteElementString("LowPassFilterOrder", this.LowPassFilterOrder.ToString());
            writer.WriteElementString("LowPassFilterCutOffFrequency", this.LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture));

            writer.WriteElementString("Left", this.Frame.Left.ToString());
            writer.WriteElementString("Top", this.Frame.Top.ToString());
            writer.WriteElementString("Right", this.Frame.Right.ToString());
            writer.WriteElementString("Bottom", this.Frame.Bottom.ToString());

            writer.WriteElementString("RefLeft", this.ReferenceFrame.Left.ToString());
            writer.WriteElementString("RefTop", this.ReferenceFrame.Top.ToString());
            writer.WriteElementString("RefRight", this.ReferenceFrame.Right.ToString());
            writer.WriteElementString("RefBottom", this.ReferenceFrame.Bottom.ToString());

            string sSensorGains = "";
            // Every location from Left to Right and from Top to Bottom is written at step 1,
            // ignoring SensorSpacing, with columns as the outer loop. A 2×2 frame at 0,0 writes
            // factors for (0,0), (0,1), (1,0), (1,1).
            for (int x = this.Frame.Left; x <= this.Frame.Right; x++)
            {
                for (int y = this.Frame.Top; y <= this.Frame.Bottom; y++)
                {
                    sSensorGains += this.GetSensorConversionFactor(x, y) + " ";
                }
            }
            // Drops the trailing separator left by the loop, so that Split in Read yields exactly
            // one entry per location.
            sSensorGains = sSensorGains.TrimEnd(new char[] { ' ' });
            writer.WriteElementString("SensorGains", sSensorGains);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Initializes the InfoFrame from an opened Xml reader.
        /// An exception is thrown if the element name does not match.
        /// </summary>
        /// <param name="reader">An Xml reader</param>
        public override void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string version = reader.GetAttribute("Version");
                if (version != null)
                {
                    int iVersion = int.Parse(version);
                }
                // Bounds are collected here and applied once after the loop, because each
                // assignment to Frame reallocates the grid.
                Frame frame = new Frame();
                string sensorGains = "";
                // Int32.MaxValue marks that no UnitExponent element was seen; a UnitType element
                // alone does not change Unit.
                int unitExponent = Int32.MaxValue;
                enUnit unitType = enUnit.NoUnit;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    {
                        break;
                    }
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("ID" == reader.Name)
                        {
                            this.ID = int.Parse(reader.ReadString());
                        }
                        else if ("GroupID" == reader.Name)
                        {
                            this.GroupID = int.Parse(reader.ReadString());
                        }
                        else if ("Label" == reader.Name)
                        {
                            this.Label = reader.ReadString();
                        }
                        else if ("Tick" == reader.Name)
                        {
                            this.Tick = long.Parse(reader.ReadString());
                        }
                        else if ("UnitExponent" == reader.Name)
                        {
                            unitExponent = int.Parse(reader.ReadString());
                        }
                        else if ("UnitType" == reader.Name)
                        {
                            unitType = (enUnit) Enum.Parse(typeof(enUnit), reader.ReadString());
                        }
                        else if ("RawDataType" == reader.Name)
                        {
                            this.RawDataType = (enRawDataType) Enum.Parse(typeof(enRawDataType), reader.ReadString());
                        }
                        else if ("ADZero" == reader.Name)
                        {
                            this.ADZero = int.Parse(reader.ReadString());
                        }
                        else if ("ADCBits" == reader.Name)
                        {
                            this.ADCBits = int.Parse(reader.ReadString());
                        }
                        else if ("HighPassFilterType" == reader.Name)
                        {
                            this.HighPassFilterType = reader.ReadString();
                        }
                        else if ("HighPassFilterOrder" == reader.Name)
                        {
                            this.HighPassFilterOrder = int.Parse(reader.ReadString());
                        }
                        else if ("HighPassFilterCutOffFrequency" == reader.Name)
                        {
                            this.HighPassFilterCutOffFrequency = decimal.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                        }
                        else if ("LowPassFilterType" == reader.Name)
                        {
                            this.LowPassFilterType = reader.ReadString();
                        }
                        else if ("LowPassFilterOrder" == reader.Name)
                        {
                            this.LowPassFilterOrder = int.Parse(reader.ReadString());
                        }
                        else if ("LowPassFilterCutOffFrequency" == reader.Name)
                        {
                            this.LowPassFilterCutOffFrequency = decimal.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                        }
                        else if ("Left" == reader.Name)
                        {
                            frame.Left = int.Parse(reader.ReadString());
                        }
                        else if ("Top" == reader.Name)
                        {
                            frame.Top = int.Parse(reader.ReadString());
                        }
                        else if ("Right" == reader.Name)
                        {
                            frame.Right = int.Parse(reader.ReadString());
                        }
                        else if ("Bottom" == reader.Name)
                        {
                            frame.Bottom = int.Parse(reader.ReadString());
                        }
                        else if ("RefLeft" == reader.Name)
                        {
                            // ReferenceFrame is updated in place, whereas Frame is replaced as a
                            // whole after the loop.
                            this.ReferenceFrame.Left = int.Parse(reader.ReadString());
                        }
                        else if ("RefTop" == reader.Name)
                        {
                            this.ReferenceFrame.Top = int.Parse(reader.ReadString());
                        }
                        else if ("RefRight" == reader.Name)
                        {
                            this.ReferenceFrame.Right = int.Parse(reader.ReadString());
                        }
                        else if ("RefBottom" == reader.Name)
                        {
                            this.ReferenceFrame.Bottom = int.Parse(reader.ReadString());
                        }
                        else if("SensorGains" == reader.Name)
                        {
                            sensorGains = reader.ReadString();
                        }
                    }
                }

                if (unitExponent != Int32.MaxValue)
                {
                    this.Unit = new Unit(unitType, unitExponent);
                }
                // The setter sizes the grid to the new bounds and resets every factor to 1 before
                // the saved gains are applied.
                this.Frame = frame;

                // Gains are consumed in the same column-major order Write produced. Fewer entries
                // than locations makes the array index throw IndexOutOfRangeException.
                string[] asGains = sensorGains.Split(new char[] { ' ' });
                int igain = 0;
                for (int x = this.Frame.Left; x <= this.Frame.Right; x++)
                {
                    for (int y = this.Frame.Top; y <= this.Frame.Bottom; y++)
                    {
                        this.SetSensorConversionFactor(x, y, long.Parse(asGains[igain++]));
                    }
                }
            }
            else
            {
                // Raised when the element under the reader is not named InfoFrame.
                throw new FieldAccessException("Cannot read " + name);
            }
        }
    }
}
