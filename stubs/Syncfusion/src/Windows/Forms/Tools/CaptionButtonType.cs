// Stand-in for Syncfusion.Windows.Forms.Tools.CaptionButtonType, which no registry serves.
namespace Syncfusion.Windows.Forms.Tools
{
    public enum CaptionButtonType
    {
        Close,
        Pin,
        Menu,
        Maximize,
        Restore
    }
}
