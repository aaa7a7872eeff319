// Stand-in for Syncfusion's DiagramView (Syncfusion.Windows.Diagram, WPF diagram), a renderer that
// no registry serves: a plain control that keeps its page and settings and offers the events the
// program handles. Save writes a picture of the page.
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Syncfusion.Windows.Diagram
{
    public class DiagramView : Control
    {
        public DiagramPage Page { get; set; } = new DiagramPage();

        /// <summary>
        /// These settings are only stored in this stub and change nothing on the page, unlike
        /// Syncfusion's DiagramView, which routes connectors and snaps nodes by them.
        /// </summary>
        public RoutingMode RoutingMode { get; set; }

        public bool LineRoutingEnabled { get; set; }

        public ConnectionMode NodeMode { get; set; }

        public ConnectionMode PortMode { get; set; }

        public bool SnapToHorizontalGrid { get; set; }

        public bool SnapToVerticalGrid { get; set; }

        public double SnapOffsetX { get; set; }

        public double SnapOffsetY { get; set; }

        public SnapSettings SnapSettings { get; set; }

        public bool IsCopyEnabled { get; set; }

        public bool IsPasteEnabled { get; set; }

        public bool IsCutEnabled { get; set; }

        public bool EnableConnection { get; set; }

        public bool EnableDrawingTools { get; set; }

        /// <summary>
        /// The nodes and connectors the user has selected.
        /// </summary>
        public ObservableCollection<object> SelectionList { get; } = new ObservableCollection<object>();

        /// <summary>
        /// None of the events below is ever raised in this stub, unlike Syncfusion's DiagramView,
        /// which raises them when the user drops, deletes or connects nodes.
        /// </summary>
        public event NodeDroppedEventHandler NodeDrop;

        public event NodeEventHandler NodeDoubleClick;

        public event NodeDeleteEventHandler NodeDeleting;

        public event NodeDeleteEventHandler NodeDeleted;

        public event ConnDragChangedEventHandler ConnectorDragStart;

        public event ConnDragEndChangedEventHandler ConnectorDragEnd;

        public event ConnectorDroppedEventHandler ConnectorDrop;

        public event ConnectionDeleteEventHandler ConnectorDeleting;

        public event ConnectionDeleteEventHandler ConnectorDeleted;

        public event ConnDragEndChangedEventHandler AfterConnectionCreate;

        public event ConnectorCanRemoveSegmentsEventHandler ConnectorCanRemoveSegments;

        public event BeforeCreateConnectionEventHandler BeforeConnectionCreate;

        public event NodeChangedEventHandler HeadNodeChanged;

        public event NodeChangedEventHandler TailNodeChanged;

        public event PreviewConnectorDropEventHandler PreviewConnectorDrop;

        public void Save(string fileName, Rect bounds)
        {
            var bitmap = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(Page);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
