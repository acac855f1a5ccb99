using System;
using System.Collections;
using System.Xml;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// A document in the document store, located by store, volume and initial ID, and owning a
    /// collection of versions.
    /// </summary>
    public interface IDmsDocument: IIdObject, IDisposable, IWCFObject<VelvovoDmsdocument>, IUpdatable<IDmsDocument>
    {
        /// <summary>
        /// Typed as the WCF domain row, unlike versions and renditions, which expose a
        /// System.Data.DataRow.
        /// </summary>
        VelvovoDmsdocument DataRow { get; }
        string Dms { get; set; }
        string Volume { get; set; }
        string InitialID { get; set; }
        string ReferencePath { get; set; }
        string Name { get; set; }
        /// <summary>
        /// Nullable, so a document may have no creation date until one is set.
        /// </summary>
        DateTime? CreationDate { get; set; }
        /// <summary>
        /// Untyped collection: elements come back as object and must be cast to IDmsVersion.
        /// </summary>
        CollectionBase DmsVersions { get; set; }
        IDmsVersion LatestDmsVersion { get; }
        /// <summary>
        /// Retrieve the current document's content-type.
        /// </summary>
        string ContentType { get; }
        /// <summary>
        /// Retrieves the current document's content-id (fully qualified).
        /// </summary>
        string FullName { get; }
        IDmsDocument GetDmsDocument(long key);
        IDmsDocument GetDmsDocumentByContent(string dms, string vol, string initialID);
        /// <summary>
        /// Use this overload when it matters whether versions are loaded; the shorter one leaves
        /// that choice to the implementation.
        /// </summary>
        IDmsDocument GetDmsDocumentByContent(string dms, string vol, string initialID, bool loadVersions);
        bool Save();
        IDmsVersion SelectSingleVersion(string versionLabel);
        DmsFile RetrieveDmsFile();
        IDmsDocument GetByDmsContent(DmsContent dmsContent);
        IDmsVersion AddVersion(IDmsVersion dmsVer);
        XmlElement GetXml(XmlDocument xmlDoc, string elemName);
        void LoadVersions();
        IDmsDocument CreateDmsDocument(); 
        IDmsDocument CreateDmsDocument(DmsFile file, bool cacheAllVersion);
        /// <summary>
        /// creationDate is not nullable here although CreationDate is, so documents made this way
        /// always carry a date.
        /// </summary>
        IDmsDocument CreateDmsDocument(String dms, String vol, String initialID, String referencePath, DateTime creationDate, bool cacheAllVersions);
        void Domain2Object(VelvovoDmsdocument domainObj);
    }
    /// <summary>
    /// One version of a store document. DmsDocumentKey is nullable, so a version can exist before
    /// it is linked to a document key.
    /// </summary>
    public interface IDmsVersion: IDisposable, IUpdatable<IDmsVersion>, IWCFObject<VelvovoDmsversion>
    {
        long ID { get; set; }
        System.Data.DataRow DataRow { get; }
        long? DmsDocumentKey { get; set; }
        string VersionId { get; set; }
        string VersionLabel { get; set; }
        Label[] Labels { get; }
        DateTime? UpdatedDate { get; set; }
        CollectionBase DmsRenditions { get; set; }
        IDmsRendition PrimaryDmsRendition { get; }
        IDmsRendition PdfDmsRendition { get; }
        IDmsDocument Document { get; set; }
        IDmsRendition AddRendition(IDmsRendition dmsRnd);
        IDmsRendition AddRendition(string contentType);
        DmsFile RetrieveDmsFile();
        CollectionBase GetAllByDocument(long key);
        IDmsVersion GetByDocumentWithID(long dmsDocKey, string versionID);
        IDmsVersion GetByDocumentWithLabel(long dmsDocKey, string label);
        IDmsVersion GetByVersionKey(long dmsVersionKey);
        XmlElement GetXml(XmlDocument xmlDoc, string elemName);
        bool Save();
        void LoadRenditions();
        IDmsDocument DmsDocument { get; set; }
        /// <summary>
        /// Creation is exposed as settable delegates, so the factory can be swapped without a new
        /// implementing type.
        /// </summary>
        Func<IDmsVersion> CreateDmsVersion { get; set; }
        Func<DmsFile, long, bool, IDmsVersion> CreateDmsVersionWithDmsFile { get; set; }
        void InitializeInverse();
    }
    /// <summary>
    /// One content type of a version. A version may hold several renditions, one reachable as
    /// primary and one as PDF.
    /// </summary>
    public interface IDmsRendition: IDisposable, IWCFObject<VelvovoDmsrendition>
    {
        long ID { get; set; }
        System.Data.DataRow DataRow { get; }
        long? DmsVersionKey { get; set; }
        string ContentType { get; set; }
        /// <summary>
        /// Nullable, so an unknown primary flag is distinct from false.
        /// </summary>
        bool? IsPrimaryRendition { get; set; }
        /// <summary>
        /// Nullable long here, but InitializeDmsRendition takes an int page count.
        /// </summary>
        long? PageCount { get; set; }
        string ReferencePath { get; }
        string Name { get; }
        bool IsPdf { get; }
        string Volume { get; }
        string Dms { get; }
        string VersionID { get; }
        string InitialID { get; }
        string VersionLabel { get; }
        string Status { get; set; }
        IDmsRendition PdfDmsRendition { get; }
        IDmsVersion Version { get; set; }
        /// <summary>
        /// Retrieves/sets the current rendition's content-id/content-type (fully qualified).
        /// </summary>
        string FullName { get; set; }
        IDmsRendition GetByVersionWithContentType(long dmsVersionKey, string contentType);
        CollectionBase GetAllByVersion(long key);
        IDmsRendition GetByRenditionKey(long dmsRenditionKey);
        /// <summary>
        /// The versionLabel overloads select a given version; the overload without a label takes
        /// none.
        /// </summary>
        IDmsRendition GetByDmsFile(DmsFile dmsSrc, string versionLabel);
        IDmsRendition GetByDmsContent(DmsContent dmsContent, string versionLabel);
        IDmsRendition GetByDmsContent(DmsContent dmsContent);
        XmlElement GetXml(XmlDocument xmlDoc, string elemName);
        void Save();
        /// <summary>
        /// includeGeneric widens the result beyond the given submission; GetBookmarks takes the
        /// same flag.
        /// </summary>
        System.Collections.Generic.IEnumerable<IHyperLink> GetHyperLinks(ISubmission submission, bool includeGeneric);
        IBookmark[] GetBookmarks(ISubmission submission, bool includeGeneric);
        void UpdateWith(IDmsRendition sibling);
        IDmsRendition CreateDmsRendition();
        IDmsRendition CreateDmsRendition(IDmsVersion version);
        void InitializeDmsRendition(string contentType, long versionKey, bool isPrimary, int pageCount);
        void InitializeInverse();
        IDmsRendition ShallowClone();
        void UpdateStatusByRenditionKey(long dmsRenditionKey, string status);
    }
}
