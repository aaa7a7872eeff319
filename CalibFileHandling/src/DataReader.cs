/*
 * Holds the calibration file extension, kept without its leading dot.
 */
namespace CalibFileHandling
{
    public class DataReader
    {
        public static string CalibFileExtension = "gcd";

        public void ReadDevice()
        {
        }
    }
}
