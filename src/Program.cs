/*
 * Runs one grab from start to end: it loads settings from the path in the first argument or from
 * the default configuration file, reads the channel list from configuration and the website,
 * downloads programmes for the configured number of days, writes settings and channels back, and
 * writes an XMLTV file. Settings must be loaded first, because the site grabber is chosen from
 * them when SiteHelper is first used.
 */
using System;
using System.Reflection;
using System.Diagnostics;

namespace GrabEPG
{
	class Program
	{	
	    static public string GetVersion()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            // Reads the file version resource of the running assembly's file, not the assembly
            // version.
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(asm.Location);
            return fvi.FileVersion;
        }
        
        static public string GetExecName()
        {
            return Process.GetCurrentProcess().ProcessName;
        }		
		
		[STAThread]
		static void Main(string[] args)
		{
			DateTime FromTime = DateTime.Now;
			TSettings Settings;
			
	        if (args.Length > 0)
	        {
	            SettingsHelper.Load(args[0]);
	        }
	        else
	        {
	            SettingsHelper.Load();
	        }
			Settings = SettingsHelper.Settings;

			Console.WriteLine("{0} version {1}", GetExecName(), GetVersion());
			Console.WriteLine("grabbing from {0} site", Settings.website);
			
			Channels channels = new Channels(); 
			channels.LoadFromConf(Settings.ConfFilename); 
			// update channel with missing info
			channels.LoadFromWebSite();
			
			Programs prog = new Programs();
			prog.LoadProgrammes(channels, Settings.DaysAhead);
			
			// update configuration file
			SettingsHelper.Save(); 
			channels.SaveToConf(Settings.ConfFilename);
			
			Console.WriteLine("Writing output file to {0} ...", Settings.XmlFilename);
			XmltvOut xmltv = new XmltvOut(channels, prog);
			xmltv.WriteToFile(Settings.XmlFilename);
			
			TimeSpan ts = DateTime.Now - FromTime;
			// TotalMinutes counts the whole run, so a 75-minute run prints 75.
			Console.WriteLine("processing time was {0} min", (int)ts.TotalMinutes );
		}


	}

}
