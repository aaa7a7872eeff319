/*
 * Windows Forms picture box that also holds a reference to a primitive.
 */
using System.Windows.Forms;

namespace Branelor.StimulationTool
{
    class PrimitiveItem : PictureBox
    {
        public PrimitiveBaseCore Primitive { get; set; }
    }
}
