/*
 * Holds one entry's name and full path; MediaManager fills both.
 */
using System;
using System.Web;

namespace ObmeMex.WebServices
{
    public class MediaPathEntry
    {
        public String Name { get; set; }
        public String Path { get; set; }
    }
}
