using System;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Event data that an explorer read from a file.
    /// </summary>
    public class EventBundlesFromFileEventArgs : EventArgs
    {
    }
}
