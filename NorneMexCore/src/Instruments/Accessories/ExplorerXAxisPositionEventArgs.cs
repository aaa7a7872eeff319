using System;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Tells the instruments downstream of an explorer that the position on its x axis changed.
    /// </summary>
    public class ExplorerXAxisPositionEventArgs : EventArgs
    {
    }
}
