// Stand-in for the Xceed WPF Toolkit's SpinDirection (Xceed.Wpf.Toolkit), a control library that no
// registry serves: the way a spinner was turned.
namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection
    {
        Increase,
        Decrease
    }
}
