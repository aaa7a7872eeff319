/*
 * Puts a WinForms CheckBox on a ToolStrip through a ToolStripControlHost. Checked and Text read
 * and write the hosted box, so setting Text on this item changes the label the box draws. The
 * box's CheckedChanged is hooked when the host subscribes to its control and re-raised as this
 * item's CheckedChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Branelor.FormsTools
{
    [DesignerCategory("code"), ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip)]
    public class ToolStripCheckBox : ToolStripControlHost
    {
        public ToolStripCheckBox() : base(CreateControlInstance()) { }

        public CheckBox CheckBoxControl
        {
            get
            {
                return Control as CheckBox;
            }
        }

        public bool Checked
        {
            get
            {
                return CheckBoxControl.Checked;
            }
            set
            {
                CheckBoxControl.Checked = value;
            }
        }

        public override string Text {
            get
            {
                return CheckBoxControl.Text;
            }
            set
            {
                CheckBoxControl.Text = value; ;
            }
        }

        static Control CreateControlInstance()
        {
            return new CheckBox();
        }

        /// <summary>
        /// The base host calls this for the control it wraps, and the matching unsubscribe override
        /// removes the same handler.
        /// </summary>
        protected override void OnSubscribeControlEvents(Control c)
        {
            base.OnSubscribeControlEvents(c);
            ((CheckBox)c).CheckedChanged += OnCheckedChanged;
        }

        protected override void OnUnsubscribeControlEvents(Control c)
        {
            base.OnUnsubscribeControlEvents(c);
            ((CheckBox)c).CheckedChanged -= OnCheckedChanged;
        }

        public event EventHandler CheckedChanged;

        /// <summary>
        /// Unlike the trackbar item, handlers receive this ToolStripCheckBox as sender rather than
        /// the inner CheckBox; the null-conditional call skips raising when nobody is subscribed.
        /// </summary>
        private void OnCheckedChanged(object sender, EventArgs e)
        {
            CheckedChanged?.Invoke(this, e);
        }
    }
}
