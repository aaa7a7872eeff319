/*
 * View-model state for a trace display: axis ranges, a chart surface, a grid identity, a name,
 * visibility and a selection flag. Each is exposed as a property that raises OnChanged, inherited
 * from ViewModelBase, with its name. Selected, DisplayName and Visibility notify only when the
 * value differs, while XAxisRange and VoltageRange notify on every assignment.
 */
using SciChart.Charting.Visuals;
using SciChart.Data.Model;
using System.Windows;
using WpfTools.MVVM;

namespace ExampleUserControls.Utilities
{
    public class TraceDisplayViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Protected backing properties for the public ones below; writing them directly skips the
        /// change notification.
        /// </summary>
        protected IRange<double> xAxisRange { get; set; }

        protected IRange voltageRange { get; set; }

        protected SciChartSurface plotSurface { get; set; }

        public DisplayIdent DisplayIdent { get; set; }


        private bool selected;
        public bool Selected
        {
            get
            {
                return this.selected;
            }
            set
            {
                if (this.selected != value)
                {
                    this.selected = value;
                    OnChanged("Selected");
                }
            }
        }


        public TraceDisplayViewModelBase()
        {
            // Starts with no grid identity until a caller assigns DisplayIdent.
            DisplayIdent = null;
            this.selected = false;
        }



        public IRange<double> XAxisRange
        {
            get
            {
                return this.xAxisRange;
            }
            set
            {
                this.xAxisRange = value;
                // Raises OnChanged even when the same range is assigned again, so bindings refresh
                // on every set.
                OnChanged(nameof(XAxisRange));
            }
        }

        public IRange VoltageRange
        {
            get
            {
                return this.voltageRange;
            }
            set
            {
                this.voltageRange = value;
                OnChanged(nameof(VoltageRange));
            }
        }

        private string displayName;
        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            set
            {
                if (this.displayName != value)
                {
                    this.displayName = value;
                    OnChanged(nameof(DisplayName));
                }
            }
        }

        private Visibility visibility;
        public Visibility Visibility
        {
            get
            {
                return this.visibility;
            }
            set
            {
                if (this.visibility != value)
                {
                    this.visibility = value;
                    OnChanged(nameof(Visibility));
                }
            }
        }

        public SciChartSurface PlotSurface
        {
            get
            {
                return this.plotSurface;
            }
            set
            {
                // The surface can be set only once. Any assignment while one is already stored is
                // ignored and raises no notification, including an assignment of null.
                if (null == this.plotSurface)
                {
                    this.plotSurface = value;
                    OnChanged(nameof(PlotSurface));
                }
            }
        }
    }
}
