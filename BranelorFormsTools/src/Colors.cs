namespace Branelor.FormsTools
{
  using System.Drawing;

  /// <summary>
  /// Provides a pool of distinct trace colors.
  /// </summary>
  public class Colors
  {
    /// <summary>
    /// The colors.
    /// </summary>
    private static readonly Color[] plotTraceColors = { Color.Black, Color.Green, Color.Red, Color.Blue, Color.Orange, Color.YellowGreen, Color.Aqua, Color.Violet, Color.Yellow, Color.Crimson, Color.MediumPurple, Color.Salmon, Color.Chocolate, Color.Olive, Color.Magenta };

    /// <summary>
    /// Array holding info which colors are already used.
    /// </summary>
    private readonly bool[] usedColor = new bool[15];

    /// <summary>
    /// Gets the next unused color.
    /// </summary>
    /// <returns>Next unused color.</returns>
    public Color GetNextUnusedColor()
    {
      // usedColor and plotTraceColors both hold 15 entries, so slot n marks colour n; the first
      // free slot in list order is handed out.
      for (var n = 0; n < this.usedColor.Length; n++)
      {
        if (this.usedColor[n] == false)
        {
          this.usedColor[n] = true;
          return plotTraceColors[n];
        }
      }

      // With all 15 in use, Black is returned without marking a slot, so it can be handed out more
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
    public void Reset()
    {
      for (var n = 0; n < this.usedColor.Length; n++)
      {
        this.usedColor[n] = false;
      }
    }
  }
}
