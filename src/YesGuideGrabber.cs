/*
 * Scrapes a site served in Windows-1255 for channels and a day's programmes. UpdateChannelsList
 * makes two passes over one page. The select options give each channel's ID and name, and the
 * schedule block then gives number, icon and group, matched to the same channels by ID through
 * FindOrCreateChannel. GetChannelPrograms reads each row of the channel's timetable into a
 * programme with time, title and description, and text taken from the pages goes through
 * Windows1255ToUtf8.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace GrabEPG
{
    public class YesGuideGrabber : GenericGuideGrabber
    {
		private String BaseUrl = "http://www.yes.co.il";

		public YesGuideGrabber()
        {
			base.BaseUrl = BaseUrl;
		}

		static string[] genres = { "",
 			"movie", "series", "sports", "children", "documentary", "news", "entertainment"  };

		public override void UpdateChannelsList(Channels channels)
		{
			// download the page for scraping
			HttpHelper.UseEncoding("Windows-1255");
			// The encoding set just above stays in effect for all later HttpHelper.Get calls,
			// including those from other grabbers.
			HtmlDocument doc = HttpHelper.Get(BaseUrl + "/yestvguide/channelsSchedule.aspx");

			// find the control which holds the channel list (different for web and email)
			HtmlNode channelList = doc.DocumentNode.SelectSingleNode("//select[@id='Wc_Channel2_lstChannels']");
			// Without the select, no channel is touched.
			if (channelList == null)
				return;

			// all the children nodes are the channel names
			HtmlNodeCollection collection = channelList.SelectNodes("option");
			foreach (HtmlNode node in collection)
			{
				string val = node.Attributes["value"].Value;
				if (val == "")
					continue;

				// create and add to configuration
				channel ch = channels.FindOrCreateChannel(val.Trim());
				ch.name = Windows1255ToUtf8(node.NextSibling.InnerText);
			}

			// try to get the channel number and icons
			HtmlNode scheduleDiv = doc.DocumentNode.SelectSingleNode("//div[@id='Wc_ChannelScheduleNew1_divAllSched']");
			HtmlNodeCollection chlist = scheduleDiv.ChildNodes;
			foreach (HtmlNode node in chlist)
			{
				string type = "";
				string icon = node.ChildNodes[0].ChildNodes[0].Attributes["src"].Value;
				// Numbers are padded to three digits, for example "7" becomes "007".
				string num = node.ChildNodes[1].InnerHtml.PadLeft(3, '0');
				// The channel ID is the last child's id attribute with its first seven characters
				// removed.
				string ID = node.LastChild.Attributes["id"].Value.Remove(0, 7);

								// find channel type
				Match m = Regex.Match(icon, @"havila_id\=([0-9]+)\&", RegexOptions.IgnoreCase);
				if (m.Success)
					type = m.Groups[1].Value;

				// create the channel in the configuration 
				channel ch = channels.FindOrCreateChannel(ID);
				ch.channelnum = num;
				// update icon
				ch.icon = icon.Replace("..", this.BaseUrl);
				ch.group = type;
			}
		}

        public override List<programme> GetChannelPrograms(channel chan, DateTime ADay, WebCache cache)
        {

			// PadRight(10) fills the ID with spaces to ten characters, which the next line turns
			// into %20; for example "12" gets eight %20 after it.
			string pageurl = "/yestvguide/Channel.aspx?chnl_id=" + chan.ID.PadRight(10) + "&week_num=1&date=" + ADay.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
			string url = BaseUrl + pageurl.Replace(" ", "%20");
			List<programme> result = new List<programme>();

			// scrape the data
			try
			{
				HtmlDocument doc = HttpHelper.Get(url);

				// Any failure here, including a missing table, is caught below, and the programmes
				// gathered so far are returned.
				HtmlNodeCollection children = doc.DocumentNode.SelectSingleNode("//table[@class='channelTimeTbl']").ChildNodes;
				foreach (HtmlNode child in children)
				{
					// debug: write a simple character as counter
					Console.Write(".");

					programme prog = new programme();
					prog.channel = chan.ID;
					prog.StartTime = ADay.ToString("dd/MM/yyyy") + " " + child.ChildNodes[0].InnerText;
					prog.Title = Windows1255ToUtf8(child.ChildNodes[1].ChildNodes[0].InnerHtml);
					prog.description = Windows1255ToUtf8(child.ChildNodes[1].ChildNodes[1].InnerHtml);
					prog.HDTV = chan.HDTV;
					result.Add(prog);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("{0} Exception caught.", e);
			}

			return result;
		}

		private static string Windows1255ToUtf8(string text)
		{
			Encoding windows1255 = Encoding.GetEncoding("Windows-1255");
			// The text is turned back into Windows-1255 bytes, and those bytes are then read as
			// UTF-8.
			byte[] bytes = windows1255.GetBytes(text);
			return Encoding.GetEncoding("UTF-8").GetString(bytes);
		}

		public override void GrabShowDetails(programme prog)
        {
			prog.description = "";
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
		}

	}
}
