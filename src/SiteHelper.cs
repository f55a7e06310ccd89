/*
 * Forwards each guide operation to one GenericGuideGrabber picked by the website setting, so
 * callers need not know which site is grabbed. Only GrabShowDetails adds work of its own, encoding
 * the fetched description.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization; 

namespace GrabEPG
{
	static class SiteHelper
	{
	    static private GenericGuideGrabber site = null;
	    static private bool debug = false;
	    
        /// <summary>
        /// Runs once, on first use of SiteHelper, so the website setting read here must already be
        /// loaded; later changes to the setting have no effect. Matching is exact and
        /// case-sensitive, and any value other than yes, hot or walla selects YnetGuideGrabber.
        /// </summary>
        static SiteHelper()
        {
            if (SettingsHelper.Settings.website == "yes")
            {
                site = new YesGuideGrabber();
            } 
            else if (SettingsHelper.Settings.website == "hot")
            {
                site = new HotGuideGrabber();
            }
            else if (SettingsHelper.Settings.website == "walla")
            {
                site = new WallaGuideGrabber();
            }
            else 
            {
                site = new YnetGuideGrabber();
            }
        }
	    
	    static public void UpdateChannelsList(Channels channels)
	    {
	        site.UpdateChannelsList(channels);
	    }

        static public List <programme> GetChannelPrograms(channel chan, DateTime ADay, WebCache cache)
        {
            return site.GetChannelPrograms(chan, ADay, cache);
        }
        
        static public void GrabShowDetails(programme prog)
        {
            site.GrabShowDetails(prog);
            prog.description = HttpHelper.Encode(prog.description);
        }

        static public void PostProcess(programme prog)
        {
            site.PostProcess(prog);
        }

        static public string LinkToPUID(programme prog)
        {
            return site.LinkToPUID(prog);
        }
        
        static public string WebSite()
        {
            return site.WebSite();
        }
	}
	
	

}
