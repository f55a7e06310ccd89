/*
 * Keeps the channel configuration: channel and ChGroup are XML-serializable records, and Channels
 * holds a list of each. SaveToConf and LoadFromConf store and read only ChList, as an XML list, in
 * a file next to the given name with its extension changed to .channels. Grabbers fill ChList
 * through FindOrCreateChannel, which returns the existing entry with that ID or appends a new one,
 * so repeated updates edit channels in place instead of duplicating them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace GrabEPG
{
	[Serializable]
	public class channel
	{
		public channel()
		{
		}

		#region members
		[XmlElement("ID")]
		public string ID;
		[XmlElement("Name")]
		public string name;
		[XmlElement("Icon")]
		public string icon;
		[XmlElement("Number")]
		public string channelnum;

		[XmlElement("HDTV")]
		public bool HDTV
		{
			get
			{
				// True whenever "HD" appears anywhere in the name, for example "Sport HD 1"; it is
				// worked out on each read and never stored.
				return name.IndexOf("HD") >=0;
			}
		}

		[XmlElement("Group")]
		public string group;

		[XmlElement("Active")]
		public bool active = false;

		[XmlElement("Details")]
		public bool details = false;
		#endregion
	}

	[Serializable]
	public class ChGroup
	{
		#region members
		[XmlElement("ID")]
		public string ID;
		[XmlElement("Name")]
		public string name;

		[XmlElement("Active")]
		public bool active = false;
		#endregion
	}

	public class Channels
	{
		public const string PageUrl = "/?w=/3/";

		public List<channel> ChList = new List<channel>();
		public List<ChGroup> GroupList = new List<ChGroup>();

		public Channels()
		{
		}

		public void Add(channel ch)
		{
			ChList.Add(ch);
		}

		public void ModifyOrAdd(channel ch)
		{
			int index = GetChannelByID(ch.ID);

			if (index < 0)
				ChList.Add(ch);
			else
			{
				// Keeps the user's active and details choices from the existing entry, while every
				// other field comes from the new one.
				ch.active = ChList[index].active;
				ch.details = ChList[index].details;
				ChList[index] = ch;
			}
		}

		public bool GroupActive(string groupID)
		{
			foreach (ChGroup grp in GroupList)
				if (grp.ID.Equals(groupID) && grp.active)
					return true;
			return false;
		}

		private int GetChannelByID(string p)
		{
			// A linear scan that returns the index of the first entry with that ID, or -1; with
			// duplicate IDs, later entries are never found.
			foreach (channel chan in ChList)
				if (chan.ID == p)
					return ChList.IndexOf(chan);
			return -1;
		}

		public void SaveToConf(string filename)
		{
			// The file written is not filename itself: for example "grab.conf" becomes
			// "grab.channels".
			String chanfile = System.IO.Path.ChangeExtension(filename, ".channels");
			Console.WriteLine("writing channel configuration to {0}", filename);

			using (System.IO.TextWriter writer = new System.IO.StreamWriter(chanfile))
			{
				var serializer = new XmlSerializer(typeof(List<channel>));
				serializer.Serialize(writer, ChList);
			}
		}

		public void LoadFromConf(string FileName)
		{
			Console.WriteLine("loading configuration from {0}", FileName);
			try
			{
				String chanfile = System.IO.Path.ChangeExtension(FileName, ".channels");
				using (System.IO.FileStream file = new System.IO.FileStream(chanfile, System.IO.FileMode.Open))
				{
					// Construct an instance of the XmlSerializer with the type
					// of object that is being deserialized.
					XmlSerializer mySerializer = new XmlSerializer(typeof(List<channel>));

					// Call the Deserialize method and cast to the object type.
					ChList = (List<channel>)mySerializer.Deserialize(file);
				}
			}
			catch
			{
				// Any failure, such as a missing file or malformed XML, leaves an empty channel
				// list and the exception goes no further.
				Console.WriteLine("problem loading channels configuration, creating new one.");
				ChList = new List<channel>();
			}
		}

		public void LoadFromWebSite()
		{
			// downlad channel list
			Console.WriteLine("updating configuration");
			this.GetChannelListFromSite();
		}

		public void GetGroupListFromSite()
		{
		}

		private void GetChannelListFromSite()
		{
			SiteHelper.UpdateChannelsList(this);
		}

		public channel FindOrCreateChannel(string p)
		{
			foreach (channel ch in ChList)
				if (ch.ID.Equals(p))
					return ch;

			// not found, create it
			channel chan = new channel();
			chan.ID = p;
			this.Add(chan);
			return chan;
		}
	}
}
