/*
 * Holds the run settings in one shared static TSettings and reads or writes them as XML, with
 * element names set by the XmlElement attributes. Any load failure leaves all defaults in place,
 * and the file name that was loaded becomes the target of later saves.
 */
using System.Xml;
using System.Xml.Serialization; 
using System.Diagnostics;
using System.IO; 

namespace GrabEPG
{
    public class TSettings
    {
        [XmlElement("WebSite")]
        public string website = "yes";
        
        /// <summary>
        /// For a process named GrabEPG this gives GrabEPG.conf; the output file default likewise
        /// becomes GrabEPG.xml.
        /// </summary>
        [XmlElement("ConfigurationFile")]
        public string ConfFilename = Path.ChangeExtension(Process.GetCurrentProcess().ProcessName, ".conf");
        
        [XmlElement("OutputFile")]
        public string XmlFilename = Path.ChangeExtension(Process.GetCurrentProcess().ProcessName, ".xml");
        
        [XmlElement("DaysAhead")]
        public int DaysAhead = 7;
        
        [XmlElement("UseCache")]
        public bool UseCache = false;
    }

    static class SettingsHelper
    {
        public static TSettings Settings = new TSettings();
            
        public static void Load()
        {
            Load(Settings.ConfFilename);
        }

        public static void Save()
        {
            Save(Settings.ConfFilename);
        }

        public static void Save(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TSettings));
            // Overwrites the file completely.
            TextWriter textWriter = new StreamWriter(filename);
            serializer.Serialize(textWriter, Settings);
            textWriter.Close();
        }

        public static void Load(string filename)
        {
            try
            {
            XmlSerializer serializer = new XmlSerializer(typeof(TSettings));
            using (TextReader textReader = new StreamReader(filename))
                Settings = (TSettings)serializer.Deserialize(textReader);
            // Replaces whatever file name was stored inside the file, so Save writes back to the
            // file that was actually read.
            Settings.ConfFilename = filename;
            }
            catch (System.Exception)
            {
                // A missing or malformed file gives defaults, including the default ConfFilename
                // rather than the name passed in.
                Settings = new TSettings();
            }
        }
    }

}
