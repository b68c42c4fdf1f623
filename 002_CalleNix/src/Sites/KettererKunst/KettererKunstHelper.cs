/*
 * Sorts KettererKunst searchform.php and result.php addresses into event pages and lot pages. An
 * event page has an "anr" value without "obnr"; a lot page has both. Those values are read from
 * the POST body when it is non-empty, otherwise from the URL query.
 */
using System.Text;
using System.Collections.Specialized;
using System.Web;
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.KettererKunst
{
	static class KettererKunstHelper
	{
		public static bool IsKettererKunstEventPage(SiteCrawlParams crawlParam)
		{
			if (!is_kettererkunst_link(crawlParam))
                return false;

			string query_string = get_query_string(crawlParam);

			NameValueCollection query_values = HttpUtility.ParseQueryString(query_string);

			return query_values["anr"] != null && query_values["obnr"] == null;
		}

		public static bool IsKettererKunstLotPage(SiteCrawlParams crawlParam)
		{
			if (!is_kettererkunst_link(crawlParam))
                return false;

			string query_string = get_query_string(crawlParam);

			NameValueCollection query_values = HttpUtility.ParseQueryString(query_string);

			return query_values["anr"] != null && query_values["obnr"] != null;
		}

		private static bool is_kettererkunst_link(SiteCrawlParams crawlParam)
		{
			// Host and path must both match; paths other than searchform.php and result.php are
			// rejected.
			return crawlParam.Url.Host.IsMatch("kettererkunst.com") &&
				crawlParam.Url.AbsolutePath.IsMatch("/(searchform|result).php");
		}

		public static string get_query_string(SiteCrawlParams crawlParam)
		{
			string query_string;

			//old http://www.kettererkunst.com/searchform.php?ano=379
			//new https://www.kettererkunst.com/result.php?ano=379&shw=1

			if (crawlParam.PostData != null && crawlParam.PostData.Length > 0)
			{ //new https://www.kettererkunst.com/result.php?ano=379 (POST data instead of query string)
				// A non-empty POST body wins over the URL query and is decoded with the platform
				// default encoding. Url.Query keeps its leading "?", which ParseQueryString skips.
				query_string = Encoding.Default.GetString(crawlParam.PostData);
			}
			else
			{
				query_string = crawlParam.Url.Query;
			}
			return query_string;
		}
	}
}
