/*
 * Reports the outcome of a read or write: no message means success, and a message means failure.
 */
namespace GrapheneCalibIO
{
    public class IOResult
    {
        public bool IsOk { get; }
        public string Message { get; }

        public IOResult()
        {
            IsOk = true;
            Message = string.Empty;
        }

        public IOResult(string msg)
        {
            IsOk = false;
            Message = msg;
        }
    }
}
