using System;

namespace Branelor.StimulationTool
{
    partial class PrimitiveUIConstant
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            this.labelAmplitude = new global::System.Windows.Forms.Label();
            this.labelDuration = new global::System.Windows.Forms.Label();
            this.numericUpDownHours = new global::System.Windows.Forms.NumericUpDown();
            this.numericUpDownAmplitude = new global::System.Windows.Forms.NumericUpDown();
            this.label1 = new global::System.Windows.Forms.Label();
            this.label2 = new global::System.Windows.Forms.Label();
            this.numericUpDownMinutes = new global::System.Windows.Forms.NumericUpDown();
            this.label5 = new global::System.Windows.Forms.Label();
            this.numericUpDownSeconds = new global::System.Windows.Forms.NumericUpDown();
            this.label6 = new global::System.Windows.Forms.Label();
            this.numericUpDownMilliSeconds = new global::System.Windows.Forms.NumericUpDown();
            this.label7 = new global::System.Windows.Forms.Label();
            this.numericUpDownMicroSeconds = new global::System.Windows.Forms.NumericUpDown();
            this.toolTip1 = new global::System.Windows.Forms.ToolTip(this.components);
            this.toolStrip = new global::System.Windows.Forms.ToolStrip();
            this.toolStripButtonSaveAsDefault = new global::System.Windows.Forms.ToolStripButton();
            this.toolStripButtonMarker = new global::System.Windows.Forms.ToolStripButton();
            ((global::System.ComponentModel.ISupportInitialize)(this.numericUpDownHours)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.numericUpDownAmplitude)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.numericUpDownMinutes)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.numericUpDownSeconds)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.numericUpDownMilliSeconds)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.numericUpDownMicroSeconds)).BeginInit();
            this.toolStrip.SuspendLayout();
            base.SuspendLayout();
            this.labelAmplitude.AutoSize = true;
            this.labelAmplitude.Location = new global::System.Drawing.Point(15, 67);
            this.labelAmplitude.Name = "labelAmplitude";
            this.labelAmplitude.Size = new global::System.Drawing.Size(77, 13);
            this.labelAmplitude.TabIndex = 22;
            this.labelAmplitude.Text = "Amplitude [mV]";
            this.labelDuration.AutoSize = true;
            this.labelDuration.Location = new global::System.Drawing.Point(15, 37);
            this.labelDuration.Name = "labelDuration";
            this.labelDuration.Size = new global::System.Drawing.Size(47, 13);
            this.labelDuration.TabIndex = 21;
            this.labelDuration.Text = "Duration";
            this.numericUpDownHours.Location = new global::System.Drawing.Point(96, 34);
            this.numericUpDownHours.Name = "numericUpDownHours";
            this.numericUpDownHours.Size = new global::System.Drawing.Size(41, 20);
            this.numericUpDownHours.TabIndex = 0;
            this.numericUpDownHours.ValueChanged += new global::System.EventHandler(this.numericUpDownDuration_ValueChanged);
            this.numericUpDownAmplitude.Location = new global::System.Drawing.Point(96, 64);
            this.numericUpDownAmplitude.Minimum = new decimal(new int[]
            {
                100,
                0,
                0,
                -2147483648
			});
            this.numericUpDownAmplitude.Name = "numericUpDownAmplitude";
            this.numericUpDownAmplitude.Size = new global::System.Drawing.Size(87, 20);
            this.numericUpDownAmplitude.TabIndex = 10;
            this.numericUpDownAmplitude.ValueChanged += new global::System.EventHandler(this.numericUpDownAmplitude_ValueChanged);
            this.label1.AutoSize = true;
            this.label1.Location = new global::System.Drawing.Point(110, 17);
            this.label1.Name = "label1";
            this.label1.Size = new global::System.Drawing.Size(13, 13);
            this.label1.TabIndex = 23;
            this.label1.Text = "h";
            this.label2.AutoSize = true;
            this.label2.Location = new global::System.Drawing.Point(155, 17);
            this.label2.Name = "label2";
            this.label2.Size = new global::System.Drawing.Size(15, 13);
            this.label2.TabIndex = 25;
            this.label2.Text = "m";
            this.numericUpDownMinutes.Location = new global::System.Drawing.Point(142, 34);
            this.numericUpDownMinutes.Maximum = new decimal(new int[]
            {
                60,
                0,
                0,
                0
			});
            this.numericUpDownMinutes.Name = "numericUpDownMinutes";
            this.numericUpDownMinutes.Size = new global::System.Drawing.Size(41, 20);
            this.numericUpDownMinutes.TabIndex = 2;
            this.numericUpDownMinutes.ValueChanged += new global::System.EventHandler(this.numericUpDownDuration_ValueChanged);
            this.label5.AutoSize = true;
            this.label5.Location = new global::System.Drawing.Point(202, 17);
            this.label5.Name = "label5";
            this.label5.Size = new global::System.Drawing.Size(12, 13);
            this.label5.TabIndex = 27;
            this.label5.Text = "s";
            this.numericUpDownSeconds.Location = new global::System.Drawing.Point(188, 34);
            this.numericUpDownSeconds.Maximum = new decimal(new int[]
            {
                60,
                0,
                0,
                0
			});
            this.numericUpDownSeconds.Name = "numericUpDownSeconds";
            this.numericUpDownSeconds.Size = new global::System.Drawing.Size(41, 20);
            this.numericUpDownSeconds.TabIndex = 4;
            this.numericUpDownSeconds.ValueChanged += new global::System.EventHandler(this.numericUpDownDuration_ValueChanged);
            this.label6.AutoSize = true;
            this.label6.Location = new global::System.Drawing.Point(244, 17);
            this.label6.Name = "label6";
            this.label6.Size = new global::System.Drawing.Size(20, 13);
            this.label6.TabIndex = 29;
            this.label6.Text = "ms";
            this.numericUpDownMilliSeconds.Location = new global::System.Drawing.Point(234, 34);
            this.numericUpDownMilliSeconds.Maximum = new decimal(new int[]
            {
                1000,
                0,
                0,
                0
			});
            this.numericUpDownMilliSeconds.Name = "numericUpDownMilliSeconds";
            this.numericUpDownMilliSeconds.Size = new global::System.Drawing.Size(41, 20);
            this.numericUpDownMilliSeconds.TabIndex = 6;
            this.numericUpDownMilliSeconds.ValueChanged += new global::System.EventHandler(this.numericUpDownDuration_ValueChanged);
            this.label7.AutoSize = true;
            this.label7.Location = new global::System.Drawing.Point(291, 17);
            this.label7.Name = "label7";
            this.label7.Size = new global::System.Drawing.Size(18, 13);
            this.label7.TabIndex = 31;
            this.label7.Text = "µs";
            this.numericUpDownMicroSeconds.Location = new global::System.Drawing.Point(280, 34);
            this.numericUpDownMicroSeconds.Maximum = new decimal(new int[]
            {
                1000,
                0,
                0,
                0
			});
            this.numericUpDownMicroSeconds.Name = "numericUpDownMicroSeconds";
            this.numericUpDownMicroSeconds.Size = new global::System.Drawing.Size(41, 20);
            this.numericUpDownMicroSeconds.TabIndex = 8;
            this.numericUpDownMicroSeconds.ValueChanged += new global::System.EventHandler(this.numericUpDownDuration_ValueChanged);
            this.toolStrip.BackColor = global::System.Drawing.SystemColors.Control;
            this.toolStrip.Dock = global::System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip.GripStyle = global::System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[]
            {
                this.toolStripButtonSaveAsDefault,
                this.toolStripButtonMarker
			});
            this.toolStrip.Location = new global::System.Drawing.Point(0, 189);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new global::System.Drawing.Size(340, 31);
            this.toolStrip.TabIndex = 53;
            this.toolStrip.Text = "toolStrip";
            this.toolStripButtonSaveAsDefault.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSaveAsDefault.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_save;
            this.toolStripButtonSaveAsDefault.ImageScaling = global::System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSaveAsDefault.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.toolStripButtonSaveAsDefault.Name = "toolStripButtonSaveAsDefault";
            this.toolStripButtonSaveAsDefault.Size = new global::System.Drawing.Size(28, 28);
            this.toolStripButtonSaveAsDefault.Text = "toolStripButton1";
            this.toolStripButtonSaveAsDefault.ToolTipText = "Save primitive as default";
            this.toolStripButtonSaveAsDefault.Click += new global::System.EventHandler(this.toolStripButtonSaveAsDefault_Click);
            this.toolStripButtonMarker.Image = global::Branelor.StimulationTool.Properties.Resources.marker_strikethrough;
            this.toolStripButtonMarker.ImageAlign = global::System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButtonMarker.ImageScaling = global::System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonMarker.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.toolStripButtonMarker.Name = "toolStripButtonMarker";
            this.toolStripButtonMarker.Size = new global::System.Drawing.Size(28, 28);
            this.toolStripButtonMarker.Tag = "";
            this.toolStripButtonMarker.TextAlign = global::System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButtonMarker.ToolTipText = "Set marker signal";
            this.toolStripButtonMarker.Click += new global::System.EventHandler(this.toolStripButtonMarker_Click);
            base.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            base.Controls.Add(this.toolStrip);
            base.Controls.Add(this.label7);
            base.Controls.Add(this.numericUpDownMicroSeconds);
            base.Controls.Add(this.label6);
            base.Controls.Add(this.numericUpDownMilliSeconds);
            base.Controls.Add(this.label5);
            base.Controls.Add(this.numericUpDownSeconds);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.numericUpDownMinutes);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.labelAmplitude);
            base.Controls.Add(this.labelDuration);
            base.Controls.Add(this.numericUpDownHours);
            base.Controls.Add(this.numericUpDownAmplitude);
            base.Name = "PrimitiveUIConstant";
            base.Size = new global::System.Drawing.Size(340, 220);
            ((global::System.ComponentModel.ISupportInitialize)(this.numericUpDownHours)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.numericUpDownAmplitude)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.numericUpDownMinutes)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.numericUpDownSeconds)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.numericUpDownMilliSeconds)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.numericUpDownMicroSeconds)).EndInit();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private global::System.ComponentModel.IContainer components;

        private global::System.Windows.Forms.Label labelAmplitude;

        private global::System.Windows.Forms.Label labelDuration;

        private global::System.Windows.Forms.NumericUpDown numericUpDownHours;

        private global::System.Windows.Forms.NumericUpDown numericUpDownAmplitude;

        private global::System.Windows.Forms.Label label1;

        private global::System.Windows.Forms.Label label2;

        private global::System.Windows.Forms.NumericUpDown numericUpDownMinutes;

        private global::System.Windows.Forms.Label label5;

        private global::System.Windows.Forms.NumericUpDown numericUpDownSeconds;

        private global::System.Windows.Forms.Label label6;

        private global::System.Windows.Forms.NumericUpDown numericUpDownMilliSeconds;

        private global::System.Windows.Forms.Label label7;

        private global::System.Windows.Forms.NumericUpDown numericUpDownMicroSeconds;

        private global::System.Windows.Forms.ToolTip toolTip1;

        private global::System.Windows.Forms.ToolStrip toolStrip;

        private global::System.Windows.Forms.ToolStripButton toolStripButtonSaveAsDefault;

        private global::System.Windows.Forms.ToolStripButton toolStripButtonMarker;
    }
}
