/*
 * Scrapes one site for channels, programmes and show details. UpdateChannelsList takes each option
 * of the lstChannels select as a channel. GetChannelPrograms posts a search form for one channel
 * and date and records the channel icon if none is known. It then turns each row of the schedule
 * table into a programme with a start time, a link key, and a title split into title and subtitle.
 * GrabShowDetails and LinkToPUID both depend on the comma-separated link key that
 * GetChannelPrograms stores in _link, and PostProcess derives episode and season numbers from
 * subtitle and title.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace GrabEPG
{
    public class YnetGuideGrabber : GenericGuideGrabber
    {
		private String BaseUrl = "http://www.ynet.co.il";

		public YnetGuideGrabber()
        {
			base.BaseUrl = BaseUrl;
		}

		static string[] genres = { "",
 			"movie", "series", "sports", "children", "documentary", "news", "entertainment"  };

		public override void UpdateChannelsList(Channels channels)
		{
			// download the page for scraping
			HtmlDocument doc = HttpHelper.Get(BaseUrl + "/home/0,7340,L-1421,00.html");

			// find the control which holds the channel list
			HtmlNode channelList = doc.DocumentNode.SelectSingleNode("//select[@name='lstChannels']");
			// all the children nodes are the channel names
			HtmlNodeCollection collection = channelList.SelectNodes("option");
			foreach (HtmlNode node in collection)
			{
				string val = node.Attributes["value"].Value;
				if (val == "")
					continue;

				// create and add to configuration
				channel ch = channels.FindOrCreateChannel(val);
				ch.name = node.NextSibling.InnerText.Trim();
			}
		}

        public override List<programme> GetChannelPrograms(channel chan, DateTime ADay, WebCache cache)
        {
			string action = BaseUrl + "/home/0,7340,L-1422,00.html";

			string date = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:dd/MM/yyyy}", ADay);
			string data = "hdnSearchType=0&hdnDurationTime=1440&lstDate=" + date + "&lstTime=&lstPackages=&lstChannels=" + chan.ID + "&lstFields=&txtSearchStr=";

			List<programme> result = new List<programme>();

			// scrape the html
			HtmlDocument doc = HttpHelper.Post(action, data);
			// Post returns null on any failure, so the channel yields no programmes for that day.
			if (doc == null)
			{
				Console.Write(" Error!!!");
				return result;
			}

			// look for pic server icon
			if (chan.icon == null || chan.icon == "")
			{
			    string all = doc.DocumentNode.OuterHtml;
                // The captured digits and slashes are rebuilt into an absolute icon path; once an
                // icon is set, it is no longer searched for.
                Match m = Regex.Match(all, @"/PicServer/([0-9\/]+)\.gif", RegexOptions.IgnoreCase);
				if (m.Success)
					chan.icon = String.Format("{0}/PicServer/{1}.gif", BaseUrl, m.Groups[1].Value);
			}

			HtmlNodeCollection lst = doc.DocumentNode.SelectNodes("//table[@style='line-height:16pt']");
			HtmlNode schedule = null;
			// A page with fewer than two matching tables holds no schedule.
			if (lst == null || lst.Count < 2)
				return result;

			foreach (HtmlNode node in lst)
			{
				// Only the second matching table holds the schedule.
				if (lst.IndexOf(node) != 1)
					continue;
				schedule = node;
			}

			HtmlNodeCollection rows = schedule.SelectNodes("tr");
			foreach (HtmlNode child in rows)
			{
				string title = child.SelectSingleNode("td/a").InnerText;
				// The start time is the five characters from offset 24 of the second cell's text.
				string strtime = child.SelectSingleNode("td[2]").InnerText.Substring(24, 5);
				string maxlink = child.SelectSingleNode("td/a").Attributes["href"].Value;
				// When the href matches, only the part between "Navigation/" and ".html" is kept;
				// otherwise the whole href stays as the link.
				Match m = Regex.Match(maxlink, @"Navigation/([A-Za-z0-9\,\-]+)\.html", RegexOptions.IgnoreCase);
				if (m.Success)
					maxlink = m.Groups[1].Value;

				programme epgitem = new programme();
				epgitem.channel = chan.ID;

				epgitem.StartTime = ADay.ToString("dd/MM/yyyy") + " " + strtime;
				epgitem._link = maxlink;
				epgitem.HDTV = chan.HDTV;

				// split the show name into title and subtitle
				int pos = title.IndexOf(" - ");
				if (pos < 0)
				{
					epgitem.Title = title;
					epgitem.subtitle = "";
				}
				else
				{
					// For example "Show - Part two" gives title "Show" and subtitle "Part two";
					// pos+3 skips the separator.
					epgitem.Title = title.Substring(0, pos);
					epgitem.subtitle = title.Substring(pos+3);
				}

				result.Add(epgitem);
			}

			return result;
		}

		public override void GrabShowDetails(programme prog)
        {
			string MaxLink = prog._link;
			string[] arr = MaxLink.Split(',');
			// Only placeholders {2} and {3} appear, so the third and fourth comma parts of the
			// link fill the address; the link needs at least four parts, or reading arr[3] throws.
			string url = BaseUrl + "/Ext/App/Ency/Items/CdaAppEncyTVProgram/1,9607,L-{2},{3}.html";

			string fullurl = String.Format(url, arr[0], arr[1], arr[2], arr[3]);

			HtmlDocument doc = HttpHelper.Get(fullurl);
			if (doc.DocumentNode == null || doc.DocumentNode.OuterHtml == null)
			{
				Console.Write("!");
				return;
			}

			// scrape for the show details
			HtmlNodeCollection nodes = doc.DocumentNode.SelectNodes("//font[@class='text12']");
			if (nodes == null)
			{
				Console.Write("!");
				return;
			}
			prog.description = nodes[0].InnerText.Trim();
		}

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
			// extract the show number from the extra-info
			// series	
			Match m = Regex.Match(prog.subtitle, @"פרק ([0-9]+)", RegexOptions.IgnoreCase);
			if (m.Success)
			{
				prog.episode = int.Parse(m.Groups[1].Value);
				// check for season - last value in title
				m = Regex.Match(prog.Title, @"([0-9]+)$", RegexOptions.IgnoreCase);
				// The season is looked for only when an episode was found: title "Show 3" with
				// subtitle "פרק 12" gives episode 12 and season 3, while a trailing number of 1000
				// or more, such as 2009, is not assigned.
				if (m.Success)
				{
					int season = int.Parse(m.Groups[1].Value);
					if (season < 1000)			// actually it could be year
						prog.season = season;
				}
			}
	   }

		public override string LinkToPUID(programme prog)
		{
			// split the link parameters and return the third
			string[] arr = prog._link.Split(new char[] { ',', '-' });
			// Splitting on both commas and hyphens shifts the index: "L-5,6,7" splits into L, 5,
			// 6, 7 and returns "6".
			return arr[2];
		}
	}
}
