namespace Branelor.FormsTools
{
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// Settings class to be used for arranging look of a SelectionGrid using Plot and PictureBox.
  /// </summary>
  public class SettingsGUI
  {
    /// <summary>
    /// The colors.
    /// </summary>
    private static readonly Color[] plotTraceColors = { Color.Black, Color.Green, Color.Blue, Color.Orange, Color.YellowGreen, Color.Aqua, Color.Violet, Color.Yellow, Color.Crimson, Color.MediumPurple, Color.Salmon, Color.Chocolate, Color.Olive, Color.Magenta };

    /// <summary>
    /// Array holding info which colors are already used.
    /// </summary>
    private readonly bool[] usedColor = new bool[14];

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsGUI" /> class.
    /// </summary>
    public SettingsGUI()
    {
      this.ViewBackColor = SystemColors.Control;
      this.ViewPadding = new Padding(0);
      this.ViewBorder = false;
      this.ViewBorderColor = Color.Black;

      // GridControl...
      this.GridBackColor = SystemColors.Control;
      this.GridPadding = new Padding(0);
      this.GridBorder = false;
      this.GridBorderColor = Color.Black;

      // Plot...
      this.PlotBackColor = SystemColors.Control;
      // The grid line colour starts equal to the plot background, so grid lines blend in until
      // this is set.
      this.PlotGridLineColor = SystemColors.Control;
      this.PlotPadding = new Padding(0);
      this.PlotBorder = false;
      this.PlotBorderColor = Color.Black;

      this.PlotAxisXLabel = string.Empty;
      // Spans start at 0 and unit factors at 1.0. The X min and span are long, while both Y axes
      // use double.
      this.PlotAxisXMin = 0;
      this.PlotAxisXSpan = 0;
      this.PlotAxisXUnitFactor = 1.0;

      this.PlotAxisYLabel = string.Empty;
      this.PlotAxisYMin = 0;
      this.PlotAxisYSpan = 0;
      this.PlotAxisYUnitFactor = 1.0;

      this.PlotAxisYrLabel = string.Empty;
      this.PlotAxisY2Min = 0;
      this.PlotAxisY2Span = 0;
      this.PlotAxisY2UnitFactor = 1.0;

      this.PlotAxisColor = Color.Black;
      this.PlotLabelColor = Color.Black;
    }

    /// <summary>
    /// Gets or sets the views background color (color of the surface around a SelectionGrid).
    /// </summary>
    /// <value>The view back color.</value>
    public Color ViewBackColor { get; set; }

    /// <summary>
    /// Gets or sets the views padding.
    /// </summary>
    /// <value>The view padding.</value>
    public Padding ViewPadding { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance displays a view border.
    /// </summary>
    /// <value><c>true</c> if view border; otherwise, <c>false</c>.</value>
    public bool ViewBorder { get; set; }

    /// <summary>
    /// Gets or sets the views border color.
    /// </summary>
    /// <value>The view border color.</value>
    public Color ViewBorderColor { get; set; }

    /// <summary>
    /// Gets or sets the grid back color.
    /// </summary>
    /// <value>The grid back color.</value>
    public Color GridBackColor { get; set; }

    /// <summary>
    /// Gets or sets the grid padding.
    /// </summary>
    /// <value>The grid padding.</value>
    public Padding GridPadding { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to border.
    /// </summary>
    /// <value><c>true</c> if grid border; otherwise, <c>false</c>.</value>
    public bool GridBorder { get; set; }

    /// <summary>
    /// Gets or sets the grid border color.
    /// </summary>
    /// <value>The grid border color.</value>
    public Color GridBorderColor { get; set; }

    /// <summary>
    /// Gets or sets the plot back color.
    /// </summary>
    /// <value>The plot back color.</value>
    public Color PlotBackColor { get; set; }

    /// <summary>
    /// Gets or sets the plot grid line color.
    /// </summary>
    /// <value>The plot grid line color.</value>
    public Color PlotGridLineColor { get; set; }

    /// <summary>
    /// Gets or sets the plot padding.
    /// </summary>
    /// <value>The plot padding.</value>
    public Padding PlotPadding { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to use plot border.
    /// </summary>
    /// <value><c>true</c> if plot border; otherwise, <c>false</c>.</value>
    public bool PlotBorder { get; set; }

    /// <summary>
    /// Gets or sets the plot border color.
    /// </summary>
    /// <value>The plot border color.</value>
    public Color PlotBorderColor { get; set; }

    /// <summary>
    /// Gets or sets the plot axis X label.
    /// </summary>
    /// <value>The plot axis X label.</value>
    public string PlotAxisXLabel { get; set; }

    /// <summary>
    /// Gets or sets the plot axis X mins.
    /// </summary>
    /// <value>The plot axis X min.</value>
    public long PlotAxisXMin { get; set; }

    /// <summary>
    /// Gets or sets the plot axis X span.
    /// </summary>
    /// <value>The plot axis X span.</value>
    public long PlotAxisXSpan { get; set; }

    /// <summary>
    /// Gets or sets the plot axis X unit factor.
    /// </summary>
    /// <value>The plot axis X unit factor.</value>
    public double PlotAxisXUnitFactor { get; set; }

    /// <summary>
    /// Gets or sets the plot axis Y label.
    /// </summary>
    /// <value>The plot axis Y label.</value>
    public string PlotAxisYLabel { get; set; }

    /// <summary>
    /// Gets or sets the plot axis Y mins.
    /// </summary>
    /// <value>The plot axis Y min.</value>
    public double PlotAxisYMin { get; set; }

    /// <summary>
    /// Gets or sets the plot axis Y span.
    /// </summary>
    /// <value>The plot axis Y span.</value>
    public double PlotAxisYSpan { get; set; }

    /// <summary>
    /// Gets or sets the plot axis Y unit factor.
    /// </summary>
    /// <value>The plot axis Y unit factor.</value>
    public double PlotAxisYUnitFactor { get; set; }

    /// <summary>
    /// Gets or sets the plot axis right label.
    /// </summary>
    /// <value>The plot axis right label.</value>
    public string PlotAxisYrLabel { get; set; }

    /// <summary>
    /// Gets or sets the plot axis Y 2 min.
    /// </summary>
    /// <value>The plot axis Y 2 min.</value>
    public double PlotAxisY2Min { get; set; }

    /// <summary>
    /// Gets or sets the plot axis Y 2 span.
    /// </summary>
    /// <value>The plot axis Y 2 span.</value>
    public double PlotAxisY2Span { get; set; }

    /// <summary>
    /// Gets or sets the plot axis Y 2 unit factor.
    /// </summary>
    /// <value>The plot axis Y 2 unit factor.</value>
    public double PlotAxisY2UnitFactor { get; set; }

    /// <summary>
    /// Gets or sets the plot color of the label.
    /// </summary>
    /// <value>The plot color of the label.</value>
    public Color PlotLabelColor { get; set; }

    /// <summary>
    /// Gets or sets the color of the plot axis.
    /// </summary>
    /// <value>The color of the plot axis.</value>
    public Color PlotAxisColor { get; set; }

    /// <summary>
    /// Gets the next unused color.
    /// </summary>
    /// <returns>Next unused color.</returns>
    public Color GetNextUnusedColor()
    {
      // usedColor and plotTraceColors both hold 14 entries, so slot n marks colour n. This pool
      // leaves out Red and keeps its flags apart from the Colors class.
      for (var n = 0; n < this.usedColor.Length; n++)
      {
        if (this.usedColor[n] == false)
        {
          this.usedColor[n] = true;
          return plotTraceColors[n];
        }
      }

      // With all 14 in use, Black is returned without marking a slot, so it can be handed out more
      // than once. Black is also the first colour in the pool.
      return Color.Black;
    }

    /// <summary>
    /// Resets the used color.
    /// </summary>
    /// <param name="color">Color.</param>
    public void ResetUsedColor(Color color)
    {
      // Color equality compares the name as well as the ARGB value, so Color.FromArgb(255, 0, 0,
      // 0) does not release Black. A colour outside the pool changes nothing.
      for (var n = 0; n < plotTraceColors.Length; n++)
      {
        if (plotTraceColors[n] == color)
        {
          this.usedColor[n] = false;
          return;
        }
      }
    }

    /// <summary>
    /// Resets all used colors.
    /// </summary>
    public void ResetUsedColor()
    {
      // Clears every flag, so the next GetNextUnusedColor call returns Black again.
      for (var n = 0; n < this.usedColor.Length; n++)
      {
        this.usedColor[n] = false;
      }
    }

    /// <summary>
    /// Gets the trace color for a given index.
    /// </summary>
    /// <returns>Trace color for given ID.</returns>
    /// <param name="ID">Identifier.</param>
    public static Color GetTraceColor(int ID)
    {
      // This ignores the used flags, and IDs wrap every 14: ID 15 gives index 1, Green. A negative
      // ID gives a negative remainder, for example -1 % 14 = -1, and the array access throws.
      var n = ID % plotTraceColors.Length;

      return plotTraceColors[n];
    }
  }
}
