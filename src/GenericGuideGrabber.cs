/*
 * Base for the site grabbers: each virtual method is a hook that does nothing or returns null here
 * and is overridden per site, while LinkToPUID defaults to the programme's stored link and WebSite
 * returns whatever BaseUrl a subclass assigned.
 */
using System;
using System.Collections.Generic;
using System.Web;
using HtmlAgilityPack;
using System.Windows.Forms;

namespace GrabEPG
{
    public class GenericGuideGrabber
    {
        public String BaseUrl;

		public GenericGuideGrabber()
        {
        }

        public void AddChannel(channel chan)
        {
            
        }

        public virtual void UpdateChannelsList(Channels channels)
        {
        }

		public virtual List<programme> GetChannelPrograms(channel chan, DateTime ADay, WebCache cache)
		{
			return null;
		}

		public virtual void GrabShowDetails(programme prog)
		{

		}

		public virtual void PostProcess(programme prog)
		{
			
		}

		public virtual string LinkToPUID(programme prog)
		{
			return prog._link;
		}

        public string WebSite()
        {
            return BaseUrl;
        }

		public string HttpEncodeObsolite(string text)
		{
			string result = text;
			// Ampersands are escaped first; doubled single quotes or backticks then become one
			// double quote.
			result = result.Replace("&", "&amp;");
			result = result.Replace("''", "\"");
			result = result.Replace("``", "\"");
			return result;
		}

    }

}
