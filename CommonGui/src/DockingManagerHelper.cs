using System.Windows;
using NorneMex.Core.Instruments.Contracts;
using Syncfusion.Windows.Diagram;
using Syncfusion.Windows.Tools.Controls;

namespace CommonGui
{
    /// <summary>
    /// Sets up the docking manager of a main window, with the diagram as its first, docked window
    /// beside which the instrument windows dock, and follows the instrument windows being closed.
    /// </summary>
    public class DockingManagerHelper
    {
        private readonly DockingManager dockingManager;
        private readonly DiagramControl diagramControl;

        public DockingManagerHelper(DockingManager dockingManager, DiagramControl diagramControl)
        {
            this.dockingManager = dockingManager;
            this.diagramControl = diagramControl;
        }

        public void InitDockingManager()
        {
            if (!dockingManager.Children.Contains(diagramControl))
            {
                dockingManager.Children.Insert(0, diagramControl);
            }

            DockingManager.SetHeader(diagramControl, "Diagram");
            DockingManager.SetDockAbility(diagramControl, DockAbility.All);
            DockingManager.SetState(diagramControl, DockState.Dock);
        }

        /// <summary>
        /// Docks the tool bar again, wherever the user has moved it.
        /// </summary>
        public static void SetToolBarDockingManagerState(FrameworkElement toolBar)
        {
            DockingManager.SetState(toolBar, DockState.Dock);
        }

        /// <summary>
        /// A closed (hidden) instrument window is marked closed at its instrument, so that the
        /// diagram opens it again on the next double click.
        /// </summary>
        public static void HandleDockStateChanging(FrameworkElement sender, DockStateChangingEventArgs e)
        {
            if (e.NewState == DockState.Hidden && e.OldState != DockState.Hidden && sender?.Tag is InstrumentBase instrument)
            {
                instrument.HandleUiWindowClose(false);
            }
        }
    }
}
