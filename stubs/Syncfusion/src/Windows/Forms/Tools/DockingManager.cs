// Stand-in for Syncfusion.Windows.Forms.Tools.DockingManager (Windows Forms docking), which no
// registry serves. A plain component that keeps the settings it is given; it docks nothing.
namespace Syncfusion.Windows.Forms.Tools
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    public class DockingManager : Component, ISupportInitialize
    {
        public DockingManager(IContainer container)
        {
            container?.Add(this);
        }

        public Font ActiveCaptionFont { get; set; }

        public Font InActiveCaptionFont { get; set; }

        public MemoryStream DockLayoutStream { get; set; }

        public bool DockToFill { get; set; }

        public Control HostControl { get; set; }

        public bool ReduceFlickeringInRtl { get; set; }

        public Collection<CaptionButton> CaptionButtons { get; } = new Collection<CaptionButton>();

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
