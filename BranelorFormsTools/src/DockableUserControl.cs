namespace Branelor.FormsTools
{
  using System.Drawing;
  using System.Windows.Forms;
  using Syncfusion.Windows.Forms.Tools;

  public partial class DockableUserControl : UserControl
  {
    /// <summary>
    /// The control icon.
    /// </summary>
    protected Icon controlIcon;

    /// <summary>
    /// The control label.
    /// </summary>
    protected string controlLabel = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="DockableUserControl"/> class.
    /// </summary>
    public DockableUserControl()
    {
      // controlLabel stays empty and controlIcon stays null unless a derived class sets them, and
      // DockLabel and DockIcon return them as they are.
      this.InitializeComponent();
    }
  }
}
