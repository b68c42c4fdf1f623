/*
 * Recognises Heritage fine-art URLs and signs in to the site. The two page tests match the URL
 * host against site_end_url and the path against a regex. Heritage_SignIn first does a GET on the
 * login page so the shared cookie container picks up the session cookies. It then POSTs the login
 * form with that same container and loads the reply into the caller's document. Is_SignedIn
 * decides the result; on failure a warning goes onto the given parser.
 */
using HtmlAgilityPack;
using CalleNix.Helpers;
using CalleNix.Interfaces;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace CalleNix.Sites.Heritage
{
	static class HeritageHelper
	{
		public const string site_end_url = "fineart.ha.com";
		const string heritage_username = "YOUR_USERNAME";
		const string heritage_password = "YOUR_PASSWORD";

		public static bool IsHeritageEventPage(SiteCrawlParams crawlParam)
		{
			// The optional group accepts both search.zx and search-results.zx paths.
			return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, "c/search(-results)?.zx");
		}

		public static bool IsHeritageLotPage(SiteCrawlParams crawlParam)
		{
			// Lot pages are recognised by either of two path forms, /c/item.zx or /itm/.
			return RegexHelper.IsMatch(crawlParam.Url.Host, site_end_url) && RegexHelper.IsMatch(crawlParam.Url.AbsolutePath, @"/c/item.zx|/itm/");
		}

		// At some point the site needed you to Login.
		public static bool Heritage_SignIn(ParserBase pb, ref CookieContainer LoginCookies, ref HtmlDocument event_doc)
		{
			// sign in 
			var url = new Uri(@"https://fineart.ha.com/c/login.zx");


			// first request to get the session cookies.
			var resp_string = HTTPHelper.get_html_Get_or_Post_Request(url, LoginCookies);

			// The form body is built by hand as a url-encoded string and sent as UTF-8 bytes.
			var PostData = System.Text.Encoding.UTF8.GetBytes(String.Format("validCheck=valid&source=nav&forceLogin=&loginAction=log-in&username={0}&password={1}&chkRememberPassword=1&loginButton=Sign+in",
				heritage_username, heritage_password));

			var header_cols = new NameValueCollection();
			header_cols.Add("Accept-Encoding", "gzip, deflate, br");
			header_cols.Add("Content-Type", "application/x-www-form-urlencoded");

			// Passing the same LoginCookies sends the session cookies from the first GET along
			// with the login POST.
			var html_resp = HTTPHelper.get_html_Get_or_Post_Request(url, LoginCookies, PostData, headers: header_cols);

			// event_doc is replaced even when sign-in fails, so the caller still receives the page
			// that came back.
			event_doc = new HtmlDocument();
			event_doc.LoadHtml(html_resp);

			if (Is_SignedIn(event_doc))
                return true;

			pb.SetStatus(new ParseExeption(ExeptionLevel.Warning, "Failed to Sing-in."));
			return false;
		}

		public static bool Is_SignedIn(HtmlDocument event_doc)
		{
			// Signed in when the welcome span holds a display name, whatever the account's name.
			var signed_in_node = event_doc.DocumentNode.SelectSingleNode("//li/span[contains(text(),'Welcome')]/span[normalize-space(text())!='']");
			if (signed_in_node != null) return true;
			return false;
		}
	}
}
