namespace Branelor.StimulationTool
{
    partial class SettingsView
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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.radioButtonCurrent = new System.Windows.Forms.RadioButton();
            this.radioButtonVoltage = new System.Windows.Forms.RadioButton();
            this.labelBlanking = new System.Windows.Forms.Label();
            this.labelDedicated = new System.Windows.Forms.Label();
            this.groupBoxOutput = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBoxArtefactSuppression = new System.Windows.Forms.GroupBox();
            this.checkBoxDedicated = new System.Windows.Forms.CheckBox();
            this.checkBoxBlanking = new System.Windows.Forms.CheckBox();
            this.toolTipBlanking = new System.Windows.Forms.ToolTip(this.components);
            this.toolTipDedicatedElectrodes = new System.Windows.Forms.ToolTip(this.components);
            this.toolTipCurrentMode = new System.Windows.Forms.ToolTip(this.components);
            this.toolTipVoltageMode = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxExperimentStrictness = new System.Windows.Forms.GroupBox();
            this.checkBoxBlockInputWhileRecording = new System.Windows.Forms.CheckBox();
            this.groupBoxOutput.SuspendLayout();
            this.groupBoxArtefactSuppression.SuspendLayout();
            this.groupBoxExperimentStrictness.SuspendLayout();
            this.SuspendLayout();
            // 
            // radioButtonCurrent
            // 
            this.radioButtonCurrent.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButtonCurrent.BackColor = System.Drawing.SystemColors.Control;
            this.radioButtonCurrent.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButtonCurrent.ForeColor = System.Drawing.SystemColors.ControlText;
            this.radioButtonCurrent.Location = new System.Drawing.Point(6, 56);
            this.radioButtonCurrent.Name = "radioButtonCurrent";
            this.radioButtonCurrent.Size = new System.Drawing.Size(101, 30);
            this.radioButtonCurrent.TabIndex = 8;
            this.radioButtonCurrent.Text = "Current";
            this.radioButtonCurrent.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButtonCurrent.UseVisualStyleBackColor = false;
            this.radioButtonCurrent.CheckedChanged += new System.EventHandler(this.OnOutputModeButtonClicked);
            // 
            // radioButtonVoltage
            // 
            this.radioButtonVoltage.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButtonVoltage.BackColor = System.Drawing.Color.LawnGreen;
            this.radioButtonVoltage.Checked = true;
            this.radioButtonVoltage.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButtonVoltage.Location = new System.Drawing.Point(112, 56);
            this.radioButtonVoltage.Name = "radioButtonVoltage";
            this.radioButtonVoltage.Size = new System.Drawing.Size(101, 30);
            this.radioButtonVoltage.TabIndex = 10;
            this.radioButtonVoltage.TabStop = true;
            this.radioButtonVoltage.Text = "Voltage";
            this.radioButtonVoltage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButtonVoltage.UseVisualStyleBackColor = false;
            // 
            // labelBlanking
            // 
            this.labelBlanking.AutoSize = true;
            this.labelBlanking.Location = new System.Drawing.Point(41, 28);
            this.labelBlanking.Name = "labelBlanking";
            this.labelBlanking.Size = new System.Drawing.Size(48, 13);
            this.labelBlanking.TabIndex = 9;
            this.labelBlanking.Text = "Blanking";
            // 
            // labelDedicated
            // 
            this.labelDedicated.AutoSize = true;
            this.labelDedicated.Location = new System.Drawing.Point(41, 65);
            this.labelDedicated.Name = "labelDedicated";
            this.labelDedicated.Size = new System.Drawing.Size(163, 13);
            this.labelDedicated.TabIndex = 10;
            this.labelDedicated.Text = "Dedicated Stimulation Electrodes";
            // 
            // groupBoxOutput
            // 
            this.groupBoxOutput.Controls.Add(this.label1);
            this.groupBoxOutput.Controls.Add(this.radioButtonCurrent);
            this.groupBoxOutput.Controls.Add(this.radioButtonVoltage);
            this.groupBoxOutput.Location = new System.Drawing.Point(8, 102);
            this.groupBoxOutput.Name = "groupBoxOutput";
            this.groupBoxOutput.Size = new System.Drawing.Size(221, 94);
            this.groupBoxOutput.TabIndex = 11;
            this.groupBoxOutput.TabStop = false;
            this.groupBoxOutput.Text = "Output";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(178, 26);
            this.label1.TabIndex = 9;
            this.label1.Text = "Attention: switching output mode will\r\nclear all stimulus definitions !";
            // 
            // groupBoxArtefactSuppression
            // 
            this.groupBoxArtefactSuppression.Controls.Add(this.checkBoxDedicated);
            this.groupBoxArtefactSuppression.Controls.Add(this.checkBoxBlanking);
            this.groupBoxArtefactSuppression.Controls.Add(this.labelDedicated);
            this.groupBoxArtefactSuppression.Controls.Add(this.labelBlanking);
            this.groupBoxArtefactSuppression.Location = new System.Drawing.Point(8, 3);
            this.groupBoxArtefactSuppression.Name = "groupBoxArtefactSuppression";
            this.groupBoxArtefactSuppression.Size = new System.Drawing.Size(221, 94);
            this.groupBoxArtefactSuppression.TabIndex = 12;
            this.groupBoxArtefactSuppression.TabStop = false;
            this.groupBoxArtefactSuppression.Text = "Artefact Suppression";
            // 
            // checkBoxDedicated
            // 
            this.checkBoxDedicated.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxDedicated.BackColor = System.Drawing.Color.LawnGreen;
            this.checkBoxDedicated.Checked = true;
            this.checkBoxDedicated.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDedicated.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_dedicated_stim_electrode;
            this.checkBoxDedicated.Location = new System.Drawing.Point(6, 56);
            this.checkBoxDedicated.Name = "checkBoxDedicated";
            this.checkBoxDedicated.Size = new System.Drawing.Size(30, 30);
            this.checkBoxDedicated.TabIndex = 5;
            this.checkBoxDedicated.UseVisualStyleBackColor = false;
            this.checkBoxDedicated.CheckedChanged += new System.EventHandler(this.OnArtefactSuppressionButtonClicked);
            // 
            // checkBoxBlanking
            // 
            this.checkBoxBlanking.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxBlanking.BackColor = System.Drawing.Color.LawnGreen;
            this.checkBoxBlanking.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.checkBoxBlanking.Checked = true;
            this.checkBoxBlanking.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxBlanking.Image = global::Branelor.StimulationTool.Properties.Resources.CMOS_MEA_Control_bc_stim_suppression;
            this.checkBoxBlanking.Location = new System.Drawing.Point(6, 19);
            this.checkBoxBlanking.Name = "checkBoxBlanking";
            this.checkBoxBlanking.Size = new System.Drawing.Size(29, 30);
            this.checkBoxBlanking.TabIndex = 4;
            this.checkBoxBlanking.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.checkBoxBlanking.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.checkBoxBlanking.UseVisualStyleBackColor = false;
            this.checkBoxBlanking.CheckedChanged += new System.EventHandler(this.OnArtefactSuppressionButtonClicked);
            // 
            // groupBoxExperimentStrictness
            // 
            this.groupBoxExperimentStrictness.Controls.Add(this.checkBoxBlockInputWhileRecording);
            this.groupBoxExperimentStrictness.Location = new System.Drawing.Point(8, 201);
            this.groupBoxExperimentStrictness.Name = "groupBoxExperimentStrictness";
            this.groupBoxExperimentStrictness.Size = new System.Drawing.Size(221, 44);
            this.groupBoxExperimentStrictness.TabIndex = 13;
            this.groupBoxExperimentStrictness.TabStop = false;
            this.groupBoxExperimentStrictness.Text = "Experiment Strictness";
            // 
            // checkBoxBlockInputWhileRecording
            // 
            this.checkBoxBlockInputWhileRecording.AutoSize = true;
            this.checkBoxBlockInputWhileRecording.Checked = true;
            this.checkBoxBlockInputWhileRecording.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxBlockInputWhileRecording.Location = new System.Drawing.Point(10, 19);
            this.checkBoxBlockInputWhileRecording.Name = "checkBoxBlockInputWhileRecording";
            this.checkBoxBlockInputWhileRecording.Size = new System.Drawing.Size(200, 17);
            this.checkBoxBlockInputWhileRecording.TabIndex = 0;
            this.checkBoxBlockInputWhileRecording.Text = "Block user input while recording data";
            this.checkBoxBlockInputWhileRecording.UseVisualStyleBackColor = true;
            this.checkBoxBlockInputWhileRecording.CheckedChanged += new System.EventHandler(this.OnExperimentStrictnessChanged);
            // 
            // SettingsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxExperimentStrictness);
            this.Controls.Add(this.groupBoxArtefactSuppression);
            this.Controls.Add(this.groupBoxOutput);
            this.Name = "SettingsView";
            this.Size = new System.Drawing.Size(237, 254);
            this.groupBoxOutput.ResumeLayout(false);
            this.groupBoxOutput.PerformLayout();
            this.groupBoxArtefactSuppression.ResumeLayout(false);
            this.groupBoxArtefactSuppression.PerformLayout();
            this.groupBoxExperimentStrictness.ResumeLayout(false);
            this.groupBoxExperimentStrictness.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RadioButton radioButtonCurrent;
        private System.Windows.Forms.RadioButton radioButtonVoltage;
        private System.Windows.Forms.CheckBox checkBoxBlanking;
        private System.Windows.Forms.CheckBox checkBoxDedicated;
        private System.Windows.Forms.Label labelBlanking;
        private System.Windows.Forms.Label labelDedicated;
        private System.Windows.Forms.GroupBox groupBoxOutput;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBoxArtefactSuppression;
        private System.Windows.Forms.ToolTip toolTipBlanking;
        private System.Windows.Forms.ToolTip toolTipDedicatedElectrodes;
        private System.Windows.Forms.ToolTip toolTipCurrentMode;
        private System.Windows.Forms.ToolTip toolTipVoltageMode;
        private System.Windows.Forms.GroupBox groupBoxExperimentStrictness;
        private System.Windows.Forms.CheckBox checkBoxBlockInputWhileRecording;
    }
}
