/*
 * Converts between content-type strings and ContentType objects, and compares or tests them by
 * their string Value. Every comparison and emptiness check first turns ContentType instances into
 * strings with ToString and then defers to StringHelper, so a null ContentType behaves like a null
 * string.
 */
using System;
using System.Collections.Generic;

using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Core.Logic.Helper
{
    public class ContentTypeHelper
    {
        public ContentType Parse(string contentType)
        {
            // Strings that StringHelper.IsNullOrEmpty rejects give null instead of a ContentType.
            if (StringHelper.IsNullOrEmpty(contentType, true))
                return null;

            return new ContentType(contentType);
        }
        public IEnumerable<ContentType> Parse(IEnumerable<string> contentTypes)
        {
            var objContentTypes = new List<ContentType>();
            foreach (var contentType in contentTypes)
            {
                // Rejected entries are dropped, so the result can be shorter than the input and
                // never contains null.
                if (StringHelper.IsNullOrEmpty(contentType, true))
                    continue;

                objContentTypes.Add(Parse(contentType));
            }
            return objContentTypes;
        }

        public string ToString(ContentType contentType)
        {
            return contentType?.Value;
        }
        public IEnumerable<string> ToString(IEnumerable<ContentType> objContentTypes)
        {
            List<string> contentTypes = new List<string>();
            // Entries are not filtered: a null ContentType yields a null string at the same
            // position.
            foreach (var contentType in objContentTypes)
                contentTypes.Add(ToString(contentType));
            return contentTypes;
        }

        /// <summary>
        /// The Equals overloads chain down to the string form. The ContentType pair calls the mixed
        /// overload, which calls the string overload, where StringHelper.Equals decides with its
        /// three flags set.
        /// </summary>
        public bool Equals(ContentType contentType1, ContentType contentType2)
        {
            string strContentType2 = ToString(contentType2);
            return Equals(contentType1, strContentType2);
        }
        public bool Equals(ContentType contentType1, string contentType2)
        {
            string strContentType1 = ToString(contentType1);
            return Equals(strContentType1, contentType2);
        }
        public bool Equals(string contentType1, string contentType2)
        {
            return StringHelper.Equals(contentType1, contentType2, true, true, true);
        }

        public bool IsNullOrEmpty(ContentType contentType)
        {
            return StringHelper.IsNullOrEmpty(ToString(contentType), true);
        }
        public bool IsNullOrEmpty(IEnumerable<ContentType> contentTypes)
        {
            if (contentTypes == null)
                return true;

            // Returns false at the first non-empty entry. A null or empty sequence, or one whose
            // entries are all null or blank, counts as empty.
            foreach (var contentType in contentTypes)
            {
                if (!IsNullOrEmpty(contentType))
                    return false;
            }

            return true;
        }
    }
}
