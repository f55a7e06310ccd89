/*
 * End-to-end tests that start the python script stubs/sites.py on a free local port and run
 * GrabEPG.exe under mono in a fresh temp folder, with http_proxy pointing at that port. GrabRun
 * owns both processes and the folder: the constructor writes my.conf and waits until the script
 * accepts connections, Grab runs the program once, and Dispose kills the script and deletes the
 * folder. GrabAll needs two runs: the first writes my.channels, and the second grabs every channel
 * once they are all marked active. Each request line the script writes to stderr is kept in
 * Requests, so a test can count what the grabber fetched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace GrabEPG.Tests
{
	/// <summary>
	/// Runs GrabEPG.exe under mono in a fresh folder against stubs/sites.py, as the README starts it.
	/// </summary>
	class GrabRun : IDisposable
	{
		/// <summary>
		/// A new GUID per run gives each test its own folder, so tests never share my.channels,
		/// cache files or out.xml.
		/// </summary>
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "grabepg-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Filled from the stderr event thread and read in Asked, so every access takes a lock on
		/// the list itself.
		/// </summary>
		public readonly List<string> Requests = new List<string>();
		readonly Process stub;
		readonly int port;

		public GrabRun(string website)
		{
			Directory.CreateDirectory(Dir);
			// The fixed out.xml name and one day ahead keep the output small and let GrabAll and
			// the tests load it by that name.
			File.WriteAllText(Path.Combine(Dir, "my.conf"), "<?xml version=\"1.0\"?>\n<TSettings><WebSite>" + website +
				"</WebSite><OutputFile>out.xml</OutputFile><DaysAhead>1</DaysAhead></TSettings>");

			// Binding to port 0 makes the OS pick an unused port; the listener is stopped at once
			// so the script can bind that port number itself.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();

			string root = AppDomain.CurrentDomain.BaseDirectory;
			// Climbs parent folders from the test binaries until one holds stubs/sites.py, because
			// the script is run with that relative path.
			while (!File.Exists(Path.Combine(root, "stubs", "sites.py")))
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			ProcessStartInfo info = new ProcessStartInfo("python3", "stubs/sites.py " + port)
			{
				WorkingDirectory = root, UseShellExecute = false, RedirectStandardError = true
			};
			stub = Process.Start(info);
			stub.ErrorDataReceived += (s, e) => { lock (Requests) if (e.Data != null) Requests.Add(e.Data); };
			stub.BeginErrorReadLine();
			// Polls with a throwaway connection every 100 ms until the script listens, and
			// rethrows the socket error after about 52 tries, roughly five seconds.
			for (int i = 0; ; i++)
			{
				try { new TcpClient("127.0.0.1", port).Close(); break; }
				catch (SocketException) { if (i > 50) throw; Thread.Sleep(100); }
			}
		}

		public string Grab()
		{
			ProcessStartInfo info = new ProcessStartInfo("mono",
				"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GrabEPG.exe") + "\" my.conf")
			{
				WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true
			};
			// Points the grabber's HTTP proxy at the script, so its web requests reach the local
			// port instead of the real sites.
			info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
			// With TZ set to UTC the grabber writes +0000 start times, which is the form At builds
			// from DateTime.UtcNow.
			info.EnvironmentVariables["TZ"] = "UTC";
			using (Process grab = Process.Start(info))
			{
				// All output is read before WaitForExit, so a full output pipe cannot stall the
				// child while the test waits on it; the output then becomes the failure message if
				// the exit code is not 0.
				string output = grab.StandardOutput.ReadToEnd();
				grab.WaitForExit();
				Assert.True(grab.ExitCode == 0, output);
				return output;
			}
		}

		/// <summary>
		/// The first run lists the site's channels; the second grabs them all, with details.
		/// </summary>
		public XDocument GrabAll()
		{
			Grab();
			string chanfile = Path.Combine(Dir, "my.channels");
			XDocument channels = XDocument.Load(chanfile);
			Assert.Equal(new[] { "111", "112", "150" }, channels.Root.Elements("channel").Select(c => (string)c.Element("ID")));
			Assert.Equal("ספורט HD Sport", (string)channels.Root.Elements("channel").Last().Element("Name"));

			foreach (XElement ch in channels.Root.Elements("channel"))
			{
				// Details is also turned on, so the second run fetches per-programme detail pages
				// as well as the schedule.
				ch.Element("Active").Value = "true";
				ch.Element("Details").Value = "true";
			}
			channels.Save(chanfile);
			Grab();
			XDocument xmltv = XDocument.Load(Path.Combine(Dir, "out.xml"));
			Assert.Equal(new[] { "111", "112", "150" }, xmltv.Root.Elements("channel").Select(c => (string)c.Attribute("id")));
			return xmltv;
		}

		/// <summary>
		/// How many requests the stand-in logged with this part in their URL.
		/// </summary>
		public int Asked(string part)
		{
			// The half-second pause lets stderr lines that are still in flight reach Requests
			// before they are counted.
			Thread.Sleep(500);
			lock (Requests) return Requests.Count(r => r.Contains(part));
		}

		public static List<XElement> Programmes(XDocument xmltv, string channel)
		{
			return xmltv.Root.Elements("programme").Where(p => (string)p.Attribute("channel") == channel).ToList();
		}

		public static XElement At(XDocument xmltv, string channel, string time, int days = 0)
		{
			// For example, time "2000" on 5 March 2024 gives "202403052000 +0000"; Single throws
			// unless exactly one programme starts then.
			string start = DateTime.UtcNow.Date.AddDays(days).ToString("yyyyMMdd") + time + " +0000";
			return Programmes(xmltv, channel).Single(p => (string)p.Attribute("start") == start);
		}

		public void Dispose()
		{
			// The script is killed before the folder goes, and nothing waits for it to exit.
			stub.Kill();
			Directory.Delete(Dir, true);
		}
	}

	public class EndToEndTests
	{
		[Fact]
		public void YesGrabsEveryChannel()
		{
			using (GrabRun run = new GrabRun("yes"))
			{
				XDocument xmltv = run.GrabAll();
				XElement series = GrabRun.At(xmltv, "111", "2000");
				Assert.Equal("הבורר 2 פרק 7", (string)series.Element("title"));
				Assert.Equal("עורך דין מסתבך. כ ערבית", (string)series.Element("desc"));
				Assert.Equal(12, GrabRun.Programmes(xmltv, "112").Count);
				Assert.NotNull(GrabRun.At(xmltv, "150", "0600").Element("video"));
			}
		}

		[Fact]
		public void HotGrabsPagesAndDetailsThenReadsTheCache()
		{
			using (GrabRun run = new GrabRun("hot"))
			{
				XDocument xmltv = run.GrabAll();
				XElement series = GrabRun.At(xmltv, "111", "2000");
				Assert.Equal("הבורר", (string)series.Element("title"));
				Assert.Equal("עורך דין מסתבך.  ", (string)series.Element("desc"));
				Assert.Equal("1.6.0/0", (string)series.Elements("episode-num").Last());
				Assert.NotNull(series.Element("subtitles"));
				Assert.Equal("series", (string)series.Element("category"));
				Assert.Equal(12, GrabRun.Programmes(xmltv, "112").Count);
				Assert.Equal("http://www.hot.net.il/Images/Logos/ch%20150.gif", (string)xmltv.Root.Elements("channel").Last().Element("icon").Attribute("src"));

				Assert.Null(GrabRun.At(xmltv, "112", "0800").Element("desc"));

				// Twenty detail pages are fetched on the first grab, and each later count includes
				// the earlier ones.
				Assert.Equal(20, run.Asked("/ShowTime/"));
				run.Grab();
				// The cache keeps no blank description, so only the eight news flashes are asked again.
				Assert.Equal(28, run.Asked("/ShowTime/"));
				XElement cached = GrabRun.At(XDocument.Load(Path.Combine(run.Dir, "out.xml")), "111", "2000");
				Assert.Equal("עורך דין מסתבך.  ", (string)cached.Element("desc"));
			}
		}

		[Fact]
		public void YnetGrabsScheduleAndDetails()
		{
			using (GrabRun run = new GrabRun("ynet"))
			{
				XDocument xmltv = run.GrabAll();
				XElement series = GrabRun.At(xmltv, "111", "2000");
				Assert.Equal("הבורר 2", (string)series.Element("title"));
				Assert.Equal("פרק 7", (string)series.Element("sub-title"));
				Assert.Equal("עורך דין מסתבך. כ ערבית", (string)series.Element("desc"));
				Assert.Equal("1.6.0/0", (string)series.Element("episode-num"));
				Assert.Equal("דרמת פשע", (string)GrabRun.At(xmltv, "112", "2130").Element("desc"));
				Assert.Equal("http://www.ynet.co.il/PicServer/150/1.gif", (string)xmltv.Root.Elements("channel").Last().Element("icon").Attribute("src"));
				Assert.Null(GrabRun.At(xmltv, "112", "0800").Element("desc"));

				// A channel the site has no listings for gets a page without the schedule table.
				string chanfile = Path.Combine(run.Dir, "my.channels");
				XDocument channels = XDocument.Load(chanfile);
				// The copy keeps the first channel's Active and Details flags, so the channel with
				// ID 999 is requested too.
				XElement gone = new XElement(channels.Root.Elements("channel").First());
				gone.Element("ID").Value = "999";
				channels.Root.Add(gone);
				channels.Save(chanfile);
				run.Grab();
				// Grab asserts exit code 0, so the unknown channel must not fail the run, and
				// channel 111 must still have its four programmes.
				Assert.Equal(4, GrabRun.Programmes(XDocument.Load(Path.Combine(run.Dir, "out.xml")), "111").Count);
			}
		}

		[Fact]
		public void WallaDatesTheProgrammeAfterMidnightNextDay()
		{
			using (GrabRun run = new GrabRun("walla"))
			{
				XDocument xmltv = run.GrabAll();
				string today = DateTime.UtcNow.ToString("yyyyMMdd"), tomorrow = DateTime.UtcNow.AddDays(1).ToString("yyyyMMdd");
				// The 0030 entry follows 2345 in the schedule, so it has to carry the next day's
				// date, not today's.
				Assert.Equal(new[] { today + "0600", today + "2000", today + "2130", today + "2345", tomorrow + "0030" },
					GrabRun.Programmes(xmltv, "111").Select(p => ((string)p.Attribute("start")).Replace(" +0000", "")));
				Assert.Equal("שידור חוזר Rerun", (string)GrabRun.At(xmltv, "111", "0030", 1).Element("title"));
			}
		}
	}
}
