/*
 * Collects programmes for every active channel into ProgList, one day at a time from today, using
 * a per-channel WebCache so that show details fetched before are read from disk instead of the
 * website. Details are fetched only for channels with the details flag, and each programme is
 * post-processed before it is added.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GrabEPG
{
	class Programs
	{
	    public List <programme> ProgList = new List<programme>();
	    
		public Programs()
		{
		}
		
		public void LoadProgrammes(Channels channels, int DaysAhead)
		{
            foreach (channel chan in channels.ChList)
            {
                // set group
                if (chan.group != null && channels.GroupActive(chan.group))
                {
                    // A channel whose group is active is switched on even if its own flag was off;
                    // a channel with no group keeps its own flag.
                    chan.active= true;
                }
                if (chan.active)  
                {
                    Console.WriteLine("downloading channel {0}", chan.name);
                    WebCache cache = new WebCache();
                    cache.LoadDataFromFile("cache/" + chan.ID + ".cache");
                    DateTime d = DateTime.Today;
                    // DaysAhead of 7 fetches today through six days later; 0 fetches nothing, and
                    // the saved cache then ends up empty because loaded entries are written back
                    // only when used.
                    for (int j=0; j<DaysAhead; j++) 
                    {
                        Console.Write("Date {0}", d.ToShortDateString());
                        List<programme> prog = SiteHelper.GetChannelPrograms(chan, d, cache);

                        if (chan.details)
                        {
	                        foreach (programme p in prog)
	                        {
	                            string puid = SiteHelper.LinkToPUID(p);
	                            // An empty key skips the detail lookup and leaves the description
	                            // as GetChannelPrograms set it.
	                            if (puid == "")
	                            {
	                            }
	                            else if (cache.IsItemFound(puid))
	                            {
	                                Console.Write(",");
	                                p.description = cache.GetItem(puid);
	                            }
	                            else 
	                            {
	                                Console.Write(".");
	                                SiteHelper.GrabShowDetails(p);
	                                // The cached text is the description after SiteHelper has
	                                // encoded it, so a later cache hit needs no encoding.
	                                cache.AddItem(puid, p.description);
	                                // Pauses 200 ms only after a real download, not after a cache
	                                // hit.
	                                Thread.Sleep(200);
	                            }
	                        }
                        }                        
                        foreach (programme p in prog)
                            SiteHelper.PostProcess(p);
                        ProgList.AddRange(prog);
                        d = d.AddDays(1);
                        Console.WriteLine();
                    }
                    cache.SaveDataToFile();
                }
            }
		}
	}
}
