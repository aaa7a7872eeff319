/*
 * Contract for instruments that accept a minimal pagefile size.
 */
using System;

namespace GalteLio.InstrumentManagement
{
    public interface IInfiniteDisplayInstrument
    {
        void SetMinimalPagefileSize(UInt64 size);
    }
}
