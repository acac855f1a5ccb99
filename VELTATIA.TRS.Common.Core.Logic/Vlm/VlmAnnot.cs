/*
 * Stores and retrieves per-owner FDF annotation data for documents, optionally scoped to a named
 * group. Each public method first resolves a document key through VlmFile. It then reads or writes
 * annotation rows through the injected annotation repository, adding group relationships, leaf
 * relations and an audit-trail entry where relevant. The instance is stateful: its properties
 * write straight into DataModel, and InsertDb, UpdateDb and DeleteDb push that model, so the
 * private helpers fill every property before calling them. Private annotation bytes are encrypted
 * through DesCrypto with the owner as key when the app category's configured flag asks for it, and
 * GetAnnot decrypts on read. Missing files are stored as the %EMPTY placeholder rather than null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Unity;
using Unity.Resolution;
using File = VELTATIA.TRS.Common.Win.IO.File;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// Combines the DataRow mapping (Db2Object/Object2Db) with the repository-backed IDbObject
    /// calls; one instance is reused across steps, so keys set by one call remain until the next
    /// call overwrites them.
    /// </summary>
    [Serializable]
    public class VlmAnnot : IdObject, IDbObject, IWCFObject<LmAnnotation>
    {
        /// <summary>
        /// Placeholder stored in place of missing FDF data; it is written as ASCII bytes and
        /// recognised on read by IsEmptyFdf, so such annotations are filtered out or passed through
        /// without decryption.
        /// </summary>
        private const string _fdfEmpty = "%EMPTY";

        // ☆ 添加，标识是否需要对私有批注加密
        private IDictionary<string, bool> _encryptPrivate = new Dictionary<string, bool>();
        #region field

        /// <summary>
        /// Backing model for every public property; InsertDb, UpdateDb and Data2Object's
        /// counterpart calls hand this object to the repository, so it must be fully filled before
        /// they run.
        /// </summary>
        public LmAnnotation DataModel { get; set; } = new LmAnnotation();
        
        #endregion

        #region initialize

        /// <summary>
        /// Unity picks this constructor. It fills the per-category encryption map once from app
        /// settings, with every key in upper case so NeedsEncryption can match a category given in
        /// any casing.
        /// </summary>
        [InjectionConstructor]
        public VlmAnnot()
        {
            string skipViewer = ConfigurationManager.AppSettings["Annotation.EncryptPrivate.Viewer"];
            // The viewer category defaults to encrypting: a missing or blank setting yields true,
            // otherwise the converted setting decides.
            _encryptPrivate.Add("Viewer".ToUpper(), string.IsNullOrWhiteSpace(skipViewer) || new ConvertHelper().ToBoolean(skipViewer));
            _encryptPrivate.Add("ECTDXPRESS".ToUpper(), new ConvertHelper().ToBoolean(ConfigurationManager.AppSettings["Annotation.EncryptPrivate.eCTDXPress"]));
            _encryptPrivate.Add("ISIPUBLISHER".ToUpper(), new ConvertHelper().ToBoolean(ConfigurationManager.AppSettings["Annotation.EncryptPrivate.Publisher"]));
            // One setting drives all five categories added below, so they always share the same
            // flag.
            bool encrypt = new ConvertHelper().ToBoolean(ConfigurationManager.AppSettings["Annotation.EncryptPrivate.Acrobat"]);
            _encryptPrivate.Add("VLM".ToUpper(), encrypt);
            _encryptPrivate.Add("ADOBE ACROBAT", encrypt);
            _encryptPrivate.Add("ACROBAT", encrypt);
            _encryptPrivate.Add("STANDALONE", encrypt);
            _encryptPrivate.Add("OTHER", encrypt);
        }

        #endregion

        #region dependency

        /// <summary>
        /// Factories resolved by Unity; each Invoke asks the container for a collaborator at the
        /// point of use instead of this object holding one.
        /// </summary>
        [Dependency]
        public Func<VlmLinkAuditTrail> CreateVcmLinkAuditTrail { get; set; }

        [Dependency]
        public Func<VlmFile> CreateVcmFile { get; set; }

        /// <summary>
        /// Invoked afresh in every data-access method; no repository is kept between calls.
        /// </summary>
        [Dependency]
        public Func<IDBAnnotationRepository> GetDBAnnotationRepository { get; set; }

        [Dependency]
        public Func<VlmAnnotGroup> CreateVcmAnnotGroup { get; set; }

        [Dependency]
        public Func<VlmProducts> CreateVcmProducts { get; set; }

        [Dependency]
        public Func<VlmAnnotRelationShip> CreateVcmAnnotRelationShip { get; set; }

        [Dependency]
        public Func<VlmLeafRelation> CreateVcmLeafRelation { get; set; }

        #endregion

        #region property

        /// <summary>
        /// Reads and writes DataModel.DocumentKey directly; the getter returns the stored value
        /// unchanged, 0 included.
        /// </summary>
        public long DocumentKey
        {
            get
            {
                return DataModel.DocumentKey != 0 ? DataModel.DocumentKey : 0;
            }
            set
            {
                DataModel.DocumentKey = value;
            }
        }

        /// <summary>
        /// Author and Owner never return null: a null model value reads as an empty string, so
        /// Object2Db writes empty text instead.
        /// </summary>
        public string Author
        {
            get
            {
                return DataModel.Author is null ? string.Empty : DataModel.Author;
            }
            set
            {
                DataModel.Author = value;
            }
        }

        public string Owner
        {
            get
            {
                return DataModel.Owner is null ? string.Empty : DataModel.Owner;
            }
            set
            {
                DataModel.Owner = value;
            }
        }

        /// <summary>
        /// Unlike the string properties, a null byte array is returned as null.
        /// </summary>
        public byte[] AnnotData
        {
            get
            {
                return DataModel.AnnotationData is null ? null : DataModel.AnnotationData;
            }
            set
            {
                DataModel.AnnotationData = value;
            }
        }

        public byte[] PrivateAnnotData
        {
            get
            {
                return DataModel.PrivateAnnotData is null ? null : DataModel.PrivateAnnotData;
            }
            set
            {
                DataModel.PrivateAnnotData = value;
            }
        }

        public long IsMigrate
        {
            get
            {
                return DataModel.Ismigrate != 0 ? DataModel.Ismigrate : 0;
            }
            set
            {
                DataModel.Ismigrate = value;
            }
        }

        public long Deleted
        {
            get
            {
                return DataModel.Deleted != 0 ? DataModel.Deleted : 0;
            }
            set
            {
                DataModel.Deleted = value;
            }
        }

        /// <summary>
        /// Setting the key also sets the inherited ID, keeping the two in step, so the key assigned
        /// by InsertDb is visible through both.
        /// </summary>
        public long AnnotKey
        {
            get
            {
                return DataModel.AnnotationKey != 0 ? DataModel.AnnotationKey : 0;
            }
            set
            {
                DataModel.AnnotationKey = value;
                ID = value;
            }
        }

        #endregion

        #region IDBAccess

        /// <summary>
        /// Stores the filled DataModel and takes the key returned by AddNew as AnnotKey (and so
        /// ID); callers test AnnotKey &lt; 1 afterwards to detect failure.
        /// </summary>
        public void InsertDb()
        {
            AnnotKey = GetDBAnnotationRepository.Invoke().AddNew(DataModel).Value;
        }

        /// <summary>
        /// Deletes by the model's key only, so AnnotKey must already be set, as DeleteAnnot does
        /// just before calling it.
        /// </summary>
        public void DeleteDb()
        {
            GetDBAnnotationRepository.Invoke().Delete(DataModel.AnnotationKey);
        }

        public void UpdateDb()
        {
            GetDBAnnotationRepository.Invoke().Update(DataModel);
        }

        /// <summary>
        /// Fills this instance from a row with the column names below. ANNOTATION_DATA is cast
        /// without a DBNull check, while a DBNull in PRIVATE_ANNOT_DATA becomes null.
        /// </summary>
        public void Db2Object(DataRow row)
        {
            AnnotKey = Convert.ToInt64(row["ANNOTATION_KEY"]);
            DocumentKey = Convert.ToInt64(row["DOCUMENT_KEY"]);
            Author = Convert.ToString(row["AUTHOR"]);
            Owner = Convert.ToString(row["OWNER"]);
            AnnotData = (byte[])row["ANNOTATION_DATA"];
            PrivateAnnotData = row["PRIVATE_ANNOT_DATA"] == DBNull.Value ? null : (byte[])row["PRIVATE_ANNOT_DATA"];
            IsMigrate = Convert.ToInt64(row["ISMIGRATE"]);
            Deleted = Convert.ToInt64(row["DELETED"]);
        }



        /// <summary>
        /// Produces the same column names Db2Object reads, so a round trip through both keeps all
        /// eight values.
        /// </summary>
        public Hashtable Object2Db()
        {
            Hashtable retval = new Hashtable();

            retval["ANNOTATION_KEY"] = AnnotKey;
            retval["DOCUMENT_KEY"] = DocumentKey;
            retval["AUTHOR"] = Author;
            retval["OWNER"] = Owner;
            retval["ANNOTATION_DATA"] = AnnotData;
            retval["PRIVATE_ANNOT_DATA"] = PrivateAnnotData;
            retval["ISMIGRATE"] = IsMigrate;
            retval["DELETED"] = Deleted;

            return retval;
        }

        #endregion

        /// <summary>
        /// Saves one owner's annotation for the document described by the cur* values. If the
        /// document has no key yet, it is created and the annotation inserted. Otherwise an
        /// existing annotation is looked up by document, owner and group (author is not part of the
        /// lookup): it is updated if found, or a new one is inserted when none or several match.
        /// Returns false, with both out keys at -1, when the document can't be created or the
        /// insert fails.
        /// </summary>
        public bool SaveAnnot(string curDms, string curVolume, string curInitialID, string curVersion, string curContentType, string curObjectID, string curReferencePath, string curFileName, int curIsPrimaryRendition, int curPageCount, DateTime? curCreatedDate, DateTime? curModifiedDate,
            string groupName, string owner, long leafNodeKey, string author, string appCategory, long isMigrate, long deleted, bool updateAuditTrail, LmHyperlinkAudittrail auditTrailInfo, string fdfFilePath, string privFdfFilePath,
            out long annoKey, out long documentKey)
        {
            bool retVal = false;

            annoKey = -1;
            documentKey = -1;

            // The parameterless GetDocumentKey and CreateDmsDocument below are called on the
            // instance filled here.
            VlmFile vmlFile = CreateVcmFile.Invoke();
            vmlFile.SetData(curDms, curVolume, curInitialID, curObjectID, curVersion, curContentType, curReferencePath, curFileName, curIsPrimaryRendition, curPageCount, curCreatedDate, curModifiedDate);

            long curLeafDocKey = vmlFile.GetDocumentKey();
            if (curLeafDocKey < 1)//create document
            {
                curLeafDocKey = vmlFile.CreateDmsDocument();
                if (curLeafDocKey < 1) return retVal;
                retVal = InsertAnnot(curLeafDocKey, author, owner, groupName, isMigrate, deleted, fdfFilePath, privFdfFilePath, leafNodeKey, appCategory, out annoKey, out documentKey);
            }
            else
            {
                long curAnnotKey = GetAnnotKey(curLeafDocKey, author, owner, groupName);
                if (curAnnotKey < 1)//insert annot
                {
                    retVal = InsertAnnot(curLeafDocKey, author, owner, groupName, isMigrate, deleted, fdfFilePath, privFdfFilePath, leafNodeKey, appCategory, out annoKey, out documentKey);
                }
                else // update annot
                {
                    // The update path reports the keys left in this instance by UpdateAnnot rather
                    // than values from a fresh lookup.
                    retVal = UpdateAnnot(curAnnotKey, curLeafDocKey, author, owner, isMigrate, deleted, fdfFilePath, privFdfFilePath, appCategory);
                    annoKey = AnnotKey;
                    documentKey = DocumentKey;
                }
            }

            // The audit entry is written only after a successful save and only when asked; the
            // passed info is filled with the new keys first. A failed history insert turns the
            // result into false even though the annotation row is already stored.
            if (retVal && updateAuditTrail)
            {
                VlmLinkAuditTrail auditTrail = CreateVcmLinkAuditTrail.Invoke();

                auditTrailInfo.HyperlinkKey = annoKey;
                auditTrailInfo.DocumentKey = documentKey;

                if (!auditTrail.InsertHistoryInfo(auditTrailInfo))
                    return false;
            }

            return retVal;
        }

        /// <summary>
        /// Removes the annotation found for the document, owner and group, then its group
        /// relationship, then its leaf relation for the two publishing categories, and finally
        /// records the audit entry. The steps run in that order with no rollback, so a false from
        /// the relationship delete leaves the annotation row already gone.
        /// </summary>
        public bool DeleteAnnot(string dms, string volume, string initialID, string version, string contenttype, string author, string owner, string groupName, string appCategory, long leafNodeKey, LmHyperlinkAudittrail auditTrail)
        {
            VlmFile file = CreateVcmFile.Invoke();

            long documentKey = file.GetDocumentKey(dms, volume, initialID, version, contenttype);
            if (documentKey < 1)
                return false;

            long annotKey = GetAnnotKey(documentKey, author, owner, groupName);
            if (annotKey < 1)
                return false;

            AnnotKey = annotKey;

            DeleteDb();
            if (AnnotKey == 0)
                return false;

            if (!StringHelper.IsNullOrEmpty(groupName, true))
            {
                VlmAnnotRelationShip relationShip = CreateVcmAnnotRelationShip.Invoke();

                if (!relationShip.DeleteAnnotRelationShip(annotKey, groupName))
                    return false;
            }

            // Category matching is case-insensitive because the value is upper-cased first.
            string _cat = appCategory.ToUpper();

            if (_cat.CompareTo("ECTDXPRESS") == 0 || _cat.CompareTo("ISIPUBLISHER") == 0)
            {
                // Describes the leaf relation by link key, content type, product and source leaf
                // with target 0, the same fields InsertAnnot sets; DeleteDb is skipped when no
                // product key is found (-1).
                VlmLeafRelation leafRelation = CreateVcmLeafRelation.Invoke();

                leafRelation.LinkKey = annotKey;
                leafRelation.Type = Convert.ToInt64(LMContentType.ContentAnnotation);

                VlmProducts products = CreateVcmProducts.Invoke();
                if (_cat.CompareTo("ECTDXPRESS") == 0)
                    leafRelation.ProductKey = products.GetProductKey("eCTDXPress", "");
                else
                    leafRelation.ProductKey = products.GetProductKey("VELVOVOPublisher", "");

                leafRelation.SourceLeafKey = leafNodeKey;
                leafRelation.TargetLeafKey = 0;

                if (leafRelation.ProductKey > -1)
                    leafRelation.DeleteDb();
            }

            // The history insert result is ignored; reaching this point always returns true.
            VlmLinkAuditTrail vlmLinkAuditTrail = CreateVcmLinkAuditTrail.Invoke();
            vlmLinkAuditTrail.InsertHistoryInfo(auditTrail);
            return true;
        }

        /// <summary>
        /// Marks an annotation by key rather than by document: overwrites its data with the empty
        /// placeholder and stores the deleted flag. It then drops the leaf relation for the two
        /// publishing categories and writes the audit entry. Always returns true; repository and
        /// history results are not checked.
        /// </summary>
        public bool UpdateDeleteColumn(long annotKey, long deleted, long leafNodeKey, string appCategory, LmHyperlinkAudittrail auditTrailInfo)
        {
            GetDBAnnotationRepository.Invoke().UpdateWithKey(annotKey, System.Text.Encoding.ASCII.GetBytes(_fdfEmpty), deleted);

            string _cat = appCategory.ToUpper();

            if (_cat.CompareTo("ECTDXPRESS") == 0 || _cat.CompareTo("ISIPUBLISHER") == 0)
            {
                VlmLeafRelation leafRelation = CreateVcmLeafRelation.Invoke();

                leafRelation.LinkKey = annotKey;
                leafRelation.Type = Convert.ToInt64(LMContentType.ContentAnnotation);

                VlmProducts products = CreateVcmProducts.Invoke();
                if (_cat.CompareTo("ECTDXPRESS") == 0)
                    leafRelation.ProductKey = products.GetProductKey("eCTDXPress", "");
                else
                    leafRelation.ProductKey = products.GetProductKey("VELVOVOPublisher", "");

                leafRelation.SourceLeafKey = leafNodeKey;
                leafRelation.TargetLeafKey = 0;

                if (leafRelation.ProductKey > -1)
                    leafRelation.DeleteDb();
            }

            VlmLinkAuditTrail vlmLinkAuditTrail = CreateVcmLinkAuditTrail.Invoke();
            vlmLinkAuditTrail.InsertHistoryInfo(auditTrailInfo);
            return true;
        }

        /// <summary>
        /// Loads the single annotation for the document and owner (general when groupName is blank,
        /// otherwise group-specific) and returns its public and private FDF bytes in readable form.
        /// Anything other than exactly one row returns false. Empty or placeholder data is returned
        /// as stored. Other data that lacks the FDF header is decrypted with the owner as key, and
        /// if it still isn't plain FDF the method returns false, leaving the out values as they
        /// were at that point.
        /// </summary>
        public bool GetAnnot(string dms, string volume, string initialID, string owner, string version, string contenttype, string groupName, out byte[] fdfData, out byte[] privFdfData)
        {
            fdfData = null;
            privFdfData = null;

            VlmFile file = CreateVcmFile.Invoke();

            long documentKey = file.GetDocumentKey(dms, volume, initialID, version, contenttype);
            if (documentKey < 1)
                return false;

            DataSet ds = null;
            if (StringHelper.IsNullOrEmpty(groupName, true))
                ds = GetDBAnnotationRepository.Invoke().GetGeneralAnnotation(documentKey, owner);
            else
                ds = GetDBAnnotationRepository.Invoke().GetSpecificAnnotation(documentKey, owner, groupName);

            DataRowCollection rows = ds.Tables[0].Rows;
            if (rows.Count != 1)
                return false;

            DataRow row = rows[0];

            fdfData = (byte[])row["ANNOTATION_DATA"];
            if (fdfData.Length != 0 && !(IsEmptyFdf(fdfData))) // 非空批注
            {
                if (!IsPlainFdf(fdfData)) // 有密文批注
                {
                    // Uses the owner string as key, the same value EncryptDes receives when
                    // private data is saved in this class.
                    DesCrypto desCrypto = new DesCrypto();
                    fdfData = desCrypto.DecryptDes(fdfData, owner);
                }
                if (!IsPlainFdf(fdfData)) // 解密后仍旧为密文批注
                {
                    return false;
                }
            }
            // The private column may be DBNull, in which case privFdfData stays null and the call
            // can still succeed.
            if (row["PRIVATE_ANNOT_DATA"] != System.DBNull.Value)
            {
                privFdfData = (byte[])row["PRIVATE_ANNOT_DATA"];
                if (privFdfData.Length != 0 && !(IsEmptyFdf(privFdfData))) // 非空批注
                {
                    if (!IsPlainFdf(privFdfData)) // 有密文批注
                    {
                        DesCrypto desCrypto = new DesCrypto();
                        privFdfData = desCrypto.DecryptDes(privFdfData, owner);
                    }
                    if (!IsPlainFdf(privFdfData)) // 解密后仍旧为密文批注
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a pair: element 0 is a bool telling whether any rows were found, element 1 is
        /// the DataRowCollection or null. An unknown document gives false, null, just like an empty
        /// result.
        /// </summary>
        public object[] GetUsers(string dms, string volume, string initialID, string version, string contenttype, string groupName)
        {
            VlmFile file = CreateVcmFile.Invoke();

            long documentKey = file.GetDocumentKey(dms, volume, initialID, version, contenttype);
            if (documentKey < 1)
                return new object[] { false, null };

            DataSet ds = null;
            if (StringHelper.IsNullOrEmpty(groupName, true))
                ds = GetDBAnnotationRepository.Invoke().GetGeneralUsers(documentKey);
            else
                ds = GetDBAnnotationRepository.Invoke().GetSpecificUsers(documentKey, groupName);

            DataRowCollection rows = ds.Tables[0].Rows;
            if (rows.Count > 0)
                return new object[] { true, rows };
            else
                return new object[] { false, null };
        }

        /// <summary>
        /// Returns TOTAL_COUNT from the single result row, or 0 for an unknown document. If the
        /// query gives no row or several rows, that row count is returned instead, so an empty
        /// result yields 0.
        /// </summary>
        public long GetCount(string dms, string volume, string initialid, string version, string contentType, string groupName)
        {
            VlmFile file = CreateVcmFile.Invoke();

            long documentKey = file.GetDocumentKey(dms, volume, initialid, version, contentType);
            if (documentKey < 1)
                return 0;

            DataSet ds = null;
            if (StringHelper.IsNullOrEmpty(groupName, true))
                ds = GetDBAnnotationRepository.Invoke().GetGeneralAnnotationCount(documentKey);
            else
                ds = GetDBAnnotationRepository.Invoke().GetSpecificAnnotationCount(documentKey, groupName);

            DataRowCollection rows = ds.Tables[0].Rows;
            if (rows.Count != 1)
                return rows.Count;

            DataRow row = rows[0];

            return Convert.ToInt64(row["TOTAL_COUNT"]);
        }

        /// <summary>
        /// Returns the same pair as GetUsers, but for public annotations and with the document
        /// located from srcDoc plus the given version data. Rows whose annotation data is empty or
        /// the placeholder are dropped, so a document whose public annotations are all empty
        /// returns false, null.
        /// </summary>
        public object[] GetPublicUsers(VelvovoDmsdocument srcDoc, string objectID, string version, string contentType, DateTime? modifiedDate, int pageCount, int isPrimaryRendition, long leafNodeKey, string groupName)
        {
            VlmFile file = CreateVcmFile.Invoke();
            file.SetData(srcDoc.Dms, srcDoc.Volume, srcDoc.InitialId, objectID, version, contentType, srcDoc.ReferencePath, srcDoc.Name, isPrimaryRendition, pageCount, srcDoc.CreationDate, modifiedDate);

            long documentKey = file.GetDocumentKey();
            if (documentKey < 1)
                return new object[] { false, null };

            DataSet ds = null;
            if (StringHelper.IsNullOrEmpty(groupName, true))
                ds = GetDBAnnotationRepository.Invoke().GetPublicGeneralUsers(documentKey);
            else
                ds = GetDBAnnotationRepository.Invoke().GetPublicSpecificUsers(documentKey, groupName);

            DataRowCollection rows = ds.Tables[0].Rows;
            if (rows.Count > 0)
            {
                //filter the empty annot
                foreach (DataRow row in rows)
                {
                    byte[] data = (byte[])row["ANNOTATION_DATA"];
                    if (data.Length == 0 || IsEmptyFdf(data))
                        row.Delete();
                }
                // AcceptChanges removes the rows marked by Delete; before it, marked rows loaded
                // unchanged still sit in the collection, so the second Count check must come after
                // it.
                ds.Tables[0].AcceptChanges();
                if (rows.Count > 0)
                    return new object[] { true, rows };
            }
            return new object[] { false, null };
        }

        /// <summary>
        /// Counts the same filtered rows GetPublicUsers would return, or 0 for an unknown document.
        /// For example, three public rows, one holding only the placeholder, give 2.
        /// </summary>
        public long GetPublicCount(VelvovoDmsdocument srcDoc, string objectID, string version, string contentType, DateTime? modifiedDate, int pageCount, int isPrimaryRendition, long leafNodeKey, string groupName)
        {
            VlmFile file = CreateVcmFile.Invoke();
            file.SetData(srcDoc.Dms, srcDoc.Volume, srcDoc.InitialId, objectID, version, contentType, srcDoc.ReferencePath, srcDoc.Name, isPrimaryRendition, pageCount, srcDoc.CreationDate, modifiedDate);

            long documentKey = file.GetDocumentKey();
            if (documentKey < 1)
                return 0;

            DataSet ds = null;
            if (StringHelper.IsNullOrEmpty(groupName, true))
                ds = GetDBAnnotationRepository.Invoke().GetPublicGeneralUsers(documentKey);
            else
                ds = GetDBAnnotationRepository.Invoke().GetPublicSpecificUsers(documentKey, groupName);

            DataRowCollection rows = ds.Tables[0].Rows;
            if (rows.Count > 0)
            {
                //filter the empty annot
                foreach (DataRow row in rows)
                {
                    byte[] data = (byte[])row["ANNOTATION_DATA"];
                    if (data.Length == 0 || IsEmptyFdf(data))
                        row.Delete();
                }
                ds.Tables[0].AcceptChanges();
            }
            return rows.Count;
        }

        /// <summary>
        /// True when a migrated annotation exists for the document, either general or for the
        /// group; false for an unknown document.
        /// </summary>
        public bool IsExistMigratedAnnot(string dms, string volume, string initialID, string version, string contentType, string groupName)
        {
            VlmFile file = CreateVcmFile.Invoke();

            long documentKey = file.GetDocumentKey(dms, volume, initialID, version, contentType);
            if (documentKey < 1)
                return false;

            if (StringHelper.IsNullOrEmpty(groupName, true))
                return GetDBAnnotationRepository.Invoke().ExistMigratedGeneralAnnotation(documentKey);
            else
                return GetDBAnnotationRepository.Invoke().ExistMigratedSpecificAnnotation(documentKey, groupName);
        }

        /// <summary>
        /// Copies an owner's annotation from a previous document version to the current one. It
        /// reads the annotation through GetAnnot, so both parts arrive decrypted, and creates the
        /// current document if needed. It then always inserts a new row flagged as migrated
        /// (isMigrate 1, deleted 0) rather than updating an existing one. Returns false when the
        /// previous document or its annotation can't be read, or the current document can't be
        /// created.
        /// </summary>
        public bool MigrateAnnot(string preDms, string preVolume, string preInitialID, string preVersion, string preContentType, string curDms, string curVolume, string curInitialID, string curVersion, string curContentType, string curObjectID, string curReferencePath, string curFileName, int curIsPrimaryRendition, int curPageCount, DateTime? curCreatedDate, DateTime? curModifiedDate,
            long currentDocleafNodeKey, string author, string owner, string groupName, string appCategory, LmHyperlinkAudittrail auditTrailInfo)
        {
            VlmFile file = CreateVcmFile.Invoke();
            long preDocumentKey = file.GetDocumentKey(preDms, preVolume, preInitialID, preVersion, preContentType);
            if (preDocumentKey < 1)
                return false;

            byte[] fdfData = null;
            byte[] privFdfData = null;
            bool retVal = GetAnnot(preDms, preVolume, preInitialID, owner, preVersion, preContentType, groupName, out fdfData, out privFdfData);
            if (!retVal)
                return false;

            VlmFile vmlFile = CreateVcmFile.Invoke();
            vmlFile.SetData(curDms, curVolume, curInitialID, curObjectID, curVersion, curContentType, curReferencePath, curFileName, curIsPrimaryRendition, curPageCount, curCreatedDate, curModifiedDate);

            long curLeafDocKey = vmlFile.GetDocumentKey();
            if (curLeafDocKey < 1)//create document
            {
                curLeafDocKey = vmlFile.CreateDmsDocument();
                if (curLeafDocKey < 1) return false;
            }

            long retAnnotKey = 0;
            long retDocKey = 0;
            // Only the private part is re-encrypted, and only for categories that need it; null,
            // empty or placeholder private data is stored as is. Public data goes in as GetAnnot
            // returned it, in plain form.
            if (privFdfData != null && privFdfData.Length != 0 && NeedsEncryption(appCategory) && !IsEmptyFdf(privFdfData)) // ☆ 加密客户端私有批注
            {
                DesCrypto desCrypto = new DesCrypto();
                privFdfData = desCrypto.EncryptDes(privFdfData, owner);
            }
            retVal = InsertAnnot(curLeafDocKey, author, owner, groupName, 1, 0, fdfData, privFdfData, currentDocleafNodeKey, appCategory, out retAnnotKey, out retDocKey);
            if (retVal)
            {
                // The audit entry gets the new keys; its insert result does not affect the return
                // value.
                VlmLinkAuditTrail vlmLinkAuditTrail = CreateVcmLinkAuditTrail.Invoke();
                auditTrailInfo.HyperlinkKey = retAnnotKey;
                auditTrailInfo.DocumentKey = retDocKey;
                vlmLinkAuditTrail.InsertHistoryInfo(auditTrailInfo);
            }

            return retVal;
        }

        #region private methods


        /// <summary>
        /// Reads both FDF files (a missing file becomes the placeholder) and encrypts the private
        /// bytes when the category needs it. It then hands on to the byte-array overload with the
        /// category upper-cased. Because FileToBinary never returns null, IsEmptyFdf always
        /// receives an array here.
        /// </summary>
        private bool InsertAnnot(long srcDocKey, string author, string owner, string groupName, long isMigrate, long deleted, string fdfFilePath, string privFdfFilePath,
            long leafNodeKey, string appCategory, out long pAnnotKey, out long psrcDocKey)
        {
            byte[] privFdf = FileToBinary(privFdfFilePath);
            if (NeedsEncryption(appCategory) && !IsEmptyFdf(privFdf)) // ☆ 加密客户端私有批注
            {
                DesCrypto desCrypto = new DesCrypto();
                privFdf = desCrypto.EncryptDes(privFdf, owner);
            }
            bool retVal = InsertAnnot(srcDocKey, author, owner, groupName, isMigrate, deleted, FileToBinary(fdfFilePath), privFdf, leafNodeKey, appCategory.ToUpper(), out pAnnotKey, out psrcDocKey);
            return retVal;
        }

        /// <summary>
        /// Inserts a new annotation row from the given values. When a group name is given, it also
        /// ensures the group exists, links the annotation to it and, for the two publishing
        /// categories, adds a leaf relation, so leaf relations are written only in the grouped
        /// case. On any failure it returns false with both out keys at -1, even if the annotation
        /// row was already inserted.
        /// </summary>
        private bool InsertAnnot(long srcDocKey, string author, string owner, string groupName, long isMigrate, long deleted, byte[] fdfData, byte[] privFdfData, long leafNodeKey,
            string appCategory, out long pAnnotKey, out long psrcDocKey)
        {  
            pAnnotKey = -1;
            psrcDocKey = -1;

            // Clears any key left from earlier use of this instance, so the model passed to AddNew
            // carries 0.
            AnnotKey = 0;
            DocumentKey = srcDocKey;
            Author = author;
            Owner = owner;
            AnnotData = fdfData;
            PrivateAnnotData = privFdfData;
            IsMigrate = isMigrate;
            Deleted = deleted;

            InsertDb();
            if (AnnotKey < 1)
                return false;

            //need group
            if (!StringHelper.IsNullOrEmpty(groupName, true))
            {
                //get or insert group
                VlmAnnotGroup annotGroup = CreateVcmAnnotGroup.Invoke();

                // A group key below 1 means no such group exists; a new one is inserted and its ID
                // used.
                long groupKey = annotGroup.GetAnnotGroupKey(groupName);
                if (groupKey < 1)
                {
                    VlmAnnotGroup newAnnotGroup = CreateVcmAnnotGroup.Invoke();
                    if (!newAnnotGroup.InsertAnnotGroup(groupName))
                        return false;
                    groupKey = newAnnotGroup.ID;
                }

                //insert group relationship
                VlmAnnotRelationShip relationShip = CreateVcmAnnotRelationShip.Invoke();

                // Links the key just assigned by InsertDb, so this must follow the insert.
                if (!relationShip.InsertAnnotRelationShip(AnnotKey, groupKey))
                    return false;

                string _cat = appCategory.ToUpper();

                if (_cat.CompareTo("ECTDXPRESS") == 0 || _cat.CompareTo("ISIPUBLISHER") == 0)
                {
                    VlmLeafRelation leafRelation = CreateVcmLeafRelation.Invoke();

                    leafRelation.LinkKey = AnnotKey;
                    leafRelation.Type = Convert.ToInt64(LMContentType.ContentAnnotation);

                    VlmProducts products = CreateVcmProducts.Invoke();
                    if (_cat.CompareTo("ECTDXPRESS") == 0)
                        leafRelation.ProductKey = products.GetProductKey("eCTDXPress", "");
                    else
                        leafRelation.ProductKey = products.GetProductKey("VELVOVOPublisher", "");

                    leafRelation.SourceLeafKey = leafNodeKey;
                    leafRelation.TargetLeafKey = 0;

                    // A product key of -1 means the product wasn't found; the relation is then
                    // skipped without failing the insert.
                    if (leafRelation.ProductKey > -1)
                        leafRelation.InsertDb();
                }
            }

            // Out keys are set only on full success.
            pAnnotKey = AnnotKey;
            psrcDocKey = srcDocKey;

            return true;

        }

        /// <summary>
        /// Overwrites every column of the row with key annotKey, reading both files and encrypting
        /// the private part as the insert path does. Group membership and leaf relations are left
        /// untouched. Returns false only when annotKey is below 1; the outcome of UpdateDb itself
        /// is not reported.
        /// </summary>
        private bool UpdateAnnot(long annotKey, long srcDocKey, string author, string owner, long isMigrate, long deleted, string fdfFilePath, string privFdfFilePath, string appCategory)
        {
            AnnotKey = annotKey;
            DocumentKey = srcDocKey;
            Author = author;
            Owner = owner;
            // The public part is stored without encryption.
            AnnotData = FileToBinary(fdfFilePath);
            byte[] privFdf = FileToBinary(privFdfFilePath);
            if (NeedsEncryption(appCategory) && !IsEmptyFdf(privFdf)) // ☆ 加密客户端私有批注
            {
                DesCrypto desCrypto = new DesCrypto();
                privFdf = desCrypto.EncryptDes(privFdf, owner);
            }
            PrivateAnnotData = privFdf;
            IsMigrate = isMigrate;
            Deleted = deleted;

            UpdateDb();
            if (AnnotKey < 1)
                return false;

            return true;
        }


        /// <summary>
        /// Finds the annotation key for a document and owner, either general or within the group.
        /// Returns -1 unless exactly one row matches, so both none and several read as not found.
        /// The author argument is not used in the lookup.
        /// </summary>
        private long GetAnnotKey(long srcDocKey, string author, string owner, string groupName)
        {
            DataSet ds = null;
            if (StringHelper.IsNullOrEmpty(groupName, true))
            {
                ds = GetDBAnnotationRepository.Invoke().GetGeneralAnnotationKey(srcDocKey, owner);
            }
            else
            {
                ds = GetDBAnnotationRepository.Invoke().GetSpecificAnnotationKey(srcDocKey, owner, groupName);
            }

            DataRowCollection rows = ds.Tables[0].Rows;
            long annotKey = -1;
            if (rows.Count == 1)
            {
                DataRow row = rows[0];

                annotKey = Convert.ToInt64(row["ANNOTATION_KEY"]);
            }

            return annotKey;
        }


        /// <summary>
        /// Returns the whole file's bytes, or the placeholder bytes when the path is blank or the
        /// file doesn't exist, so callers never get null.
        /// </summary>
        private byte[] FileToBinary(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                // 未生成批注时，数据库置为%EMPTY，而不是null。后续批注查询等如果判断为null会出现null参数异常。
                return System.Text.Encoding.ASCII.GetBytes(_fdfEmpty);
            }

            byte[] buff = null;
            using (FileStream fs = new FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                using (BinaryReader binReader = new BinaryReader(fs))
                {
                    // Reads everything in one call, using the stream length cast to int.
                    buff = binReader.ReadBytes((int)fs.Length);
                    binReader.Close();
                    fs.Close();
                }
            }
            return buff;
        }

        /// <summary>
        /// Writes Data to filePath and returns false if any step throws, including opening the
        /// file.
        /// </summary>
        private bool BinaryToFile(string filePath, byte[] Data)
        {
            try
            {
                BinaryWriter binWriter = new BinaryWriter(File.OpenWrite(filePath));
                binWriter.Write(Data);
                binWriter.Flush();
                binWriter.Close();
            }
            catch { return false; }

            return true;
        }

        // ☆ data是否为明文批注，基于fdf protocol，"%FDF" at file byte0-3
        private bool IsPlainFdf(byte[] data)
        {
            // Checks the five-byte header named in the comment below. Arrays shorter than five
            // bytes are never plain, so an empty array counts as encrypted unless the caller tests
            // the length first, as GetAnnot does.
            return data.Length >= 5 // 明文批注长度大于4字节
                && data[0] == (byte)0x25 && data[1] == (byte)0x46 && data[2] == (byte)0x44 && data[3] == (byte)0x46 && data[4] == (byte)0x2D // "%FDF-"
                ;
        }
        // ☆ 以%EMPTY开头的批注
        private bool IsEmptyFdf(byte[] data)
        {
            // Prefix test only: data that starts with the placeholder counts as empty whatever
            // follows, and arrays under six bytes never match. A null array throws; callers avoid
            // that because FileToBinary never returns null, GetAnnot checks for DBNull and
            // MigrateAnnot checks for null first.
            return data.Length >= 6 // Empty空批注长度大于5字节
                && data[0] == (byte)0x25 && data[1] == (byte)0x45 && data[2] == (byte)0x4D && data[3] == (byte)0x50 && data[4] == (byte)0x54 && data[5] == (byte)0x59;// "%EMPTY"
        }
        /// <summary>
        /// ☆ Whether the private annotations of the given application category are encrypted.
        /// Unknown categories are not encrypted.
        /// </summary>
        /// <returns></returns>
        private bool NeedsEncryption(string appCategory)
        {
            // Upper-casing the input matches the upper-case keys built in the constructor; for
            // example, "Viewer" becomes "VIEWER" and takes the viewer flag.
            appCategory = appCategory.ToUpper();
            if (this._encryptPrivate.ContainsKey(appCategory))
                return this._encryptPrivate[appCategory];
            else
                return false;
        }

        #endregion

        /// <summary>
        /// Maps the row to a new LmAnnotation and returns it without touching DataModel, unlike
        /// Db2Object, which fills this instance.
        /// </summary>
        public LmAnnotation Data2Object(DataRow row)
        {
            return row.ConvertToModel<LmAnnotation>();
        }
    }
}
