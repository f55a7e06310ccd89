/*
 * Carries one programme's fields from the site grabber to the XMLTV writer; text fields start
 * empty rather than null because XmltvOut tests them against the empty string before trimming or
 * splitting them.
 */
namespace GrabEPG
{
    public class programme
    {
        public string  channel = "";
        public string  StartTime = "";
        public string  EndTime = "";
        public string  Title = "";
        public string  subtitle = "";
        public string  description = "";
        public string  ganre = "";
        public string  EpisodeName = "";
        /// <summary>
        /// Zero means no episode number, so no xmltv_ns element is written.
        /// </summary>
        public int     episode = 0;
        public int     season = 1;
        public string  actors = "";
        public string  director = "";
        public string  year = "";
        public string  subtitles = "";
        public bool    HDTV = false;
        public string  _link = "";
    }
}
