// Stand-in for the device library's source of a digital output, of one device family's sources.
namespace Branelor.Usb
{
    public class DigitalSource<T>
    {
        public DigitalSource(T source)
        {
            Source = source;
        }

        public T Source { get; }
    }
}
