/*
 * Extension methods for paths, enum names, sorted-list lookups and XML. They share no state, and
 * each can be called on its own.
 */
using VELTATIA.TRS.Common.Win.IO;
using System;
using System.Xml;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    using System.Collections;
    using System.Xml.Linq;

    public static class Extensions
    {
        internal static Boolean IsPdf(this String path)
        {
            // A substring test on the lowercased extension, so ".PDF" and ".pdfa" both count.
            return Path.GetExtension(path).ToLower().IndexOf("pdf") != -1;
        }

        internal static T Parse<T>(this String value, Boolean ignoreCase)
        {
            // T must be an enum type; Enum.Parse throws when the name is not a member.
            return (T)Enum.Parse(typeof(T), value, ignoreCase);
        }

        /// <summary>
        /// Returns the value delta positions away from key. An absent key is inserted for a moment
        /// to find where it would sort. Example: keys 10, 20, 30, key 25, delta -1: 25 lands at
        /// index 2, x = 1, and the value for 20 is returned.
        /// </summary>
        public static T GetAdjacent<T>(this SortedList list, object key, int delta)
        {
            var added = false;

            var i = list.IndexOfKey(key);
            if (i < 0)
            {
                list[key] = null;
                added = true;
                i = list.IndexOfKey(key);
            }
            try
            {
                var x = i + delta;
                if (x < 0 || x >= list.Count)
                    return default(T);
                return (T)list.GetByIndex(x);
            }
            finally
            {
                // Runs even if the cast throws, so a temporary key never stays in the list.
                if (added)
                    list.RemoveAt(i);
            }
        }

        public static XElement ToXElement(this XmlNode node)
        {
            XDocument xDoc = new XDocument();
            // Disposing the writer flushes it, so Root is complete by the time it is read.
            using (XmlWriter xmlWriter = xDoc.CreateWriter())
                node.WriteTo(xmlWriter);
            return xDoc.Root;
        }

        /// <summary>
        /// Return the target namespace of the document, or null meaning there is none specified.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static string TargetNamespace(this XmlDocument xmlDoc)
        {
            if (xmlDoc == null || xmlDoc.DocumentElement == null)
                return null;
            if (string.IsNullOrEmpty(xmlDoc.DocumentElement.NamespaceURI))
                return null;
            // A namespace set only through a prefix has no plain xmlns attribute, so GetAttribute
            // returns an empty string, not null.
            return xmlDoc.DocumentElement.GetAttribute("xmlns");
        }
    }
}
