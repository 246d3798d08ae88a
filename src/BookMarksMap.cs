using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace obdaLor
{
    /// <summary>
    /// Class contains methods for working with xml map of bookmarks.
    /// </summary>
    public static class BookMarksMap
    {
        /// <summary>
        /// Get list of bookmarks from xml map.
        /// </summary>
        /// <param name="map">Xml map of bookmarks.</param>
        /// <param name="name">Name of array field.</param>
        /// <returns>List of bookmarks with prefix START</returns>
        public static List<string> GetBookMarks(string map, string name)
        {
            string uname = name.ToUpper();
            List<string> l = new List<string>();
            XElement doc = XElement.Load(new StringReader(map));

            // The field name is matched case-insensitively by upper-casing both sides. Fields
            // without a Name element are ignored.
            IEnumerable<XElement> fields = from x in doc.Element("Fields").Elements("Field")
                                       where (x.Element("Name") != null && x.Element("Name").Value.ToUpper() == uname) 
                                       select x;


            foreach (XElement field in fields)
            {
                // Matching fields without an Id add nothing. Each Id found becomes a bookmark name
                // such as "START12" for Id 12, in document order.
                if (field.Element("Id") != null)
                {
                    l.Add("START" + field.Element("Id").Value);
                }
            }

            // An empty list is returned when no field matches.
            return l;
        }
    }
}
