/*
 * Severity levels given to ParseExeption, as when ParserHelper reports a Warning.
 */
namespace CalleNix
{
    public enum ExeptionLevel
    {
        Error,
        Warning,
        Message
    }
}
