/*
 * Hosts a supplied StimulusDefinitionView in a fixed-size dialog and closes the dialog when the
 * view raises a command, with DialogResult set to OK or Cancel. The form subscribes to the view's
 * EvtControl when a view is attached and unsubscribes before another view is swapped in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.StimulationTool
{
    public class DlgStimulusDefinition : Form
    {
        private System.ComponentModel.IContainer components;

        public int StimulusID { get; private set; }
        public StimulusDefinitionView View { get; private set; }

        public DlgStimulusDefinition(StimulusDefinitionView view, int stimulusID)
        {
            StimulusID = stimulusID;

            // The caption carries the stimulus ID, e.g. "Define Stimulus 3" for ID 3.
            Text = "Define Stimulus " + StimulusID.ToString();

            View = view;
            View.EvtControl += view_EvtControl;

            InitializeComponent();

            this.Controls.Add(View);
        }

        public void SetStimulusDefinitionView(StimulusDefinitionView view, int stimulusID)
        {
            // The old view is unhooked and removed first, so its commands can no longer close this
            // dialog once the new view is attached.
            View.EvtControl -= view_EvtControl;

            this.Controls.Remove(View);
            StimulusID = stimulusID;
            Text = "Define Stimulus " + StimulusID.ToString();

            View = view;
            View.EvtControl += view_EvtControl;
            this.Controls.Add(View);
        }

        /// <summary>
        /// Commands other than CloseDialog and OK are ignored and leave the dialog open.
        /// </summary>
        private void view_EvtControl(StimulusDefinitionView.ControlEventArgs e)
        {
            switch (e.Command)
            {
                case StimulusDefinitionView.EnDefinitionCommand.CloseDialog:
                    DialogResult = DialogResult.Cancel;
                    Close();
                    break;

                case StimulusDefinitionView.EnDefinitionCommand.OK:
                    DialogResult = DialogResult.OK;
                    Close();
                    break;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Taking the view out of Controls before the base close means disposing the form does
            // not dispose the view, which the caller still reaches through View.
            Controls.Remove(View);

            base.OnClosed(e);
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
            this.SuspendLayout();
            // 
            // DlgStimulusDefinition
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(488, 304);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgStimulusDefinition";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

        }
    }
}
