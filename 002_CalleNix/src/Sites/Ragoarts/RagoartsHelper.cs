/*
 * Tells Ragoarts event pages from lot pages using regular expressions on the URL. Both accept
 * either of the two hosts in ragoarts_host, and a lot path is an event path with one more segment.
 */
using System.Text.RegularExpressions;

using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.Ragoarts
{
    internal static class RagoartsHelper
    {
        private const string ragoarts_host = @"(ragoarts\.com|ragoarts\.auctionserver\.net)";

        public static bool IsRagoartsEventPage( SiteCrawlParams crawlParam )
        {
            const string event_page_pattern = ragoarts_host + @"/auctions/\d{4}/\d+/\d+/[^\/]+$";

            return  Regex.IsMatch(
                        crawlParam.Url.ToString(),
                        event_page_pattern
                    );
        }

        public static bool IsRagoartsLotPage( SiteCrawlParams crawlParam )
        {
            const string lot_page_pattern = @"/auctions/\d{4}/\d+/\d+/[^\/]+/[^\/]+$";

            // the host doesn't match.
            if ( !Regex.IsMatch(crawlParam.Url.Host, ragoarts_host + @"$") )
                return false;

            // Only AbsolutePath is matched here, so a query string never affects the result, and
            // case is ignored, unlike in the event check.
            return Regex.IsMatch( crawlParam.Url.AbsolutePath, lot_page_pattern, RegexOptions.IgnoreCase );
        }

    }
}
