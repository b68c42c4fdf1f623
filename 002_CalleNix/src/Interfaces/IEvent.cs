using System;
using System.Collections.Generic;


namespace CalleNix.Interfaces
{
    /// <summary>
    /// An event's URL, its lots, a HasLots flag and a settable MaxLotsCount.
    /// </summary>
    public interface IEvent
    {
        Uri Url { get; }
        IEnumerable<ILot> Lots { get; }
        bool HasLots { get; }
        int MaxLotsCount { get; set; }
    }
}
