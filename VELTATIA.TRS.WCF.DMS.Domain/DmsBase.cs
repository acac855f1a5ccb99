/*
 * Abstract root of the DMS data contracts, giving every derived object a repository name. Its
 * KnownType list tells the data contract serializer which concrete subclasses may stand in for a
 * member declared with a base type.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// IsReference makes the serializer write each instance once and refer back to it afterwards,
    /// which keeps shared references and cycles intact.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(AttributeType))]
    [KnownType(typeof(DmsDocument))]
    [KnownType(typeof(DmsRendition))]
    [KnownType(typeof(BaseLabel))]
    [KnownType(typeof(Label))]
    [KnownType(typeof(ImplicitLabel))]
    [KnownType(typeof(SymbolicLabel))]
    [KnownType(typeof(DmsContent))]
    [KnownType(typeof(ContentType))]
    [KnownType(typeof(DmsVolume))]
    [KnownType(typeof(DmsDataObject))]
    [KnownType(typeof(DocumentType))]
    [KnownType(typeof(SearchCondition))]
    [KnownType(typeof(DmsAttributeInfo))]
    [KnownType(typeof(DmsAttribute))]
    [KnownType(typeof(DmsDbContent))]
    [KnownType(typeof(DmsObjectInfo))]
    [KnownType(typeof(DmsDocumentInfo))]
    [KnownType(typeof(DmsObject))]
    [KnownType(typeof(DmsVersion))]
    [KnownType(typeof(DmsFolderObj))]
    [KnownType(typeof(DmsFile))]
    [KnownType(typeof(DmsFolderInfo))]
    [KnownType(typeof(DmsFolder))]
    [KnownType(typeof(DmsCompound))]
    public abstract class DmsBase
    {
        [DataMember]
        public string DmsRepositoryName { get; set; }
    }
}
