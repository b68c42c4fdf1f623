/*
 * Tells the site's event listings, with search.php or filter.php in the path, from its lot pages,
 * with /categories/ or /e/public/InfoUrl/, after a match on the host.
 */
using HtmlAgilityPack;
using CalleNix.Interfaces;
using CalleNix.Helpers;

namespace CalleNix.Sites.ChinaGuardian {
	static class ChinaGuardianHelper
	{
		public const string site_end_url = "english.cguardian.com";

		public static bool IsChinaGuardianEventPage(SiteCrawlParams crawlParam)
		{
			return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"/(search|filter)\.php");
		}

		public static bool IsChinaGuardianLotPage(SiteCrawlParams crawlParam)
		{
			return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"/categories/|/e/public/InfoUrl/");
		}
	}
}
