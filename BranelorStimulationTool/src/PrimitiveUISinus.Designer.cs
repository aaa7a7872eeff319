namespace Branelor.StimulationTool
{
    partial class PrimitiveUISinus
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelAmplitude = new System.Windows.Forms.Label();
            this.labelPeriod = new System.Windows.Forms.Label();
            this.numericUpDownPeriode = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownAmplitude = new System.Windows.Forms.NumericUpDown();
            this.labelCycles = new System.Windows.Forms.Label();
            this.numericUpDownCycles = new System.Windows.Forms.NumericUpDown();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panelCyclesUI = new System.Windows.Forms.Panel();
            this.labelPeriodCycleMod = new System.Windows.Forms.Label();
            this.labelAmplitudeCycleMod = new System.Windows.Forms.Label();
            this.numericUpDownDeltaAmplitude = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownDeltaPeriode = new System.Windows.Forms.NumericUpDown();
            this.labelISI = new System.Windows.Forms.Label();
            this.numericUpDownISI = new System.Windows.Forms.NumericUpDown();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.numericUpDownPhase = new System.Windows.Forms.NumericUpDown();
            this.labelPhase = new System.Windows.Forms.Label();
            this.labelShift = new System.Windows.Forms.Label();
            this.numericUpDownShift = new System.Windows.Forms.NumericUpDown();
            this.toolStripButtonSaveAsDefault = new System.Windows.Forms.ToolStripButton();
            this.buttonOpenCloseCyclesUI = new System.Windows.Forms.Button();
            this.toolStripButtonMarker = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPeriode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownAmplitude)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCycles)).BeginInit();
            this.panelCyclesUI.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDeltaAmplitude)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDeltaPeriode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownISI)).BeginInit();
            this.toolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPhase)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownShift)).BeginInit();
            this.SuspendLayout();
            // 
            // labelAmplitude
            // 
            this.labelAmplitude.AutoSize = true;
            this.labelAmplitude.Location = new System.Drawing.Point(20, 14);
            this.labelAmplitude.Name = "labelAmplitude";
            this.labelAmplitude.Size = new System.Drawing.Size(69, 13);
            this.labelAmplitude.TabIndex = 26;
            this.labelAmplitude.Text = "PP Amp [mV]";
            // 
            // labelPeriod
            // 
            this.labelPeriod.AutoSize = true;
            this.labelPeriod.Location = new System.Drawing.Point(20, 40);
            this.labelPeriod.Name = "labelPeriod";
            this.labelPeriod.Size = new System.Drawing.Size(63, 13);
            this.labelPeriod.TabIndex = 25;
            this.labelPeriod.Text = "Periode [µs]";
            // 
            // numericUpDownPeriode
            // 
            this.numericUpDownPeriode.Location = new System.Drawing.Point(105, 37);
            this.numericUpDownPeriode.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numericUpDownPeriode.Name = "numericUpDownPeriode";
            this.numericUpDownPeriode.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownPeriode.TabIndex = 2;
            this.numericUpDownPeriode.ValueChanged += new System.EventHandler(this.OnPeriodChanged);
            // 
            // numericUpDownAmplitude
            // 
            this.numericUpDownAmplitude.Location = new System.Drawing.Point(105, 11);
            this.numericUpDownAmplitude.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numericUpDownAmplitude.Name = "numericUpDownAmplitude";
            this.numericUpDownAmplitude.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownAmplitude.TabIndex = 0;
            this.numericUpDownAmplitude.ValueChanged += new System.EventHandler(this.OnPropertyChanged);
            // 
            // labelCycles
            // 
            this.labelCycles.AutoSize = true;
            this.labelCycles.Location = new System.Drawing.Point(20, 74);
            this.labelCycles.Name = "labelCycles";
            this.labelCycles.Size = new System.Drawing.Size(38, 13);
            this.labelCycles.TabIndex = 27;
            this.labelCycles.Text = "Cycles";
            // 
            // numericUpDownCycles
            // 
            this.numericUpDownCycles.Location = new System.Drawing.Point(105, 70);
            this.numericUpDownCycles.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.numericUpDownCycles.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownCycles.Name = "numericUpDownCycles";
            this.numericUpDownCycles.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownCycles.TabIndex = 8;
            this.numericUpDownCycles.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownCycles.ValueChanged += new System.EventHandler(this.OnCyclesChanged);
            // 
            // panelCyclesUI
            // 
            this.panelCyclesUI.BackColor = System.Drawing.Color.PaleTurquoise;
            this.panelCyclesUI.Controls.Add(this.labelPeriodCycleMod);
            this.panelCyclesUI.Controls.Add(this.labelAmplitudeCycleMod);
            this.panelCyclesUI.Controls.Add(this.numericUpDownDeltaAmplitude);
            this.panelCyclesUI.Controls.Add(this.numericUpDownDeltaPeriode);
            this.panelCyclesUI.Location = new System.Drawing.Point(0, 122);
            this.panelCyclesUI.Name = "panelCyclesUI";
            this.panelCyclesUI.Size = new System.Drawing.Size(340, 67);
            this.panelCyclesUI.TabIndex = 38;
            // 
            // labelPeriodCycleMod
            // 
            this.labelPeriodCycleMod.AutoSize = true;
            this.labelPeriodCycleMod.Location = new System.Drawing.Point(20, 42);
            this.labelPeriodCycleMod.Name = "labelPeriodCycleMod";
            this.labelPeriodCycleMod.Size = new System.Drawing.Size(63, 13);
            this.labelPeriodCycleMod.TabIndex = 26;
            this.labelPeriodCycleMod.Text = "Periode [µs]";
            // 
            // labelAmplitudeCycleMod
            // 
            this.labelAmplitudeCycleMod.AutoSize = true;
            this.labelAmplitudeCycleMod.Location = new System.Drawing.Point(20, 16);
            this.labelAmplitudeCycleMod.Name = "labelAmplitudeCycleMod";
            this.labelAmplitudeCycleMod.Size = new System.Drawing.Size(69, 13);
            this.labelAmplitudeCycleMod.TabIndex = 24;
            this.labelAmplitudeCycleMod.Text = "PP Amp [mV]";
            // 
            // numericUpDownDeltaAmplitude
            // 
            this.numericUpDownDeltaAmplitude.Location = new System.Drawing.Point(105, 12);
            this.numericUpDownDeltaAmplitude.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numericUpDownDeltaAmplitude.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            this.numericUpDownDeltaAmplitude.Name = "numericUpDownDeltaAmplitude";
            this.numericUpDownDeltaAmplitude.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownDeltaAmplitude.TabIndex = 14;
            this.numericUpDownDeltaAmplitude.ValueChanged += new System.EventHandler(this.OnDeltaAmplitudeChanged);
            // 
            // numericUpDownDeltaPeriode
            // 
            this.numericUpDownDeltaPeriode.Location = new System.Drawing.Point(105, 38);
            this.numericUpDownDeltaPeriode.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numericUpDownDeltaPeriode.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            this.numericUpDownDeltaPeriode.Name = "numericUpDownDeltaPeriode";
            this.numericUpDownDeltaPeriode.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownDeltaPeriode.TabIndex = 16;
            this.numericUpDownDeltaPeriode.ValueChanged += new System.EventHandler(this.OnDeltaPeriodeChanged);
            // 
            // labelISI
            // 
            this.labelISI.AutoSize = true;
            this.labelISI.Location = new System.Drawing.Point(20, 99);
            this.labelISI.Name = "labelISI";
            this.labelISI.Size = new System.Drawing.Size(42, 13);
            this.labelISI.TabIndex = 37;
            this.labelISI.Text = "ISI [ms]";
            // 
            // numericUpDownISI
            // 
            this.numericUpDownISI.Location = new System.Drawing.Point(105, 96);
            this.numericUpDownISI.Maximum = new decimal(new int[] { 2000000, 0, 0, 0 });
            this.numericUpDownISI.Name = "numericUpDownISI";
            this.numericUpDownISI.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownISI.TabIndex = 10;
            this.numericUpDownISI.ValueChanged += new System.EventHandler(this.OnISIChanged);
            // 
            // toolStrip
            // 
            this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonSaveAsDefault,
            this.toolStripButtonMarker});
            this.toolStrip.Location = new System.Drawing.Point(0, 189);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(340, 31);
            this.toolStrip.TabIndex = 51;
            this.toolStrip.Text = "toolStrip";
            // 
            // numericUpDownPhase
            // 
            this.numericUpDownPhase.Increment = new decimal(new int[] { 90, 0, 0, 0 });
            this.numericUpDownPhase.Location = new System.Drawing.Point(259, 37);
            this.numericUpDownPhase.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
            this.numericUpDownPhase.Name = "numericUpDownPhase";
            this.numericUpDownPhase.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownPhase.TabIndex = 6;
            this.numericUpDownPhase.ValueChanged += new System.EventHandler(this.OnPhaseChanged);
            // 
            // labelPhase
            // 
            this.labelPhase.AutoSize = true;
            this.labelPhase.Location = new System.Drawing.Point(204, 40);
            this.labelPhase.Name = "labelPhase";
            this.labelPhase.Size = new System.Drawing.Size(50, 13);
            this.labelPhase.TabIndex = 53;
            this.labelPhase.Text = "Phase [°]";
            // 
            // labelShift
            // 
            this.labelShift.AutoSize = true;
            this.labelShift.Location = new System.Drawing.Point(204, 14);
            this.labelShift.Name = "labelShift";
            this.labelShift.Size = new System.Drawing.Size(28, 13);
            this.labelShift.TabIndex = 54;
            this.labelShift.Text = "Shift";
            this.labelShift.Visible = false;
            // 
            // numericUpDownShift
            // 
            this.numericUpDownShift.DecimalPlaces = 1;
            this.numericUpDownShift.Location = new System.Drawing.Point(259, 11);
            this.numericUpDownShift.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numericUpDownShift.Minimum = new decimal(new int[] { 10000000, 0, 0, -2147483648 });
            this.numericUpDownShift.Name = "numericUpDownShift";
            this.numericUpDownShift.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownShift.TabIndex = 4;
            this.numericUpDownShift.Visible = false;
            this.numericUpDownShift.ValueChanged += new System.EventHandler(this.OnShiftChanged);
            // 
            // toolStripButtonSaveAsDefault
            // 
            this.toolStripButtonSaveAsDefault.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSaveAsDefault.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_save;
            this.toolStripButtonSaveAsDefault.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSaveAsDefault.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSaveAsDefault.Name = "toolStripButtonSaveAsDefault";
            this.toolStripButtonSaveAsDefault.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSaveAsDefault.Text = "toolStripButton1";
            this.toolStripButtonSaveAsDefault.ToolTipText = "Save primitive as default";
            this.toolStripButtonSaveAsDefault.Click += new System.EventHandler(this.OnSaveAsDefault);
            // 
            // buttonOpenCloseCyclesUI
            // 
            this.buttonOpenCloseCyclesUI.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.buttonOpenCloseCyclesUI.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonOpenCloseCyclesUI.Image = global::Branelor.StimulationTool.Properties.Resources.open_close;
            this.buttonOpenCloseCyclesUI.Location = new System.Drawing.Point(176, 69);
            this.buttonOpenCloseCyclesUI.Name = "buttonOpenCloseCyclesUI";
            this.buttonOpenCloseCyclesUI.Size = new System.Drawing.Size(28, 22);
            this.buttonOpenCloseCyclesUI.TabIndex = 12;
            this.toolTip1.SetToolTip(this.buttonOpenCloseCyclesUI, "Open/Close advanced settings");
            this.buttonOpenCloseCyclesUI.UseVisualStyleBackColor = true;
            this.buttonOpenCloseCyclesUI.Click += new System.EventHandler(this.OnOpenCloseCyclesUI);
            // 
            // toolStripButtonMarker
            // 
            this.toolStripButtonMarker.Image = global::Branelor.StimulationTool.Properties.Resources.marker_strikethrough;
            this.toolStripButtonMarker.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButtonMarker.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonMarker.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMarker.Name = "toolStripButtonMarker";
            this.toolStripButtonMarker.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonMarker.Tag = "";
            this.toolStripButtonMarker.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButtonMarker.ToolTipText = "Set marker signal";
            this.toolStripButtonMarker.Click += new System.EventHandler(this.OnSetMarkerSignal);
            // 
            // PrimitiveUISinus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.numericUpDownShift);
            this.Controls.Add(this.labelShift);
            this.Controls.Add(this.labelPhase);
            this.Controls.Add(this.numericUpDownPhase);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.buttonOpenCloseCyclesUI);
            this.Controls.Add(this.panelCyclesUI);
            this.Controls.Add(this.labelISI);
            this.Controls.Add(this.numericUpDownISI);
            this.Controls.Add(this.numericUpDownCycles);
            this.Controls.Add(this.labelCycles);
            this.Controls.Add(this.labelAmplitude);
            this.Controls.Add(this.labelPeriod);
            this.Controls.Add(this.numericUpDownPeriode);
            this.Controls.Add(this.numericUpDownAmplitude);
            this.Name = "PrimitiveUISinus";
            this.Size = new System.Drawing.Size(340, 220);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPeriode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownAmplitude)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCycles)).EndInit();
            this.panelCyclesUI.ResumeLayout(false);
            this.panelCyclesUI.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDeltaAmplitude)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDeltaPeriode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownISI)).EndInit();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPhase)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownShift)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelAmplitude;
        private System.Windows.Forms.Label labelPeriod;
        private System.Windows.Forms.NumericUpDown numericUpDownPeriode;
        private System.Windows.Forms.NumericUpDown numericUpDownAmplitude;
        private System.Windows.Forms.Label labelCycles;
        private System.Windows.Forms.NumericUpDown numericUpDownCycles;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button buttonOpenCloseCyclesUI;
        private System.Windows.Forms.Panel panelCyclesUI;
        private System.Windows.Forms.Label labelAmplitudeCycleMod;
        private System.Windows.Forms.NumericUpDown numericUpDownDeltaAmplitude;
        private System.Windows.Forms.NumericUpDown numericUpDownDeltaPeriode;
        private System.Windows.Forms.Label labelISI;
        private System.Windows.Forms.NumericUpDown numericUpDownISI;
        private System.Windows.Forms.Label labelPeriodCycleMod;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton toolStripButtonSaveAsDefault;
        private System.Windows.Forms.NumericUpDown numericUpDownPhase;
        private System.Windows.Forms.Label labelPhase;
        private System.Windows.Forms.Label labelShift;
        private System.Windows.Forms.NumericUpDown numericUpDownShift;
        private System.Windows.Forms.ToolStripButton toolStripButtonMarker;
    }
}
