/*
 * Event data for a connection error: a code that says what went wrong, and a text message.
 */
using System;

namespace Branelor.ProcessCommunication
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(enErrorCode errorCode, string message)
        {
            ErrorCode = errorCode;
            Message = message;
        }

        public enErrorCode ErrorCode { get; }

        public string Message { get; }
    }
}
