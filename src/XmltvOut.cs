/*
 * Writes channels and programmes as an XMLTV document in UTF-8, building the markup by hand rather
 * than with an XML writer. WriteToFile opens the stream kept in outStream and the two private
 * writers append to it, so they work only while WriteToFile runs. Only active channels are
 * written, but every programme in the list is passed on, and programmes missing a channel, start
 * or title are skipped.
 */
using System;
using System.IO;
using System.Text;

namespace GrabEPG
{
	class XmltvOut
	{
		Channels MyChannels;
		Programs MyPrograms;
		TextWriter outStream;
	
		public XmltvOut(Channels channels, Programs programs)
		{
			MyChannels = channels;
			MyPrograms = programs;
		}
		
		public void WriteToFile(string filename)
		{
            outStream = new StreamWriter(filename, false, Encoding.GetEncoding("UTF-8"));
			outStream.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			outStream.WriteLine();
			// start tag
			outStream.Write("<tv");
			// Puts the website setting, such as yes, into the source attribute as it is.
			outStream.Write(" source-info-url=\"" + SettingsHelper.Settings.website + "\"");
			outStream.Write(" generator-info-name=\"GrabEPG\"");
			outStream.WriteLine(">");

			// channels data
			foreach (channel ch in MyChannels.ChList)
			{
			    if (ch.active)
			    {
				    WriteChannelToStream(ch);
				}
			}
			
			// programs data
			foreach (programme P in MyPrograms.ProgList)
			{
					WriteProgrammeToStream(P);
			}
			
			// end tag
			outStream.WriteLine("</tv>");
			
			// cleanup
			outStream.Close();
		}
		
		private void WriteChannelToStream(channel ch)
		{
			outStream.WriteLine("<channel id=\"" + ch.ID.Trim() + "\">");
			outStream.WriteLine("    <display-name>" + EscapeMarkup(ch.name) + "</display-name>");
			// The channel number, when set, is written as a second display-name.
			if ((ch.channelnum != null) && (ch.channelnum != "")) 
			    outStream.WriteLine("    <display-name>" + ch.channelnum + "</display-name>");
			if ((ch.icon != null) && (ch.icon != ""))
			    outStream.WriteLine("    <icon src=\"" + HttpEncode(ch.icon) + "\" />");
			outStream.WriteLine("</channel>");
		}
		
		private void WriteProgrammeToStream(programme prog)
		{
		    if ((prog.channel == "") || (prog.StartTime == "") || (prog.Title == "")) return;
			// Parses with Hebrew (Israel) culture rules, so a date part is read day first.
			System.IFormatProvider format = new System.Globalization.CultureInfo("he-IL", true);
			// add time zone
			System.TimeZone tz = System.TimeZone.CurrentTimeZone;
			// With NoCurrentDateDefault, a start time that holds only a time of day gets January 1
			// of year 1 as its date instead of today.
			DateTime d = DateTime.Parse(prog.StartTime, format, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
			// The offset is taken for the programme's own time, so summer and winter starts each
			// get their own offset.
			TimeSpan ts = tz.GetUtcOffset(d);
			// The UTC offset at the programme's start, signed, in hours and minutes. For example, a 2
			// hour offset gives " +0200".
			string offset = string.Format(" {0}{1:hhmm}", ts < TimeSpan.Zero ? "-" : "+", ts);
			// A start at 20:30 gives twelve digits ending in 2030, followed by the offset.
			string start = string.Format("{0:yyyyMMddHHmm}", d) + offset;
			
			outStream.Write("<programme ");
			outStream.Write("start=\"{0}\" ", start); 
			outStream.Write("channel=\"{0}\" ", prog.channel.Trim());
			outStream.WriteLine(">");
			
			outStream.WriteLine("    <title>{0}</title>", EscapeMarkup(prog.Title.Trim()));
			if (prog.subtitle != "")
				outStream.WriteLine("    <sub-title>{0}</sub-title>", EscapeMarkup(prog.subtitle.Trim()));
			if (prog.description != "")
				outStream.WriteLine("    <desc>{0}</desc>", EscapeMarkup(prog.description));
			if (prog.ganre != "")
				outStream.WriteLine("    <category>{0}</category>", EscapeMarkup(prog.ganre));
			if (prog.EpisodeName != "")
				outStream.WriteLine("    <episode-num system=\"onscreen\">{0}</episode-num>", EscapeMarkup(prog.EpisodeName));
			// xmltv_ns counts from zero, so season 2 episode 5 is written as 1.4.0/0; with the
			// default season 1 the season part is 0.
			if (prog.episode > 0)
				outStream.WriteLine("    <episode-num system=\"xmltv_ns\">{0}.{1}.0/0</episode-num>", prog.season-1, prog.episode-1);
			if (prog.HDTV)
				outStream.WriteLine("    <video><quality>HDTV</quality><aspect>16:9</aspect></video>");
			if (prog.year != "") 
				outStream.WriteLine("    <date>{0}</date>", prog.year) ;
			// Actors arrive as one bar-separated string; credits open if either actors or a
			// director is set, and blank names between bars are dropped.
			if ((prog.actors != "") || (prog.director != ""))
			{
                string[] cast = prog.actors.Split('|');
                outStream.WriteLine("    <credits>");
                if (prog.director != "")
                    outStream.WriteLine("    <director>{0}</director>", prog.director);
                foreach (string item in cast)
                {
                    if (item.Trim() != "")
                        outStream.WriteLine("    <actor>{0}</actor>", EscapeMarkup(item));
                }
				outStream.WriteLine("    </credits>");
			}
			// Any non-empty subtitles value only marks onscreen subtitles; the value itself is not
			// written.
			if (prog.subtitles != "")
				outStream.WriteLine("    <subtitles type=\"onscreen\"></subtitles>");
			outStream.WriteLine("</programme>");
		}
		
        public string HttpEncode(string text)
        {
            // a&b becomes a&amp;b, and two single quotes or two backticks become one double quote.
            string s = text;
            s = s.Replace("&","&amp;");
            s = s.Replace("''","\"");
            s = s.Replace("``","\"");
            return s;
        }

        /// <summary>
        /// Scraped text keeps its HTML entities, so only '&lt;' and '&gt;' are escaped here.
        /// </summary>
        private string EscapeMarkup(string text)
        {
            return text.Replace("<", "&lt;").Replace(">", "&gt;");
        }
		

	}
}
