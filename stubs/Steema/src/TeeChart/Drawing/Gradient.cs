// Stand-in for Steema TeeChart's gradient fill, which no registry serves.
namespace Steema.TeeChart.Drawing
{
    using System.Drawing;

    public class Gradient
    {
        public Color StartColor { get; set; }

        public Color MiddleColor { get; set; }

        public Color EndColor { get; set; }

        public float SigmaFocus { get; set; }

        public float SigmaScale { get; set; }

        public bool UseMiddle { get; set; }

        public bool Visible { get; set; }

        public int Transparency { get; set; }
    }
}
