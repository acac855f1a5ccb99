/*
 * Declares the contract for a publication object. It is a node container with an id and a name, it
 * is comparable and disposable, and it maps to the IpubPublication data type through IWCFObject.
 * Its members cover opening by key, paper, cross-reference and master page layout settings, the
 * node tree and its table nodes, volume splitting, custom variables, and privilege checks for a
 * user. It also has queries over stored publications and templates. Several list queries return
 * the non-generic CollectionBase and hand back category, product and publication type collections
 * through out parameters, so callers must declare all three even when they need only the main
 * result.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPublication : INodeContainer, INamedObject, IIdObject, IDisposable, IWorkerProcessHelper, IComparable, IWCFObject<VELTATIA.TRS.Common.Data.Domain.IpubPublication>
    {
        /// <summary>
        /// Open takes a numeric publication key and returns an IPublication instead of being void,
        /// so callers keep the returned object. The user argument defaults to null when it is
        /// omitted.
        /// </summary>
        IPublication Open(long pubId, IUser user = null);

        bool IsTemplate { get; }
        string OutPutLocation { get; set; }
        IPubNode RootNode { get; set; }
        IPublicationType PublicationType { get; set; }
        IList<IMetaDataEntry> IchMetaDataEntries { get; set; }
        IList<IMetaDataEntry> RegionalMetaDataEntries { get; set; }
        /// <summary>
        /// Volumes and CustomVars are non-generic SortedList values, so entries are kept in key
        /// order and must be cast when read.
        /// </summary>
        SortedList Volumes { get; set; }
        IPubOptions PubOptions { get; set; }
        IPrinterOptions PrinterOptions { get; set; }
        string Region { get; }
        string DtdVersion { get; }
        string IchVersion { get; }
        OutputType OutputType { get; }
        int ModuleNodeCount { get; }
        bool CompletelyLoaded { get; set; }
        ICoverPage CoverPage { get; set; }
        ICoverPage DefaultNodeCoverPage { get; set; }
        DateTime CreationDate { get; set; }
        IPrivileges Privileges { get; set; }
        /// <summary>
        /// Privileges can come from two overloads: this one takes a user, and the other takes a
        /// privilege DataSet together with a publication.
        /// </summary>
        IPrivileges GetPrivileges(IUser user);
        double PaperHeight { get; }
        string PaperSize { get; set; }
        string PaperUnit { get; }
        double PaperWidth { get; }
        bool IsHybrid { get; }
        PaperSizeType PaperSizeType { get; }
        bool ScaleDownForMasterPage { get; set; }
        string TableLocation { get; set; }
        SortedList CustomVars { get; set; }
        string PublicationStatus { get; set; }
        bool IsVolumized { get; }
        int VolumeSize { get; set; }
        /// <summary>
        /// The levels arrive as an untyped ArrayList, so element types are not checked at compile
        /// time. The four booleans are positional and easy to swap at call sites.
        /// </summary>
        void Volumize(ArrayList levels, bool doNotDiscardUserCreated, bool autoVolumeBreakUserCreated, bool renameLockedVolumes, bool allowEmptyVolumes);
        void Validate();
        void RecreateAllTablesAndCoverPages();
        void RecreateMissingTablesAndCoverPages();
        string GetFullPubPath();
        ITableNode[] GetTableNodesWithTypes(TableType type, TableContentType conType);
        ITableNode[] GetAllTableNodes();
        ITableNode[] GetTableNodes();
        IOutlineNode GetLastModuleNode();
        void UpdateCustomVars();
        void ResetCustomVars();
        IPubNode OverallTableNode { get; }
        IMasterPage MasterPage { get; set; }
        /// <summary>
        /// Db2Object reads from a System.Data.DataRow. Its coreColumnOnly flag is the same flag
        /// that the list queries accept.
        /// </summary>
        void Db2Object(System.Data.DataRow row, bool coreColumnOnly);
        string XrefFont { get; set; }
        /// <summary>
        /// The bold, italic, family and size members are read-only, while XrefFont itself is
        /// settable.
        /// </summary>
        bool XrefFontIsBold { get; }
        bool XrefFontIsItalic { get; }
        string XrefFontFamily { get; }
        string XrefFontSize { get; }
        string XrefFormatString { get; set; }
        string XrefPattern { get; set; }
        string XrefMargin { get; set; }
        ITab Tab { get; set; }
        IPrivileges GetPrivileges(System.Data.DataSet dsPriv, IPublication pub);
        CollectionBase Tables { get; set; }
        bool PublicationExists(string pubName, IPublicationType pubType);
        /// <summary>
        /// Returns the main collection and also fills three out collections, which the caller must
        /// supply.
        /// </summary>
        CollectionBase GetAllTemplatesAndPublications(
            bool includeDeleted,
            out CollectionBase ctgs,
            out CollectionBase products,
            out CollectionBase pubTypes, bool coreColumnOnly);
        /// <summary>
        /// Check if a template with a given name exists already or not
        /// </summary>
        /// <param name="templateName"></param>
        /// <returns></returns>
        bool TemplateExists(string templateName);
        /// <summary>
        /// Both flags default to false, so a call with no arguments is valid.
        /// </summary>
        CollectionBase GetTemplates(bool includeDeleted = false, bool coreColumnOnly = false);
        /// <summary>
        /// Void: its only results are the three out collections, built from the supplied DataTable.
        /// </summary>
        void CreatePubObjectTree(System.Data.DataTable dt, 
            out CollectionBase ctgs, 
            out CollectionBase products, 
            out CollectionBase pubTypes);
        /// <summary>
        /// Unlike GetPublicationsOptimize, this query also returns category, product and
        /// publication type collections. Its last two flags default to false.
        /// </summary>
        CollectionBase GetPublications(bool includeDeleted,
          out CollectionBase ctgs,
          out CollectionBase products,
          out CollectionBase pubTypes,
            bool coreColumnOnly = false, bool ignorePrivilege = false);
        /// <summary>
        /// All four flags default to false.
        /// </summary>
        CollectionBase GetPublicationsOptimize(bool includeDeleted = false,
            bool hasFullPrivilege = false, bool coreColumnOnly = false, bool ignorePrivilege = false);
        void DeleteVolumesDb();
        bool HasPrivilege(AccessPrivileges pubAccessPriv);
        ILoginService LoginService { get; }
        IProperty GetProperties(string subKey);
        IMetaDataEntry GetOrCreateAdminEntry();
        /// <summary>
        /// A settable Func delegate, so the code that yields IPubOptions can be swapped at run
        /// time.
        /// </summary>
        Func<IPubOptions> GetPubOptionsService { get; set; }
        void LoadPrivileges();
        bool IsPublicationTemplate(long pubKey);
        IPubOptions GetPublicationOptions(long publicationKey);
        bool DeletePubication(long key);
        bool UpdatePublicationName(long iD, string name);
        bool GetPrivilegesForPublication();
        bool IsHasTemplateManagerPrivilege();
    }
}
