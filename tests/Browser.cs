/*
 * Drives the running web application over HTTP the way a browser would, for the tests. One
 * HttpClient with a cookie container carries the session between requests, and Page and Url hold
 * the last response and the address it finally came from. Post rebuilds the form from Page's
 * markup, lays the caller's fields over it and sends it to Url, so Post, Click, PostBack and Pager
 * all act on the last page fetched and need a Get or an earlier post first. Sql reaches the test
 * database directly through the mariadb client, for setting up rows and checking what the pages
 * wrote. The assembly attribute turns off parallel runs, since every test uses the same MES
 * database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PM.Tests
{
	/// <summary>A browser on the running program: keeps the cookies and the last page, posts its form back.</summary>
	public class Browser
	{
		public const string Root = "http://127.0.0.1:8080/PM/";
		readonly HttpClient client;
		public string Page = "";
		public string Url = Root + "Default.aspx";

		public Browser()
		{
			// The cookie container keeps the session cookie, so the Session state the pages rely
			// on lasts across requests.
			client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
		}

		public static Browser SignedIn(string user = "ADMIN")
		{
			Browser b = new Browser();
			// Fetching the sign-in page first gives Post the hidden fields to send with the user
			// ID.
			b.Get("Default.aspx");
			b.Post(new Dictionary<string, string> { { "ttbUserID", user }, { "btnSignIn", "Sign in" } });
			return b;
		}

		public string Get(string path)
		{
			HttpResponseMessage response = client.GetAsync(Root + path).Result;
			// RequestUri is the address after any redirect, so later posts go to the page actually
			// shown.
			Url = response.RequestMessage.RequestUri.ToString();
			return Page = response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>Posts the page's hidden fields, text boxes and selected options, with the given fields over them.</summary>
		public string Post(Dictionary<string, string> fields)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			// Buttons are left out so that only the button named in fields counts as pressed, and
			// unchecked boxes and radios are left out as a browser would; a checked box without a
			// value attribute is sent as "on".
			foreach (Match m in Regex.Matches(Page, "<input[^>]*>"))
			{
				string type = Attr(m.Value, "type"), name = Attr(m.Value, "name");
				if (name == null || type == "submit" || type == "button" || type == "image") continue;
				if ((type == "checkbox" || type == "radio") && !m.Value.Contains("checked")) continue;
				form[name] = WebUtility.HtmlDecode(Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : ""));
			}
			foreach (Match m in Regex.Matches(Page, "<select[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
			{
				// A list posts its option marked selected, or else its first option; a list with
				// no valued option is left out of the form.
				Match selected = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
				Match first = Regex.Match(m.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
				if (selected.Success || first.Success) form[m.Groups[1].Value] = WebUtility.HtmlDecode((selected.Success ? selected : first).Groups[1].Value);
			}
			foreach (Match m in Regex.Matches(Page, "<textarea[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
				form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
			// The caller's fields go last, so they replace whatever value was read from the page.
			foreach (var f in fields) form[f.Key] = f.Value;
			HttpResponseMessage response = client.PostAsync(Url, new FormUrlEncodedContent(form)).Result;
			Url = response.RequestMessage.RequestUri.ToString();
			return Page = response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>Presses a button by its name.</summary>
		public string Click(string name, string value = "x")
		{
			return Post(new Dictionary<string, string> { { name, value } });
		}

		/// <summary>A postback raised by a link or an auto-postback control.</summary>
		public string PostBack(string target, Dictionary<string, string> fields = null)
		{
			// Copying keeps the caller's dictionary unchanged; __EVENTTARGET names the control
			// that raised the postback.
			Dictionary<string, string> all = new Dictionary<string, string>(fields ?? new Dictionary<string, string>());
			all["__EVENTTARGET"] = target;
			all["__EVENTARGUMENT"] = "";
			return Post(all);
		}

		/// <summary>Follows the grid's pager link to a page.</summary>
		public string Pager(string page)
		{
			// Finds the dgdQuery pager link whose text is exactly the page number, written with
			// HTML-encoded quotes as it appears in the markup; when no link matches, the target is
			// "".
			return PostBack(Regex.Match(Page, @"__doPostBack\(&#39;(dgdQuery\$ctl\d+\$ctl\d+)&#39;,&#39;&#39;\)""[^>]*>" + page + "<").Groups[1].Value);
		}

		static string Attr(string tag, string name)
		{
			// The required whitespace before the name keeps, say, "name" from matching inside
			// "data-name".
			Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
			return m.Success ? m.Groups[1].Value : null;
		}

		/// <summary>The text of the element with this id.</summary>
		public string Text(string id)
		{
			// Returns only the text before the element's first inner tag, and null when the id is
			// absent.
			Match m = Regex.Match(Page, "id=\"" + id + "\"[^>]*>([^<]*)<");
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		/// <summary>Runs SQL on the test database; returns the rows tab-separated.</summary>
		public static string Sql(string sql)
		{
			// -N drops the header row and -B gives tab-separated columns, so results come back one
			// row per line, as the tests compare them.
			ProcessStartInfo info = new ProcessStartInfo("mariadb", "--no-defaults -uroot -N -B -S " +
				Environment.GetEnvironmentVariable("MYSQL_SOCKET") + " MES")
			{ RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
			using (Process p = Process.Start(info))
			{
				p.StandardInput.Write(sql);
				p.StandardInput.Close();
				string output = p.StandardOutput.ReadToEnd();
				string error = p.StandardError.ReadToEnd();
				p.WaitForExit();
				// A non-zero exit becomes an exception carrying the client's error text, so a
				// failed setup statement fails the test.
				if (p.ExitCode != 0) throw new Exception(error);
				return output.Trim();
			}
		}
	}
}
