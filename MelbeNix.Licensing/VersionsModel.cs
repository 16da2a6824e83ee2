/*
 * Fetches the latest version string of each product from the licensing web service and returns
 * them as one model. GetVersions derives the version endpoint from the service URL and downloads
 * the reply. The reply is an XML wrapper whose string element holds JSON, which is deserialized
 * into the four DataMember properties. Any failure gives back an empty model rather than an
 * exception.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace MelbeNix.Licensing
{
    /// <summary>
    /// JSON keys must match these property names for DataContractJsonSerializer to fill them; a
    /// missing key leaves its property null.
    /// </summary>
    [DataContract]
    public class VersionsModel
    {
        [DataMember]
        public string RevitToolkit { get; set; }
        [DataMember]
        public string CivilToolkit { get; set; }
        [DataMember]
        public string AcadToolkit { get; set; }
        [DataMember]
        public string SignsAndStripes { get; set; }

        public static VersionsModel GetVersions(string url)
        {
            VersionsModel versions = new VersionsModel();

            try
            {
                using (WebClient client = new WebClient())
                {
                    // Only the "service.asmx" part of the URL is swapped, so a URL without it is
                    // downloaded unchanged; a null url throws here and ends in the empty model.
                    string reply = client.DownloadString(url.Replace("service.asmx", "activate/service2000.asmx/CheckVersion"));
                    if (!string.IsNullOrEmpty(reply))
                    {
                        XmlDocument doc = new XmlDocument();
                        // A null resolver keeps LoadXml from fetching external DTDs or entities
                        // named in the reply.
                        doc.XmlResolver = null;
                        doc.LoadXml(reply);
                        foreach (XmlNode node in doc.ChildNodes)
                        {
                            // Only an element named "string", in any letter case, carries the
                            // JSON; other top-level nodes such as the XML declaration are skipped.
                            if (node.Name.ToLower() == "string")
                            {
                                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(node.InnerText));
                                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(VersionsModel));
                                versions = ser.ReadObject(ms) as VersionsModel;
                                ms.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            return versions;
        }
    }
}
