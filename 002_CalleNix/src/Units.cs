namespace CalleNix
{
    /// <summary>
    /// Measurement units; Inch is 0, so default(Units) is Inch.
    /// </summary>
    public enum Units
    {
        Cm = 1,
        Inch = 0
    }
}
