/*
 * Wraps page fetching for the grabbers: Get and Post download a page and parse it into an
 * HtmlAgilityPack document. Get shares one cookie container across all its requests and decodes
 * with the encoding last set through UseEncoding, which stays in effect for every later Get until
 * changed, so a grabber sets it before fetching. On failure Get returns an empty document, while
 * Post returns null.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

using HtmlAgilityPack;

namespace GrabEPG
{
    static class HttpHelper
    {
		static CookieContainer cookies = new CookieContainer();
		static String encoding = "UTF-8";

		// The channel lists read each option's name from the text after it, so options stay empty.
		static HttpHelper()
		{
			HtmlNode.ElementsFlags["option"] = HtmlElementFlag.Empty;
		}

		public static void UseEncoding(string name)
		{
			// Held in a static field, so the choice carries over to later calls from other
			// grabbers.
			encoding = name;
		}

        public static HtmlDocument Get(string pageurl)
        {
			try
			{
				HttpWebRequest myRequest = (HttpWebRequest)HttpWebRequest.Create(pageurl);
				// Sends the current culture's name as the language, for example he-IL.
				myRequest.Headers.Add("Accept-Language:" + System.Globalization.CultureInfo.CurrentCulture.Name);
				myRequest.Headers.Add("Cache-Control: max-age=0");
				myRequest.CookieContainer = cookies;
				myRequest.KeepAlive = true;
				HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse();

				HtmlDocument doc = new HtmlDocument();
				doc.Load(myResponse.GetResponseStream(), Encoding.GetEncoding(encoding));
				myResponse.Close();
				return doc;
			}
			catch (Exception e)
			{
				// An empty document is returned instead of null, so node lookups on it find
				// nothing.
				Console.WriteLine("caugth exception :" + e.Message);
				HtmlDocument doc = new HtmlDocument();
				return doc;
			}
        }

		public static HtmlDocument Post(string url, string data)
		{
			try
			{
				// Unlike Get, no cookie container is attached, so this request carries none of the
				// cookies Get collected.
				HttpWebRequest myRequest = (HttpWebRequest)HttpWebRequest.Create(url);
				byte[] sentData = Encoding.UTF8.GetBytes(data);

				myRequest.Method = "POST";
				myRequest.ContentType = "application/x-www-form-urlencoded";
				// The length is the byte count of the UTF-8 body, not its character count; a
				// Hebrew letter takes two bytes.
				myRequest.ContentLength = sentData.Length;
				myRequest.KeepAlive = true;

				Stream sendStream = myRequest.GetRequestStream();
				sendStream.Write(sentData, 0, sentData.Length);
				sendStream.Close();

				HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse();
				StreamReader sr = new StreamReader(myResponse.GetResponseStream(), Encoding.UTF8);

				if (!myRequest.HaveResponse)
					return null;
				HtmlDocument doc = new HtmlDocument();
				doc.Load(sr);
				myResponse.Close();
				return doc;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static string Encode(string text)
		{
			string result = text;
			result = result.Replace("&", "&amp;");
			result = result.Replace("''", "\"");
			result = result.Replace("``", "\"");
			return result;
		}

		public static void WriteToScreen(HtmlDocument doc)
		{
			Console.WriteLine(doc.DocumentNode.OuterHtml);
		}

        public static void WriteToFile(HtmlDocument doc, string filename)
        {
            // Overwrites any existing file of that name.
            using (TextWriter wrtr = new StreamWriter(filename))
            {
				wrtr.WriteLine(doc.DocumentNode.OuterHtml);
				wrtr.Flush();
            }
        }
    }
}
