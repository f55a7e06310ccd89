/*
 * Unit tests that call the grabbers' text rules, the XMLTV writer, the detail cache and the
 * settings and channel files directly. Each test gets its own temp folder from TempFile, but
 * SettingsHelper.Settings is static, so the settings test reads and writes shared state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace GrabEPG.Tests
{
	public class RulesTests
	{
		static string TempFile(string name)
		{
			// A new folder for each call lets a test use a fixed file name such as out.xml without
			// clashing with other tests.
			string dir = Path.Combine(Path.GetTempPath(), "grabepg-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		[Fact]
		public void HotPostProcessSplitsTitlesEpisodesAndDescriptions()
		{
			HotGuideGrabber hot = new HotGuideGrabber();

			programme movie = new programme { ganre = "movie", Title = "הסנדק - The Godfather", description = "דרמה" };
			hot.PostProcess(movie);
			// The part after " - " becomes actors and description too, replacing the Hebrew
			// description, while subtitle ends up empty.
			Assert.Equal(new[] { "הסנדק", "", "The Godfather", "The Godfather" },
				new[] { movie.Title, movie.subtitle, movie.actors, movie.description });

			// With no " - ", the colon splits the title: "מלחמת הכוכבים: התקווה" gives title
			// "מלחמת הכוכבים" and subtitle "התקווה".
			programme colon = new programme { ganre = "movie", Title = "מלחמת הכוכבים: התקווה" };
			hot.PostProcess(colon);
			Assert.Equal(new[] { "מלחמת הכוכבים", "התקווה" }, new[] { colon.Title, colon.subtitle });

			programme series = new programme { Title = "הבורר 2 פרק 7", description = "עורך דין מסתבך. כ ערבית" };
			hot.PostProcess(series);
			// "2 פרק 7" gives season 2 and episode 7 in EpisodeName, and the "כ ערבית" marker
			// moves "ערבית" to subtitles and leaves two trailing spaces in the description.
			Assert.Equal(new[] { "הבורר", "עונה 2 פרק 7", "עורך דין מסתבך.  ", "ערבית" },
				new[] { series.Title, series.EpisodeName, series.description, series.subtitles });
			Assert.Equal(new[] { 2, 7 }, new[] { series.season, series.episode });

			programme dotted = new programme { Title = "Lost 4 5. The Beginning", description = "The Beginning: Jack wakes up" };
			hot.PostProcess(dotted);
			// Bare numbers "4 5." become ת4פ5. followed by the episode title, and that title with
			// its colon is cut from the front of the description.
			Assert.Equal(new[] { "Lost", "ת4פ5. The Beginning", "Jack wakes up" },
				new[] { dotted.Title, dotted.EpisodeName, dotted.description });
			Assert.Equal(new[] { 4, 5 }, new[] { dotted.season, dotted.episode });
		}

		[Fact]
		public void YnetPostProcessReadsEpisodeAndSeasonAndLinkToPUIDCutsTheId()
		{
			YnetGuideGrabber ynet = new YnetGuideGrabber();

			programme series = new programme { Title = "הבורר 2", subtitle = "פרק 7" };
			ynet.PostProcess(series);
			Assert.Equal(new[] { 2, 7 }, new[] { series.season, series.episode });

			// A four-digit year after the title gives season 1, episode 1, not season 1972.
			programme dated = new programme { Title = "הסנדק 1972", subtitle = "פרק 1" };
			ynet.PostProcess(dated);
			Assert.Equal(new[] { 1, 1 }, new[] { dated.season, dated.episode });

			// The ID is the third comma-separated field of the link.
			Assert.Equal("1112026", ynet.LinkToPUID(new programme { _link = "1,9607,1112026,00" }));
		}

		[Fact]
		public void XmltvOutWritesCompleteEntriesOfActiveChannels()
		{
			Channels channels = new Channels();
			channels.Add(new channel { ID = "111", name = "כאן 11", active = true });
			channels.Add(new channel { ID = "112", name = "קשת 12" });
			Programs programs = new Programs();
			programs.ProgList.Add(new programme
			{
				channel = "111", StartTime = "05/03/2024 21:30", Title = "הבורר", season = 3, episode = 5,
				director = "במאי", actors = "שחקן א|שחקן ב| ", HDTV = true, description = "מתח <b>גיל < 18</b>"
			});
			// The three entries below each lack a channel, a title or a start time, so the
			// single-match check further down expects all three to be dropped.
			programs.ProgList.Add(new programme { StartTime = "05/03/2024 22:00", Title = "בלי ערוץ" });
			programs.ProgList.Add(new programme { channel = "111", Title = "בלי שעה" });
			programs.ProgList.Add(new programme { channel = "111", StartTime = "05/03/2024 23:00" });

			string file = TempFile("out.xml");
			new XmltvOut(channels, programs).WriteToFile(file);
			string xml = File.ReadAllText(file);

			// The expected offset comes from the local zone on that date; "hhmm" on a TimeSpan
			// prints no sign, so the sign is added by hand.
			TimeSpan utc = TimeZone.CurrentTimeZone.GetUtcOffset(new DateTime(2024, 3, 5, 21, 30, 0));
			string offset = string.Format(" {0}{1:hhmm}", utc < TimeSpan.Zero ? "-" : "+", utc);
			// "05/03/2024" is read day first, giving 20240305.
			Assert.Contains("<programme start=\"202403052130" + offset + "\" channel=\"111\" >", xml);
			Assert.Single(Regex.Matches(xml, "<programme "));
			// Season 3, episode 5 is written zero-based in xmltv_ns as 2.4.0/0.
			Assert.Contains("<episode-num system=\"xmltv_ns\">2.4.0/0</episode-num>", xml);
			// Actors are split at '|' and the blank last entry is dropped; the newline is the
			// platform's own.
			Assert.Contains("<credits>\r\n    <director>במאי</director>\r\n    <actor>שחקן א</actor>\r\n    <actor>שחקן ב</actor>\r\n    </credits>".Replace("\r\n", Environment.NewLine), xml);
			Assert.Contains("<quality>HDTV</quality>", xml);
			Assert.Contains("<channel id=\"111\">", xml);
			Assert.DoesNotContain("<channel id=\"112\">", xml);
			// Loading the file back yields the raw description, so the markup and "<" were escaped
			// when written.
			Assert.Equal("מתח <b>גיל < 18</b>", (string)System.Xml.Linq.XDocument.Load(file).Root.Element("programme").Element("desc"));
		}

		[Fact]
		public void WebCacheSkipsBlankLinesAndSavesOnlyWhatThisRunUsed()
		{
			string file = TempFile("111.cache");
			// Lines are key|value; only the first '|' separates, so "c|x|y" stores "x|y".
			File.WriteAllLines(file, new[] { "a|one", "|no key", "b|  ", "c|x|y", "d|unused" });
			WebCache cache = new WebCache();
			cache.LoadDataFromFile(file);

			// The empty key and the blank value under "b" are not loaded.
			Assert.False(cache.IsItemFound(""));
			Assert.False(cache.IsItemFound("b"));
			Assert.Equal("x|y", cache.GetItem("c"));
			Assert.Equal("one", cache.GetItem("a"));
			cache.AddItem("e", "new");
			cache.SaveDataToFile();

			// Only entries read or added during this run are saved, so "d" is lost; the order is
			// sorted because the file order is not checked.
			Assert.Equal(new[] { "a|one", "c|x|y", "e|new" }, File.ReadAllLines(file).OrderBy(l => l));
		}

		[Fact]
		public void SettingsAndChannelsRoundTripAndFallBack()
		{
			string conf = TempFile("my.conf");
			SettingsHelper.Settings.website = "hot";
			SettingsHelper.Settings.DaysAhead = 2;
			SettingsHelper.Save(conf);
			SettingsHelper.Load(conf);
			Assert.Equal("hot", SettingsHelper.Settings.website);
			Assert.Equal(2, SettingsHelper.Settings.DaysAhead);
			// Load records the path it read as ConfFilename.
			Assert.Equal(conf, SettingsHelper.Settings.ConfFilename);

			string missing = TempFile("missing.conf");
			SettingsHelper.Load(missing);
			// A missing file leaves the defaults, website "yes", and does not record the missing
			// path.
			Assert.Equal("yes", SettingsHelper.Settings.website);
			Assert.NotEqual(missing, SettingsHelper.Settings.ConfFilename);
			string unreadable = TempFile("bad.conf");
			File.WriteAllText(unreadable, "not xml");
			SettingsHelper.Settings.DaysAhead = 2;
			SettingsHelper.Load(unreadable);
			// Unparsable XML also resets to defaults, so the 2 set just before becomes 7.
			Assert.Equal(7, SettingsHelper.Settings.DaysAhead);

			Channels channels = new Channels();
			channel known = channels.FindOrCreateChannel("111");
			known.name = "כאן 11";
			known.active = true;
			known.details = true;
			Assert.Same(known, channels.FindOrCreateChannel("111"));
			Assert.Equal("150", channels.FindOrCreateChannel("150").ID);
			Assert.Equal(2, channels.ChList.Count);
			// The channel list is written over the same my.conf path used for the settings above.
			channels.SaveToConf(conf);

			Channels loaded = new Channels();
			loaded.LoadFromConf(conf);
			channel back = loaded.ChList[0];
			Assert.Equal(2, loaded.ChList.Count);
			Assert.Equal(new object[] { "111", "כאן 11", true, true }, new object[] { back.ID, back.name, back.active, back.details });
			loaded.LoadFromConf(missing);
			// Loading a missing file empties the list rather than keeping the two channels already
			// loaded.
			Assert.Empty(loaded.ChList);
		}
	}
}
