// Stand-in for PCLAppConfig (PCLAppConfig.ConfigurationManager): reads the <appSettings> of an
// app.config stream into AppSettings.
using System.Collections.Specialized;
using System.IO;
using System.Xml.Linq;

namespace PCLAppConfig
{
    public static class ConfigurationManager
    {
        /// <summary>
        /// The key/value pairs of appSettings; null until Initialise has run. A missing key reads as null.
        /// </summary>
        public static NameValueCollection AppSettings { get; private set; }

        /// <summary>
        /// Reads each &lt;add key=".." value=".."/&gt; of &lt;appSettings&gt; from the config file in stream;
        /// &lt;remove key=".."/&gt; and &lt;clear/&gt; apply in order.
        /// </summary>
        public static void Initialise(Stream stream)
        {
            var settings = new NameValueCollection();
            var appSettings = XDocument.Load(stream).Root?.Element("appSettings");
            if (appSettings != null)
            {
                foreach (var element in appSettings.Elements())
                {
                    switch (element.Name.LocalName)
                    {
                        case "add":
                            settings[(string)element.Attribute("key")] = (string)element.Attribute("value");
                            break;
                        case "remove":
                            settings.Remove((string)element.Attribute("key"));
                            break;
                        case "clear":
                            settings.Clear();
                            break;
                    }
                }
            }
            AppSettings = settings;
        }
    }
}
