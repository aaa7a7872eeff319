using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// The outcome of connecting two instruments by dragging a connector in the diagram.
    /// </summary>
    public class ConnectorDragEndResultEventArgs : EventArgs
    {
        public ConnectorDragEndResultEventArgs(string errorMessage, bool resultOk)
        {
            this.ErrorMessage = errorMessage;
            this.ResultOk = resultOk;
        }

        public string ErrorMessage { get; }

        public bool ResultOk { get; }
    }
}
