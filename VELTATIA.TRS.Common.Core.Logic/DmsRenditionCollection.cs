using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The renditions of a DMS version, one for each content type.
    /// </summary>
    public class DmsRenditionCollection : CollectionBase
    {
        public IDmsRendition this[int index]
        {
            get { return (IDmsRendition)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// The rendition of the content type (ignoring case), or null when the version has none.
        /// </summary>
        public IDmsRendition this[string contentType]
        {
            get
            {
                foreach (IDmsRendition rendition in List)
                {
                    if (string.Equals(rendition.ContentType, contentType, StringComparison.OrdinalIgnoreCase))
                        return rendition;
                }
                return null;
            }
        }

        public int Add(IDmsRendition value)
        {
            return List.Add(value);
        }
    }
}
