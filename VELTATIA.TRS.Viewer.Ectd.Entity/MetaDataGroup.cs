/*
 * Base for metadata groups that keep their values in a string dictionary keyed by metadata name.
 * Subclasses expose typed properties through GetValue and SetValue, and Equals compares groups by
 * dictionary content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
   [DataContract(IsReference = true)]
    public class MetaDataGroup
    {
        public MetaDataGroup()
        { 
         MetaDataList = new Dictionary<string, string>();
        }

        [DataMember]
        public Dictionary<string, string> MetaDataList { get; set; }

        public string SequenceNumber { get; set; }

        /// <summary>
        /// Returns an empty string rather than null for a missing key.
        /// </summary>
        protected string GetValue(string key)
        {
          if (MetaDataList.ContainsKey(key))     return MetaDataList[key];
          else   return string.Empty;
        }

        /// <summary>
        /// Ignores null or empty values, so they cannot clear an existing entry.
        /// </summary>
        protected void SetValue(string key, string value)
        {
          if (!string.IsNullOrEmpty(value))    MetaDataList[key] = value;
        }
        /// <summary>
        /// Returns true when the other object is a MetaDataGroup with the same number of keys and
        /// the same value for each key by ordinal comparison. SequenceNumber and the runtime
        /// subclass are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            MetaDataGroup compareTarget = obj as MetaDataGroup;
            if (compareTarget != null)
            {
                if (compareTarget.MetaDataList.Count == MetaDataList.Count)
                {
                    result = MetaDataList.Keys.All(key => compareTarget.MetaDataList.ContainsKey(key) && string.Equals(MetaDataList[key],compareTarget.MetaDataList[key]));
                }
            }
            return result;
        }
    }
}
