/*
 * Declares one metadata value of a publication. It links to its IMetaDataEntry, orders by a double
 * SortOrder, can be hidden, and offers queries that return value collections by entry key or by
 * name and file.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPublicationMetaData : INamedObject, IIdObject, IDisposable, IEscaped, IWCFObject<VELTATIA.TRS.Common.Data.Domain.IpubMetadata>
    {
        /// <summary>
        /// Returns an untyped ArrayList, while the other queries return IList of
        /// IPublicationMetaData.
        /// </summary>
        ArrayList GetDescriptiveMetaData(string metadataName, string fileName);
        IList<IPublicationMetaData> GetMetadataCollection(long metadataEntryKey);
        IList<IPublicationMetaData> GetMetadataValueCollection(String metaDataName);
        IList<IPublicationMetaData> GetMetadataValueOptionsCollection(string metaDataName, string fileName);
        string GetMetaDataXml(string fileName);
        /// <summary>
        /// ValueEquals compares against another IEscaped, against a string, or against a string
        /// with a choice of ignoring case.
        /// </summary>
        bool ValueEquals(IEscaped escaped);
        bool ValueEquals(string value);
        bool ValueEquals(string value, bool ignoreCase);
        string Escape(string name, String value);
        double SortOrder { get; set; }
        IMetaDataEntry MetaDataEntry { get; set; }
        bool IsHidden { get; set; }
    }
}
