namespace Branelor.StimulationTool
{
    public partial class StimulusDefinitionView : System.Windows.Forms.UserControl
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StimulusDefinitionView));
            this.flowLayoutPanelStimulus = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanelPalette = new System.Windows.Forms.FlowLayoutPanel();
            this.panelStimulusDefinitionUI = new System.Windows.Forms.Panel();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelAmplitude = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNumericUpDownDeltaAmplitude = new Branelor.FormsTools.ToolStripNumericUpDown();
            this.toolStripLabelOffset = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNumericUpDownOffset = new Branelor.FormsTools.ToolStripNumericUpDown();
            this.toolStripButtonLoop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonLoadStimulus = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSaveStimulus = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonClearStimulus = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabelMarkerPort = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxMarkerPort = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripDropDownButtonStartStimulusMode = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripLabelStartTriggerPort = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxTriggerPort = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripDropDownButtonRetriggerAction = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripSeparatorStartStimulusMode = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonDownload = new System.Windows.Forms.ToolStripButton();
            this.panelMover = new System.Windows.Forms.Panel();
            this.tChartPrimitive = new Steema.TeeChart.TChart();
            this.tChartStimulus = new Steema.TeeChart.TChart();
            this.axisScroll1 = new Steema.TeeChart.Tools.AxisScroll();
            this.panelTrash = new System.Windows.Forms.Panel();
            this.toolStrip.SuspendLayout();
            this.panelMover.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanelStimulus
            // 
            this.flowLayoutPanelStimulus.AllowDrop = true;
            this.flowLayoutPanelStimulus.AutoScroll = true;
            this.flowLayoutPanelStimulus.BackColor = System.Drawing.Color.White;
            this.flowLayoutPanelStimulus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanelStimulus.Location = new System.Drawing.Point(126, 244);
            this.flowLayoutPanelStimulus.Name = "flowLayoutPanelStimulus";
            this.flowLayoutPanelStimulus.Size = new System.Drawing.Size(619, 68);
            this.flowLayoutPanelStimulus.TabIndex = 1;
            this.flowLayoutPanelStimulus.WrapContents = false;
            // 
            // flowLayoutPanelPalette
            // 
            this.flowLayoutPanelPalette.Location = new System.Drawing.Point(15, 14);
            this.flowLayoutPanelPalette.Name = "flowLayoutPanelPalette";
            this.flowLayoutPanelPalette.Size = new System.Drawing.Size(99, 224);
            this.flowLayoutPanelPalette.TabIndex = 5;
            // 
            // panelStimulusDefinitionUI
            // 
            this.panelStimulusDefinitionUI.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelStimulusDefinitionUI.Location = new System.Drawing.Point(126, 14);
            this.panelStimulusDefinitionUI.Name = "panelStimulusDefinitionUI";
            this.panelStimulusDefinitionUI.Size = new System.Drawing.Size(340, 224);
            this.panelStimulusDefinitionUI.TabIndex = 6;
            // 
            // toolStrip
            // 
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelAmplitude,
            this.toolStripNumericUpDownDeltaAmplitude,
            this.toolStripLabelOffset,
            this.toolStripNumericUpDownOffset,
            this.toolStripButtonLoop,
            this.toolStripSeparator4,
            this.toolStripButtonLoadStimulus,
            this.toolStripButtonSaveStimulus,
            this.toolStripButtonClearStimulus,
            this.toolStripSeparator1,
            this.toolStripLabelMarkerPort,
            this.toolStripComboBoxMarkerPort,
            this.toolStripSeparator2,
            this.toolStripDropDownButtonStartStimulusMode,
            this.toolStripLabelStartTriggerPort,
            this.toolStripComboBoxTriggerPort,
            this.toolStripDropDownButtonRetriggerAction,
            this.toolStripSeparatorStartStimulusMode,
            this.toolStripButtonDownload});
            this.toolStrip.Location = new System.Drawing.Point(0, 545);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStrip.Size = new System.Drawing.Size(760, 28);
            this.toolStrip.TabIndex = 13;
            this.toolStrip.Text = "toolStrip";
            // 
            // toolStripLabelAmplitude
            // 
            this.toolStripLabelAmplitude.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
            this.toolStripLabelAmplitude.Name = "toolStripLabelAmplitude";
            this.toolStripLabelAmplitude.Size = new System.Drawing.Size(84, 25);
            this.toolStripLabelAmplitude.Text = "Amplitude [%]";
            // 
            // toolStripNumericUpDownDeltaAmplitude
            // 
            this.toolStripNumericUpDownDeltaAmplitude.AutoSize = false;
            this.toolStripNumericUpDownDeltaAmplitude.DecimalPlaces = 0;
            this.toolStripNumericUpDownDeltaAmplitude.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNumericUpDownDeltaAmplitude.Margin = new System.Windows.Forms.Padding(0, 1, 10, 2);
            this.toolStripNumericUpDownDeltaAmplitude.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.toolStripNumericUpDownDeltaAmplitude.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.toolStripNumericUpDownDeltaAmplitude.Name = "toolStripNumericUpDownDeltaAmplitude";
            this.toolStripNumericUpDownDeltaAmplitude.Size = new System.Drawing.Size(60, 20);
            this.toolStripNumericUpDownDeltaAmplitude.Text = "0";
            this.toolStripNumericUpDownDeltaAmplitude.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.toolStripNumericUpDownDeltaAmplitude.ValueChanged += new System.EventHandler(this.toolStripNumericUpDownDeltaAmplitude_ValueChanged);
            // 
            // toolStripLabelOffset
            // 
            this.toolStripLabelOffset.Name = "toolStripLabelOffset";
            this.toolStripLabelOffset.Size = new System.Drawing.Size(68, 25);
            this.toolStripLabelOffset.Text = "Offset [mV]";
            // 
            // toolStripNumericUpDownOffset
            // 
            this.toolStripNumericUpDownOffset.AutoSize = false;
            this.toolStripNumericUpDownOffset.DecimalPlaces = 0;
            this.toolStripNumericUpDownOffset.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNumericUpDownOffset.Margin = new System.Windows.Forms.Padding(0, 1, 10, 2);
            this.toolStripNumericUpDownOffset.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.toolStripNumericUpDownOffset.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.toolStripNumericUpDownOffset.Name = "toolStripNumericUpDownOffset";
            this.toolStripNumericUpDownOffset.Size = new System.Drawing.Size(60, 20);
            this.toolStripNumericUpDownOffset.Text = "0";
            this.toolStripNumericUpDownOffset.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.toolStripNumericUpDownOffset.ValueChanged += new System.EventHandler(this.toolStripNumericUpDownOffset_ValueChanged);
            // 
            // toolStripButtonLoop
            // 
            this.toolStripButtonLoop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonLoop.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_endlessloop;
            this.toolStripButtonLoop.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonLoop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonLoop.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButtonLoop.Name = "toolStripButtonLoop";
            this.toolStripButtonLoop.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonLoop.Text = "toolStripButton1";
            this.toolStripButtonLoop.ToolTipText = "Loop Stimulus";
            this.toolStripButtonLoop.Click += new System.EventHandler(this.toolStripButtonLoop_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 28);
            // 
            // toolStripButtonLoadStimulus
            // 
            this.toolStripButtonLoadStimulus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonLoadStimulus.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonLoadStimulus.Image")));
            this.toolStripButtonLoadStimulus.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonLoadStimulus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonLoadStimulus.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButtonLoadStimulus.Name = "toolStripButtonLoadStimulus";
            this.toolStripButtonLoadStimulus.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonLoadStimulus.Text = "toolStripButton2";
            this.toolStripButtonLoadStimulus.ToolTipText = "Load Stimulus";
            this.toolStripButtonLoadStimulus.Click += new System.EventHandler(this.toolStripButtonImport_Click);
            // 
            // toolStripButtonSaveStimulus
            // 
            this.toolStripButtonSaveStimulus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSaveStimulus.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSaveStimulus.Image")));
            this.toolStripButtonSaveStimulus.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSaveStimulus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSaveStimulus.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButtonSaveStimulus.Name = "toolStripButtonSaveStimulus";
            this.toolStripButtonSaveStimulus.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSaveStimulus.Text = "toolStripButton1";
            this.toolStripButtonSaveStimulus.ToolTipText = "Save Stimulus";
            this.toolStripButtonSaveStimulus.Click += new System.EventHandler(this.toolStripButtonExport_Click);
            // 
            // toolStripButtonClearStimulus
            // 
            this.toolStripButtonClearStimulus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonClearStimulus.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonClearStimulus.Image")));
            this.toolStripButtonClearStimulus.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonClearStimulus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonClearStimulus.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButtonClearStimulus.Name = "toolStripButtonClearStimulus";
            this.toolStripButtonClearStimulus.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonClearStimulus.Text = "toolStripButton4";
            this.toolStripButtonClearStimulus.ToolTipText = "Clear Stimulus";
            this.toolStripButtonClearStimulus.Click += new System.EventHandler(this.toolStripButtonClear_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // toolStripLabelMarkerPort
            // 
            this.toolStripLabelMarkerPort.Name = "toolStripLabelMarkerPort";
            this.toolStripLabelMarkerPort.Size = new System.Drawing.Size(69, 25);
            this.toolStripLabelMarkerPort.Text = "Marker Port";
            // 
            // toolStripComboBoxMarkerPort
            // 
            this.toolStripComboBoxMarkerPort.AutoSize = false;
            this.toolStripComboBoxMarkerPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxMarkerPort.Name = "toolStripComboBoxMarkerPort";
            this.toolStripComboBoxMarkerPort.Size = new System.Drawing.Size(40, 23);
            this.toolStripComboBoxMarkerPort.Tag = "";
            this.toolStripComboBoxMarkerPort.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxMarkerPort_SelectedIndexChanged);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            // 
            // toolStripDropDownButtonStartStimulusMode
            // 
            this.toolStripDropDownButtonStartStimulusMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripDropDownButtonStartStimulusMode.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButtonStartStimulusMode.Image")));
            this.toolStripDropDownButtonStartStimulusMode.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripDropDownButtonStartStimulusMode.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonStartStimulusMode.Name = "toolStripDropDownButtonStartStimulusMode";
            this.toolStripDropDownButtonStartStimulusMode.Size = new System.Drawing.Size(29, 25);
            this.toolStripDropDownButtonStartStimulusMode.Text = "toolStripDropDownButton1";
            this.toolStripDropDownButtonStartStimulusMode.ToolTipText = "Set Mode to start stimulation";
            this.toolStripDropDownButtonStartStimulusMode.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripDropDownButtonStartStimulusMode_DropDownItemClicked);
            // 
            // toolStripLabelStartTriggerPort
            // 
            this.toolStripLabelStartTriggerPort.Name = "toolStripLabelStartTriggerPort";
            this.toolStripLabelStartTriggerPort.Size = new System.Drawing.Size(29, 25);
            this.toolStripLabelStartTriggerPort.Text = "Port";
            // 
            // toolStripComboBoxTriggerPort
            // 
            this.toolStripComboBoxTriggerPort.AutoSize = false;
            this.toolStripComboBoxTriggerPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxTriggerPort.Name = "toolStripComboBoxTriggerPort";
            this.toolStripComboBoxTriggerPort.Size = new System.Drawing.Size(40, 23);
            this.toolStripComboBoxTriggerPort.ToolTipText = "Select trigger port";
            this.toolStripComboBoxTriggerPort.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxTriggerPort_SelectedIndexChanged);
            // 
            // toolStripDropDownButtonRetriggerAction
            // 
            this.toolStripDropDownButtonRetriggerAction.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripDropDownButtonRetriggerAction.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButtonRetriggerAction.Image")));
            this.toolStripDropDownButtonRetriggerAction.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripDropDownButtonRetriggerAction.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonRetriggerAction.Name = "toolStripDropDownButtonRetriggerAction";
            this.toolStripDropDownButtonRetriggerAction.Size = new System.Drawing.Size(29, 25);
            this.toolStripDropDownButtonRetriggerAction.Text = "toolStripDropDownButton1";
            this.toolStripDropDownButtonRetriggerAction.ToolTipText = "Set Mode to start stimulation";
            this.toolStripDropDownButtonRetriggerAction.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripDropDownButtonRetriggerAction_DropDownItemClicked);
            // 
            // toolStripSeparatorStartStimulusMode
            // 
            this.toolStripSeparatorStartStimulusMode.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.toolStripSeparatorStartStimulusMode.Name = "toolStripSeparatorStartStimulusMode";
            this.toolStripSeparatorStartStimulusMode.Size = new System.Drawing.Size(6, 28);
            // 
            // toolStripButtonDownload
            // 
            this.toolStripButtonDownload.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDownload.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_set_stimulator_24px;
            this.toolStripButtonDownload.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonDownload.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDownload.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButtonDownload.Name = "toolStripButtonDownload";
            this.toolStripButtonDownload.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonDownload.Text = "Download";
            this.toolStripButtonDownload.ToolTipText = "Download Stimulus to Stimulator";
            this.toolStripButtonDownload.Click += new System.EventHandler(this.toolStripButtonDownload_Click);
            // 
            // panelMover
            // 
            this.panelMover.Controls.Add(this.tChartPrimitive);
            this.panelMover.Controls.Add(this.flowLayoutPanelPalette);
            this.panelMover.Controls.Add(this.tChartStimulus);
            this.panelMover.Controls.Add(this.flowLayoutPanelStimulus);
            this.panelMover.Controls.Add(this.panelTrash);
            this.panelMover.Controls.Add(this.panelStimulusDefinitionUI);
            this.panelMover.Location = new System.Drawing.Point(0, 0);
            this.panelMover.Name = "panelMover";
            this.panelMover.Size = new System.Drawing.Size(760, 539);
            this.panelMover.TabIndex = 17;
            // 
            // tChartPrimitive
            // 
            this.tChartPrimitive.Aspect.ColorPaletteIndex = 13;
            this.tChartPrimitive.Aspect.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            this.tChartPrimitive.Aspect.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.tChartPrimitive.Axes.Bottom.AxisPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartPrimitive.Axes.Bottom.AxisPen.Width = 1;
            this.tChartPrimitive.Axes.Bottom.Grid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartPrimitive.Axes.Bottom.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartPrimitive.Axes.Bottom.Grid.Visible = true;
            this.tChartPrimitive.Axes.Bottom.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Axes.Bottom.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartPrimitive.Axes.Bottom.Labels.Brush.Solid = true;
            this.tChartPrimitive.Axes.Bottom.Labels.Brush.Visible = true;
            this.tChartPrimitive.Axes.Bottom.Labels.Font.Bold = false;
            this.tChartPrimitive.Axes.Bottom.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Bottom.Labels.Font.Brush.Solid = true;
            this.tChartPrimitive.Axes.Bottom.Labels.Font.Brush.Visible = true;
            this.tChartPrimitive.Axes.Bottom.Labels.Font.Name = "Arial";
            this.tChartPrimitive.Axes.Bottom.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Bottom.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Bottom.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Bottom.Labels.Font.Size = 8;
            this.tChartPrimitive.Axes.Bottom.Labels.Font.SizeFloat = 8F;
            this.tChartPrimitive.Axes.Bottom.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Axes.Bottom.Labels.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Axes.Bottom.Labels.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Axes.Bottom.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Bottom.Labels.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Bottom.Labels.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Bottom.MinorTicks.Visible = true;
            this.tChartPrimitive.Axes.Bottom.Ticks.Length = 2;
            this.tChartPrimitive.Axes.Bottom.TicksInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Bottom.TicksInner.Visible = true;
            this.tChartPrimitive.Axes.Bottom.Title.Angle = 0;
            this.tChartPrimitive.Axes.Bottom.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Axes.Bottom.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartPrimitive.Axes.Bottom.Title.Brush.Solid = true;
            this.tChartPrimitive.Axes.Bottom.Title.Brush.Visible = true;
            this.tChartPrimitive.Axes.Bottom.Title.Font.Bold = false;
            this.tChartPrimitive.Axes.Bottom.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Bottom.Title.Font.Brush.Solid = true;
            this.tChartPrimitive.Axes.Bottom.Title.Font.Brush.Visible = true;
            this.tChartPrimitive.Axes.Bottom.Title.Font.Name = "Arial";
            this.tChartPrimitive.Axes.Bottom.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Bottom.Title.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Bottom.Title.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Bottom.Title.Font.Size = 8;
            this.tChartPrimitive.Axes.Bottom.Title.Font.SizeFloat = 8F;
            this.tChartPrimitive.Axes.Bottom.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Axes.Bottom.Title.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Axes.Bottom.Title.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Axes.Bottom.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Bottom.Title.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Bottom.Title.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Depth.AxisPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Depth.AxisPen.Visible = true;
            this.tChartPrimitive.Axes.Depth.Grid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartPrimitive.Axes.Depth.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartPrimitive.Axes.Depth.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Axes.Depth.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartPrimitive.Axes.Depth.Labels.Brush.Solid = true;
            this.tChartPrimitive.Axes.Depth.Labels.Brush.Visible = true;
            this.tChartPrimitive.Axes.Depth.Labels.Font.Bold = false;
            this.tChartPrimitive.Axes.Depth.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Depth.Labels.Font.Brush.Solid = true;
            this.tChartPrimitive.Axes.Depth.Labels.Font.Brush.Visible = true;
            this.tChartPrimitive.Axes.Depth.Labels.Font.Name = "Arial";
            this.tChartPrimitive.Axes.Depth.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Depth.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Depth.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Depth.Labels.Font.Size = 8;
            this.tChartPrimitive.Axes.Depth.Labels.Font.SizeFloat = 8F;
            this.tChartPrimitive.Axes.Depth.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Axes.Depth.Labels.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Axes.Depth.Labels.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Axes.Depth.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Depth.Labels.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Depth.Labels.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Depth.MinorTicks.Visible = true;
            this.tChartPrimitive.Axes.Depth.Ticks.Length = 2;
            this.tChartPrimitive.Axes.Depth.TicksInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Depth.TicksInner.Visible = true;
            this.tChartPrimitive.Axes.Depth.Title.Angle = 0;
            this.tChartPrimitive.Axes.Depth.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Axes.Depth.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartPrimitive.Axes.Depth.Title.Brush.Solid = true;
            this.tChartPrimitive.Axes.Depth.Title.Brush.Visible = true;
            this.tChartPrimitive.Axes.Depth.Title.Font.Bold = false;
            this.tChartPrimitive.Axes.Depth.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Depth.Title.Font.Brush.Solid = true;
            this.tChartPrimitive.Axes.Depth.Title.Font.Brush.Visible = true;
            this.tChartPrimitive.Axes.Depth.Title.Font.Name = "Arial";
            this.tChartPrimitive.Axes.Depth.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Depth.Title.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Depth.Title.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Depth.Title.Font.Size = 8;
            this.tChartPrimitive.Axes.Depth.Title.Font.SizeFloat = 8F;
            this.tChartPrimitive.Axes.Depth.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Axes.Depth.Title.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Axes.Depth.Title.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Axes.Depth.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Depth.Title.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Depth.Title.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.AxisPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.DepthTop.AxisPen.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.Grid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartPrimitive.Axes.DepthTop.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartPrimitive.Axes.DepthTop.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Axes.DepthTop.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartPrimitive.Axes.DepthTop.Labels.Brush.Solid = true;
            this.tChartPrimitive.Axes.DepthTop.Labels.Brush.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.Labels.Font.Bold = false;
            this.tChartPrimitive.Axes.DepthTop.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.DepthTop.Labels.Font.Brush.Solid = true;
            this.tChartPrimitive.Axes.DepthTop.Labels.Font.Brush.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.Labels.Font.Name = "Arial";
            this.tChartPrimitive.Axes.DepthTop.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.DepthTop.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.DepthTop.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.Labels.Font.Size = 8;
            this.tChartPrimitive.Axes.DepthTop.Labels.Font.SizeFloat = 8F;
            this.tChartPrimitive.Axes.DepthTop.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Axes.DepthTop.Labels.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Axes.DepthTop.Labels.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.DepthTop.Labels.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.DepthTop.Labels.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.MinorTicks.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.Ticks.Length = 2;
            this.tChartPrimitive.Axes.DepthTop.TicksInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.DepthTop.TicksInner.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.Title.Angle = 0;
            this.tChartPrimitive.Axes.DepthTop.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Axes.DepthTop.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartPrimitive.Axes.DepthTop.Title.Brush.Solid = true;
            this.tChartPrimitive.Axes.DepthTop.Title.Brush.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.Title.Font.Bold = false;
            this.tChartPrimitive.Axes.DepthTop.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.DepthTop.Title.Font.Brush.Solid = true;
            this.tChartPrimitive.Axes.DepthTop.Title.Font.Brush.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.Title.Font.Name = "Arial";
            this.tChartPrimitive.Axes.DepthTop.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.DepthTop.Title.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.DepthTop.Title.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.Title.Font.Size = 8;
            this.tChartPrimitive.Axes.DepthTop.Title.Font.SizeFloat = 8F;
            this.tChartPrimitive.Axes.DepthTop.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Axes.DepthTop.Title.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Axes.DepthTop.Title.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Axes.DepthTop.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.DepthTop.Title.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.DepthTop.Title.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Left.AxisPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartPrimitive.Axes.Left.AxisPen.Visible = true;
            this.tChartPrimitive.Axes.Left.AxisPen.Width = 1;
            this.tChartPrimitive.Axes.Left.Grid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartPrimitive.Axes.Left.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartPrimitive.Axes.Left.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Axes.Left.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartPrimitive.Axes.Left.Labels.Brush.Solid = true;
            this.tChartPrimitive.Axes.Left.Labels.Brush.Visible = true;
            this.tChartPrimitive.Axes.Left.Labels.Font.Bold = false;
            this.tChartPrimitive.Axes.Left.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Left.Labels.Font.Brush.Solid = true;
            this.tChartPrimitive.Axes.Left.Labels.Font.Brush.Visible = true;
            this.tChartPrimitive.Axes.Left.Labels.Font.Name = "Arial";
            this.tChartPrimitive.Axes.Left.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Left.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Left.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Left.Labels.Font.Size = 8;
            this.tChartPrimitive.Axes.Left.Labels.Font.SizeFloat = 8F;
            this.tChartPrimitive.Axes.Left.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Axes.Left.Labels.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Axes.Left.Labels.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Axes.Left.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Left.Labels.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Left.Labels.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Left.MinorTicks.Visible = true;
            this.tChartPrimitive.Axes.Left.Ticks.Length = 2;
            this.tChartPrimitive.Axes.Left.TicksInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Left.TicksInner.Visible = true;
            this.tChartPrimitive.Axes.Left.Title.Angle = 90;
            this.tChartPrimitive.Axes.Left.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Axes.Left.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartPrimitive.Axes.Left.Title.Brush.Solid = true;
            this.tChartPrimitive.Axes.Left.Title.Brush.Visible = true;
            this.tChartPrimitive.Axes.Left.Title.Font.Bold = false;
            this.tChartPrimitive.Axes.Left.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Left.Title.Font.Brush.Solid = true;
            this.tChartPrimitive.Axes.Left.Title.Font.Brush.Visible = true;
            this.tChartPrimitive.Axes.Left.Title.Font.Name = "Arial";
            this.tChartPrimitive.Axes.Left.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Left.Title.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Left.Title.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Left.Title.Font.Size = 8;
            this.tChartPrimitive.Axes.Left.Title.Font.SizeFloat = 8F;
            this.tChartPrimitive.Axes.Left.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Axes.Left.Title.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Axes.Left.Title.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Axes.Left.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Left.Title.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Left.Title.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Right.AxisPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Right.AxisPen.Visible = true;
            this.tChartPrimitive.Axes.Right.Grid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartPrimitive.Axes.Right.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartPrimitive.Axes.Right.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Axes.Right.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartPrimitive.Axes.Right.Labels.Brush.Solid = true;
            this.tChartPrimitive.Axes.Right.Labels.Brush.Visible = true;
            this.tChartPrimitive.Axes.Right.Labels.Font.Bold = false;
            this.tChartPrimitive.Axes.Right.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Right.Labels.Font.Brush.Solid = true;
            this.tChartPrimitive.Axes.Right.Labels.Font.Brush.Visible = true;
            this.tChartPrimitive.Axes.Right.Labels.Font.Name = "Arial";
            this.tChartPrimitive.Axes.Right.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Right.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Right.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Right.Labels.Font.Size = 8;
            this.tChartPrimitive.Axes.Right.Labels.Font.SizeFloat = 8F;
            this.tChartPrimitive.Axes.Right.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Axes.Right.Labels.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Axes.Right.Labels.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Axes.Right.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Right.Labels.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Right.Labels.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Right.MinorTicks.Visible = true;
            this.tChartPrimitive.Axes.Right.Ticks.Length = 2;
            this.tChartPrimitive.Axes.Right.TicksInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Right.TicksInner.Visible = true;
            this.tChartPrimitive.Axes.Right.Title.Angle = 270;
            this.tChartPrimitive.Axes.Right.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Axes.Right.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartPrimitive.Axes.Right.Title.Brush.Solid = true;
            this.tChartPrimitive.Axes.Right.Title.Brush.Visible = true;
            this.tChartPrimitive.Axes.Right.Title.Font.Bold = false;
            this.tChartPrimitive.Axes.Right.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Right.Title.Font.Brush.Solid = true;
            this.tChartPrimitive.Axes.Right.Title.Font.Brush.Visible = true;
            this.tChartPrimitive.Axes.Right.Title.Font.Name = "Arial";
            this.tChartPrimitive.Axes.Right.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Right.Title.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Right.Title.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Right.Title.Font.Size = 8;
            this.tChartPrimitive.Axes.Right.Title.Font.SizeFloat = 8F;
            this.tChartPrimitive.Axes.Right.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Axes.Right.Title.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Axes.Right.Title.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Axes.Right.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Right.Title.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Right.Title.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Top.AxisPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Top.Grid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartPrimitive.Axes.Top.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartPrimitive.Axes.Top.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Axes.Top.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartPrimitive.Axes.Top.Labels.Brush.Solid = true;
            this.tChartPrimitive.Axes.Top.Labels.Brush.Visible = true;
            this.tChartPrimitive.Axes.Top.Labels.Font.Bold = false;
            this.tChartPrimitive.Axes.Top.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Top.Labels.Font.Brush.Solid = true;
            this.tChartPrimitive.Axes.Top.Labels.Font.Brush.Visible = true;
            this.tChartPrimitive.Axes.Top.Labels.Font.Name = "Arial";
            this.tChartPrimitive.Axes.Top.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Top.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Top.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Top.Labels.Font.Size = 8;
            this.tChartPrimitive.Axes.Top.Labels.Font.SizeFloat = 8F;
            this.tChartPrimitive.Axes.Top.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Axes.Top.Labels.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Axes.Top.Labels.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Axes.Top.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Top.Labels.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Top.Labels.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Top.MinorTicks.Visible = true;
            this.tChartPrimitive.Axes.Top.Ticks.Length = 2;
            this.tChartPrimitive.Axes.Top.TicksInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Top.TicksInner.Visible = true;
            this.tChartPrimitive.Axes.Top.Title.Angle = 0;
            this.tChartPrimitive.Axes.Top.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Axes.Top.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartPrimitive.Axes.Top.Title.Brush.Solid = true;
            this.tChartPrimitive.Axes.Top.Title.Brush.Visible = true;
            this.tChartPrimitive.Axes.Top.Title.Font.Bold = false;
            this.tChartPrimitive.Axes.Top.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Axes.Top.Title.Font.Brush.Solid = true;
            this.tChartPrimitive.Axes.Top.Title.Font.Brush.Visible = true;
            this.tChartPrimitive.Axes.Top.Title.Font.Name = "Arial";
            this.tChartPrimitive.Axes.Top.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Top.Title.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Top.Title.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Axes.Top.Title.Font.Size = 8;
            this.tChartPrimitive.Axes.Top.Title.Font.SizeFloat = 8F;
            this.tChartPrimitive.Axes.Top.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Axes.Top.Title.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Axes.Top.Title.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Axes.Top.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Axes.Top.Title.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Axes.Top.Title.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Footer.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Footer.Brush.Color = System.Drawing.Color.Silver;
            this.tChartPrimitive.Footer.Brush.Solid = true;
            this.tChartPrimitive.Footer.Brush.Visible = true;
            this.tChartPrimitive.Footer.Font.Bold = false;
            this.tChartPrimitive.Footer.Font.Brush.Color = System.Drawing.Color.Red;
            this.tChartPrimitive.Footer.Font.Brush.Solid = true;
            this.tChartPrimitive.Footer.Font.Brush.Visible = true;
            this.tChartPrimitive.Footer.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Footer.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Footer.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Footer.Font.Size = 8;
            this.tChartPrimitive.Footer.Font.SizeFloat = 8F;
            this.tChartPrimitive.Footer.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Footer.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Footer.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Footer.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Footer.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Footer.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Header.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Header.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.tChartPrimitive.Header.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Header.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Header.Brush.Gradient.SigmaFocus = 0F;
            this.tChartPrimitive.Header.Brush.Gradient.SigmaScale = 0F;
            this.tChartPrimitive.Header.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartPrimitive.Header.Brush.Solid = true;
            this.tChartPrimitive.Header.Brush.Visible = true;
            this.tChartPrimitive.Header.Font.Bold = false;
            this.tChartPrimitive.Header.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(255)))));
            this.tChartPrimitive.Header.Font.Brush.Solid = true;
            this.tChartPrimitive.Header.Font.Brush.Visible = true;
            this.tChartPrimitive.Header.Font.Name = "Arial";
            this.tChartPrimitive.Header.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Header.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Header.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Header.Font.Shadow.Height = 0;
            this.tChartPrimitive.Header.Font.Shadow.Width = 0;
            this.tChartPrimitive.Header.Font.Size = 8;
            this.tChartPrimitive.Header.Font.SizeFloat = 8F;
            this.tChartPrimitive.Header.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Header.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Header.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Header.Pen.Visible = false;
            this.tChartPrimitive.Header.Shadow.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(169)))), ((int)(((byte)(169)))));
            this.tChartPrimitive.Header.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Header.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Header.Shadow.Height = 0;
            this.tChartPrimitive.Header.Shadow.Width = 0;
            this.tChartPrimitive.Header.Visible = false;
            this.tChartPrimitive.Legend.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Legend.Brush.Color = System.Drawing.Color.White;
            this.tChartPrimitive.Legend.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Legend.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Legend.Brush.Gradient.SigmaFocus = 0F;
            this.tChartPrimitive.Legend.Brush.Gradient.SigmaScale = 0F;
            this.tChartPrimitive.Legend.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartPrimitive.Legend.Brush.Solid = true;
            this.tChartPrimitive.Legend.Brush.Visible = true;
            this.tChartPrimitive.Legend.Font.Bold = false;
            this.tChartPrimitive.Legend.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Legend.Font.Brush.Solid = true;
            this.tChartPrimitive.Legend.Font.Brush.Visible = true;
            this.tChartPrimitive.Legend.Font.Name = "Arial";
            this.tChartPrimitive.Legend.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Legend.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Legend.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Legend.Font.Size = 8;
            this.tChartPrimitive.Legend.Font.SizeFloat = 8F;
            this.tChartPrimitive.Legend.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Legend.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Legend.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Legend.Pen.Visible = true;
            this.tChartPrimitive.Legend.Shadow.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Legend.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Legend.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Legend.Symbol.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Legend.Symbol.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Legend.Symbol.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Legend.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Legend.Title.Brush.Color = System.Drawing.Color.White;
            this.tChartPrimitive.Legend.Title.Brush.Solid = true;
            this.tChartPrimitive.Legend.Title.Brush.Visible = true;
            this.tChartPrimitive.Legend.Title.Font.Bold = true;
            this.tChartPrimitive.Legend.Title.Font.Brush.Color = System.Drawing.Color.Black;
            this.tChartPrimitive.Legend.Title.Font.Brush.Solid = true;
            this.tChartPrimitive.Legend.Title.Font.Brush.Visible = true;
            this.tChartPrimitive.Legend.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Legend.Title.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Legend.Title.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Legend.Title.Font.Size = 8;
            this.tChartPrimitive.Legend.Title.Font.SizeFloat = 8F;
            this.tChartPrimitive.Legend.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Legend.Title.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Legend.Title.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Legend.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Legend.Title.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Legend.Title.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Legend.Transparent = false;
            this.tChartPrimitive.Legend.Visible = false;
            this.tChartPrimitive.Location = new System.Drawing.Point(472, 14);
            this.tChartPrimitive.Name = "tChartPrimitive";
            this.tChartPrimitive.Panel.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Panel.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.tChartPrimitive.Panel.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Panel.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Panel.Brush.Gradient.SigmaFocus = 0F;
            this.tChartPrimitive.Panel.Brush.Gradient.SigmaScale = 0F;
            this.tChartPrimitive.Panel.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartPrimitive.Panel.Brush.Gradient.UseMiddle = false;
            this.tChartPrimitive.Panel.Brush.Solid = true;
            this.tChartPrimitive.Panel.Brush.Visible = true;
            this.tChartPrimitive.Panel.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Panel.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Panel.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Panel.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Panel.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Panel.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Panel.Shadow.Height = 0;
            this.tChartPrimitive.Panel.Shadow.Width = 0;
            this.tChartPrimitive.Size = new System.Drawing.Size(273, 224);
            this.tChartPrimitive.SubFooter.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.SubFooter.Brush.Color = System.Drawing.Color.Silver;
            this.tChartPrimitive.SubFooter.Brush.Solid = true;
            this.tChartPrimitive.SubFooter.Brush.Visible = true;
            this.tChartPrimitive.SubFooter.Font.Bold = false;
            this.tChartPrimitive.SubFooter.Font.Brush.Color = System.Drawing.Color.Red;
            this.tChartPrimitive.SubFooter.Font.Brush.Solid = true;
            this.tChartPrimitive.SubFooter.Font.Brush.Visible = true;
            this.tChartPrimitive.SubFooter.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.SubFooter.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.SubFooter.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.SubFooter.Font.Size = 8;
            this.tChartPrimitive.SubFooter.Font.SizeFloat = 8F;
            this.tChartPrimitive.SubFooter.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.SubFooter.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.SubFooter.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.SubFooter.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.SubFooter.Shadow.Brush.Solid = true;
            this.tChartPrimitive.SubFooter.Shadow.Brush.Visible = true;
            this.tChartPrimitive.SubHeader.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.SubHeader.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.tChartPrimitive.SubHeader.Brush.Solid = true;
            this.tChartPrimitive.SubHeader.Brush.Visible = true;
            this.tChartPrimitive.SubHeader.Font.Bold = false;
            this.tChartPrimitive.SubHeader.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartPrimitive.SubHeader.Font.Brush.Solid = true;
            this.tChartPrimitive.SubHeader.Font.Brush.Visible = true;
            this.tChartPrimitive.SubHeader.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.SubHeader.Font.Shadow.Brush.Solid = true;
            this.tChartPrimitive.SubHeader.Font.Shadow.Brush.Visible = true;
            this.tChartPrimitive.SubHeader.Font.Size = 12;
            this.tChartPrimitive.SubHeader.Font.SizeFloat = 12F;
            this.tChartPrimitive.SubHeader.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.SubHeader.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.SubHeader.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.SubHeader.Shadow.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(169)))), ((int)(((byte)(169)))));
            this.tChartPrimitive.SubHeader.Shadow.Brush.Solid = true;
            this.tChartPrimitive.SubHeader.Shadow.Brush.Visible = true;
            this.tChartPrimitive.TabIndex = 15;
            this.tChartPrimitive.Walls.Back.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Walls.Back.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.tChartPrimitive.Walls.Back.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Walls.Back.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Walls.Back.Brush.Gradient.SigmaFocus = 0F;
            this.tChartPrimitive.Walls.Back.Brush.Gradient.SigmaScale = 0F;
            this.tChartPrimitive.Walls.Back.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartPrimitive.Walls.Back.Brush.Gradient.Visible = false;
            this.tChartPrimitive.Walls.Back.Brush.Solid = true;
            this.tChartPrimitive.Walls.Back.Brush.Visible = false;
            this.tChartPrimitive.Walls.Back.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Walls.Back.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Walls.Back.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Walls.Back.Pen.Visible = false;
            this.tChartPrimitive.Walls.Back.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Walls.Back.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Walls.Back.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Walls.Bottom.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Walls.Bottom.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartPrimitive.Walls.Bottom.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Walls.Bottom.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Walls.Bottom.Brush.Gradient.SigmaFocus = 0F;
            this.tChartPrimitive.Walls.Bottom.Brush.Gradient.SigmaScale = 0F;
            this.tChartPrimitive.Walls.Bottom.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartPrimitive.Walls.Bottom.Brush.Solid = true;
            this.tChartPrimitive.Walls.Bottom.Brush.Visible = true;
            this.tChartPrimitive.Walls.Bottom.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Walls.Bottom.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Walls.Bottom.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Walls.Bottom.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Walls.Bottom.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Walls.Bottom.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Walls.Bottom.Visible = false;
            this.tChartPrimitive.Walls.Left.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Walls.Left.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(224)))));
            this.tChartPrimitive.Walls.Left.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Walls.Left.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Walls.Left.Brush.Gradient.SigmaFocus = 0F;
            this.tChartPrimitive.Walls.Left.Brush.Gradient.SigmaScale = 0F;
            this.tChartPrimitive.Walls.Left.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartPrimitive.Walls.Left.Brush.Solid = true;
            this.tChartPrimitive.Walls.Left.Brush.Visible = true;
            this.tChartPrimitive.Walls.Left.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Walls.Left.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Walls.Left.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Walls.Left.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Walls.Left.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Walls.Left.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Walls.Left.Visible = false;
            this.tChartPrimitive.Walls.Right.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartPrimitive.Walls.Right.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.tChartPrimitive.Walls.Right.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Walls.Right.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartPrimitive.Walls.Right.Brush.Gradient.SigmaFocus = 0F;
            this.tChartPrimitive.Walls.Right.Brush.Gradient.SigmaScale = 0F;
            this.tChartPrimitive.Walls.Right.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartPrimitive.Walls.Right.Brush.Solid = true;
            this.tChartPrimitive.Walls.Right.Brush.Visible = true;
            this.tChartPrimitive.Walls.Right.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartPrimitive.Walls.Right.ImageBevel.Brush.Solid = true;
            this.tChartPrimitive.Walls.Right.ImageBevel.Brush.Visible = true;
            this.tChartPrimitive.Walls.Right.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartPrimitive.Walls.Right.Shadow.Brush.Solid = true;
            this.tChartPrimitive.Walls.Right.Shadow.Brush.Visible = true;
            this.tChartPrimitive.Walls.Visible = false;
            this.tChartPrimitive.Zoom.Brush.Color = System.Drawing.Color.LightBlue;
            this.tChartPrimitive.Zoom.Brush.Solid = true;
            this.tChartPrimitive.Zoom.Brush.Visible = true;
            // 
            // tChartStimulus
            // 
            this.tChartStimulus.Aspect.ColorPaletteIndex = 13;
            this.tChartStimulus.Aspect.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            this.tChartStimulus.Axes.Bottom.AxisPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartStimulus.Axes.Bottom.AxisPen.Width = 1;
            this.tChartStimulus.Axes.Bottom.Grid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartStimulus.Axes.Bottom.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartStimulus.Axes.Bottom.Grid.Visible = true;
            this.tChartStimulus.Axes.Bottom.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Axes.Bottom.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulus.Axes.Bottom.Labels.Brush.Solid = true;
            this.tChartStimulus.Axes.Bottom.Labels.Brush.Visible = true;
            this.tChartStimulus.Axes.Bottom.Labels.Font.Bold = false;
            this.tChartStimulus.Axes.Bottom.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Bottom.Labels.Font.Brush.Solid = true;
            this.tChartStimulus.Axes.Bottom.Labels.Font.Brush.Visible = true;
            this.tChartStimulus.Axes.Bottom.Labels.Font.Name = "Arial";
            this.tChartStimulus.Axes.Bottom.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Bottom.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Bottom.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Bottom.Labels.Font.Size = 8;
            this.tChartStimulus.Axes.Bottom.Labels.Font.SizeFloat = 8F;
            this.tChartStimulus.Axes.Bottom.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Axes.Bottom.Labels.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Axes.Bottom.Labels.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Axes.Bottom.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Bottom.Labels.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Bottom.Labels.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Bottom.MinorTicks.Visible = true;
            this.tChartStimulus.Axes.Bottom.Ticks.Length = 2;
            this.tChartStimulus.Axes.Bottom.TicksInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Bottom.TicksInner.Visible = true;
            this.tChartStimulus.Axes.Bottom.Title.Angle = 0;
            this.tChartStimulus.Axes.Bottom.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Axes.Bottom.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulus.Axes.Bottom.Title.Brush.Solid = true;
            this.tChartStimulus.Axes.Bottom.Title.Brush.Visible = true;
            this.tChartStimulus.Axes.Bottom.Title.Font.Bold = false;
            this.tChartStimulus.Axes.Bottom.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Bottom.Title.Font.Brush.Solid = true;
            this.tChartStimulus.Axes.Bottom.Title.Font.Brush.Visible = true;
            this.tChartStimulus.Axes.Bottom.Title.Font.Name = "Arial";
            this.tChartStimulus.Axes.Bottom.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Bottom.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Bottom.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Bottom.Title.Font.Size = 8;
            this.tChartStimulus.Axes.Bottom.Title.Font.SizeFloat = 8F;
            this.tChartStimulus.Axes.Bottom.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Axes.Bottom.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Axes.Bottom.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Axes.Bottom.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Bottom.Title.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Bottom.Title.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Depth.AxisPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Depth.AxisPen.Visible = true;
            this.tChartStimulus.Axes.Depth.Grid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartStimulus.Axes.Depth.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartStimulus.Axes.Depth.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Axes.Depth.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulus.Axes.Depth.Labels.Brush.Solid = true;
            this.tChartStimulus.Axes.Depth.Labels.Brush.Visible = true;
            this.tChartStimulus.Axes.Depth.Labels.Font.Bold = false;
            this.tChartStimulus.Axes.Depth.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Depth.Labels.Font.Brush.Solid = true;
            this.tChartStimulus.Axes.Depth.Labels.Font.Brush.Visible = true;
            this.tChartStimulus.Axes.Depth.Labels.Font.Name = "Arial";
            this.tChartStimulus.Axes.Depth.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Depth.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Depth.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Depth.Labels.Font.Size = 8;
            this.tChartStimulus.Axes.Depth.Labels.Font.SizeFloat = 8F;
            this.tChartStimulus.Axes.Depth.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Axes.Depth.Labels.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Axes.Depth.Labels.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Axes.Depth.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Depth.Labels.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Depth.Labels.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Depth.MinorTicks.Visible = true;
            this.tChartStimulus.Axes.Depth.Ticks.Length = 2;
            this.tChartStimulus.Axes.Depth.TicksInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Depth.TicksInner.Visible = true;
            this.tChartStimulus.Axes.Depth.Title.Angle = 0;
            this.tChartStimulus.Axes.Depth.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Axes.Depth.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulus.Axes.Depth.Title.Brush.Solid = true;
            this.tChartStimulus.Axes.Depth.Title.Brush.Visible = true;
            this.tChartStimulus.Axes.Depth.Title.Font.Bold = false;
            this.tChartStimulus.Axes.Depth.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Depth.Title.Font.Brush.Solid = true;
            this.tChartStimulus.Axes.Depth.Title.Font.Brush.Visible = true;
            this.tChartStimulus.Axes.Depth.Title.Font.Name = "Arial";
            this.tChartStimulus.Axes.Depth.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Depth.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Depth.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Depth.Title.Font.Size = 8;
            this.tChartStimulus.Axes.Depth.Title.Font.SizeFloat = 8F;
            this.tChartStimulus.Axes.Depth.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Axes.Depth.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Axes.Depth.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Axes.Depth.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Depth.Title.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Depth.Title.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.DepthTop.AxisPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.DepthTop.AxisPen.Visible = true;
            this.tChartStimulus.Axes.DepthTop.Grid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartStimulus.Axes.DepthTop.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartStimulus.Axes.DepthTop.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Axes.DepthTop.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulus.Axes.DepthTop.Labels.Brush.Solid = true;
            this.tChartStimulus.Axes.DepthTop.Labels.Brush.Visible = true;
            this.tChartStimulus.Axes.DepthTop.Labels.Font.Bold = false;
            this.tChartStimulus.Axes.DepthTop.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.DepthTop.Labels.Font.Brush.Solid = true;
            this.tChartStimulus.Axes.DepthTop.Labels.Font.Brush.Visible = true;
            this.tChartStimulus.Axes.DepthTop.Labels.Font.Name = "Arial";
            this.tChartStimulus.Axes.DepthTop.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.DepthTop.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.DepthTop.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.DepthTop.Labels.Font.Size = 8;
            this.tChartStimulus.Axes.DepthTop.Labels.Font.SizeFloat = 8F;
            this.tChartStimulus.Axes.DepthTop.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Axes.DepthTop.Labels.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Axes.DepthTop.Labels.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Axes.DepthTop.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.DepthTop.Labels.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.DepthTop.Labels.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.DepthTop.MinorTicks.Visible = true;
            this.tChartStimulus.Axes.DepthTop.Ticks.Length = 2;
            this.tChartStimulus.Axes.DepthTop.TicksInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.DepthTop.TicksInner.Visible = true;
            this.tChartStimulus.Axes.DepthTop.Title.Angle = 0;
            this.tChartStimulus.Axes.DepthTop.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Axes.DepthTop.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulus.Axes.DepthTop.Title.Brush.Solid = true;
            this.tChartStimulus.Axes.DepthTop.Title.Brush.Visible = true;
            this.tChartStimulus.Axes.DepthTop.Title.Font.Bold = false;
            this.tChartStimulus.Axes.DepthTop.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.DepthTop.Title.Font.Brush.Solid = true;
            this.tChartStimulus.Axes.DepthTop.Title.Font.Brush.Visible = true;
            this.tChartStimulus.Axes.DepthTop.Title.Font.Name = "Arial";
            this.tChartStimulus.Axes.DepthTop.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.DepthTop.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.DepthTop.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.DepthTop.Title.Font.Size = 8;
            this.tChartStimulus.Axes.DepthTop.Title.Font.SizeFloat = 8F;
            this.tChartStimulus.Axes.DepthTop.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Axes.DepthTop.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Axes.DepthTop.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Axes.DepthTop.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.DepthTop.Title.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.DepthTop.Title.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Left.AxisPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartStimulus.Axes.Left.AxisPen.Visible = true;
            this.tChartStimulus.Axes.Left.AxisPen.Width = 1;
            this.tChartStimulus.Axes.Left.Grid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartStimulus.Axes.Left.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartStimulus.Axes.Left.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Axes.Left.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulus.Axes.Left.Labels.Brush.Solid = true;
            this.tChartStimulus.Axes.Left.Labels.Brush.Visible = true;
            this.tChartStimulus.Axes.Left.Labels.Font.Bold = false;
            this.tChartStimulus.Axes.Left.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Left.Labels.Font.Brush.Solid = true;
            this.tChartStimulus.Axes.Left.Labels.Font.Brush.Visible = true;
            this.tChartStimulus.Axes.Left.Labels.Font.Name = "Arial";
            this.tChartStimulus.Axes.Left.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Left.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Left.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Left.Labels.Font.Size = 8;
            this.tChartStimulus.Axes.Left.Labels.Font.SizeFloat = 8F;
            this.tChartStimulus.Axes.Left.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Axes.Left.Labels.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Axes.Left.Labels.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Axes.Left.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Left.Labels.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Left.Labels.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Left.MinorTicks.Visible = true;
            this.tChartStimulus.Axes.Left.Ticks.Length = 2;
            this.tChartStimulus.Axes.Left.TicksInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Left.TicksInner.Visible = true;
            this.tChartStimulus.Axes.Left.Title.Angle = 90;
            this.tChartStimulus.Axes.Left.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Axes.Left.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulus.Axes.Left.Title.Brush.Solid = true;
            this.tChartStimulus.Axes.Left.Title.Brush.Visible = true;
            this.tChartStimulus.Axes.Left.Title.Font.Bold = false;
            this.tChartStimulus.Axes.Left.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Left.Title.Font.Brush.Solid = true;
            this.tChartStimulus.Axes.Left.Title.Font.Brush.Visible = true;
            this.tChartStimulus.Axes.Left.Title.Font.Name = "Arial";
            this.tChartStimulus.Axes.Left.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Left.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Left.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Left.Title.Font.Size = 8;
            this.tChartStimulus.Axes.Left.Title.Font.SizeFloat = 8F;
            this.tChartStimulus.Axes.Left.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Axes.Left.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Axes.Left.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Axes.Left.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Left.Title.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Left.Title.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Right.AxisPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Right.AxisPen.Visible = true;
            this.tChartStimulus.Axes.Right.Grid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartStimulus.Axes.Right.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartStimulus.Axes.Right.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Axes.Right.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulus.Axes.Right.Labels.Brush.Solid = true;
            this.tChartStimulus.Axes.Right.Labels.Brush.Visible = true;
            this.tChartStimulus.Axes.Right.Labels.Font.Bold = false;
            this.tChartStimulus.Axes.Right.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Right.Labels.Font.Brush.Solid = true;
            this.tChartStimulus.Axes.Right.Labels.Font.Brush.Visible = true;
            this.tChartStimulus.Axes.Right.Labels.Font.Name = "Arial";
            this.tChartStimulus.Axes.Right.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Right.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Right.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Right.Labels.Font.Size = 8;
            this.tChartStimulus.Axes.Right.Labels.Font.SizeFloat = 8F;
            this.tChartStimulus.Axes.Right.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Axes.Right.Labels.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Axes.Right.Labels.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Axes.Right.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Right.Labels.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Right.Labels.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Right.MinorTicks.Visible = true;
            this.tChartStimulus.Axes.Right.Ticks.Length = 2;
            this.tChartStimulus.Axes.Right.TicksInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Right.TicksInner.Visible = true;
            this.tChartStimulus.Axes.Right.Title.Angle = 270;
            this.tChartStimulus.Axes.Right.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Axes.Right.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulus.Axes.Right.Title.Brush.Solid = true;
            this.tChartStimulus.Axes.Right.Title.Brush.Visible = true;
            this.tChartStimulus.Axes.Right.Title.Font.Bold = false;
            this.tChartStimulus.Axes.Right.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Right.Title.Font.Brush.Solid = true;
            this.tChartStimulus.Axes.Right.Title.Font.Brush.Visible = true;
            this.tChartStimulus.Axes.Right.Title.Font.Name = "Arial";
            this.tChartStimulus.Axes.Right.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Right.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Right.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Right.Title.Font.Size = 8;
            this.tChartStimulus.Axes.Right.Title.Font.SizeFloat = 8F;
            this.tChartStimulus.Axes.Right.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Axes.Right.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Axes.Right.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Axes.Right.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Right.Title.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Right.Title.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Top.AxisPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Top.Grid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartStimulus.Axes.Top.Grid.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            this.tChartStimulus.Axes.Top.Labels.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Axes.Top.Labels.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulus.Axes.Top.Labels.Brush.Solid = true;
            this.tChartStimulus.Axes.Top.Labels.Brush.Visible = true;
            this.tChartStimulus.Axes.Top.Labels.Font.Bold = false;
            this.tChartStimulus.Axes.Top.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Top.Labels.Font.Brush.Solid = true;
            this.tChartStimulus.Axes.Top.Labels.Font.Brush.Visible = true;
            this.tChartStimulus.Axes.Top.Labels.Font.Name = "Arial";
            this.tChartStimulus.Axes.Top.Labels.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Top.Labels.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Top.Labels.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Top.Labels.Font.Size = 8;
            this.tChartStimulus.Axes.Top.Labels.Font.SizeFloat = 8F;
            this.tChartStimulus.Axes.Top.Labels.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Axes.Top.Labels.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Axes.Top.Labels.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Axes.Top.Labels.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Top.Labels.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Top.Labels.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Top.MinorTicks.Visible = true;
            this.tChartStimulus.Axes.Top.Ticks.Length = 2;
            this.tChartStimulus.Axes.Top.TicksInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Top.TicksInner.Visible = true;
            this.tChartStimulus.Axes.Top.Title.Angle = 0;
            this.tChartStimulus.Axes.Top.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Axes.Top.Title.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulus.Axes.Top.Title.Brush.Solid = true;
            this.tChartStimulus.Axes.Top.Title.Brush.Visible = true;
            this.tChartStimulus.Axes.Top.Title.Font.Bold = false;
            this.tChartStimulus.Axes.Top.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Axes.Top.Title.Font.Brush.Solid = true;
            this.tChartStimulus.Axes.Top.Title.Font.Brush.Visible = true;
            this.tChartStimulus.Axes.Top.Title.Font.Name = "Arial";
            this.tChartStimulus.Axes.Top.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Top.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Top.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Axes.Top.Title.Font.Size = 8;
            this.tChartStimulus.Axes.Top.Title.Font.SizeFloat = 8F;
            this.tChartStimulus.Axes.Top.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Axes.Top.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Axes.Top.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Axes.Top.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Axes.Top.Title.Shadow.Brush.Solid = true;
            this.tChartStimulus.Axes.Top.Title.Shadow.Brush.Visible = true;
            this.tChartStimulus.Footer.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Footer.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulus.Footer.Brush.Solid = true;
            this.tChartStimulus.Footer.Brush.Visible = true;
            this.tChartStimulus.Footer.Font.Bold = false;
            this.tChartStimulus.Footer.Font.Brush.Color = System.Drawing.Color.Red;
            this.tChartStimulus.Footer.Font.Brush.Solid = true;
            this.tChartStimulus.Footer.Font.Brush.Visible = true;
            this.tChartStimulus.Footer.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Footer.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Footer.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Footer.Font.Size = 8;
            this.tChartStimulus.Footer.Font.SizeFloat = 8F;
            this.tChartStimulus.Footer.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Footer.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Footer.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Footer.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Footer.Shadow.Brush.Solid = true;
            this.tChartStimulus.Footer.Shadow.Brush.Visible = true;
            this.tChartStimulus.Header.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Header.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.tChartStimulus.Header.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Header.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Header.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulus.Header.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulus.Header.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartStimulus.Header.Brush.Solid = true;
            this.tChartStimulus.Header.Brush.Visible = true;
            this.tChartStimulus.Header.Font.Bold = false;
            this.tChartStimulus.Header.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(255)))));
            this.tChartStimulus.Header.Font.Brush.Solid = true;
            this.tChartStimulus.Header.Font.Brush.Visible = true;
            this.tChartStimulus.Header.Font.Name = "Arial";
            this.tChartStimulus.Header.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Header.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Header.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Header.Font.Shadow.Height = 0;
            this.tChartStimulus.Header.Font.Shadow.Width = 0;
            this.tChartStimulus.Header.Font.Size = 8;
            this.tChartStimulus.Header.Font.SizeFloat = 8F;
            this.tChartStimulus.Header.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Header.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Header.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Header.Pen.Visible = false;
            this.tChartStimulus.Header.Shadow.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(169)))), ((int)(((byte)(169)))));
            this.tChartStimulus.Header.Shadow.Brush.Solid = true;
            this.tChartStimulus.Header.Shadow.Brush.Visible = true;
            this.tChartStimulus.Header.Shadow.Height = 0;
            this.tChartStimulus.Header.Shadow.Width = 0;
            this.tChartStimulus.Header.Visible = false;
            this.tChartStimulus.Legend.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Legend.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulus.Legend.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Legend.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Legend.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulus.Legend.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulus.Legend.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartStimulus.Legend.Brush.Solid = true;
            this.tChartStimulus.Legend.Brush.Visible = true;
            this.tChartStimulus.Legend.Font.Bold = false;
            this.tChartStimulus.Legend.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Legend.Font.Brush.Solid = true;
            this.tChartStimulus.Legend.Font.Brush.Visible = true;
            this.tChartStimulus.Legend.Font.Name = "Arial";
            this.tChartStimulus.Legend.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Legend.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Legend.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Legend.Font.Size = 8;
            this.tChartStimulus.Legend.Font.SizeFloat = 8F;
            this.tChartStimulus.Legend.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Legend.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Legend.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Legend.Pen.Visible = true;
            this.tChartStimulus.Legend.Shadow.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Legend.Shadow.Brush.Solid = true;
            this.tChartStimulus.Legend.Shadow.Brush.Visible = true;
            this.tChartStimulus.Legend.Symbol.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Legend.Symbol.Shadow.Brush.Solid = true;
            this.tChartStimulus.Legend.Symbol.Shadow.Brush.Visible = true;
            this.tChartStimulus.Legend.Title.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Legend.Title.Brush.Color = System.Drawing.Color.White;
            this.tChartStimulus.Legend.Title.Brush.Solid = true;
            this.tChartStimulus.Legend.Title.Brush.Visible = true;
            this.tChartStimulus.Legend.Title.Font.Bold = true;
            this.tChartStimulus.Legend.Title.Font.Brush.Color = System.Drawing.Color.Black;
            this.tChartStimulus.Legend.Title.Font.Brush.Solid = true;
            this.tChartStimulus.Legend.Title.Font.Brush.Visible = true;
            this.tChartStimulus.Legend.Title.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Legend.Title.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.Legend.Title.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.Legend.Title.Font.Size = 8;
            this.tChartStimulus.Legend.Title.Font.SizeFloat = 8F;
            this.tChartStimulus.Legend.Title.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Legend.Title.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Legend.Title.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Legend.Title.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Legend.Title.Shadow.Brush.Solid = true;
            this.tChartStimulus.Legend.Title.Shadow.Brush.Visible = true;
            this.tChartStimulus.Legend.Transparent = false;
            this.tChartStimulus.Legend.Visible = false;
            this.tChartStimulus.Location = new System.Drawing.Point(126, 318);
            this.tChartStimulus.Name = "tChartStimulus";
            this.tChartStimulus.Panel.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Panel.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.tChartStimulus.Panel.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Panel.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Panel.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulus.Panel.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulus.Panel.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartStimulus.Panel.Brush.Gradient.UseMiddle = false;
            this.tChartStimulus.Panel.Brush.Solid = true;
            this.tChartStimulus.Panel.Brush.Visible = true;
            this.tChartStimulus.Panel.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Panel.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Panel.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Panel.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Panel.Shadow.Brush.Solid = true;
            this.tChartStimulus.Panel.Shadow.Brush.Visible = true;
            this.tChartStimulus.Panel.Shadow.Height = 0;
            this.tChartStimulus.Panel.Shadow.Width = 0;
            this.tChartStimulus.Size = new System.Drawing.Size(619, 208);
            this.tChartStimulus.SubFooter.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.SubFooter.Brush.Color = System.Drawing.Color.Silver;
            this.tChartStimulus.SubFooter.Brush.Solid = true;
            this.tChartStimulus.SubFooter.Brush.Visible = true;
            this.tChartStimulus.SubFooter.Font.Bold = false;
            this.tChartStimulus.SubFooter.Font.Brush.Color = System.Drawing.Color.Red;
            this.tChartStimulus.SubFooter.Font.Brush.Solid = true;
            this.tChartStimulus.SubFooter.Font.Brush.Visible = true;
            this.tChartStimulus.SubFooter.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.SubFooter.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.SubFooter.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.SubFooter.Font.Size = 8;
            this.tChartStimulus.SubFooter.Font.SizeFloat = 8F;
            this.tChartStimulus.SubFooter.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.SubFooter.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.SubFooter.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.SubFooter.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.SubFooter.Shadow.Brush.Solid = true;
            this.tChartStimulus.SubFooter.Shadow.Brush.Visible = true;
            this.tChartStimulus.SubHeader.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.SubHeader.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.tChartStimulus.SubHeader.Brush.Solid = true;
            this.tChartStimulus.SubHeader.Brush.Visible = true;
            this.tChartStimulus.SubHeader.Font.Bold = false;
            this.tChartStimulus.SubHeader.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartStimulus.SubHeader.Font.Brush.Solid = true;
            this.tChartStimulus.SubHeader.Font.Brush.Visible = true;
            this.tChartStimulus.SubHeader.Font.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.SubHeader.Font.Shadow.Brush.Solid = true;
            this.tChartStimulus.SubHeader.Font.Shadow.Brush.Visible = true;
            this.tChartStimulus.SubHeader.Font.Size = 12;
            this.tChartStimulus.SubHeader.Font.SizeFloat = 12F;
            this.tChartStimulus.SubHeader.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.SubHeader.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.SubHeader.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.SubHeader.Shadow.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(169)))), ((int)(((byte)(169)))));
            this.tChartStimulus.SubHeader.Shadow.Brush.Solid = true;
            this.tChartStimulus.SubHeader.Shadow.Brush.Visible = true;
            this.tChartStimulus.TabIndex = 16;
            this.tChartStimulus.Tools.Add(this.axisScroll1);
            this.tChartStimulus.Walls.Back.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Walls.Back.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.tChartStimulus.Walls.Back.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Walls.Back.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Walls.Back.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulus.Walls.Back.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulus.Walls.Back.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartStimulus.Walls.Back.Brush.Gradient.Visible = false;
            this.tChartStimulus.Walls.Back.Brush.Solid = true;
            this.tChartStimulus.Walls.Back.Brush.Visible = false;
            this.tChartStimulus.Walls.Back.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Walls.Back.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Walls.Back.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Walls.Back.Pen.Visible = false;
            this.tChartStimulus.Walls.Back.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Walls.Back.Shadow.Brush.Solid = true;
            this.tChartStimulus.Walls.Back.Shadow.Brush.Visible = true;
            this.tChartStimulus.Walls.Bottom.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Walls.Bottom.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartStimulus.Walls.Bottom.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Walls.Bottom.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Walls.Bottom.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulus.Walls.Bottom.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulus.Walls.Bottom.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartStimulus.Walls.Bottom.Brush.Solid = true;
            this.tChartStimulus.Walls.Bottom.Brush.Visible = true;
            this.tChartStimulus.Walls.Bottom.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Walls.Bottom.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Walls.Bottom.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Walls.Bottom.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Walls.Bottom.Shadow.Brush.Solid = true;
            this.tChartStimulus.Walls.Bottom.Shadow.Brush.Visible = true;
            this.tChartStimulus.Walls.Bottom.Visible = false;
            this.tChartStimulus.Walls.Left.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Walls.Left.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(224)))));
            this.tChartStimulus.Walls.Left.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Walls.Left.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Walls.Left.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulus.Walls.Left.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulus.Walls.Left.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartStimulus.Walls.Left.Brush.Solid = true;
            this.tChartStimulus.Walls.Left.Brush.Visible = true;
            this.tChartStimulus.Walls.Left.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Walls.Left.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Walls.Left.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Walls.Left.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Walls.Left.Shadow.Brush.Solid = true;
            this.tChartStimulus.Walls.Left.Shadow.Brush.Visible = true;
            this.tChartStimulus.Walls.Left.Visible = false;
            this.tChartStimulus.Walls.Right.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartStimulus.Walls.Right.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.tChartStimulus.Walls.Right.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Walls.Right.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tChartStimulus.Walls.Right.Brush.Gradient.SigmaFocus = 0F;
            this.tChartStimulus.Walls.Right.Brush.Gradient.SigmaScale = 0F;
            this.tChartStimulus.Walls.Right.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartStimulus.Walls.Right.Brush.Solid = true;
            this.tChartStimulus.Walls.Right.Brush.Visible = true;
            this.tChartStimulus.Walls.Right.ImageBevel.Brush.Color = System.Drawing.Color.LightGray;
            this.tChartStimulus.Walls.Right.ImageBevel.Brush.Solid = true;
            this.tChartStimulus.Walls.Right.ImageBevel.Brush.Visible = true;
            this.tChartStimulus.Walls.Right.Shadow.Brush.Color = System.Drawing.Color.DarkGray;
            this.tChartStimulus.Walls.Right.Shadow.Brush.Solid = true;
            this.tChartStimulus.Walls.Right.Shadow.Brush.Visible = true;
            this.tChartStimulus.Walls.Visible = false;
            this.tChartStimulus.Zoom.Brush.Color = System.Drawing.Color.LightBlue;
            this.tChartStimulus.Zoom.Brush.Solid = true;
            this.tChartStimulus.Zoom.Brush.Visible = true;
            // 
            // axisScroll1
            // 
            this.axisScroll1.Cursor = System.Windows.Forms.Cursors.Hand;
            // 
            // panelTrash
            // 
            this.panelTrash.AllowDrop = true;
            this.panelTrash.BackColor = System.Drawing.Color.Transparent;
            this.panelTrash.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelTrash.BackgroundImage")));
            this.panelTrash.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panelTrash.Location = new System.Drawing.Point(25, 245);
            this.panelTrash.Name = "panelTrash";
            this.panelTrash.Size = new System.Drawing.Size(71, 68);
            this.panelTrash.TabIndex = 4;
            // 
            // StimulusDefinitionView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.panelMover);
            this.Name = "StimulusDefinitionView";
            this.Size = new System.Drawing.Size(760, 573);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.panelMover.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
