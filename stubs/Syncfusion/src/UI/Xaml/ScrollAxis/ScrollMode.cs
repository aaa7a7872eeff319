// Stand-in for Syncfusion's ScrollMode (Syncfusion.UI.Xaml.ScrollAxis, WPF data grid), which no
// registry serves.
namespace Syncfusion.UI.Xaml.ScrollAxis
{
    public enum ScrollMode
    {
        None,
        Async
    }
}
