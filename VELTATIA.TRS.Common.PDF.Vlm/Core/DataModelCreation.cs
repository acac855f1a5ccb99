/*
 * Converts incoming link, bookmark, document, user and history payloads into the data-layer
 * records and writes several of them through repository objects. Every repository is obtained from
 * a factory property that Unity fills by property injection, so the class is usable only after the
 * container has resolved it and only until Dispose clears those factories. Link and bookmark flows
 * first resolve document keys through GetVlmFileKey, which looks up a file row and creates it when
 * absent, then write the resolved keys back onto the caller's info object. The audit-trail and
 * leaf-relation builders later read those same info fields, so on a shared info object the extract
 * step is expected to run before them. Most public Extract methods delegate to a private Set
 * method that copies fields one by one.
 */
using System;
using System.Data;
using System.Reflection;
using log4net;
using Unity;
using Newtonsoft.Json.Linq;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Core.Logic.Base;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.PDF.Logic.Transfer;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
namespace VELTATIA.TRS.Common.PDF.Vlm.Core
{
    public class DataModelCreation : IDisposable
    {
        #region fields

        /// <summary>
        /// One logger shared by all instances; GetCurrentMethod().DeclaringType evaluates to
        /// DataModelCreation, so entries are filed under this class's name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region properties

        /// <summary>
        /// Each [Dependency] property is set by Unity after construction when the instance is
        /// resolved through the container; every Func&lt;T&gt; call asks the container for a T
        /// again, so whether callers get fresh or shared repositories depends on how each type is
        /// registered.
        /// </summary>
        [Dependency]
        public System.Func<VlmBookmark> CreateVcmBookmark { get; set; }

        [Dependency]
        public System.Func<VlmLink> CreateVcmLink { get; set; }

        [Dependency]
        public System.Func<VlmLinkAuditTrail> CreateVcmLinkAuditTrail { get; set; }

        [Dependency]
        public System.Func<VlmFile> CreateVcmFile { get; set; }

        [Dependency]
        public System.Func<VlmLinkAttribute> CreateVcmLinkAttribute { get; set; }

        [Dependency]
        public System.Func<VlmLinkGroup> CreateVcmLinkGroup { get; set; }

        [Dependency]
        public System.Func<VlmLinkRelationShip> CreateVcmLinkRelationShip { get; set; }

        [Dependency]
        public System.Func<VlmLeafRelation> CreateVcmLeafRelation { get; set; }

        [Dependency]
        public System.Func<VlmProducts> CreateVcmProducts { get; set; }

        [Dependency]
        public System.Func<VlmEctdSubmission> CreateVcmEctdSubmission { get; set; }

        [Dependency]
        public System.Func<VlmBookmarkAttribute> CreateVcmBookmarkAttribute { get; set; }

        [Dependency]
        public System.Func<VlmBookmarkGroup> CreateVcmBookmarkGroup { get; set; }

        [Dependency]
        public System.Func<VlmBookmarkRelationShip> CreateVcmBookmarkRelationShip { get; set; }

        [Dependency]
        public System.Func<VlmDmsConfig> CreateVcmDmsConfig { get; set; }

        [Dependency]
        public System.Func<VlmUser> CreateVcmUser { get; set; }

        /// <summary>
        /// vlm config
        /// </summary>
        [Dependency]
        public System.Func<VlmConfig> CreateVcmConfig { get; set; }

        /// <summary>
        /// function to get the current user
        /// </summary>
        [Dependency]
        public System.Func<TrsUser> GetTrsUser { get; set; }

        [Dependency]
        public System.Func<VlmGroup> CreateVcmGroup { get; set; }

        [Dependency]
        public System.Func<VlmObjectTree> CreateVcmObjectTree { get; set; }

        [Dependency]
        public System.Func<IProducts> CreateProducts { get; set; }

        [Dependency]
        public System.Func<VlmUserMapping> CreateVcmUserMapping { get; set; }

        /// <summary>
        /// This is the factory LMUserMapping2DBObject calls to load the user whose name is passed
        /// to the password encoder.
        /// </summary>
        [Dependency]
        public System.Func<VlmUser> CreateVlmUser { get; set; }

        [Dependency]
        public System.Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public System.Func<VlmAuditTrail> CreateVcmAuditTrail { get; set; }

        /// <summary>
        /// The "ISM" name makes Unity resolve the ICSCLicense registration made under that name
        /// rather than the default, unnamed one.
        /// </summary>
        [Dependency("ISM")]
        public System.Func<ICSCLicense> CreateGarvanexLicenseService { get; set; }

        [Dependency]
        public System.Func<VlmPublicationInfo> CreateVcmPublicationInfo { get; set; }

        [Dependency]
        public System.Func<VlmAnnot> CreateVcmAnnot { get; set; }
        #endregion

        #region --- Construction ---

        /// <summary>
        /// Creates a new Instance of DataModelCreation
        /// </summary>
        [InjectionConstructor]
        public DataModelCreation()
        {

        }

        #endregion

        #region public method
        #region VelvovoDmsdocument

        /// <summary>
        /// extract members of VelvovoDmsdocument 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <param name="objectID">output member of info</param>
        /// <param name="version">output member of info</param>
        /// <param name="contentType">output member of info</param>
        /// <param name="modifiedDate">output member of info</param>
        /// <param name="pageCount">output member of info</param>
        /// <param name="isPrimaryRendition">output member of info</param>
        /// <param name="leafNodeKey">out put member of info</param>
        /// <returns>
        /// return the extracted velvoVoDmsdocument class member
        /// </returns>
        public VelvovoDmsdocument ExtractToVelvovoDmsdocument(
            LMDmsDocument info, 
            out string objectID, 
            out string version, 
            out string contentType, 
            out DateTime? modifiedDate, 
            out int pageCount, 
            out int isPrimaryRendition, 
            out Int64 leafNodeKey)
        {
            // The identity fields come back through the out parameters, while the returned object
            // carries only the DMS location and naming fields, so callers need both to describe
            // one document.
            return SetVelvovoDmsdocumentMembers(info, out objectID, out version, out contentType, out modifiedDate, 
                                            out pageCount, out isPrimaryRendition, out leafNodeKey);

        }
        /// <summary>
        /// extract members of VelvovoDmsdocument 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <param name="objectID">output member of info</param>
        /// <param name="version">output member of info</param>
        /// <param name="contentType">output member of info</param>
        /// <param name="modifiedDate">output member of info</param>
        /// <param name="pageCount">output member of info</param>
        /// <param name="isPrimaryRendition">output member of info</param>
        /// <param name="leafNodeKey">out put member of info</param>
        /// <returns>
        /// return the extracted velvoVoDmsdocument class member
        /// </returns>
        private VelvovoDmsdocument SetVelvovoDmsdocumentMembers(
            LMDmsDocument info, 
            out string objectID, 
            out string version, 
            out string contentType, 
            out DateTime? modifiedDate, 
            out int pageCount, 
            out int isPrimaryRendition, 
            out Int64 leafNodeKey)
        {
            VelvovoDmsdocument velvoVoDmstdocument = new VelvovoDmsdocument();

            objectID = info.ObjectId;
            version = info.Version;
            contentType = info.ContentType;
            // An empty or null string yields null; any other text goes to DateTime.Parse under the
            // current culture, and text that does not parse throws FormatException to the caller,
            // since nothing here catches it.
            modifiedDate = string.IsNullOrEmpty(info.ModifiedDate) ? null : DateTime.Parse(info.ModifiedDate);
            pageCount = info.PageCount;
            isPrimaryRendition = info.IsPrimaryRendition;
            leafNodeKey = info.LeafNodeKey;

            // The default properties
            velvoVoDmstdocument.Dms = info.Dms;
            // CreatedDate gets the same rule as ModifiedDate: empty means no date, and unparsable
            // text throws.
            velvoVoDmstdocument.CreationDate = string.IsNullOrEmpty(info.CreatedDate) ? null : DateTime.Parse(info.CreatedDate);
            velvoVoDmstdocument.InitialId = info.InitialId;
            velvoVoDmstdocument.Name = info.FileName;
            velvoVoDmstdocument.ReferencePath = info.RefPath;
            velvoVoDmstdocument.Volume = info.Volume;

            return velvoVoDmstdocument;
        }

        #endregion
        #region LmHyperlink

        /// <summary>
        /// extract members of LmHyperlink 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmHyperlink class member
        /// </returns>
        public LmHyperlink ExtractToLmHyperlink(LMHyperlinkInfo info)
        {
            // Both keys start at 0, so a destination key stays 0 for action types that have no
            // destination document.
            Int64 sourceDocKey = 0, destDocKey = 0;
            try
            {
                // GetVlmFileKey returns -1 when the source document lacks Dms, Volume or InitialId
                // and otherwise finds or creates the file row, so this call can insert a file
                // record as a side effect.
                sourceDocKey = GetVlmFileKey( info.SourceDoc);
                if (sourceDocKey < 1)
                    return null;
                // The resolved key is written back onto the caller's info; the link audit-trail
                // builder reads info.DocumentKey, so it sees this key only when this method ran
                // first on the same info. A key above int.MaxValue makes Convert.ToInt32 throw
                // OverflowException, which the catch below turns into a null result.
                info.DocumentKey = Convert.ToInt32(sourceDocKey);

                destDocKey = 0;
                // Only the external-PDF and internal-PDF go-to actions point at another document;
                // for all other action types info.DestDocKey is left as the caller supplied it and
                // is copied unchanged.
                if (info.ActionType == (int)LMHyperlinkOperType.LmhotExtPDF
                    || info.ActionType == (int)LMHyperlinkOperType.LmhotInternalPDFGOTO)
                {
                    destDocKey = GetVlmFileKey( info.DestDoc);
                    if (destDocKey < 1)
                        return null;
                    info.DestDocKey = Convert.ToInt32(destDocKey);
                }

                // Reaching here means the source key is at least 1 and, for the two
                // document-targeting actions, the destination key too; a missing destination makes
                // the whole link null rather than a link without a target.
                return SetHyperlinkMembers(info);
            }
            catch (Exception ex)
            {
                // Every failure, including date-parse and overflow errors raised inside
                // GetVlmFileKey or the conversions, is logged when error logging is on and
                // reported as a null link, so callers cannot tell the causes apart.
                if (Log.IsErrorEnabled)
                    Log.Error("ExtractToLmHyperlink throw exception.", ex);
            }
            return null;
        }
        /// <summary>
        /// extract members of LmHyperlink 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmHyperlink class member
        /// </returns>
        private LmHyperlink SetHyperlinkMembers(LMHyperlinkInfo info)
        {
            LmHyperlink lmHyperlink = new LmHyperlink();

            lmHyperlink.HyperlinkKey = info.HyperlinkKey;
            lmHyperlink.DocumentKey = info.DocumentKey;
            lmHyperlink.SourcePg = info.SourcePage;
            // A missing LinkRect yields a zero rectangle on all four sides rather than an
            // exception; for example a null LinkRect stores L=R=T=B=0.
            lmHyperlink.LinkrectL = (info.LinkRect == null ? 0 : info.LinkRect.Left);
            lmHyperlink.LinkrectR = (info.LinkRect == null ? 0 : info.LinkRect.Right);
            lmHyperlink.LinkrectT = (info.LinkRect == null ? 0 : info.LinkRect.Top);
            lmHyperlink.LinkrectB = (info.LinkRect == null ? 0 : info.LinkRect.Bottom);
            lmHyperlink.Width = info.Width;
            lmHyperlink.Highlight = info.Highlight;
            lmHyperlink.Style = info.Style;
            lmHyperlink.Color = info.Color;
            // Text fields that may arrive null are stored as empty strings here, unlike the
            // bookmark mapping, which passes nulls through.
            lmHyperlink.Linktext = info.LinkWord ?? string.Empty;
            lmHyperlink.ActionType = info.ActionType;
            lmHyperlink.DestdocKey = info.DestDocKey;

            // An explicit DestFile wins; otherwise the destination document's file name is used,
            // and with neither present the name is empty. For example DestFile "" with
            // DestDoc.FileName "b.pdf" stores "b.pdf".
            if (string.IsNullOrEmpty(info.DestFile))
                lmHyperlink.Destdocname = info.DestDoc?.FileName  ?? "";
            else
                lmHyperlink.Destdocname = info.DestFile;
            lmHyperlink.Destpagetype = info.DestPageType;
            lmHyperlink.DestPg = info.DestPage;
            lmHyperlink.Bookmarktitle = info.BookTitle ?? string.Empty;
            lmHyperlink.Nameddest = info.NamedDest ?? string.Empty;
            lmHyperlink.Magnification = info.Magnification;
            lmHyperlink.Openinwindow = info.OpenInWindow;
            lmHyperlink.Zoom = info.Zoom;
            // The zoom rectangle follows the same rule as the link rectangle: null gives zeros on
            // all four sides.
            lmHyperlink.DestrectL = (info.ZoomRect == null ? 0 : info.ZoomRect.Left);
            lmHyperlink.DestrectR = (info.ZoomRect == null ? 0 : info.ZoomRect.Right);
            lmHyperlink.DestrectT = (info.ZoomRect == null ? 0 : info.ZoomRect.Top);
            lmHyperlink.DestrectB = (info.ZoomRect == null ? 0 : info.ZoomRect.Bottom);
            lmHyperlink.Deleted = info.Deleted;

            return lmHyperlink;
        }

        #endregion
        #region LmLinkattribute

        /// <summary>
        /// update link attribute record in DB according to the link info
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// if updated success flag is true,otherwise false
        /// </returns>
        public bool UpdateLinkAttribute(LMHyperlinkInfo info)
        {
            // The attribute record is rebuilt from info on every call, so every mapped field is
            // sent to UpdateLinkAttrInfo, not only the changed ones.
            VlmLinkAttribute vcmLinkAttribute = CreateVcmLinkAttribute();
            LmLinkattribute lmLinkAttribute = ExtractToLmLinkAttribute(info);

            return vcmLinkAttribute.UpdateLinkAttrInfo(lmLinkAttribute);
        }
        /// <summary>
        /// insert link attribute record in DB according to the link info
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// if inserted sucess the new recordid,otherwise 0
        /// </returns>
        public long InsertLinkAttribute(LMHyperlinkInfo info)
        {
            // The value returned is whatever InsertLinkAttrInfo reports, passed back unchanged.
            VlmLinkAttribute vcmLinkAttribute = CreateVcmLinkAttribute();
            LmLinkattribute lmLinkAttribute = ExtractToLmLinkAttribute(info);

            return vcmLinkAttribute.InsertLinkAttrInfo(lmLinkAttribute);
        }
        /// <summary>
        /// extract members of LmLinkattribute 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmLinkattribute class member
        /// </returns>
        public LmLinkattribute ExtractToLmLinkAttribute(LMHyperlinkInfo info)
        {
            return SetLinkAttributeMembers(info);
        }
        /// <summary>
        /// set members of LmLinkattribute 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmLinkattribute class member
        /// </returns>
        public LmLinkattribute SetLinkAttributeMembers(LMHyperlinkInfo info)
        {
            // HyperlinkKey must already be set on info, because it is the only value tying this
            // attribute row to its link.
            LmLinkattribute lmLinkAttribute = new LmLinkattribute();

            lmLinkAttribute.HyperlinkKey = info.HyperlinkKey;
            lmLinkAttribute.Author = info.Author;
            lmLinkAttribute.Owner = info.Owner;
            lmLinkAttribute.Appcategory = info.AppCategory;
            lmLinkAttribute.Keyword = info.Keyword ;
            lmLinkAttribute.Status = info.Status;
            lmLinkAttribute.Readonly = info.ReadOnly;
            lmLinkAttribute.Sharelink = info.SharedLink;
            lmLinkAttribute.Isreconciled = info.IsReconciled;
            lmLinkAttribute.Ismigrate = info.IsMigrate;

            return lmLinkAttribute;
        }
        #endregion

        #region LmLinkgroup

        /// <summary>
        /// insert LmLinkgroup and set bookmark attributes
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the linkgroup key
        /// </returns>
        public long InsertLmLinkgroup(LMHyperlinkInfo info)
        {
            // The group object is built from info before the lookup so it is ready when a new
            // group has to be inserted.
            VlmLinkGroup vcmLinkgroup = CreateVcmLinkGroup();
            LmLinkgroup lmLinkgroup = ExtractToLmLinkgroup(info);
            Int64 linkGroupKey = 0;

            //Get the exiting linkgroup key if groupname exists
            linkGroupKey = vcmLinkgroup.GetLinkGroupKey(info.SourceDocLinkGroupName);
            //The groupname not exists, then insert a new LmLinkGroup
            if (linkGroupKey < 1)
            {
                // Only reached when the lookup found no group with this name (key below 1), so
                // repeated calls with the same name reuse one group; whatever InsertLinkGroup
                // returns is passed back unchanged.
                linkGroupKey = vcmLinkgroup.InsertLinkGroup(lmLinkgroup);
            }

            return linkGroupKey;
        }
        /// <summary>
        /// extract members of LmLinkgroup 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmLinkgroup class member
        /// </returns>
        public LmLinkgroup ExtractToLmLinkgroup(LMHyperlinkInfo info)
        {
            return SetLinkGroupMembers(info);
        }
        /// <summary>
        /// set members of LmLinkgroup 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmLinkgroup class member
        /// </returns>
        public LmLinkgroup SetLinkGroupMembers(LMHyperlinkInfo info)
        {
            // Only the group name is copied; the group key is left for the database lookup or
            // insert in InsertLmLinkgroup.
            LmLinkgroup lmLinkgroup = new LmLinkgroup();

            lmLinkgroup.LinkgroupName = info.SourceDocLinkGroupName;

            return lmLinkgroup;
        }
        #endregion

        #region LmLinkRelationship

        /// <summary>
        /// Delete LmLinkRelationship and set linkrelationship members
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the whether delete successful
        /// </returns>
        public bool DeleteLmLinkRelationship(LMHyperlinkInfo info)
        {
            // The link's own group name is preferred; when it is empty the source document's group
            // name is used, so SourceDoc must be non-null in that case or a NullReferenceException
            // follows.
            string groupName = string.IsNullOrEmpty(info.SourceDocLinkGroupName) ? info.SourceDoc.GroupName : info.SourceDocLinkGroupName;
            if (!string.IsNullOrEmpty(groupName))
            {
                VlmLinkRelationShip vcmLinkRelationShip = CreateVcmLinkRelationShip();
                return vcmLinkRelationShip.DeleteLinkRelationShipInfo(info.HyperlinkKey, groupName);
            }
            // With no group name from either source there is nothing to delete, and this counts as
            // success.
            return true;
        }
        /// <summary>
        /// Insert LmLinkRelationship and  linkrelationship members
        /// </summary>
        /// <param name="hyperlinkKey">source info from json object</param>
        /// <param name="linkGroupKey">source info from json object</param>
        /// <returns>
        /// return the whether delete successful
        /// </returns>
        public bool InsertLmLinkRelationship(long hyperlinkKey, long linkGroupKey)
        {
            VlmLinkGroup vcmLinkgroup = CreateVcmLinkGroup();
            VlmLinkRelationShip vcmLinkRelationShip = CreateVcmLinkRelationShip();

            // The relationship is written straight from the two keys; both should come from
            // earlier inserts, such as the key InsertLmLinkgroup returns.
            return vcmLinkRelationShip.InsertLinkRelationShipInfo(hyperlinkKey, linkGroupKey);
        }
        /// <summary>
        /// extract members of LmLinkrelationship 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmLinkrelationship class member
        /// </returns>
        public LmLinkrelationship ExtractToLmLinkrelationship(LMHyperlinkInfo info)
        {
            return SetLmLinkrelationshipMembers(info);
        }
        /// <summary>
        /// set members of LmLinkrelationship 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmLinkrelationship class member
        /// </returns>
        private LmLinkrelationship SetLmLinkrelationshipMembers(LMHyperlinkInfo info)
        {

            // Returns null for every input, so ExtractToLmLinkrelationship always yields null.
            return null;
        }

        #endregion

        #region LmLeafrelation

        /// <summary>
        /// Update a LmLeafrelation Record
        /// </summary>
        /// <param name="info">source info from json object</param>
        public bool UpdateLmLeafRelation(LMHyperlinkInfo info)
        {
            // For hyperlinks the extract never returns null; the result carries filled keys only
            // for the two accepted product names.
            VlmLeafRelation vcmLeafRelation = CreateVcmLeafRelation();
            LmLeafrelation lmLeafrelation = ExtractToLmLeafRelation(info);

            bool updateSuccessful = false;
            // The lifted comparison is false when the relation is null, so the row is written only
            // for a non-negative product key, and the return value only tells whether UpdateDb was
            // called.
            if (lmLeafrelation?.ProductKey > -1)
            {
                vcmLeafRelation.UpdateDb(lmLeafrelation);
                updateSuccessful = true;
            }
            return updateSuccessful;
        }

        /// <summary>
        /// Update a LmLeafrelation Record
        /// </summary>
        /// <param name="info">source info from json object</param>
        public bool UpdateLmLeafRelation(LMBookmarkInfo info)
        {
            VlmLeafRelation vcmLeafRelation = CreateVcmLeafRelation();
            // Passing false means a bookmark whose group name is empty produces a null relation,
            // and then nothing is updated.
            LmLeafrelation lmLeafrelation = ExtractToLmLeafRelation(info, false);

            bool updateSuccessful = false;
            if (lmLeafrelation?.ProductKey > -1)
            {
                vcmLeafRelation.UpdateDb(lmLeafrelation);
                updateSuccessful = true;
            }

            return updateSuccessful;
        }

        /// <summary>
        /// try to insert a LmLeafrelation Record
        /// </summary>
        /// <param name="info">source info from json object</param>
        public void InsertLmLeafRelation(LMHyperlinkInfo info)
        {
            VlmLeafRelation vcmLeafRelation = CreateVcmLeafRelation();
            LmLeafrelation lmLeafrelation = ExtractToLmLeafRelation(info);

            // A second repository instance does the existence lookup, which is keyed by content
            // type, link key and source leaf key.
            VlmLeafRelation vcmLeafRelationForCheck = CreateVcmLeafRelation();
            if (vcmLeafRelationForCheck != null)
            {
                Int64 leafRelationKey
                    = vcmLeafRelationForCheck.GetLeafRelationKey(Convert.ToInt64(lmLeafrelation.Type), lmLeafrelation.LinkKey, lmLeafrelation.SourceLeafKey);

                // A key below 1 means no relation exists yet, and a new one is inserted only when
                // the product key is not negative.
                if (leafRelationKey < 1)
                {
                    if (lmLeafrelation?.ProductKey > -1)
                    {
                        vcmLeafRelation.InsertDb(lmLeafrelation);
                    }
                }
                else
                {
                    // An existing relation is overwritten in place; this branch does not check
                    // ProductKey.
                    vcmLeafRelation.UpdateDb(lmLeafrelation);
                }
            }
        }

        /// <summary>
        /// try to insert a LmLeafrelation Record
        /// </summary>
        /// <param name="info">source info from json object</param>
        public void InsertLmLeafRelation(LMBookmarkInfo info)
        {
            VlmLeafRelation vcmLeafRelation = CreateVcmLeafRelation();
            LmLeafrelation lmLeafrelation = ExtractToLmLeafRelation(info, false);

            // Unlike the hyperlink overload, this one does not look for an existing relation
            // before inserting, and a null relation (empty group name) inserts nothing.
            if (lmLeafrelation?.ProductKey > -1)
            {
                vcmLeafRelation.InsertDb(lmLeafrelation);
            }
        }

        /// <summary>
        /// Delete a LmLeafrelation record from db
        /// </summary>
        /// <param name="info">source info from json object</param>
        public void DeleteLmLeafRelation(LMHyperlinkInfo info)
        {
            VlmLeafRelation vcmLeafRelation = CreateVcmLeafRelation();
            LmLeafrelation lmLeafrelation = ExtractToLmLeafRelation(info);

            VlmLeafRelation vcmLeafRelationForCheck = CreateVcmLeafRelation();
            if (vcmLeafRelationForCheck != null)
            {
                Int64 leafRelationKey
                    = vcmLeafRelationForCheck.GetLeafRelationKey(Convert.ToInt64(lmLeafrelation.Type), 
                                                                 lmLeafrelation.LinkKey,
                                                                 lmLeafrelation.SourceLeafKey);
                // Deletion is skipped when no matching relation exists or the product key is
                // negative; when deletion does happen, the key found is set on the instance that
                // DeleteDb is then called on.
                if (leafRelationKey < 1 || lmLeafrelation.ProductKey < 0)
                    return;
                // The key comes from the lookup, not from the extracted relation, which carries no
                // relation key of its own.
                vcmLeafRelation.LeafRelationKey = leafRelationKey;
                vcmLeafRelation.DeleteDb();
            }
        }

        /// <summary>
        /// Delete a LmLeafrelation record from db
        /// </summary>
        /// <param name="info">source info from json object</param>
        public void DeleteLmLeafRelation(LMBookmarkInfo info)
        {
            VlmLeafRelation vcmLeafRelation = CreateVcmLeafRelation();
            LmLeafrelation lmLeafrelation = ExtractToLmLeafRelation(info, false);

            // A null relation, from an empty group name or an unaccepted product, skips the lookup
            // and the delete entirely.
            if (lmLeafrelation?.ProductKey > -1)
            {
                VlmLeafRelation vcmLeafRelationForCheck = CreateVcmLeafRelation();
                Int64 leafRelationKey
                    = vcmLeafRelationForCheck.GetLeafRelationKey(Convert.ToInt64(lmLeafrelation.Type),
                                                                 lmLeafrelation.LinkKey,
                                                                 lmLeafrelation.SourceLeafKey);
                if (leafRelationKey < 1)
                    return;
                vcmLeafRelation.LeafRelationKey = leafRelationKey;
                vcmLeafRelation.DeleteDb();
            }
        }

        /// <summary>
        /// Extract the db records to LmLeafrelation record
        /// </summary>
        /// <param name="info">source info from json object</param>
        public LmLeafrelation ExtractToLmLeafRelation(LMHyperlinkInfo info)
        {
            LmLeafrelation retLeafRelation = new LmLeafrelation();
            // ToUpper is culture-sensitive and throws on a null AppCategory; the uppercase name is
            // both compared here and passed on to GetProductKey.
            String productName = info.AppCategory.ToUpper();

            // Only the two accepted product names fill the relation; any other category returns an
            // empty new object, never null.
            if (productName.CompareTo("ECTDXPRESS") == 0
                || productName.CompareTo("ISIPUBLISHER") == 0)
            {
                VlmLeafRelation vcmLeafRelation = CreateVcmLeafRelation();
                
                retLeafRelation.LinkKey = info.HyperlinkKey;
                retLeafRelation.Type = Convert.ToInt32(LMContentType.LMCT_Link);
                retLeafRelation.ProductKey = Convert.ToInt32(GetProductKey(productName));
                retLeafRelation.SourceLeafKey = info.SourceDoc.LeafNodeKey;
                // A link with no destination document gets target leaf key 0; SourceDoc, by
                // contrast, must be present or this line throws.
                retLeafRelation.TargetLeafKey = info.DestDoc?.LeafNodeKey ?? 0;
            }
            // The relation type is fixed to the link content type, which is what separates link
            // relations from bookmark relations under the same keys.
            return retLeafRelation;
        }


        /// <summary>
        /// Extract the Bookmarks db Record to a LmLeafrelation record
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <param name="allowEmptyGroupName">whether a record is also created when the group name is empty</param>
        public LmLeafrelation ExtractToLmLeafRelation(LMBookmarkInfo info, bool allowEmptyGroupName = false)
        {
            LmLeafrelation retLeafRelation = null;
            // A null AppType throws here before either condition is tested.
            String productName = info.AppType.ToUpper();
            

            // The normal case needs both a group name and one of the two accepted product names.
            bool normalCondition = !string.IsNullOrEmpty(info.SourceDocBookmarkGroupName)
                && (productName.CompareTo("ECTDXPRESS") == 0 || productName.CompareTo("ISIPUBLISHER") == 0);
            // With the flag set, an empty group name is accepted for any product; GetProductKey
            // then resolves every other name to its fallback product. For example AppType "X",
            // group "" and flag true yields a relation, while the same with flag false yields
            // null.
            bool allowEmptySupport = string.IsNullOrEmpty(info.SourceDocBookmarkGroupName) && allowEmptyGroupName;
            if (normalCondition || allowEmptySupport)
            {
                VlmLeafRelation vcmLeafRelation = CreateVcmLeafRelation();
                retLeafRelation = new LmLeafrelation();
                retLeafRelation.LinkKey = info.BookmarkKey;
                retLeafRelation.Type = Convert.ToInt32(LMContentType.LMCT_Bookmark);
                retLeafRelation.ProductKey = Convert.ToInt32(GetProductKey(productName));
                // A missing source or destination document gives leaf key 0 instead of an
                // exception.
                retLeafRelation.SourceLeafKey = info.SrcDoc != null ? info.SrcDoc.LeafNodeKey : 0;
                retLeafRelation.TargetLeafKey = info.DestDoc != null ? info.DestDoc.LeafNodeKey : 0;
            }

            return retLeafRelation;
        }


        #endregion

        #region LmHyperlinkAudittrail

        /// <summary>
        /// Insert a bookmark history record
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// Return the history Key
        /// </returns>
        public bool InsertBookmarkHistory(LMBookmarkInfo info)
        {
            // The audit row is built from info.DocumentKey, so it holds the resolved document key
            // only if ExtractToLmBookmark already ran on this info.
            VlmLinkAuditTrail vcmLinkAuditTrail = CreateVcmLinkAuditTrail();
            LmHyperlinkAudittrail lmHyperlinkAudittrail = ExtractToLmHyperlinkAudittrail(info);

            return vcmLinkAuditTrail.InsertHistoryInfo(lmHyperlinkAudittrail);
        }

        /// <summary>
        /// Insert a link history record
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// Return the history Key
        /// </returns>
        public bool InsertLinkHistory(LMHyperlinkInfo info)
        {
            // Same pattern for links; info.DocumentKey is set by ExtractToLmHyperlink, so running
            // that first on the same info fills the document key.
            VlmLinkAuditTrail vcmLinkAuditTrail = CreateVcmLinkAuditTrail();
            LmHyperlinkAudittrail lmHyperlinkAudittrail = ExtractToLmHyperlinkAudittrail(info);

            return vcmLinkAuditTrail.InsertHistoryInfo(lmHyperlinkAudittrail);
        }
        /// <summary>
        /// Insert History record
        /// </summary>
        /// <param name="info">source info from json object</param>
        public bool InsertHistoryInfo(LMContentHistory info)
        {
            // This path keeps the content type supplied in info, whereas
            // ExtractToLmHyperlinkAudittrail(LMContentHistory) always stamps the generic content
            // type.
            VlmLinkAuditTrail vcmLinkAuditTrail = CreateVcmLinkAuditTrail();
            LmHyperlinkAudittrail lmHyperlinkAudittrail = ExtractToHistoryInfo(info);

            return vcmLinkAuditTrail.InsertHistoryInfo(lmHyperlinkAudittrail);
        }
        /// <summary>
        /// extract members of LmHyperlinkAudittrail 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmHyperlinkAudittrail class member
        /// </returns>
        public LmHyperlinkAudittrail ExtractToLmHyperlinkAudittrail(LMHyperlinkInfo info)
        {
            return SetLmHyperlinkAudittrailMembers(info);
        }
        /// <summary>
        /// extract members of LmHyperlinkAudittrail 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmHyperlinkAudittrail class member
        /// </returns>
        public LmHyperlinkAudittrail ExtractToLmHyperlinkAudittrail(LMContentHistory info)
        {
            return SetLmHyperlinkAudittrailMembers(info);
        }

        public LmHyperlinkAudittrail ExtractToHistoryInfo(LMContentHistory info)
        {
            return SetHistoryMembers(info);
        }
        /// <summary>
        /// set members of LmHyperlinkAudittrail
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmHyperlinkAudittrail class member
        /// </returns>
        private LmHyperlinkAudittrail SetLmHyperlinkAudittrailMembers(LMHyperlinkInfo info)
        {
            LmHyperlinkAudittrail lmHyperlinkAudittrail = new LmHyperlinkAudittrail();
            lmHyperlinkAudittrail.HyperlinkKey = info.HyperlinkKey;
            lmHyperlinkAudittrail.DocumentKey = info.DocumentKey;
            lmHyperlinkAudittrail.UserId = info.CurUser;
            // HandlingType takes precedence and Action is used only when HandlingType is 0; for
            // example HandlingType 0 with Action 3 records 3, and HandlingType 5 records 5.
            lmHyperlinkAudittrail.Action = (info.HandlingType == 0? info.Action : info.HandlingType);
            lmHyperlinkAudittrail.ChangedItem = info.ActionItem;
            lmHyperlinkAudittrail.Description = info.HistoryDescription;
            // The fixed link content type lets bookmark and link history share one table while
            // staying distinguishable.
            lmHyperlinkAudittrail.Contenttype = Convert.ToInt32(LMContentType.LMCT_Link);
            lmHyperlinkAudittrail.Appcategory = info.AppCategory;

            return lmHyperlinkAudittrail;
        }

        /// <summary>
        /// set members of LmHyperlinkAudittrail
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmHyperlinkAudittrail class member
        /// </returns>
        private LmHyperlinkAudittrail SetLmHyperlinkAudittrailMembers(LMContentHistory info)
        {
            LmHyperlinkAudittrail lmHyperlinkAudittrail = new LmHyperlinkAudittrail();
            lmHyperlinkAudittrail.HyperlinkKey = info.ContentKey;
            lmHyperlinkAudittrail.DocumentKey = info.DocumentKey;
            lmHyperlinkAudittrail.UserId = info.UserId;
            lmHyperlinkAudittrail.Action = info.Action;
            lmHyperlinkAudittrail.ChangedItem = info.ActionItem;
            lmHyperlinkAudittrail.Description = info.Description;
            // This builder always records the generic content type and ignores any type carried by
            // info; SetHistoryMembers is the variant that copies it.
            lmHyperlinkAudittrail.Contenttype = Convert.ToInt32(LMContentType.LMCT_Content);
            lmHyperlinkAudittrail.Appcategory = info.AppCategory;

            return lmHyperlinkAudittrail;
        }

        /// <summary>
        /// extract members of LmHyperlinkAudittrail 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmHyperlinkAudittrail class member
        /// </returns>
        public LmHyperlinkAudittrail ExtractToLmHyperlinkAudittrail(LMBookmarkInfo info)
        {
            return SetLmHyperlinkAudittrailMembers(info);
        }
        /// <summary>
        /// set members of LmHyperlinkAudittrail 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmHyperlinkAudittrail class member
        /// </returns>
        private LmHyperlinkAudittrail SetLmHyperlinkAudittrailMembers(LMBookmarkInfo info)
        {
            LmHyperlinkAudittrail lmHyperlinkAudittrail = new LmHyperlinkAudittrail();
            lmHyperlinkAudittrail.HyperlinkKey = info.BookmarkKey;
            lmHyperlinkAudittrail.DocumentKey = info.DocumentKey;
            lmHyperlinkAudittrail.UserId = info.CurUser;
            lmHyperlinkAudittrail.Action = info.HistoryAction;
            lmHyperlinkAudittrail.ChangedItem = info.HistoryActionItem;
            lmHyperlinkAudittrail.Description = info.HistoryDescrition;
            lmHyperlinkAudittrail.Contenttype = Convert.ToInt32(LMContentType.LMCT_Bookmark);
            lmHyperlinkAudittrail.Appcategory = info.AppType;

            return lmHyperlinkAudittrail;
        }

        private LmHyperlinkAudittrail SetHistoryMembers(LMContentHistory info)
        {
            LmHyperlinkAudittrail lmHyperlinkAudittrail = new LmHyperlinkAudittrail();
            lmHyperlinkAudittrail.HyperlinkKey = info.ContentKey;
            lmHyperlinkAudittrail.DocumentKey = info.DocumentKey;
            lmHyperlinkAudittrail.UserId = info.UserId;
            lmHyperlinkAudittrail.Action = info.Action;
            lmHyperlinkAudittrail.ChangedItem = info.ActionItem;
            lmHyperlinkAudittrail.Description = info.Description;
            // The content type is copied from info, so the caller decides how the entry is
            // categorised.
            lmHyperlinkAudittrail.Contenttype = info.ContentType;
            lmHyperlinkAudittrail.Appcategory = info.AppCategory;

            return lmHyperlinkAudittrail;
        }

        #endregion
        #region LmBookmark

        /// <summary>
        /// insert a bookmark 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>if insert successful flag is true, otherwise false</returns>
        public bool InsertBookmark(LMHyperlinkInfo info)
        {
            // Writes a link audit-trail row built from hyperlink info, exactly like
            // InsertLinkHistory; no bookmark row is inserted here.
            VlmLinkAuditTrail vcmLinkAuditTrail = CreateVcmLinkAuditTrail();
            LmHyperlinkAudittrail lmHyperlinkAudittrail = ExtractToLmHyperlinkAudittrail(info);

            return vcmLinkAuditTrail.InsertHistoryInfo(lmHyperlinkAudittrail);
        }
        /// <summary>
        /// extract memmbers of LmBookmark
        /// </summary>
        /// <param name="info">source json obj info</param>
        /// <param name="checkDestDms">bool indicates the desdDms need to be checked</param>
        /// <returns>
        /// convert the json obj info to a LmBookmark structure
        /// </returns>
        public LmBookmark ExtractToLmBookmark(LMBookmarkInfo info, bool checkDestDms = true)
        {
            Int64 sourceDocKey = 0, destDocKey = 0;
            try
            {
                // A positive DocumentKey already on info is trusted and skips the file lookup, so
                // no file row is created in that case.
                if (info.DocumentKey > 0)
                {
                    sourceDocKey = info.DocumentKey;
                }
                else
                {
                    sourceDocKey = GetVlmFileKey(info.SrcDoc);
                }
                if (sourceDocKey < 1)
                    return null;

                // The resolved key is written back onto the caller's info, which the bookmark
                // audit-trail builder then reads.
                info.DocumentKey = sourceDocKey;

                destDocKey = 0;
                // With checkDestDms false the destination is never resolved, even for
                // document-targeting actions, and info.DestDocKey is copied as given.
                if (checkDestDms
                    && (info.ActionType == (int)LMHyperlinkOperType.LmhotExtPDF
                    ||
                    info.ActionType == (int)LMHyperlinkOperType.LmhotInternalPDFGOTO))
                {
                    destDocKey = GetVlmFileKey(info.DestDoc);
                    if (destDocKey < 1)
                        return null;
                    info.DestDocKey = Convert.ToInt32(destDocKey);
                }
                // As with links, any exception is logged and turned into a null result, so a null
                // means a key was not resolved or an error occurred.
                return SetLmBookmarkMembers(info);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("ExtractToLmBookmark throw exception.", ex);
            }
            return null;
        }

        /// <summary>
        /// set members of LmBookmark
        /// </summary>
        /// <param name="info">source json obj info</param>
        /// <returns>
        /// return the set LmBookmark class object
        /// </returns>
        private LmBookmark SetLmBookmarkMembers(LMBookmarkInfo info)
        {
            // Strings such as Title, NamedDest and DestFile pass through even when null, and a
            // null ZoomRect gives a zero rectangle; SortOrder is widened to long.
            LmBookmark lmBookmark = new LmBookmark
            {
                BookmarkKey = info.BookmarkKey,
                DocumentKey = info.DocumentKey,
                Title = info.Title,
                Color = info.Color,
                Style = info.Style,
                Magnification = info.Magnification,
                Nameddest = info.NamedDest,
                Openinwindow = info.OpenInWindow,
                Pagejustification = info.PageJustification,
                ActionType = info.ActionType,
                DestdocKey = info.DestDocKey,
                Destdocname = info.DestFile,
                DestPg = info.DestPage,
                Zoom = info.Zoom,
                DestrectL = (info.ZoomRect == null ? 0 : info.ZoomRect.Left),
                DestrectR = (info.ZoomRect == null ? 0 : info.ZoomRect.Right),
                DestrectT = (info.ZoomRect == null ? 0 : info.ZoomRect.Top),
                DestrectB = (info.ZoomRect == null ? 0 : info.ZoomRect.Bottom),
                Isopen = info.IsOpen,
                Indent = info.LevelIndent,
                Sortorder = (long)info.SortOrder,
                Parentkey = info.ParentKey,
                Deleted = info.Deleted
            };
            return lmBookmark;
        }

        #endregion
        #region LmBookmarkattribute

        /// <summary>
        /// insert bookmark attribute record in DB according to the bookmark info
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>if updated success return the key of the newlly inserted record,otherwise 0</returns>
        public long InsertLmBookmarkAttribute(LMBookmarkInfo info)
        {
            VlmBookmarkAttribute vcmBookmarkAttribute = CreateVcmBookmarkAttribute();
            LmBookmarkattribute lmBookmarkAttribute = ExtractToLmBookmarkAttribute(info);

            // Returns whatever InsertBookmarkAttrInfo reports, passed back unchanged.
            return vcmBookmarkAttribute.InsertBookmarkAttrInfo(lmBookmarkAttribute);
        }
        /// <summary>
        /// insert bookmark attribute record in DB according to the bookmark info
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>if updated success flag is true,otherwise false</returns>
        public bool UpdateBookmarkAttribute(LMBookmarkInfo info)
        {
            VlmBookmarkAttribute vcmBookmarkAttribute = CreateVcmBookmarkAttribute();
            LmBookmarkattribute lmBookmarkAttribute = ExtractToLmBookmarkAttribute(info);

            return vcmBookmarkAttribute.UpdateBookmarkAttrInfo(lmBookmarkAttribute);
        }
        /// <summary>
        /// extract members of LmBookmarkattribute 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmBookmarkattribute class member
        /// </returns>
        public LmBookmarkattribute ExtractToLmBookmarkAttribute(LMBookmarkInfo info)
        {
            return SeLmBookmarkAttributeMembers(info);
        }
        /// <summary>
        /// set members of LmBookmarkattribute 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the set LmBookmarkattribute class member
        /// </returns>
        private LmBookmarkattribute SeLmBookmarkAttributeMembers(LMBookmarkInfo info)
        {
            // The bookmark's AppType is stored as its category, matching what the bookmark audit
            // trail records.
            LmBookmarkattribute lmBookmarkAttribute = new LmBookmarkattribute
            {
                BookmarkKey = info.BookmarkKey,
                Author = info.Author,
                Owner = info.Owner,
                Appcategory = info.AppType,
                Keyword = info.Keyword,
                Status = info.Status,
                Shared = info.SharedBookmark,
                Isreconciled = info.Reconciled,
                Ismigrate = info.Migrate
            };

            return lmBookmarkAttribute;
        }
        #endregion

        #region LmBookmarkgroup

        /// <summary>
        /// insert LmBookmarkgroup
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the bookmarkgroup key
        /// </returns>
        public long InsertLmBookmarkGroup(LMBookmarkInfo info)
        {
            VlmBookmarkGroup vcmBookmarkGroup = CreateVcmBookmarkGroup();
            LmBookmarkgroup lmBookmarkgroup = ExtractToLmBookmarkgroup(info);

            //Add bookmarkgroup if it not exists
            if (info.SourceDocBookmarkGroupName.Length > 0)
            {
                // A null group name throws on Length above; an empty name skips the lookup and
                // returns the key of the freshly built group object as it was created.
                lmBookmarkgroup.BookmarkgroupKey = vcmBookmarkGroup.GetBookmarkGroupKey(info.SourceDocBookmarkGroupName);
                if (lmBookmarkgroup.BookmarkgroupKey < 1)
                {
                    // Inserted only when no group has this name; an insert that yields a key below
                    // 1 is reported as 0.
                    lmBookmarkgroup.BookmarkgroupKey = vcmBookmarkGroup.InsertBookmarkGroupInfo(lmBookmarkgroup);
                    if (lmBookmarkgroup.BookmarkgroupKey < 1)
                        return 0;
                }
            }
            // On success this is the existing or newly inserted group key, ready for
            // InsertLmBookmarkRelationship.
            return lmBookmarkgroup.BookmarkgroupKey;
        }

        /// <summary>
        /// extract members of LmBookmarkgroup 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmBookmarkgroup class member
        /// </returns>
        public LmBookmarkgroup ExtractToLmBookmarkgroup(LMBookmarkInfo info)
        {
            return SetLmBookmarkgroupMembers(info);
        }
        /// <summary>
        /// set members of LmBookmarkgroup 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the set LmBookmarkgroup class member
        /// </returns>
        public LmBookmarkgroup SetLmBookmarkgroupMembers(LMBookmarkInfo info)
        {
            LmBookmarkgroup lmBookmarkgroup = new LmBookmarkgroup();

            lmBookmarkgroup.BookmarkgroupName = info.SourceDocBookmarkGroupName;

            return lmBookmarkgroup;
        }

        #endregion

        #region LmBookmarkRelationship
        /// <summary>
        /// insert LmBookmarkRelationship
        /// </summary>
        /// <param name="bookmarkKey">source info from json object</param>
        /// <param name="bookmarkGroupKey">source info from json object</param>
        /// <returns>
        /// return whether delete successful
        /// </returns>
        public bool InsertLmBookmarkRelationship(long bookmarkKey, long bookmarkGroupKey)
        {
            VlmBookmarkRelationShip vcmBookmarkRelationShip = CreateVcmBookmarkRelationShip();
            // Writes the pair as given, with no existence check; UpdateLmBookmarkRelationship is
            // the path that checks first.
            return vcmBookmarkRelationShip.InsertBookmarkRelationShipInfo(bookmarkKey, bookmarkGroupKey);
        }
        /// <summary>
        /// update LmBookmarkRelationship
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <param name="updateGroupName">whether update group name</param>
        /// <returns>
        /// return whether delete successful
        /// </returns>
        public bool UpdateLmBookmarkRelationship(LMBookmarkInfo info, bool updateGroupName)
        {
            VlmBookmarkRelationShip vcmBookmarkRelationShip = CreateVcmBookmarkRelationShip();
            VlmBookmarkGroup vcmBookmarkgroup = CreateVcmBookmarkGroup();
            LmBookmarkgroup lmBookmarkgroup = ExtractToLmBookmarkgroup(info);

            // With updateGroupName false nothing is read or written and the method reports
            // success.
            if (updateGroupName)
            {
                if (!string.IsNullOrEmpty(info.SourceDocBookmarkGroupName))
                {
                    // A non-empty name means the bookmark should belong to that group: the group
                    // is found or created, then the relationship is added only if missing, so
                    // repeated calls do not duplicate it.
                    lmBookmarkgroup.BookmarkgroupKey
                        = vcmBookmarkgroup.GetBookmarkGroupKey(info.SourceDocBookmarkGroupName);

                    //if group not exist, insert to db
                    if (lmBookmarkgroup.BookmarkgroupKey < 1)
                    {
                        // A failed group insert stops the update before any relationship is
                        // written.
                        lmBookmarkgroup.BookmarkgroupKey = vcmBookmarkgroup.InsertBookmarkGroupInfo(lmBookmarkgroup);
                        if (lmBookmarkgroup.BookmarkgroupKey < 1)
                            return false;
                    }
                    //if db donot have this BookmarkRelationShip record,insert to db
                    if (!vcmBookmarkRelationShip.
                        IsExistBookmarkRelationShip(info.BookmarkKey, lmBookmarkgroup.BookmarkgroupKey, true))
                    {
                        // The result of IsExistBookmarkRelationShip decides whether to insert; a
                        // failed insert is reported as false.
                        if (!vcmBookmarkRelationShip.
                            InsertBookmarkRelationShipInfo(info.BookmarkKey, lmBookmarkgroup.BookmarkgroupKey))
                            return false;
                    }
                }
                else
                {
                    // An empty name means the bookmark is leaving its group, so its current group
                    // name is read from the database and that relationship is deleted; the
                    // bookmark repository is disposed after use.
                    using (var vcmbookmark = CreateVcmBookmark())
                    {
                        object[] objs = vcmbookmark.GetBookmarkInfomation(info.BookmarkKey);
                        DataRowCollection rows = objs[(int)BookmarkInfomationOutPut.BmInfomation] as DataRowCollection;

                        // The first row of the bookmark information must exist; a bookmark with no
                        // rows throws here. The delete result is not checked, so this branch
                        // always reports success.
                        string beforeGroupName = Convert.ToString(rows[0]["bookmarkgroup_name"]);

                        vcmBookmarkRelationShip.
                            DeleteBookmarkRelationShipInfo(info.BookmarkKey, beforeGroupName);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Delete LmBookmarkRelationship
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return whether delete successful
        /// </returns>
        public bool DeleteLmBookmarkRelationship(LMBookmarkInfo info)
        {
            // An empty group name means there is no group to leave, so nothing is deleted; the
            // repository is disposed by the using block.
            if (!string.IsNullOrEmpty(info.SourceDocBookmarkGroupName))
            {
                using (VlmBookmarkRelationShip vcmBookmarkRelationShip = CreateVcmBookmarkRelationShip())
                {
                    vcmBookmarkRelationShip.
                        DeleteBookmarkRelationShipInfo(info.BookmarkKey, info.SourceDocBookmarkGroupName);
                }
            }

            // Always true, whether or not a relationship was deleted.
            return true;
        }

        /// <summary>
        /// extract members of LmBookmarkrelationship 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmBookmarkrelationship class member
        /// </returns>
        public LmBookmarkrelationship ExtractToLmBookmarkrelationship(LMHyperlinkInfo info)
        {
            return SetLmBookmarkrelationshipMembers(info);
        }
        /// <summary>
        /// set members of LmBookmarkrelationship 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted LmBookmarkrelationship class member
        /// </returns>
        private LmBookmarkrelationship SetLmBookmarkrelationshipMembers(LMHyperlinkInfo info)
        {
            // Returns null for every input, so ExtractToLmBookmarkrelationship always yields null.
            return null;
        }
        #endregion
        #region VelvovoUsergroup

        /// <summary>
        /// extract members of VelvovoUsergroup 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted VelvovoUsergroup class member
        /// </returns>
        public VelvovoUsergroup ExtractToVelvovoUsergroup(LMUserGroupInfo info)
        {
            return SetVelvovoUsergroupMembers(info);
        }
        /// <summary>
        /// set members of VelvovoUsergroup 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted VelvovoUsergroup class member
        /// </returns>
        private VelvovoUsergroup SetVelvovoUsergroupMembers(LMUserGroupInfo info)
        {
            VelvovoUsergroup velvovoUsergroup = new VelvovoUsergroup
            {
                IsSystem = info.IsSystem,
                UserKey = info.UserKey,
                UserName = info.UserName,
                Description = info.Description
            };

            // Only a non-null password is encrypted, with the user name passed to DesEncode
            // alongside it; a null password leaves EncryptedPassword unset on the new object.
            if (info.Password != null)
            {
                var desEncode = new DesEncode(info.Password, false, info.UserName);
                string encryptedPassword = desEncode.EncryptValue;

                velvovoUsergroup.EncryptedPassword = encryptedPassword;
            }

            velvovoUsergroup.Status = info.Status;

            // Name and email fields are copied only when present, so null inputs leave the
            // object's defaults in place instead of overwriting them.
            if (info.Firstname != null) { velvovoUsergroup.FirstName = info.Firstname; }
            if (info.MiddleInitial != null) { velvovoUsergroup.MiddleInitial = info.MiddleInitial; }
            if (info.Lastname != null) { velvovoUsergroup.LastName = info.Lastname; }
            if (info.Email != null) { velvovoUsergroup.Email = info.Email; }
            velvovoUsergroup.LastLogOnDate = info.LastLogonDate;
            velvovoUsergroup.UserCategory = info.UserCategory;
            velvovoUsergroup.Type = info.Type;

            return velvovoUsergroup;
        }

        #endregion

        #region LMUserMapping

        /// <summary>
        /// convert a user mapping to its db object
        /// </summary>
        /// <param name="lmUserMapping">source info from json object</param>
        public VelvovoUsermapping LMUserMapping2DBObject(LMUserMapping lmUserMapping)
        {
            // The mapping's plain fields are copied directly; only the password needs the extra
            // user lookup below.
            VelvovoUsermapping velvovoUserMapping = new VelvovoUsermapping
            {
                UserMappingKey = lmUserMapping.UserMappingKey,
                Dms = lmUserMapping.DMS,
                MappedUserName = lmUserMapping.MappedUserName,
                Volume = lmUserMapping.Volume,
                UserKey = lmUserMapping.UserKey
            };
            //get the name of this record
            IUser vlmUser = CreateVlmUser().GetVlmUser(velvovoUserMapping.UserKey);

            // The user looked up by UserKey must exist, because its Name is passed to DesEncode;
            // unlike the user-group path, the password is encoded without a null check.
            string passwd = new DesEncode(lmUserMapping.Password, false, vlmUser.Name).EncryptValue;
            velvovoUserMapping.EncryptedPassword = passwd;

            return velvovoUserMapping;
        }

        #endregion

        #region VelvovoObjecttree

        /// <summary>
        /// extract members of VelvovoObjecttree 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted VelvovoObjecttree class member
        /// </returns>
        public VelvovoObjecttree ExtractToVelvovoObjecttree(LMObjectTree info)
        {
            return SetVelvovoObjecttreeMembers(info);
        }
        /// <summary>
        /// set members of VelvovoObjecttree 
        /// </summary>
        /// <param name="info">source info from json object</param>
        /// <returns>
        /// return the extracted VelvovoObjecttree class member
        /// </returns>
        private VelvovoObjecttree SetVelvovoObjecttreeMembers(LMObjectTree info)
        {
            // Every field is copied one to one, with no lookups or defaults.
            VelvovoObjecttree velvovoObjecttree = new VelvovoObjecttree();

            velvovoObjecttree.ObjectKey = info.ObjectKey;
            velvovoObjecttree.ParentKey = info.ParentKey;
            velvovoObjecttree.ParentType = info.ParentType;
            velvovoObjecttree.ChildKey = info.ChildKey;
            velvovoObjecttree.ChildType = info.ChildType;
            velvovoObjecttree.Info = info.Info;
            velvovoObjecttree.ObjectStatus = info.ObjectStatus;

            return velvovoObjecttree;
        }
        #endregion
        #endregion

        #region private method

        /// <summary>
        /// get the product key by the product name and version
        /// </summary>
        /// <param name="productName">source info from json object</param>
        /// <returns>
        /// return the product key int64 member
        /// </returns>
        private Int64 GetProductKey(String productName)
        {
            VlmProducts vcmProduct = CreateVcmProducts();
            // Callers usually pass an already uppercased name, but uppercasing again keeps the
            // comparison case-insensitive for any caller.
            productName = productName.ToUpper();
            long retVal = 0;
            // Only the first accepted name maps to its own product; every other name, including
            // unknown ones, falls back to the second lookup, so this never reports "no product" on
            // its own account. Both lookups pass an empty version.
            if (productName.CompareTo("ECTDXPRESS") == 0)
            {
                retVal = vcmProduct.GetProductKey("eCTDXPress","");
            }
            else
            {
                retVal = vcmProduct.GetProductKey("VELVOVOPublisher", "");
            }
            return retVal;
        }

        /// <summary>
        /// get the VLM file key by LmDmsDocument
        /// </summary>
        /// <param name="document">source info from json object</param>
        /// <returns>
        /// return the VLM file key int64 member
        /// if param info is null return -1
        /// </returns>
        public Int64 GetVlmFileKey( LMDmsDocument document)
        {
            // -1 marks a document without Dms, Volume or InitialId, and the link and bookmark
            // extract methods treat any key below 1 as a reason to return null.
            long retVal = -1;
            if (document == null
                || string.IsNullOrEmpty(document.Dms)
                || string.IsNullOrEmpty(document.Volume)
                || string.IsNullOrEmpty(document.InitialId))
            {
                return retVal;
            }
            // A repository is created for each call, so no file state carries over between
            // lookups.
            VlmFile vcmFile = CreateVcmFile();
            DateTime? createdDate = string.IsNullOrEmpty(document.CreatedDate) ? null : Convert.ToDateTime(document.CreatedDate);
            DateTime? modifiedDate = string.IsNullOrEmpty(document.ModifiedDate) ? null : Convert.ToDateTime(document.ModifiedDate);
            // The dates use Convert.ToDateTime, which throws on unparsable text; the extract
            // methods catch that and return null, while direct callers receive the exception.
            vcmFile.SetData(document.Dms, document.Volume, document.InitialId, document.ObjectId,
                            document.Version, document.ContentType, document.RefPath,
                            document.FileName, document.IsPrimaryRendition, document.PageCount,
                            createdDate, modifiedDate);
            // The lookup runs on the data just set, so SetData must come first.
            retVal = vcmFile.GetDocumentKey();
            //not exist? create it
            if (retVal < 1)
            {
                // A missing file row is created on the spot, so a repeat call with the same
                // document finds the row this call created instead of inserting a second one.
                retVal = vcmFile.CreateDmsDocument();
            }
            return retVal;
        }
        #endregion

        /// <summary>
        /// Dispose only drops the factory references; repositories created earlier are not
        /// disposed, and any method called afterwards throws NullReferenceException at its first
        /// factory call.
        /// </summary>
        public void Dispose()
        {
            // All injected factories are cleared, including ones none of the shown methods call,
            // so the container's registrations are no longer reachable through this instance.
            CreateVcmBookmark = null;
            CreateVcmLink = null;
            CreateVcmLinkAuditTrail = null;
            CreateVcmFile = null;
            CreateVcmLinkAttribute = null;
            CreateVcmLinkGroup = null;
            CreateVcmLinkRelationShip = null;
            CreateVcmLeafRelation = null;
            CreateVcmProducts = null;
            CreateVcmEctdSubmission = null;
            CreateVcmBookmarkAttribute = null;
            CreateVcmBookmarkGroup = null;
            CreateVcmBookmarkRelationShip = null;
            CreateVcmDmsConfig = null;
            CreateVcmUser = null;
            CreateVcmConfig = null;
            GetTrsUser = null;
            CreateVcmGroup = null;
            CreateVcmObjectTree = null;
            CreateProducts = null;
            CreateVcmUserMapping = null;
            CreateVlmUser = null;
            GetServiceHelper = null;
            CreateVcmAuditTrail = null;
            CreateGarvanexLicenseService = null;
            CreateVcmPublicationInfo = null;
            CreateVcmAnnot = null;
        }
    }
}
