/*
 * Declares a class with no members, so it holds no state and does nothing.
 */
using Branelor.Usb;

namespace JaldeVia
{
    public class PropertyCi4600VDI
    {
    }
}
