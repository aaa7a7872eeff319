using System.Windows.Controls;

namespace BranelorDisplayControls.DigitalOutGeneratorDisplay
{
    /// <summary>
    /// The preview of the digital out generator (DigitalOutGeneratorDisplayViewModel). A renderer:
    /// a plain control that keeps the view model it is given as DataContext.
    /// </summary>
    public class DigitalOutGeneratorDisplay : UserControl
    {
    }
}
