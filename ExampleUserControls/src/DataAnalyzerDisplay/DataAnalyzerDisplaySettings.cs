/*
 * Holds the display settings for an overview view and a zoom view: trace visibility flags, plain
 * integer voltage ranges, decimal x-axis ranges, and range objects built from them. Write emits
 * only the flags and the plain values as child elements of one DataAnalyzerDisplaySettings
 * element, and Read parses them back. The range objects are not written; Read copies the plain
 * values into them once parsing ends, so a change made only to a range object is not written.
 */
using ExampleUserControls.Utilities;
using System.Xml;

namespace ExampleUserControls.DataAnalyzerDisplay
{
    public class DataAnalyzerDisplaySettings
    {
        public DataAnalyzerDisplayTimeResolutionInterval TimeResolutionInterval { get; set; }

        public LowerVoltageRanges LowerVoltageRanges { get; set; }

        public UpperVoltageRanges UpperVoltageRanges { get; set; }
        public DataAnalyzerDisplayTimeResolutionInterval ZoomTimeResolutionInterval { get; set; }

        public LowerVoltageRanges ZoomLowerVoltageRanges { get; set; }

        public UpperVoltageRanges ZoomUpperVoltageRanges { get; set; }

        public bool IsMinTraceVisible { get; set; }

        public bool IsMaxTraceVisible { get; set; }

        public bool IsPeakPeakTraceVisible { get; set; }

        /// <summary>
        /// The constructor does not set these plain values, so they start at 0 and do not match the
        /// range objects until Read or a caller assigns them.
        /// </summary>
        public int OverviewLowerVoltageRange { get; set; }

        public int OverviewUpperVoltageRange { get; set; }

        public int ZoomLowerVoltageRange { get; set; }

        public int ZoomUpperVoltageRange { get; set; }

        public decimal OverviewXAxisRange { get; set; }

        public decimal ZoomXAxisRange { get; set; }

        public DataAnalyzerDisplaySettings()
        {
            this.TimeResolutionInterval = new DataAnalyzerDisplayTimeResolutionInterval();
            this.LowerVoltageRanges = new LowerVoltageRanges(-100000);
            this.UpperVoltageRanges = new UpperVoltageRanges(100000);
            this.ZoomTimeResolutionInterval = new DataAnalyzerDisplayTimeResolutionInterval();
            this.ZoomLowerVoltageRanges = new LowerVoltageRanges(-100000);
            this.ZoomUpperVoltageRanges = new UpperVoltageRanges(100000);
            this.IsMinTraceVisible = true;
            this.IsMaxTraceVisible = true;
            this.IsPeakPeakTraceVisible = true;
        }

        /// <summary>
        /// Values are written with ToString, so booleans come out as "True" or "False", which
        /// bool.Parse in Read accepts.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("DataAnalyzerDisplaySettings");
            writer.WriteElementString("IsMinTraceVisible", this.IsMinTraceVisible.ToString());
            writer.WriteElementString("IsMaxTraceVisible", this.IsMaxTraceVisible.ToString());
            writer.WriteElementString("IsPeakPeakTraceVisible", this.IsPeakPeakTraceVisible.ToString());
            writer.WriteElementString("OverviewLowerVoltageRange", this.OverviewLowerVoltageRange.ToString());
            writer.WriteElementString("OverviewUpperVoltageRange", this.OverviewUpperVoltageRange.ToString());
            writer.WriteElementString("ZoomLowerVoltageRange", this.ZoomLowerVoltageRange.ToString());
            writer.WriteElementString("ZoomUpperVoltageRange", this.ZoomUpperVoltageRange.ToString());
            writer.WriteElementString("OverviewXAxisRange", this.OverviewXAxisRange.ToString());
            writer.WriteElementString("ZoomXAxisRange", this.ZoomXAxisRange.ToString());
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // MoveToContent skips any leading declaration, whitespace or comments so the loop
            // starts at the settings element; each Read call then advances one node.
            reader.MoveToContent();
            while (reader.Read())
            {
                // Stopping at the closing tag of this block leaves the reader there instead of
                // consuming the rest of the document.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "DataAnalyzerDisplaySettings")
                {
                    break;
                }

                // Each element is matched by name on its own. An element missing from the input
                // leaves the current value unchanged. Text that does not parse makes Parse throw a
                // FormatException.
                if (reader.Name == "IsMinTraceVisible")
                {
                    this.IsMinTraceVisible = bool.Parse(reader.ReadString());
                }

                if (reader.Name == "IsMaxTraceVisible")
                {
                    this.IsMaxTraceVisible = bool.Parse(reader.ReadString());
                }

                if (reader.Name == "IsPeakPeakTraceVisible")
                {
                    this.IsPeakPeakTraceVisible = bool.Parse(reader.ReadString());
                }

                if (reader.Name == "OverviewLowerVoltageRange")
                {
                    this.OverviewLowerVoltageRange = int.Parse(reader.ReadString());
                }

                if (reader.Name == "OverviewUpperVoltageRange")
                {
                    this.OverviewUpperVoltageRange = int.Parse(reader.ReadString());
                }

                if (reader.Name == "ZoomLowerVoltageRange")
                {
                    this.ZoomLowerVoltageRange = int.Parse(reader.ReadString());
                }

                if (reader.Name == "ZoomUpperVoltageRange")
                {
                    this.ZoomUpperVoltageRange = int.Parse(reader.ReadString());
                }

                if (reader.Name == "OverviewXAxisRange")
                {
                    // ToString in Write and decimal.Parse here both use the current culture, so a
                    // value reads back as written only when the decimal separator is the same at
                    // both times.
                    this.OverviewXAxisRange = decimal.Parse(reader.ReadString());
                }

                if (reader.Name == "ZoomXAxisRange")
                {
                    this.ZoomXAxisRange = decimal.Parse(reader.ReadString());
                }
            }

            // The parsed values are pushed into the range and time-interval objects only after the
            // whole block is read, so those objects reflect the file only once Read returns. A
            // value absent from the file is pushed from whatever the plain property held before.
            this.LowerVoltageRanges.ActualValueInMicroVolt = this.OverviewLowerVoltageRange;
            this.UpperVoltageRanges.ActualValueInMicroVolt = this.OverviewUpperVoltageRange;
            this.ZoomLowerVoltageRanges.ActualValueInMicroVolt = this.ZoomLowerVoltageRange;
            this.ZoomUpperVoltageRanges.ActualValueInMicroVolt = this.ZoomUpperVoltageRange;
            this.TimeResolutionInterval.ActualValueInSeconds = this.OverviewXAxisRange;
            this.ZoomTimeResolutionInterval.ActualValueInSeconds = this.ZoomXAxisRange;
        }
    }
}
