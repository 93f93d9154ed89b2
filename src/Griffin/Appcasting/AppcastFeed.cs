using System.IO;
using System.Net;
using System.Xml;

namespace Griffin.Appcasting
{
    /// <summary>
    /// One release described by an appcast item.
    /// </summary>
    internal class AppcastItem
    {
        public string Description;
        public string Url;
        public string Version;
        public int Build;
    }

    /// <summary>
    /// An appcast: an RSS 2.0 feed whose items each describe a release, with the installer as the enclosure
    /// and the release's version and build as appcast:version and appcast:build attributes of the enclosure.
    /// </summary>
    public class AppcastFeed
    {
        private const string AppcastNamespace = "http://www.northwind-devices.example/appcast";
        private string _url;

        public AppcastFeed(string url)
        {
            _url = url;
        }

        /// <summary>
        /// Reads the feed and returns the item with the highest build, or null when it has none.
        /// </summary>
        internal AppcastItem GetNewestItem(string userAgent)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_url);
            request.UserAgent = userAgent;
            XmlDocument document = new XmlDocument();
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                document.Load(stream);
            }
            AppcastItem newest = null;
            foreach (XmlElement element in document.SelectNodes("/rss/channel/item"))
            {
                XmlElement enclosure = element["enclosure"];
                AppcastItem item = new AppcastItem();
                item.Description = element["description"] == null ? "" : element["description"].InnerText.Trim();
                item.Url = enclosure.GetAttribute("url");
                item.Version = enclosure.GetAttribute("version", AppcastNamespace);
                item.Build = int.Parse(enclosure.GetAttribute("build", AppcastNamespace));
                if (newest == null || item.Build > newest.Build)
                {
                    newest = item;
                }
            }
            return newest;
        }
    }
}
