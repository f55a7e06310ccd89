using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

using HtmlAgilityPack;

namespace GrabEPG
{
    public class HotGuideGrabber : GenericGuideGrabber
    {
		public String BaseUrl = "http://www.hot.net.il";
		/// <summary>
		/// Indexed in parallel with hebrewGenres: the Hebrew label at position i maps to the
		/// English category at the same position.
		/// </summary>
		static string[] genres = { "",
 			"movie", "series", "sports", "children", "documentary", "news", "entertainment"
		};

		/// <summary>
		/// Must keep the same length and order as genres; TranslateGenre walks both with one index.
		/// </summary>
		static string[] hebrewGenres = { "&nbsp;", 
									"סרט",
									"סדרה",
									"ספורט",
									"ילדים",
									"מגזין ערוץ היסטוריה" ,
									"חדשות וענייני שעה",
									"בידור וסרטי מוסיקה"
								};

        public HotGuideGrabber()
        {
			base.BaseUrl = BaseUrl;
        }

		public override void UpdateChannelsList(Channels channels)
		{
			// download the website for scraping
			HttpHelper.UseEncoding("utf-8");
			HtmlDocument doc = HttpHelper.Get(BaseUrl + "/heb/TV/TVGuide/LineUpAdvanceSearch/");

			// find the control which holds the channel list
			HtmlNode channelList = doc.DocumentNode.SelectSingleNode("//select[@id='comboChannels']");
			// all the children nodes are the channel names
			HtmlNodeCollection collection = channelList.SelectNodes("option");
			foreach (HtmlNode node in collection)
			{
				string val = node.Attributes["value"].Value;
				if (val == "-")
					continue;

				// create and add to configuration
				channel ch = channels.FindOrCreateChannel(val.Trim());
				ch.name = node.NextSibling.InnerText.Trim();
				// Channels with "HD" in the name get a placeholder number of 500;
				// GetChannelPrograms treats 500 and above as HD and keeps this number, while "0"
				// is later replaced by the number shown on the schedule page.
				if (ch.name.IndexOf("HD") >= 0)
					ch.channelnum = "500";
				else
					ch.channelnum = "0";
			}
		}

		public override List<programme> GetChannelPrograms(channel chan, DateTime ADay, WebCache cache)
		{
			List<programme> result = new List<programme>();

			// notice the hebrew culture
			var hebrewCulture = new CultureInfo("he-IL", true);

			// scrape the data
			string day = String.Format(CultureInfo.InvariantCulture, "{0:dd/MM/yyyy}", ADay);
			int pageSize = 10,
				nread = pageSize,
				page = 1;

			// notice that the site has a very slow server
			Console.Write(" ");

			// Pages are requested until one returns fewer than pageSize rows; a full final page
			// costs one extra request that ends on the page or no-data check.
			while (nread == pageSize)
			{
				string url = BaseUrl + "/PageHandlers/LineUpAdvanceSearch.aspx" +
					"?text=&channel="+ chan.ID +"&genre=-1&ageRating=-1&publishYear=-1&productionCountry=-1" +
					"&startDate=" + day + " 00:00:00&endDate=" + day + " 00:00:00&startTime=" + day + " 00:00:00" +
					"&endTime="+ day +" 23:59:00&currentPage=1&pageSize="+ pageSize +"&isOrderByDate=false&lcid=1037&pageIndex="+ page +"#";

				// read document
				HtmlDocument doc = HttpHelper.Get(url);
				Console.Write("|");

				// check if we are safe to continue
				if (doc.DocumentNode.SelectSingleNode("/input[1]").Attributes["value"].Value != page.ToString())
					break;

				// check for end of query
				if (doc.DocumentNode.SelectSingleNode("//p[@id='noData']") != null)
				{
					Console.WriteLine(" No Data !");
					break;
				}

				// Reset only after both checks pass, so a break above leaves the last count
				// untouched and the loop ends anyway.
				nread = 0;
				// enumerate the results
				HtmlNodeCollection collection = doc.DocumentNode.SelectNodes("//tr[@class]");
				foreach (HtmlNode node in collection)
				{
					programme prog = new programme();

					string onclick = node.Attributes["onclick"].Value;
					// The row's onclick holds "...Id=<number>';"; everything after "Id=" is kept
					// and the closing quote and semicolon removed, e.g. "Id=1258546';" gives "1258546".
					string showid = onclick.Remove(0, onclick.IndexOf("Id=") + 3);
					showid = showid.TrimEnd('\'', ';');

					//  item      			* - site
					//					  	<tr class="even" onclick="window.location = 'showTime.aspx?LineUpId=1258546';">
					//title:opt *			  	<td class="tableTitle">
					//				      	  הנאשמת Criminal Minds

					//ganre:opt *				</td>
					//				  	  	<td class="tableTitle">
					//				      	  

					//date *				  	</td>	
					//				  	  	<td class="tableMid">
					//					  	  17/08/2010

					//time *			  		</td>
					//				  	  	<td class="tableMid">
					//					  	  17:00

					//channel *			  		</td>
					//				  	  	<td class="tableMid">
					//				      	  yes Action					  </td>
					//				  	  <td class="tableEnd">
					//					  &nbsp;
					//				  </td>
					//			  </tr>

					prog.Title = HttpHelper.Encode(node.ChildNodes[5].InnerText);

					// Child indexes step by two because HtmlAgilityPack keeps the whitespace text
					// between the td cells as nodes.
					prog.ganre = TranslateGenre(node.ChildNodes[7].InnerText);

					// int.Parse throws if a channel number holds anything but digits; an empty
					// string is skipped by the first test.
					if (chan.channelnum != "" && int.Parse(chan.channelnum) >= 500)
						prog.HDTV = true;

					// also lets get the channel icon (if not downloaded before)
					if (chan.icon == null || chan.icon == "")
					{
						HtmlNode logonode = doc.DocumentNode.SelectSingleNode("/table[1]/tbody[1]/tr[2]/td[1]/img[1]/@src[1]");
						chan.icon = BaseUrl + logonode.Attributes[3].Value;
						chan.icon = chan.icon.Replace("\\", "/");
						chan.icon = chan.icon.Replace(" ", "%20");
					}

					// The placeholder "0" is replaced by the number from the first row only; later
					// rows see the new value and keep it.
					if (chan.channelnum == "0")
						chan.channelnum = node.ChildNodes[3].InnerText;

					prog.channel = chan.ID;

					// The time cell splits on spaces and only parts 1 and 2 are used, so a leading
					// space before the date is expected.
					string[] txttime = node.ChildNodes[9].InnerText.Split(' ');
					DateTime startTime = DateTime.Parse(txttime[1] + " " + txttime[2], hebrewCulture, DateTimeStyles.NoCurrentDateDefault);

					prog.StartTime = txttime[1] + " " + txttime[2];

					prog._link = showid;

					result.Add(prog);

					nread++;
				}

				page++;
			}

			return result;
		}

		public override void GrabShowDetails(programme prog)
		{
			// parse the showtime page
			string ShowId = prog._link;

			// scrape the data
			string url = BaseUrl + "/heb/TV/TVGuide/ShowTime/.aspx?LineUpId=" + ShowId;
			HtmlDocument doc = HttpHelper.Get(url);
			HttpHelper.WriteToFile(doc, "details.html");

			//<tr valign="top">
			//	<td colspan="2" class="normal">
			//		לאחר מותם של שני בני זוג, מורידים חבריהם ווייט ופלץ את האשמה על אחת מהם
			//	</td>
			//</tr>
			HtmlNode longdesc = doc.DocumentNode.SelectSingleNode("/html[1]/body[1]/div[2]/div[3]/div[4]/div[1]/table[1]/tbody[1]/tr[1]/td[1]");
			if (longdesc == null)
			{
				Console.Write("!");
				return;
			}
			prog.description = longdesc.InnerText.Trim();
		}

		public override void PostProcess(programme AProg)
		{
			// Tried in this order: " פרק n", then " n.", then any " n"; the first match decides
			// where the episode subtitle begins.
			Regex SeriesEpisodeRE = new Regex(@" פרק \d+");
			Regex SeriesEpisode2RE = new Regex(@" \d+\.");
			Regex SeriesEpisode3RE = new Regex(@" \d+");
			Regex SeriesSessionRE = new Regex(@" \d+$"); 

			string sub = AProg.subtitle;
			int pos;
			Match mtch, mtch2, mtch3;
			int episodeStart;

			// check movie (first because the format clash series/session)
			if (AProg.ganre == "movie")
			{
				// movie programme format:  
				// - name  (2007)  
				// - name  - (2007) some description  
				// - xxx רשומה ליד: name
				// * name - מאחורי הקלעים 
				//			טיזר 
//				* name : nn קרבות
				pos = AProg.Title.IndexOf(" - ");
				if (pos > 0)
				{
					SplitProgrammeTitle(AProg, pos, 3);
					AProg.actors += AProg.subtitle;
					AProg.description = AProg.subtitle;
					AProg.subtitle = "";
				}
				pos = AProg.Title.IndexOf(": ");
				if (pos > 0)
				{
					SplitProgrammeTitle(AProg, pos, 2);
				}
			}
			else
			{
				// look for indications for series
				mtch = SeriesEpisodeRE.Match(AProg.Title);
				mtch2 = SeriesEpisode2RE.Match(AProg.Title);
				mtch3 = SeriesEpisode3RE.Match(AProg.Title);
				episodeStart = -1;

				// split out the subtitle (episode) name
				if (mtch.Success)
					SplitProgrammeTitle(AProg, mtch.Index);
				else if (mtch2.Success)
					SplitProgrammeTitle(AProg, mtch2.Index);
				else if (mtch3.Success)
					SplitProgrammeTitle(AProg, mtch3.Index + mtch3.Length);

				// split out the season number 
				sub = AProg.subtitle;
				AProg.EpisodeName = AProg.subtitle;
				AProg.subtitle = "";
				// episodeStart is always -1 here, so the season search runs over the whole
				// remaining title.
				if (episodeStart > -1)
					mtch3 = SeriesSessionRE.Match(AProg.Title, episodeStart);
				else
					mtch3 = SeriesSessionRE.Match(AProg.Title);
				if (mtch3.Success)
				{
					// The season is the trailing number of the title after the split, e.g. "Name
					// 3" gives season 3 and title "Name".
					AProg.season = Int32.Parse(mtch3.Value.Remove(0, 1));
					AProg.Title = AProg.Title.Remove(mtch3.Index);
				}

				// split out the episode number
				{
					mtch = SeriesEpisodeRE.Match(AProg.EpisodeName);
					if (mtch.Success)
					{
						// Removing four characters drops the " פרק " prefix text before the
						// digits.
						AProg.episode = Int16.Parse(mtch.Value.Remove(0, 4));
						AProg.EpisodeName = "עונה " + AProg.season + " " + AProg.EpisodeName.Trim() ;
					}
					mtch2 = SeriesEpisode2RE.Match(AProg.EpisodeName);
					if (mtch2.Success)
					{
						// Drops the trailing dot, e.g. " 5." gives episode 5.
						AProg.episode = Int16.Parse(mtch2.Value.Remove(mtch2.Value.Length-1));
						AProg.EpisodeName = "ת" + AProg.season + "פ" + AProg.EpisodeName.Trim();
					}
				}
			}

			string[] parts = AProg.description.Split(' ');
			if (parts.Length > 2)
			{
				// A final "כ <value>" pair is moved out of the description into subtitles, leaving
				// two trailing spaces from the blanked parts.
				if (parts[parts.Length - 2] == "כ" || parts[parts.Length - 2] == "כ'")
				{
					AProg.subtitles = parts[parts.Length - 1];
					parts[parts.Length - 1] = "";
					parts[parts.Length - 2] = "";
					AProg.description = string.Join(" ", parts);
				}
			}

			// remove the episode number from the subtitle (for example: "ת4פ5 - episode name" 
			mtch = SeriesEpisode2RE.Match(sub);
			if (mtch.Success)
			{
				// remove it
				sub = sub.Remove(0, mtch.Index + mtch.Length);
			}

			sub = sub.Trim();
			pos = AProg.description.IndexOf(sub);
			// The subtitle is cut from the description only when it appears within its first 30
			// characters, so a later incidental match stays.
			if (pos >= 0 && pos < 30)
			{
				AProg.description = AProg.description.Remove(0, pos + sub.Length).Trim();
			}

			pos = 0;
			// Leading spaces and colons left by the cuts above are stripped.
			for (; pos < AProg.description.Length; pos++)
				if (AProg.description[pos] != ' ' && AProg.description[pos] != ':')
					break;
			if (pos > 0)
				AProg.description = AProg.description.Remove(0, pos);

		}

		/// <summary>
		/// Labels not in the table are returned unchanged.
		/// </summary>
		private string TranslateGenre(string p)
		{
			// convert hebrew to yemot categories
			for (int i = 0; i < genres.Length; i++)
			{
				if (p == hebrewGenres[i])
					return genres[i];
			}
			return p;
		}

		// helpers
		private static void SplitProgrammeTitle(programme AProg, int Index, int len)
		{
			// len skips the separator, e.g. 3 for " - " and 2 for ": "; with len 0 the separator
			// stays at the start of the subtitle.
			AProg.subtitle = AProg.Title.Substring(Index + len);
			AProg.Title = AProg.Title.Substring(0, Index);
		}
		private static void SplitProgrammeTitle(programme AProg, int Index)
		{
			SplitProgrammeTitle(AProg, Index, 0);
		}
    }
}
