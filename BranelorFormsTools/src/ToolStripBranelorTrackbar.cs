/*
 * Puts a WinForms TrackBar on a ToolStrip by wrapping it in a ToolStripControlHost, which builds
 * the bar once in the base constructor call. Value reads and writes the hosted bar directly. The
 * bar's ValueChanged is hooked in the host's subscribe override and re-raised as this item's own
 * ValueChanged event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Branelor.FormsTools
{
    [DesignerCategory("code"), ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip)]
    public class ToolStripBranelorTrackbar : ToolStripControlHost
    {
        public ToolStripBranelorTrackbar() : base(CreateControlInstance()) { }

        public TrackBar TrackBar
        {
            get
            {
                return Control as TrackBar;
            }
        }

        /// <summary>
        /// With AutoSize off, the bar takes the height the host gives it instead of its own
        /// preferred height; the range is fixed at 10 to 100.
        /// </summary>
        static Control CreateControlInstance()
        {
            return new TrackBar { AutoSize = false,
                                  TickStyle = TickStyle.None,
                                  Minimum = 10,
                                  Maximum = 100
                                  };
        }

        [DefaultValue(0)]
        public int Value
        {
            get
            {
                return TrackBar.Value;
            }
            // TrackBar throws ArgumentOutOfRangeException for values outside Minimum to Maximum,
            // so only 10 to 100 is accepted here.
            set
            {
                TrackBar.Value = value;
            }
        }

        protected override void OnSubscribeControlEvents(Control control)
        {
            base.OnSubscribeControlEvents(control);
            (control as TrackBar).ValueChanged += TrackBar_ValueChanged;
        }

        protected override void OnUnsubscribeControlEvents(Control control)
        {
            base.OnUnsubscribeControlEvents(control);
            (control as TrackBar).ValueChanged -= TrackBar_ValueChanged;
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// The sender passed on is the hosted TrackBar, not this ToolStrip item.
        /// </summary>
        private void TrackBar_ValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
            {
                ValueChanged(sender, e);
            }
        }

        protected override Size DefaultSize
        {
            get
            {
                return new Size(100, 22);
            }
        }


    }

}
