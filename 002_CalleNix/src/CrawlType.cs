/*
 * Distinguishes a Details crawl from a Results crawl; Details is the zero default.
 */
namespace CalleNix
{
    public enum CrawlType
    {
        Details,
        Results
    }
}
