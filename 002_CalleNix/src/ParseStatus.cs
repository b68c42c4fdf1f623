namespace CalleNix
{
    /// <summary>
    /// Parser states exposed through IParser.Status; PreInit is the zero default.
    /// </summary>
    public enum ParseStatus
    {
        PreInit,
        Process,
        Success,
        BelowPriceLimit,
        Error        
    }
}
