// Stand-in for Syncfusion.Windows.Forms.Tools.CaptionButton (a button in a docked window's
// caption), which no registry serves. It keeps its type and name.
namespace Syncfusion.Windows.Forms.Tools
{
    public class CaptionButton
    {
        public CaptionButton(CaptionButtonType type, string name)
        {
            Type = type;
            Name = name;
        }

        public CaptionButtonType Type { get; }

        public string Name { get; }
    }
}
