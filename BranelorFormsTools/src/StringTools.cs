namespace Branelor.FormsTools
{
  using System;
  using System.Drawing;
  using System.Linq;
  using System.Text;
  using System.Windows.Forms;

  /// <summary>
  /// A series of functions for various string needs
  /// </summary>
  public static class StringTools
  {
    /// <summary>
    /// Convert a long path into a shorter path so that what is displayed can be dropped gracefully.
    /// </summary>
    /// <param name="path">Path.</param>
    /// <param name="availableWidth">Available width.</param>
    /// <param name="textFont">Text font.</param>
    /// <returns>Shortened string.</returns>
    public static string PathShorten(string path, int availableWidth, Font textFont)
    {
      // Splits on backslash only, so a path with forward slashes or no separator is a single
      // token, and that token is also the target.
      var folders = path.Split(new char[] { '\\' }); // parse tokens
      var displayString = new StringBuilder(path.Length);

      var targetString = folders[folders.Length - 1];
      var result = string.Empty;

      // test full string
      Size textSize = TextRenderer.MeasureText(path, textFont);
      // The full path is returned only when it is strictly narrower than availableWidth.
      if (textSize.Width < availableWidth)
      {
        return path;
      }

      // test last string
      textSize = TextRenderer.MeasureText(folders[0] + "\\...\\" + targetString, textFont);
      // If even the first folder plus the last name cannot fit, only the last name is returned,
      // and it may still be wider than availableWidth.
      if (textSize.Width >= availableWidth)

        // well, this will be the smallest anyway
        return targetString;

      for (var index = 0; index < (folders.Length - 1); index++)
      {
        displayString.Append(folders[index] + "\\");
        textSize = TextRenderer.MeasureText(displayString.ToString() + "...\\" + targetString, textFont);
        if (textSize.Width >= availableWidth)
        {
          return result;
        }

        result = displayString.ToString() + "...\\" + targetString;
      }

      return result;
    }
  }
}
