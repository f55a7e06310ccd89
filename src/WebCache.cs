/*
 * Keeps key-to-text pairs in a Hashtable, read from and written back to a file of lines of the
 * form key|text. Each entry counts how often it was read or added during the run; entries still at
 * zero are dropped by Purge and left out when saving, so the file keeps only what the last run
 * used.
 */
using System;
using System.IO; 
using System.Collections; 
using System.Xml.Serialization; 

namespace GrabEPG
{
    public class CacheItem
    {
        public string data;
        /// <summary>
        /// Zero for entries loaded from file, one for entries added, and raised by each GetItem.
        /// </summary>
        public int count = 0;
    }

    public class WebCache
    {
        private Hashtable items = new System.Collections.Hashtable();
        private String CacheFileName = "";
        
        public WebCache()
        {
            // Creates the cache folder relative to the working directory so that a later save into
            // cache/ can open its file.
            if (!Directory.Exists("cache"))
            {
                Directory.CreateDirectory("cache");
            }
        }
        
        public void LoadDataFromFile(string filename)
        {
            CacheFileName = filename;
            try {
            using (StreamReader f = File.OpenText(filename)) {
            string [] keyvalue = new string[2];
            char [] delimiterChars = {'|'};
            while (!f.EndOfStream)
            {
                // Splits only at the first bar, so the line abc|x|y stores key abc with text x|y.
                keyvalue =  f.ReadLine().Split(delimiterChars, 2);
                // Lines with an empty key or blank text are skipped.
                if ((keyvalue[0] !="") && (keyvalue[1].Trim() !=""))
                {
                    CacheItem cah = new CacheItem();
                    cah.data = keyvalue[1];
                    cah.count = 0;
                    items.Add (keyvalue[0], cah);
                }
            }
            f.Close();
            }
            } catch {}
        }
        
        public bool IsItemFound(string index)
        {
	        // The Hashtable indexer returns null for a missing key.
	        if (items[index] == null) return false;
            else return true;
        }
        
        public string GetItem(string index)
        {
            // Call only for a key that IsItemFound reports, since a missing key gives null here
            // and count++ then throws.
            CacheItem cah = (CacheItem) items[index];
            cah.count++;
            return cah.data;
        }
        
        public void AddItem(string index, string item)
        {
            CacheItem cah = new CacheItem();
            cah.data = item;
            cah.count = 1;
            items.Add(index, cah);
        }
        
        public void Purge()
        {
            ArrayList unused = new ArrayList();
            foreach (DictionaryEntry it in items)
            {
                CacheItem cah = (CacheItem) it.Value;
                if (cah.count == 0)
                {	
                    unused.Add(it.Key);
                }
            }
            foreach (object key in unused)
                items.Remove(key);
        }
        
        public void SaveDataToFile()
        {
            SaveDataToFile(CacheFileName);
        }
        
        public void SaveDataToFile(string filename)
        {
            // write to file
            using (StreamWriter swFromFile = new StreamWriter(filename))
            {
                foreach (DictionaryEntry item in items)
                {
                    CacheItem cah = (CacheItem) item.Value;
                    if (cah.count > 0)
                        swFromFile.WriteLine("{0}|{1}", item.Key, cah.data);
                }
            }
        }
        
    }
}
