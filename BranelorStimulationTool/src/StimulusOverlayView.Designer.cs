namespace Branelor.StimulationTool
{
    using global::System;
    using global::System.Windows.Forms;
    using Steema.TeeChart;
    using Steema.TeeChart.Drawing;
    using Steema.TeeChart.Styles;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;


    public class StimulusOverlayView : UserControl
    {

        /// <summary>
        /// Lines are initialised once and the points are changed.
        /// </summary>
        internal int LineWidth { get; set; }
        Dictionary<int, FastLine> traces;
        public List<int> DisplayedStimulusIDs { get { return traces.Keys.ToList(); } }
        Dictionary<int, Color> traceColors;
        private System.ComponentModel.IContainer components;
        private Steema.TeeChart.TChart tChartStimulusOverlay;
        public StimulusOverlayView()
        {
        traces = new Dictionary<int, FastLine>();
        this.InitializeComponent();
        this.LineWidth = 2;
        tChartStimulusOverlay.Legend.Visible = true;
        tChartStimulusOverlay.Legend.CustomPosition = true;
        tChartStimulusOverlay.Legend.Height = 30;
        tChartStimulusOverlay.Legend.Width = 100;
        tChartStimulusOverlay.Legend.AutoSize = true;
        tChartStimulusOverlay.Legend.Shadow.Visible = false;
        tChartStimulusOverlay.Legend.LegendStyle = Steema.TeeChart.LegendStyles.Series;
        SizeChanged += StimulusOverlayView_SizeChanged;
    }

    private void StimulusOverlayView_SizeChanged(object sender, EventArgs e)
    {
        tChartStimulusOverlay.Legend.Left = tChartStimulusOverlay.Width - tChartStimulusOverlay.Legend.Width - 15;
        tChartStimulusOverlay.Legend.Top = 12;
    }

    /// <summary>
    /// Set the colour of the traces displayed. Make sure the traces are set first.
    /// </summary>
    /// <param name="stimulusIDs"></param>
        internal void SetTraceColoursByStimulusID(List<int> stimulusIDs) {
        if (traceColors != null && stimulusIDs.Count > traceColors.Count) { return; }
        for (int i = 0; i < stimulusIDs.Count; i++) {
            int id = stimulusIDs[i];
            RenderTrace(id);
            if (traceColors != null) {
                traces[id].Color = traceColors[id];
            }
        }
    }
    private void RenderTrace(int stimulusID) {
        if (!traces.ContainsKey(stimulusID))
        {
            FastLine line = new FastLine();
            line.LinePen.Width = LineWidth;
            line.Title = "Stimulus " + stimulusID.ToString();
            var series = tChartStimulusOverlay.Series.Add(line);
            traces.Add(stimulusID, line);
            if (traceColors != null)
            {
                Color color = traceColors[stimulusID];
                line.Color = color;
            }
            StimulusOverlayView_SizeChanged(this, new EventArgs());
        }
    }
    internal void RemoveTraces(List<int> stimulatorids)
        {
            foreach(int stimulatorid in stimulatorids)
        {
            if (traces.ContainsKey(stimulatorid))
            {
                tChartStimulusOverlay.Series.Remove(traces[stimulatorid]);
        }
                traces.Remove(stimulatorid);
            }
        }

        internal void ClearGrid() {
            RemoveTraces(traces.Keys.ToList());
        } 
        internal void RenderPlot(List<DataPoint> data, SettingsStimulator settings)
        {
            int stimID = settings.StimulusID;
            RenderTrace(stimID);
            FastLine trace = traces[settings.StimulusID];
            trace.Clear();
            
            if (data.Count > 0)
            {
                long t = 0;
                if (settings.StimulatorProtocol == enStimulatorProtocol.Ramp)
                {
                    t = 0;
                    trace.Add(0, 0);
                    for (int i = 0; i < data.Count; i++)
                    {
                        t += data[i].Time;
                        if (settings.OutputMode == enOutputMode.Voltage)
                        {
                            trace.Add(t * 0.001, data[i].Value * 0.001);
                            continue;
                        }
                        if (settings.OutputMode == enOutputMode.Current)
                        {
                            trace.Add(t * 0.001, data[i].Value * 0.001);
                            continue;
                        }
                    }
                    trace.Add(t * 0.001, 0);
                }
                if (settings.StimulatorProtocol == enStimulatorProtocol.Step)
                {
                    t = 0;
                    trace.Add(0, 0);
                    for (int i = 0; i < data.Count; i++)
                    {
                        if (settings.OutputMode == enOutputMode.Voltage)
                        {
                            trace.Add(t * 0.001, data[i].Value * 0.001);
                            t += data[i].Time;
                            trace.Add(t * 0.001, data[i].Value * 0.001);
                            continue;
                        }
                        if (settings.OutputMode == enOutputMode.Current)
                        {
                            trace.Add(t * 0.001, data[i].Value * 0.001);
                            t += data[i].Time;
                            trace.Add(t * 0.001, data[i].Value * 0.001);
                            continue;
                        }
                    }
                    trace.Add(t * 0.001, 0);
                }
            }
        }
        internal void ClearTraceByID(int stimID) {
            if (traces.ContainsKey(stimID)) { 
            traces[stimID].Clear();
            }
        }
        internal void ApplyColorSettingsToGraph(Color colourGridPanel, Color fontColour, bool showBackgroundGridLines=false)
        {
            tChartStimulusOverlay.Panel.Color = colourGridPanel;
            tChartStimulusOverlay.Axes.Left.Labels.Font.Color = fontColour;
            tChartStimulusOverlay.Axes.Bottom.Labels.Font.Color = fontColour;
            for (int i = 0; i < tChartStimulusOverlay.Axes.Count; i++) { tChartStimulusOverlay.Axes[i].Grid.Visible = showBackgroundGridLines; }
        }
        /// <summary>
        /// Traces will be provided their own colors depending on who called this routine.
        /// </summary>
        /// <param name="stimulatorIDtoColor"></param>
        public void SetTraceColors(Dictionary<int,Color> stimulatorIDtoColor) {
            traceColors = stimulatorIDtoColor;
        } 
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.tChartStimulusOverlay = new Steema.TeeChart.TChart();
            this.SuspendLayout();
            this.tChartStimulusOverlay.Aspect.ColorPaletteIndex = 13;
            this.tChartStimulusOverlay.Aspect.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            this.tChartStimulusOverlay.Aspect.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.tChartStimulusOverlay.Axes.Bottom.AxisPen.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.tChartStimulusOverlay.Axes.Bottom.AxisPen.Width = 1;
            this.tChartStimulusOverlay.Axes.Bottom.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.tChartStimulusOverlay.Axes.Bottom.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartStimulusOverlay.Axes.Bottom.Grid.Visible = true;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Font.Bold = false;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Font.Name = "Arial";
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Font.Size = 8;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Bottom.Labels.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Bottom.MinorTicks.Visible = true;
            this.tChartStimulusOverlay.Axes.Bottom.Ticks.Length = 2;
            this.tChartStimulusOverlay.Axes.Bottom.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Bottom.TicksInner.Visible = true;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Angle = 0;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Font.Bold = false;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Bottom.Title.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Font.Name = "Arial";
            this.tChartStimulusOverlay.Axes.Bottom.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Font.Size = 8;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Axes.Bottom.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Axes.Bottom.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Bottom.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Bottom.Title.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Depth.AxisPen.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.tChartStimulusOverlay.Axes.Depth.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Font.Bold = false;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Depth.Labels.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Font.Name = "Arial";
            this.tChartStimulusOverlay.Axes.Depth.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Font.Size = 8;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Axes.Depth.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Axes.Depth.Labels.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Depth.Labels.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Depth.Labels.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.MinorTicks.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.Ticks.Length = 2;
            this.tChartStimulusOverlay.Axes.Depth.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Depth.TicksInner.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.Title.Angle = 0;
            this.tChartStimulusOverlay.Axes.Depth.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Axes.Depth.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulusOverlay.Axes.Depth.Title.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Depth.Title.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.Title.Font.Bold = false;
            this.tChartStimulusOverlay.Axes.Depth.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Depth.Title.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Depth.Title.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.Title.Font.Name = "Arial";
            this.tChartStimulusOverlay.Axes.Depth.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Depth.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Depth.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.Title.Font.Size = 8;
            this.tChartStimulusOverlay.Axes.Depth.Title.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Axes.Depth.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Axes.Depth.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Depth.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Depth.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Depth.Title.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Depth.Title.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.DepthTop.AxisPen.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.tChartStimulusOverlay.Axes.DepthTop.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Font.Bold = false;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Font.Name = "Arial";
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Font.Size = 8;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Labels.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.MinorTicks.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Ticks.Length = 2;
            this.tChartStimulusOverlay.Axes.DepthTop.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.DepthTop.TicksInner.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Angle = 0;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Font.Bold = false;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Font.Name = "Arial";
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Font.Size = 8;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.DepthTop.Title.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.AxisPen.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.tChartStimulusOverlay.Axes.Left.AxisPen.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.AxisPen.Width = 1;
            this.tChartStimulusOverlay.Axes.Left.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.tChartStimulusOverlay.Axes.Left.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartStimulusOverlay.Axes.Left.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Axes.Left.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulusOverlay.Axes.Left.Labels.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Left.Labels.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.Labels.Font.Bold = false;
            this.tChartStimulusOverlay.Axes.Left.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Left.Labels.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Left.Labels.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.Labels.Font.Name = "Arial";
            this.tChartStimulusOverlay.Axes.Left.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Left.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Left.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.Labels.Font.Size = 8;
            this.tChartStimulusOverlay.Axes.Left.Labels.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Axes.Left.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Axes.Left.Labels.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Left.Labels.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Left.Labels.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Left.Labels.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.MinorTicks.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.Ticks.Length = 2;
            this.tChartStimulusOverlay.Axes.Left.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Left.TicksInner.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.Title.Angle = 90;
            this.tChartStimulusOverlay.Axes.Left.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Axes.Left.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulusOverlay.Axes.Left.Title.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Left.Title.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.Title.Font.Bold = false;
            this.tChartStimulusOverlay.Axes.Left.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Left.Title.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Left.Title.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.Title.Font.Name = "Arial";
            this.tChartStimulusOverlay.Axes.Left.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Left.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Left.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.Title.Font.Size = 8;
            this.tChartStimulusOverlay.Axes.Left.Title.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Axes.Left.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Axes.Left.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Left.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Left.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Left.Title.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Left.Title.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Right.AxisPen.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.tChartStimulusOverlay.Axes.Right.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartStimulusOverlay.Axes.Right.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Axes.Right.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulusOverlay.Axes.Right.Labels.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Right.Labels.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.Labels.Font.Bold = false;
            this.tChartStimulusOverlay.Axes.Right.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Right.Labels.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Right.Labels.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.Labels.Font.Name = "Arial";
            this.tChartStimulusOverlay.Axes.Right.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Right.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Right.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.Labels.Font.Size = 8;
            this.tChartStimulusOverlay.Axes.Right.Labels.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Axes.Right.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Axes.Right.Labels.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Right.Labels.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Right.Labels.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Right.Labels.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.MinorTicks.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.Ticks.Length = 2;
            this.tChartStimulusOverlay.Axes.Right.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Right.TicksInner.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.Title.Angle = 270;
            this.tChartStimulusOverlay.Axes.Right.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Axes.Right.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulusOverlay.Axes.Right.Title.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Right.Title.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.Title.Font.Bold = false;
            this.tChartStimulusOverlay.Axes.Right.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Right.Title.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Right.Title.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.Title.Font.Name = "Arial";
            this.tChartStimulusOverlay.Axes.Right.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Right.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Right.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.Title.Font.Size = 8;
            this.tChartStimulusOverlay.Axes.Right.Title.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Axes.Right.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Axes.Right.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Right.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Right.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Right.Title.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Right.Title.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Top.AxisPen.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Top.Grid.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.tChartStimulusOverlay.Axes.Top.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartStimulusOverlay.Axes.Top.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Axes.Top.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulusOverlay.Axes.Top.Labels.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Top.Labels.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Top.Labels.Font.Bold = false;
            this.tChartStimulusOverlay.Axes.Top.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Top.Labels.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Top.Labels.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Top.Labels.Font.Name = "Arial";
            this.tChartStimulusOverlay.Axes.Top.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Top.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Top.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Top.Labels.Font.Size = 8;
            this.tChartStimulusOverlay.Axes.Top.Labels.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Axes.Top.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Axes.Top.Labels.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Top.Labels.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Top.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Top.Labels.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Top.Labels.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Top.MinorTicks.Visible = true;
            this.tChartStimulusOverlay.Axes.Top.Ticks.Length = 2;
            this.tChartStimulusOverlay.Axes.Top.TicksInner.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Top.TicksInner.Visible = true;
            this.tChartStimulusOverlay.Axes.Top.Title.Angle = 0;
            this.tChartStimulusOverlay.Axes.Top.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Axes.Top.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulusOverlay.Axes.Top.Title.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Top.Title.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Top.Title.Font.Bold = false;
            this.tChartStimulusOverlay.Axes.Top.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Axes.Top.Title.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Top.Title.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Top.Title.Font.Name = "Arial";
            this.tChartStimulusOverlay.Axes.Top.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Top.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Top.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Top.Title.Font.Size = 8;
            this.tChartStimulusOverlay.Axes.Top.Title.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Axes.Top.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Axes.Top.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Top.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Axes.Top.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Axes.Top.Title.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Axes.Top.Title.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.BackColor = System.Drawing.SystemColors.Control;
            this.tChartStimulusOverlay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tChartStimulusOverlay.Footer.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Footer.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulusOverlay.Footer.Brush.Solid = true;
            this.tChartStimulusOverlay.Footer.Brush.Visible = true;
            this.tChartStimulusOverlay.Footer.Font.Bold = false;
            this.tChartStimulusOverlay.Footer.Font.Brush.Color = System.Drawing.Color.Red;
            this.tChartStimulusOverlay.Footer.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Footer.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Footer.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Footer.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Footer.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Footer.Font.Size = 8;
            this.tChartStimulusOverlay.Footer.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Footer.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Footer.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Footer.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Footer.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Footer.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Footer.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Header.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Header.Brush.Color = System.Drawing.Color.FromArgb(192, 192, 192);
            this.tChartStimulusOverlay.Header.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.tChartStimulusOverlay.Header.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.tChartStimulusOverlay.Header.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulusOverlay.Header.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulusOverlay.Header.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.tChartStimulusOverlay.Header.Brush.Solid = true;
            this.tChartStimulusOverlay.Header.Brush.Visible = true;
            this.tChartStimulusOverlay.Header.Font.Bold = false;
            this.tChartStimulusOverlay.Header.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 255);
            this.tChartStimulusOverlay.Header.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Header.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Header.Font.Name = "Arial";
            this.tChartStimulusOverlay.Header.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Header.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Header.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Header.Font.Shadow.Height = 0;
            this.tChartStimulusOverlay.Header.Font.Shadow.Width = 0;
            this.tChartStimulusOverlay.Header.Font.Size = 8;
            this.tChartStimulusOverlay.Header.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Header.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Header.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Header.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Header.Pen.Visible = false;
            this.tChartStimulusOverlay.Header.Shadow.Brush.Color = System.Drawing.Color.FromArgb(169, 169, 169);
            this.tChartStimulusOverlay.Header.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Header.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Header.Shadow.Height = 0;
            this.tChartStimulusOverlay.Header.Shadow.Width = 0;
            this.tChartStimulusOverlay.Header.TextAlign = System.Drawing.StringAlignment.Center;
            this.tChartStimulusOverlay.Header.Visible = false;
            this.tChartStimulusOverlay.Legend.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Legend.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulusOverlay.Legend.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.tChartStimulusOverlay.Legend.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.tChartStimulusOverlay.Legend.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulusOverlay.Legend.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulusOverlay.Legend.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.tChartStimulusOverlay.Legend.Brush.Solid = true;
            this.tChartStimulusOverlay.Legend.Brush.Visible = true;
            this.tChartStimulusOverlay.Legend.Font.Bold = false;
            this.tChartStimulusOverlay.Legend.Font.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Legend.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Legend.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Legend.Font.Name = "Arial";
            this.tChartStimulusOverlay.Legend.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Legend.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Legend.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Legend.Font.Size = 8;
            this.tChartStimulusOverlay.Legend.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Legend.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Legend.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Legend.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Legend.Pen.Visible = true;
            this.tChartStimulusOverlay.Legend.Shadow.Brush.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            this.tChartStimulusOverlay.Legend.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Legend.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Legend.Symbol.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Legend.Symbol.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Legend.Symbol.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Legend.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Legend.Title.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulusOverlay.Legend.Title.Brush.Solid = true;
            this.tChartStimulusOverlay.Legend.Title.Brush.Visible = true;
            this.tChartStimulusOverlay.Legend.Title.Font.Bold = true;
            this.tChartStimulusOverlay.Legend.Title.Font.Brush.Color = System.Drawing.Color.Black;
            this.tChartStimulusOverlay.Legend.Title.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.Legend.Title.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.Legend.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Legend.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Legend.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Legend.Title.Font.Size = 8;
            this.tChartStimulusOverlay.Legend.Title.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.Legend.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Legend.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Legend.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Legend.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Legend.Title.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Legend.Title.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Legend.Transparent = false;
            this.tChartStimulusOverlay.Legend.Visible = false;
            this.tChartStimulusOverlay.Location = new System.Drawing.Point(0, 0);
            this.tChartStimulusOverlay.Name = "tChartStimulusOverlay";
            this.tChartStimulusOverlay.Panel.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Panel.Brush.Color = System.Drawing.Color.FromArgb(240, 240, 240);
            this.tChartStimulusOverlay.Panel.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.tChartStimulusOverlay.Panel.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.tChartStimulusOverlay.Panel.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulusOverlay.Panel.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulusOverlay.Panel.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.tChartStimulusOverlay.Panel.Brush.Gradient.UseMiddle = false;
            this.tChartStimulusOverlay.Panel.Brush.Solid = true;
            this.tChartStimulusOverlay.Panel.Brush.Visible = true;
            this.tChartStimulusOverlay.Panel.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Panel.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Panel.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Panel.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Panel.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Panel.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Panel.Shadow.Height = 0;
            this.tChartStimulusOverlay.Panel.Shadow.Width = 0;
            this.tChartStimulusOverlay.Size = new System.Drawing.Size(724, 433);
            this.tChartStimulusOverlay.SubFooter.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.SubFooter.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulusOverlay.SubFooter.Brush.Solid = true;
            this.tChartStimulusOverlay.SubFooter.Brush.Visible = true;
            this.tChartStimulusOverlay.SubFooter.Font.Bold = false;
            this.tChartStimulusOverlay.SubFooter.Font.Brush.Color = System.Drawing.Color.Red;
            this.tChartStimulusOverlay.SubFooter.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.SubFooter.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.SubFooter.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.SubFooter.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.SubFooter.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.SubFooter.Font.Size = 8;
            this.tChartStimulusOverlay.SubFooter.Font.SizeFloat = 8F;
            this.tChartStimulusOverlay.SubFooter.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.SubFooter.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.SubFooter.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.SubFooter.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.SubFooter.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.SubFooter.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.SubHeader.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.SubHeader.Brush.Color = System.Drawing.Color.FromArgb(192, 192, 192);
            this.tChartStimulusOverlay.SubHeader.Brush.Solid = true;
            this.tChartStimulusOverlay.SubHeader.Brush.Visible = true;
            this.tChartStimulusOverlay.SubHeader.Font.Bold = false;
            this.tChartStimulusOverlay.SubHeader.Font.Brush.Color = System.Drawing.Color.FromArgb(128, 128, 128);
            this.tChartStimulusOverlay.SubHeader.Font.Brush.Solid = true;
            this.tChartStimulusOverlay.SubHeader.Font.Brush.Visible = true;
            this.tChartStimulusOverlay.SubHeader.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.SubHeader.Font.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.SubHeader.Font.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.SubHeader.Font.Size = 12;
            this.tChartStimulusOverlay.SubHeader.Font.SizeFloat = 12F;
            this.tChartStimulusOverlay.SubHeader.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.SubHeader.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.SubHeader.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.SubHeader.Shadow.Brush.Color = System.Drawing.Color.FromArgb(169, 169, 169);
            this.tChartStimulusOverlay.SubHeader.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.SubHeader.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.TabIndex = 17;
            this.tChartStimulusOverlay.Walls.Back.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Walls.Back.Brush.Color = System.Drawing.Color.FromArgb(192, 192, 192);
            this.tChartStimulusOverlay.Walls.Back.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.tChartStimulusOverlay.Walls.Back.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.tChartStimulusOverlay.Walls.Back.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulusOverlay.Walls.Back.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulusOverlay.Walls.Back.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.tChartStimulusOverlay.Walls.Back.Brush.Gradient.Visible = false;
            this.tChartStimulusOverlay.Walls.Back.Brush.Solid = true;
            this.tChartStimulusOverlay.Walls.Back.Brush.Visible = false;
            this.tChartStimulusOverlay.Walls.Back.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Walls.Back.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Walls.Back.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Walls.Back.Pen.Visible = false;
            this.tChartStimulusOverlay.Walls.Back.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Walls.Back.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Walls.Back.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Walls.Bottom.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Walls.Bottom.Brush.Color = System.Drawing.Color.FromArgb(255, 255, 255);
            this.tChartStimulusOverlay.Walls.Bottom.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.tChartStimulusOverlay.Walls.Bottom.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.tChartStimulusOverlay.Walls.Bottom.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulusOverlay.Walls.Bottom.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulusOverlay.Walls.Bottom.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.tChartStimulusOverlay.Walls.Bottom.Brush.Solid = true;
            this.tChartStimulusOverlay.Walls.Bottom.Brush.Visible = true;
            this.tChartStimulusOverlay.Walls.Bottom.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Walls.Bottom.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Walls.Bottom.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Walls.Bottom.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Walls.Bottom.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Walls.Bottom.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Walls.Bottom.Visible = false;
            this.tChartStimulusOverlay.Walls.Left.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Walls.Left.Brush.Color = System.Drawing.Color.FromArgb(255, 255, 224);
            this.tChartStimulusOverlay.Walls.Left.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.tChartStimulusOverlay.Walls.Left.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.tChartStimulusOverlay.Walls.Left.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulusOverlay.Walls.Left.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulusOverlay.Walls.Left.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.tChartStimulusOverlay.Walls.Left.Brush.Solid = true;
            this.tChartStimulusOverlay.Walls.Left.Brush.Visible = true;
            this.tChartStimulusOverlay.Walls.Left.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Walls.Left.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Walls.Left.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Walls.Left.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Walls.Left.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Walls.Left.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Walls.Left.Visible = false;
            this.tChartStimulusOverlay.Walls.Right.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulusOverlay.Walls.Right.Brush.Color = System.Drawing.Color.FromArgb(192, 192, 192);
            this.tChartStimulusOverlay.Walls.Right.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(255, 255, 0);
            this.tChartStimulusOverlay.Walls.Right.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.tChartStimulusOverlay.Walls.Right.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulusOverlay.Walls.Right.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulusOverlay.Walls.Right.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.tChartStimulusOverlay.Walls.Right.Brush.Solid = true;
            this.tChartStimulusOverlay.Walls.Right.Brush.Visible = true;
            this.tChartStimulusOverlay.Walls.Right.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulusOverlay.Walls.Right.ImageBevel.Brush.Solid = true;
            this.tChartStimulusOverlay.Walls.Right.ImageBevel.Brush.Visible = true;
            this.tChartStimulusOverlay.Walls.Right.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulusOverlay.Walls.Right.Shadow.Brush.Solid = true;
            this.tChartStimulusOverlay.Walls.Right.Shadow.Brush.Visible = true;
            this.tChartStimulusOverlay.Walls.Visible = false;
            this.tChartStimulusOverlay.Zoom.Brush.Color = System.Drawing.Color.LightBlue;
            this.tChartStimulusOverlay.Zoom.Brush.Solid = true;
            this.tChartStimulusOverlay.Zoom.Brush.Visible = true;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tChartStimulusOverlay);
            this.Name = "StimulusOverlayView";
            this.Size = new System.Drawing.Size(724, 433);
            this.ResumeLayout(false);
        }
    }
}
