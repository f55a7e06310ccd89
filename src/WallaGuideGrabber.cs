/*
 * Scrapes one site's HTML pages for the channel list and for a day's programmes.
 * UpdateChannelsList reads each channel cell's link and the logo from the cell's second following
 * sibling. GetChannelPrograms fetches a page for one channel and day and keeps only titles and
 * start times. Show details and post-processing are left empty for this site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using HtmlAgilityPack;
using System.Windows.Forms;

namespace GrabEPG
{
    public class WallaGuideGrabber : GenericGuideGrabber
    {
		private String BaseUrl = "http://tv.walla.co.il/";

        public WallaGuideGrabber()
        {
			// The field declared here hides the base field, so its value is copied down for
			// WebSite to return.
			base.BaseUrl = BaseUrl;
		}

		static string[] genres = { "",
 			"movie", "series", "sports", "children", "documentary", "news", "entertainment"  };

		public override void UpdateChannelsList(Channels channels)
		{
			// download page from walla website
			HtmlAgilityPack.HtmlDocument doc = HttpHelper.Get(BaseUrl.TrimEnd('/') + Channels.PageUrl);

			// find the channel list
			HtmlNodeCollection channelList = doc.DocumentNode.SelectNodes("//td[@class='bbr2 ch_name_td w2b']");
			foreach (HtmlNode node in channelList)
			{
				HtmlNode td = node.SelectSingleNode("a");
				// The channel ID is the three characters starting at offset 7 of the link's href.
				String chanid = td.Attributes["href"].Value.Substring(7, 3);
				if (chanid == "")
					continue;
				channel chan = channels.FindOrCreateChannel(chanid);
				chan.ID = chanid;
				chan.name = td.InnerText;

				HtmlNode chanlogo = node.NextSibling.NextSibling.SelectSingleNode("a/img");
				if (chanlogo != null)
					chan.icon = chanlogo.Attributes["src"].Value;
			}
		}

		public override List<programme> GetChannelPrograms(channel chan, DateTime ADay, WebCache cache)
		{
			List<programme> result = new List<programme>();

			// load the given channel's page
			string pagecode = "/?w=/3//{0}//{1}/1";
			// The ID and the date, formatted as year-month-day, fill the two placeholders of the
			// page path.
			string ChanPage = string.Format(pagecode, chan.ID, ADay.ToString("yyyy-MM-dd"));

			// parse the html site for program details
			HtmlAgilityPack.HtmlDocument doc = HttpHelper.Get(BaseUrl.TrimEnd('/') + ChanPage);

			//<tr><td colspan="6" class="hp">TV שידורי וואלה!ניהול | </td></tr>
			//<table style="width:100%;" cellpadding="1" cellspacing="1" class="wp-0-b">
			// days are within the "wp-0-b" table

			// every section inside title td
			HtmlNodeCollection sections = doc.DocumentNode.SelectNodes("//table[@class='wp-0-b']");
			foreach (HtmlNode section in sections)
			{
				// Only the second table of that class is read.
				if (sections.IndexOf(section) != 1)
					continue;

				HtmlNodeCollection programs = section.SelectNodes("tr[2]/td/table");
				int low = 0;
				foreach (HtmlNode prog in programs)
				{
					if (prog.SelectSingleNode("tr/td/a") == null)
					{
						Console.Write(" !");
						continue;
					}
					string title = prog.SelectSingleNode("tr/td/a").InnerText;
					string maxlink = prog.SelectSingleNode("tr/td/a").Attributes["href"].Value;
					string strtime = prog.SelectSingleNode("tr/td[2]").InnerText;
					// A time like "23:30" becomes 2330; when a later row reads lower, for example
					// "00:15" as 15, the listing has passed midnight and the date moves forward
					// one day.
					int newhr = int.Parse(strtime.Replace(":", ""));
					if (newhr < low)
						ADay = ADay.AddDays(1);
					low = newhr;

					programme epgitem = new programme();
					epgitem.channel = chan.ID;

					epgitem.StartTime = ADay.ToString("dd/MM/yyyy") + " " + strtime;
					epgitem.Title = title;
					epgitem.description = "";

					result.Add(epgitem);
				}
			}

			return result;
		}

		public override void GrabShowDetails(programme prog)
		{
			prog.description = "";
		}

		/// <summary>
		/// Returns the text between the first prefix and the next suffix after it, for example
		/// "a[b]c" with "[" and "]" gives "b"; returns an empty string if either is missing.
		/// </summary>
		public string MySubString(string text, string prefix, string sufix)
		{
			int end, start = text.IndexOf(prefix);
			if (start < 0)
				return "";
			text = text.Remove(0, start + prefix.Length);
			end = text.IndexOf(sufix);
			if (end < 0)
				return "";
			text = text.Remove(end);
			return text;
		}

		public override void PostProcess(programme prog)
		{
		}

	}
}
