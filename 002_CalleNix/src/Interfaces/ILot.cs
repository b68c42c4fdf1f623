using System;


namespace CalleNix.Interfaces
{
    /// <summary>
    /// Basic lot data: URL, lot number, currency, realized price as text and a withdrawn flag.
    /// </summary>
    public interface ILot
    {
        Uri URL { get; }
        string LotNum { get; }
        string Currency { get; }
        string Realized { get; }
        bool IsWithdrawn { get; }
    }
}
