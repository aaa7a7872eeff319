// Stand-in for Steema TeeChart's chart aspect settings, which no registry serves. Keeps what it is
// given.
namespace Steema.TeeChart
{
    using System.Drawing.Drawing2D;
    using System.Drawing.Text;

    public class Aspect
    {
        public int ColorPaletteIndex { get; set; }

        public SmoothingMode SmoothingMode { get; set; }

        public TextRenderingHint TextRenderingHint { get; set; }
    }
}
