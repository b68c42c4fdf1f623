using System.Collections.Generic;

namespace CalleNix.Interfaces
{
    /// <summary>
    /// Contract for a type that inspects a sequence of lots through CheckLots.
    /// </summary>
    public interface ICheckLotsAfterComplete
    {
        void CheckLots(IEnumerable<ILot> Lots);
    }
}
