/*
 * Holds one page of file entries and a total matching-file count.
 */
using System.Web;
using System.Xml.Serialization;

namespace ObmeMex.WebServices
{
    public class MediaPathInfo
    {
        public MediaPathEntry[] MediaItems { get; set; }
        public int? TotalCount { get; set; }
    }
}
