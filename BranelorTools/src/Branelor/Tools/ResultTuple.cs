namespace Branelor.Tools
{
    /// <summary>
    /// The result of an operation (ok or failed) together with a message describing it.
    /// </summary>
    public class ResultTuple
    {
        private bool isOk;

        public ResultTuple(bool isOk, string message)
        {
            this.isOk = isOk;
            Message = message;
        }

        public static ResultTuple CreateOkTuple()
        {
            return new ResultTuple(true, string.Empty);
        }

        public static ResultTuple CreateFailTuple(string message)
        {
            return new ResultTuple(false, message);
        }

        public bool IsOK()
        {
            return isOk;
        }

        public string Message { get; private set; }

        /// <summary>
        /// Marks the result as failed and adds the message on a new line below the ones it holds.
        /// </summary>
        public void AddFailMessage(string message)
        {
            isOk = false;
            Message = string.IsNullOrEmpty(Message) ? message : Message + "\n" + message;
        }
    }
}
