using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// This interface contains information for descriptive meta data file of a submission folder node.
    /// </summary>
    public interface IMetaData : IIdObject, IDisposable, IUpdatable<IMetaData>, IWCFObject<EctdMetadata>, IEscaped
    {
        /// <summary>
        /// Gets or sets the name of the meta data.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        /// <value>
        /// The order.
        /// </value>
        long Order { get; set; }

        /// <summary>
        /// Gets or sets the node group.
        /// </summary>
        /// <value>
        /// The node group.
        /// </value>
        INodeGroup NodeGroup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is hidden.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is hidden; otherwise, <c>false</c>.
        /// </value>
        bool IsHidden { get; set; }

        /// <summary>
        /// Gets or sets the meta data file.
        /// </summary>
        /// <value>
        /// The meta data file.
        /// </value>
        string MetaDataFile { get; set; }

        /// <summary>
        /// Escaped value with surrounding whitespace kept; compare Escape(value, trim).
        /// </summary>
        string UntrimmedEscapedValue { get; }

        /// <summary>
        /// Attribute name when the metadata is an attribute, see IsAttribute.
        /// </summary>
        string AttributeName { get; }

        /// <summary>
        /// create a node group associated with this metadata
        /// </summary>
        /// <param name="nodeGroup"></param>
        /// <param name="mdName"></param>
        /// <param name="mdValue"></param>
        /// <param name="sortOrder"></param>
        /// <returns></returns>
        IMetaData CreateMetaData4Param(INodeGroup nodeGroup,
            string mdName, string mdValue, long sortOrder);

        /// <summary>
        ///  This returns the text of a certain element for all the metadata file.
        /// </summary>
        /// <param name="metaDataName">metaDataName : the element name for all the panel</param>
        /// <returns></returns>
        CollectionBase GetMetadataCollection(string metaDataName);

        /// <summary>
        /// This returns the text of a certain element in a metadata file.
        /// </summary>
        /// <param name="metaDataName">metaDataName : the element name</param>
        /// <param name="fileName">fileName :the meta data file name. For example, eu-regional.xml ; ectd-md.xml</param>
        /// <returns>CollectionBase</returns>
        CollectionBase GetMetadataCollection(string metaDataName, string fileName);

        /// <summary>
        /// GetEAEUXMLMetadata
        /// </summary>
        /// <param name="metaDataName"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        List<object> GetEAEUXMLMetadata(string metaDataName, string fileName);

        /// <summary>
        /// Check if this node group represents a node attribute on the specified node?
        /// </summary>
        /// <returns>True or False.</returns>
        bool IsAttribute();

        /// <summary>
        /// Check whether is a specified node's attribute.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        bool IsAttribute(string value);

        /// <summary>
        /// Determined if a particular string matches the unique value of a particular element descendany
        /// this element is referencing for the output value.  This function is primarily used to determine
        /// if default element text assigned to the metadata node needs to be replaced with the element text
        /// found within the document.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="ignoreCase">if true, ignores case when doing a comparision of the strings.</param>
        /// <returns>True if a match.</returns>
        bool ValueEquals(string value, bool ignoreCase);

        /// <summary>
        /// Determined if a particular string matches the unique value of a particular element descendany
        /// this element is referencing for the output value.  This function is primarily used to determine
        /// if default element text assigned to the metadata node needs to be replaced with the element text
        /// found within the document.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>True if a match.</returns>
        bool ValueEquals(string value);

        /// <summary>
        /// Determined if a particular string matches the unique value of a particular element descendany
        /// this element is referencing for the output value.  This function is primarily used to determine
        /// if default element text assigned to the metadata node needs to be replaced with the element text
        /// found within the document.
        /// </summary>
        /// <param name="escaped">The value.</param>
        /// <returns>True if a match.</returns>
        bool ValueEquals(IEscaped escaped);

        /// <summary>
        /// Set properties of this metadata.
        /// </summary>
        /// <param name="nodeGroup">The Parent Node Group on which this metadata belongs to.</param>
        /// <param name="key">The metadata name.</param>
        /// <param name="value">The value of the metadata.</param>
        /// <param name="order">Sort Order</param>
        void SetProperties(INodeGroup nodeGroup, string key, string value, long order);

        /// <summary>
        /// Gets a XML representation of certain metadata.
        /// </summary>
        /// <param name="fileName">The metadata file name,including the relative path.</param>
        /// <returns>XmlDocument: XML representation of certain metadata.</returns>
        XmlDocument GetMetaDataXmlDocument(string fileName);

        /// <summary>
        /// This method gets the descriptive meta data associated with a given leaf based on the descriptive meta data name.
        /// If descriptive meta data is not found, it gets the descriptive meta data from the given parent folder.
        /// Called when getting the meta data value from leaf or folder object.
        /// The file name of meta data xml data will be retrieved at parent leaf level.
        /// </summary>
        /// <param name="metadataName">metadata name of this folder node.</param>
        /// <returns></returns>
        ArrayList GetDescriptiveMetaData(string metadataName);

        /// <summary>
        /// Overloads narrow the lookup to a metadata file.
        /// </summary>
        ArrayList GetDescriptiveMetaData(string metadataName, string fileName);

        /// <summary>
        /// latestVersion selects the latest version of the metadata definition.
        /// </summary>
        ArrayList GetDescriptiveMetaData(string metadataName, string fileName, bool latestVersion);

        /// <summary>
        /// attrVersion picks a specific version instead of the latest.
        /// </summary>
        ArrayList GetDescriptiveMetaData(string metadataName, string fileName, string attrVersion);

        /// <summary>
        /// parmeters gives extra lookup values.
        /// </summary>
        ArrayList GetDescriptiveMetaData(string metadataName, string fileName, bool latestVersion, string[] parmeters);

        /// <summary>
        /// GetSequenceTypeForMatrix
        /// </summary>
        /// <returns></returns>
        List<Dictionary<string, object>> GetSequenceTypeForMatrix(string region, string version, bool latestVersion);

        /// <summary>
        /// Name of the metadata file for a region and version.
        /// </summary>
        string GetMetaDataFile(string region, string version);

        /// <summary>
        /// GetEAEUMetaDataFile
        /// </summary>
        /// <param name="region"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        string GetEAEUMetaDataFile(string region, string version);

        /// <summary>
        /// Allowed values of the named metadata.
        /// </summary>
        StringCollection GetMetaDataList(string metadataName);

        /// <summary>
        /// Gets a XML representation of certain metadata.
        /// </summary>
        /// <param name="fileName">the file name of meta data,include the relative path.</param>
        /// <returns>string: XML representation of certain metadata.</returns>
        string GetMetaDataXml(string fileName);

        /// <summary>
        /// trim controls whether whitespace is removed before escaping.
        /// </summary>
        string Escape(string value, bool trim);

        /// <summary>
        /// Latest version of a value in the given metadata file.
        /// </summary>
        string GetLastVersionOfMetaData(string metadataName, string metadataValue, string metadataFile);

        /// <summary>
        /// True when the value is a customized entry rather than a standard one.
        /// </summary>
        bool IsCustomized(string value);

        /// <summary>
        /// Loads customized metadata values.
        /// </summary>
        void InitialCustomizedMetadata();

        /// <summary>
        /// Loads the metadata mapping values.
        /// </summary>
        void InitialMapsMetadata();

        /// <summary>
        /// isHidden and the new value are written for the record with metadataKey.
        /// </summary>
        void UpdateMetadataValueById(bool isHidden, string metadataValue, long metadataKey);

        void DeleteMetadataValue(long metadataKey);

        /// <summary>
        /// Returns the key of the new record, or null.
        /// </summary>
        long? AddNewMetadataValue(MetadataMaster newMetadataMaster);

        MetadataMaster GetMetadataValueById(long id);

        /// <summary>
        /// Extracts the value for metadataConst from the title text.
        /// </summary>
        string ExtractMetdataDataFromTitle(string title, string metadataConst);
    }
}
