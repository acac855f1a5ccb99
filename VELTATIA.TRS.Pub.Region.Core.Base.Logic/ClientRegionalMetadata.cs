/*
 * Provides the shared base that regional metadata handlers derive from. Most interface operations
 * either throw NotImplementedException or forward to a simpler overload, so a region overrides
 * only what it supports. Collaborators arrive as Unity-injected factory delegates; each is created
 * on first use and then cached for that instance. Entries hang under EnvelopeMetaDataEntry, which
 * must be set before the template, update and delete helpers run. Those helpers change three
 * things together: the in-memory entry tree, the database rows, and the publication's
 * RegionalMetaDataEntries list. Other helpers build WebPubMetaData objects, read values back out
 * of them, and load XML files from a document volume.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.WebObjects;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// Base logic for each region
    /// </summary>
    public abstract class ClientRegionalMetadata : IClientRegionalMetadata, IDisposable
    {
        /// <summary>
        /// The logger is static and resolved in the type initializer, so every derived region
        /// shares this one logger, named after ClientRegionalMetadata rather than the derived type.
        /// </summary>
        public static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Backing Fields

        /// <summary>
        /// Cache for the ServiceHelper property; it stays null until the injected factory has
        /// produced a value.
        /// </summary>
        private IServiceHelper _serviceHelper;
        private CommonLogic _commonLogic;
        private IPublicationMetaData _publicationMetaData;

        #endregion Backing Fields

        #region Properties

        /// <summary>
        /// Unity fills this delegate by property injection. ServiceHelper calls it lazily, so no
        /// helper is built for instances that never need one.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        public IPublication Publication { get; set; }

        /// <summary>
        /// Lazy accessor. If the factory delegate is missing, it returns null and tries again on
        /// the next access. If the factory itself returns null, the factory is called again on the
        /// next access, because only a non-null result sticks in the cache.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null)
                {
                    if (this.GetServiceHelper != null)
                    {
                        _serviceHelper = this.GetServiceHelper();
                    }
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Root entry that AddMetaDataTemplate, UpdateMetadataNew, DeleteMetadataNew and
        /// DeleteMetadataChild search or add under. Those methods dereference it directly, so it
        /// has to be assigned before any of them is called.
        /// </summary>
        public IMetaDataEntry EnvelopeMetaDataEntry { get; set; }

        /// <summary>
        /// Concrete CommonLogic
        /// </summary>
        [global::Unity.Dependency]
        public Func<CommonLogic> GetCommonLogicNew { get; set; }

        /// <summary>
        /// Same lazy pattern as ServiceHelper. It is virtual, so a region can substitute its own
        /// CommonLogic. AddMetaDataTemplate and UpdateMetadataNew go through it to create and save
        /// metadata.
        /// </summary>
        public virtual CommonLogic CommonLogicNew
        {
            get
            {
                if (_commonLogic == null && this.GetCommonLogicNew != null)
                    _commonLogic = this.GetCommonLogicNew();
                return _commonLogic;
            }
        }

        /// <summary>
        /// Not cached here; each access goes through ServiceHelper. It therefore needs the
        /// GetServiceHelper factory to be injected, or the member access fails on null.
        /// </summary>
        public VELTATIA.TRS.Common.AuditTrail.Interface.IAuditTrailManager AuditTrailService => ServiceHelper.AuditTrailService;

        //Publication meta data
        [global::Unity.Dependency]
        public Func<IPublicationMetaData> GetPublicationMetaData { get; set; }

        /// <summary>
        /// Lazily created single metadata object from the factory. SaveMetadata does not use this
        /// cached instance; it calls the factory delegate directly each time.
        /// </summary>
        public virtual IPublicationMetaData PublicationMetaData
        {
            get
            {
                if (_publicationMetaData == null)
                {
                    if (this.GetPublicationMetaData != null)
                        _publicationMetaData = this.GetPublicationMetaData();
                }
                return _publicationMetaData;
            }
        }

        #endregion Properties

        #region IClientRegionMetadata

        /// <summary>
        /// Default 
        /// </summary>
        /// <param name="subset"></param>
        /// <param name="publication"></param>
        /// <returns></returns>
        public virtual Task<object> Retrieve(IPublication publication, string subset)
        {
            // Default retrieval returns an already completed task whose result is an empty string,
            // so callers can await it without any region-specific code.
            return Task.FromResult<object>(string.Empty);
        }

        /// <summary>
        /// Get apqName, apqCode ...
        /// </summary>
        /// <returns></returns>
        public virtual Task<object> Retrieve(string customMetaData, string[] param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get apqName, apqCode ...
        /// </summary>
        /// <returns></returns>
        public virtual Task<object> Retrieve(IPublication publication, string customMetaData, string[] param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Default create regional metadata's structure in the TRS DB
        /// </summary>
        /// <param name="publication"></param>
        /// <param name="regionalInformation"></param>
        /// <param name="webPubMetaDataEntry"></param>
        /// <returns></returns>
        public virtual Task<object> Add(IPublication publication, string regionalInformation, object webPubMetaDataEntry)
        {
            throw new NotImplementedException();
        }

        public virtual Task<object> Update(IPublication publication, string regionalInformation, object webPubMetaDataEntry)
        { throw new NotImplementedException(); }

        public virtual Task<object> Delete(IPublication publication, string regionalInformation, long id)
        { throw new NotImplementedException(); }

        /// <summary>
        /// The move callback is ignored here and the call falls through to the three-argument
        /// Update. That overload throws unless a derived region overrides one of them.
        /// </summary>
        public virtual Task<object> Update(IPublication publication, string regionalInformation, object webPubMetaDataEntry, Action<ILeafObject, bool> moveMetadataLeaf)
        {
            return Update(publication, regionalInformation, webPubMetaDataEntry);
        }

        /// <summary>
        /// The predicate is ignored and the call forwards to the three-argument Delete. That
        /// overload throws until a region overrides it.
        /// </summary>
        public virtual Task<object> Delete(IPublication publication, string regionalInformation, long id, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc)
        {
            return Delete(publication, regionalInformation, id);
        }

        /// <summary>
        /// Remove node such as company has single node eor multiple nodes eor 
        /// </summary>
        /// <param name="publication"></param>
        /// <param name="regionalInformation"></param>
        /// <param name="webPubMetaDataEntry"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual Task<object> Delete(IPublication publication, string regionalInformation, object webPubMetaDataEntry, long id)
        { throw new NotImplementedException(); }

        /// <summary>
        /// Nothing to release in the base; it is virtual so regions holding resources can clean
        /// them up.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Reads the ShowMetadataModificationWarning app setting. A null configuration or a missing
        /// key yields null, and TryParse then fails, giving false. For example, "True" or "true"
        /// gives true, while "yes" or "1" gives false.
        /// </summary>
        public virtual bool DoesShowMetadataModificationWarning(Configuration configuration)
        {
            bool enabled = false;
            string showMetadataModificationWarning = configuration?.AppSettings.Settings["ShowMetadataModificationWarning"]?.Value;
            if (!bool.TryParse(showMetadataModificationWarning, out enabled))
            {
                enabled = false;
            }
            return enabled;
        }

        //for descriptive part
        public virtual Task<object> GetDescriptiveObjects(string region, string version)
        { throw new NotImplementedException(); }

        public virtual Task<bool> CreateContentBlocks(IPublication publication)
        { throw new NotImplementedException(); }

        public virtual Task<object> GetChangedDocumentContentTitle(IPublication publication)
        { throw new NotImplementedException(); }

        public virtual Task<object> UpdateDocumentContentTitle(IPublication publication)
        { throw new NotImplementedException(); }

        public virtual Task<object> GetAllChangedContentBlockTitle(IPublication publication)
        { throw new NotImplementedException(); }

        public virtual Task<object> UpdateContentBlockTitle(IPublication publication, long nodeGroupKey, string titleName, string nTitle)
        { throw new NotImplementedException(); }

        //JPFDApplication
        public virtual Task<object> HandleJPFDApplication(IPublication publication, string fdFilePath)
        { throw new NotImplementedException(); }

        /// <summary>
        /// The node-group argument is dropped, and the call reduces to the basic Delete by id.
        /// </summary>
        public virtual Task<object> Delete(IPublication publication, string regionalInformation, long id, object webMetaDataNodeGroup)
        {
            return Delete(publication, regionalInformation, id);
        }

        #endregion IClientRegionMetadata 

        /// <summary>
        /// Save metadata value
        /// </summary>
        /// <param name="mdEntry"></param>
        protected virtual void SaveMetadata(IPublicationMetaData md, IMetaDataEntry mdEntry, string dataName, string newValue, long order)
        {
            // Two paths. With an existing md, its value is updated in place. Without one, a new
            // metadata row is inserted and attached to mdEntry.
            if (md != null)
            {
                //if the same value then do nothing
                #region Same value as current value -> do nothing

                string oldValue = md.Value;
                // The comparison ignores case, so changing "abc" to "ABC" is treated as no change
                // and nothing is written.
                if (string.Compare(oldValue, newValue, StringComparison.OrdinalIgnoreCase) == 0)
                    return;

                #endregion

                #region Update to existing md
                // The new value is set on md, but the database update runs through a fresh factory
                // instance that shares md's DataModel. The row written therefore reflects md's
                // data model.
                md.Value = newValue;
                var tmp = GetPublicationMetaData();
                tmp.DataModel = md.DataModel;
                tmp.UpdateDb();
                #endregion
            }
            else
            {
                #region Create new md
                // The new metadata gets its entry, name, value and sort order before InsertDb, so
                // the inserted row carries all of them.
                md = GetPublicationMetaData() as IPublicationMetaData;
                md.MetaDataEntry = mdEntry;
                md.Name = dataName;
                md.Value = newValue;
                md.SortOrder = order;
                md.InsertDb();

                // The metadata is added to the entry's in-memory collection only after the insert,
                // so the collection matches what is stored.
                mdEntry.MetaDataCollection.Add(md);
                #endregion
            }
        }

        /// <summary>
        /// Create a regional metadata
        /// </summary>
        public virtual WebPubMetaData CreateMetaData(string mdName, string mdValue, string mdVersion, string mdDescription)
        {
            // A null or empty name yields null instead of an object, and the caller has to handle
            // that.
            if (string.IsNullOrEmpty(mdName))
            {
                return null;
            }
            else
            {
                var metaData = new WebPubMetaData();
                metaData.metadataName = mdName;
                metaData.metadataValue = mdValue;
                //FirstDoc doesnt yet support version from opcs
                metaData.version = mdVersion;
                metaData.description = mdDescription;
                return metaData;
            }
        }

        /// <summary>
        /// Builds the object through the four-argument overload and then stamps the entry key on
        /// it. The empty-name check is repeated so that a null is never dereferenced when the key
        /// is set.
        /// </summary>
        public virtual WebPubMetaData CreateMetaData(string mdName, string mdValue, string mdVersion, string mdDescription, long metadataEntryKey)
        {
            if(string.IsNullOrEmpty(mdName))
            {
                return null;
            }
            else
            {
                var metaData = CreateMetaData(mdName, mdValue, mdVersion, mdDescription);
                metaData.metadataEntryKey = metadataEntryKey;
                return metaData;
            }
        }

        /// <summary>
        /// The entry is added only when mdValue is non-null. An empty string still counts, so ""
        /// produces an item while null produces nothing. The description is left empty.
        /// </summary>
        public virtual void AddMetaData(ref WebPubMetaDataEntry ng, string mdName, string mdValue, string mdVersion)
        {
            if (mdValue != null)
            {
                var md = CreateMetaData(mdName, mdValue, mdVersion, String.Empty);
                ng.WebPubMetadata.Add(md);
            }
        }

        /// <summary>
        /// Same rule as the overload above, but the caller supplies the description. Note the
        /// argument order here: description comes before version, while CreateMetaData takes
        /// version first.
        /// </summary>
        public virtual void AddMetaData(ref WebPubMetaDataEntry ng, string mdName, string mdValue, string mdDescription, string mdVersion)
        {
            if (mdValue != null)
            {
                var md = CreateMetaData(mdName, mdValue, mdVersion, mdDescription);
                ng.WebPubMetadata.Add(md);
            }
        }

        /// <summary>
        /// Like the overload above, and also records mdEntryKey on the created item.
        /// AddMetaDataTemplate uses it to carry the database id of the metadata back to the web
        /// object.
        /// </summary>
        public virtual void AddMetaData(ref WebPubMetaDataEntry ng, string mdName, string mdValue, string mdDescription, string mdVersion, long mdEntryKey)
        {
            if (mdValue != null)
            {
                var md = CreateMetaData(mdName, mdValue, mdVersion, mdDescription, mdEntryKey);
                ng.WebPubMetadata.Add(md);
            }
        }

        /// <summary>
        /// Each call returns a new GUID in its default hyphenated 36-character text form.
        /// </summary>
        public virtual string GetRandomIdentifier()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Order matters: the entry is removed from the given parent's child list, then its row is
        /// deleted, then it is dropped from the publication's regional list. A null entry is a
        /// no-op, but ctryEntry is assumed to be the entry's parent.
        /// </summary>
        public virtual void DeleteDataFromList(IMetaDataEntry ctryEntry, IMetaDataEntry mdEntry, IPublication publication)
        {
            if (mdEntry == null)
                return;
            ctryEntry.ChildEntries.Remove(mdEntry); //Remove() now works, as all inheritor type equality comparers have correctly set Equals and GetHashCode
            mdEntry.DeleteDb();
            publication.RegionalMetaDataEntries.Remove(mdEntry);
        }

        /// <summary>
        /// Walks the whole subtree depth-first, deleting each descendant's row and removing it from
        /// the publication list. The ChildEntries collections themselves are left intact, and the
        /// root passed in is not deleted; RemoveCountryEntry handles that.
        /// </summary>
        public virtual void RemoveChildEntry(IMetaDataEntry mdEntryCountry, IPublication publication)
        {
            foreach (IMetaDataEntry child in mdEntryCountry.ChildEntries)
            {
                child.DeleteDb();
                publication.RegionalMetaDataEntries.Remove(child);

                if (child.ChildEntries.Count > 0)
                    RemoveChildEntry(child, publication);
            }
        }

        /// <summary>
        /// Deletes only this entry's row and removes it from the publication list. Its children are
        /// left to RemoveChildEntry.
        /// </summary>
        public virtual void RemoveCountryEntry(IMetaDataEntry mdEntryCountry, IPublication publication)
        {
            mdEntryCountry.DeleteDb();
            publication.RegionalMetaDataEntries.Remove(mdEntryCountry);
        }

        /// <summary>
        /// Turns a full UNC path into a path relative to the volume. For example, with uncPath
        /// \\srv\vol\docs\a.xml and volume name \\srv\vol, contentType is "xml", pos is 0, and path
        /// becomes \docs\a.xml.
        /// </summary>
        public virtual XmlDocument LoadUncPath(string uncPath, VELTATIA.TRS.WCF.DMS.Domain.DmsVolume volume)
        {
            string contentType = System.IO.Path.GetExtension(uncPath).Replace(".", "");
            // Forward slashes are normalised to backslashes in both strings, so a volume name and
            // a path written with different separators still match in IndexOf.
            string vofix = volume.Name.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
            string uncfix = uncPath.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
            int pos = uncfix.IndexOf(vofix);
            // The substring is cut from the original uncPath, not the normalised copy. Both
            // strings have the same length, so the offset is still valid.
            string path = uncPath.Substring(pos + volume.Name.Length);

            // The repository is disposed when the block ends, whether the XML loads, the response
            // is unsuccessful, or an exception occurs.
            using (var util = ServiceHelper.GetDmsMetaRepository())
            {
                var metaFile = util.VolumeGetDmsFileFromPath(volume, path, contentType);
                try
                {
                    // The checksum is fetched first and passed with the content type when the
                    // stream is requested.
                    string checkSum = util.FileGetChecksumNoContentype(metaFile);
                    VELTATIA.TRS.WCF.DMS.ServiceObjects.StreamMessageResponse fileResult = util.FileGetStreamWithContentType(metaFile, contentType, checkSum);
                    if (fileResult.Success)
                    {
                        var fileXMLDoc = new XmlDocument();
                        fileXMLDoc.Load(fileResult.Stream);
                        return fileXMLDoc;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // Reached when the stream response reports no success; the caller gets null instead of
            // a document.
            return null;
        }

        public virtual Task<bool> IsSubmissionModeEnabled(IPublication publication, string submissionTypeCode, bool isFdrd)
        {
            throw new NotImplementedException();
        }

        public virtual string MappingInputField(WebPubMetaDataEntry webMetaDataEntry, string metadataVariable)
        {
                // Takes the first item whose name matches exactly, with case-sensitive comparison,
                // and returns its value trimmed. An absent name gives an empty string.
                var item = webMetaDataEntry.WebPubMetadata.FirstOrDefault(x => x.metadataName == metadataVariable);
                if (item != null)
                {
                    return item.metadataValue.Trim();
                }
            return "";
        }

        public virtual VELTATIA.TRS.Common.Region.Core.Base.Logic.WebObjects.DropDownListItemModel MappingDropDownListItemModel(WebPubMetaDataEntry webMetaDataEntry, string metadataVariable)
        {
                // Unlike MappingInputField, the value is not trimmed, and the version is carried
                // along. An absent name gives null.
                var item = webMetaDataEntry.WebPubMetadata.FirstOrDefault(x => x.metadataName == metadataVariable);
                if (item != null)
                {
                    return new  VELTATIA.TRS.Common.Region.Core.Base.Logic.WebObjects.DropDownListItemModel()
                    {
                        Name = item.metadataValue,
                        Version = item.version
                    };
                }
            return null;
        }

        #region Update metadata move leaves from/to compiled output
        /// <summary>
        /// Add metadata template
        /// </summary>
        protected virtual WebPubMetaDataEntry AddMetaDataTemplate(IPublication publication, WebPubMetaDataEntry metaDataDataEntry, string metadataName, string metadataEntryVariableName)
        {
            try
            {
                // An entry with no metadata at all yields null without touching the database.
                if (metaDataDataEntry.WebPubMetadata.Count == 0)
                {
                    return null;
                }
                var webPubMetaDataEntry = new WebPubMetaDataEntry();
                // The lookup by name ignores case through ToLower. If no item matches, the value
                // is null, and it is still stored under metadataName.
                string metadataValue = metaDataDataEntry.WebPubMetadata.FirstOrDefault(item => item.metadataName.ToLower() == metadataName.ToLower())?.metadataValue;
                IDictionary<string, string> metadataValueResults = new Dictionary<string, string>();
                metadataValueResults.Add(new KeyValuePair<string, string>(metadataName, metadataValue));

                // A new entry named metadataEntryVariableName is created under
                // EnvelopeMetaDataEntry with the single name/value pair, and inserted. The
                // publication is cast to the concrete Publication type; a different implementation
                // becomes null there, and CommonLogic then skips adding the entry to the
                // publication's regional list.
                var metadataNewEntry = CommonLogicNew.AddNewRegionalMetadata(EnvelopeMetaDataEntry, metadataEntryVariableName, metadataValueResults, publication as TRS.Common.Core.Logic.Publication);

                webPubMetaDataEntry.MetaDataEntryKey = metadataNewEntry.ID;
                webPubMetaDataEntry.MetadataEntryName = metadataNewEntry.Name;
                // The metadata created from the one dictionary pair has exactly metadataName as
                // its name, so this lookup finds it. Its database id is then copied to the web
                // object, and the version is left empty.
                var metadata = metadataNewEntry.MetaDataCollection.FirstOrDefault(md => md.Name == metadataName);
                AddMetaData(ref webPubMetaDataEntry, metadata.Name, metadata.Value, metadata.Description, "", metadata.ID);

                return webPubMetaDataEntry;
            }
            catch (Exception ex)
            {
                // Any failure in creation or lookup is logged, and null is returned instead of
                // throwing.
                Log.Error("AddMetaDataTemplate thrown error: ", ex);
                return null;
            }
        }

        public virtual bool UpdateMetadataNew(WebPubMetaDataEntry metaDataDataEntry, string metadataName, string metadataEntryVariableName)
        {
            try
            {
                if (metaDataDataEntry.WebPubMetadata.Count == 0)
                {
                    return false;
                }
                // The item named metadataName holds the new value. The item named SelectedValue
                // holds the current value used to locate the stored metadata. If either item is
                // absent, Find returns null, the access throws, and the catch returns false.
                var newSelectedValue = metaDataDataEntry.WebPubMetadata.Find(x => x.metadataName == metadataName).metadataValue;

                var apqValue = metaDataDataEntry.WebPubMetadata.Find(x => x.metadataName == "SelectedValue").metadataValue;

                IMetaDataEntry mdEntry = null;
                IPublicationMetaData md = null;
                // Searches only direct children of the envelope that carry the given name. The
                // first child with a metadata whose value equals apqValue (exact comparison)
                // supplies both md and its entry.
                var apqParentList = this.EnvelopeMetaDataEntry.ChildEntries.Where(x => x.Name == metadataEntryVariableName);
                foreach (var apqParent in apqParentList)
                {
                    md = apqParent.MetaDataCollection.FirstOrDefault(m => m.Value == apqValue);
                    if (md != null)
                    {
                        mdEntry = apqParent;
                        break;
                    }
                }

                if (md != null && mdEntry != null)
                {
                    // md is non-null here, so CommonLogic takes its update path. The name and
                    // order arguments are not used in that path, and a value differing only in
                    // case is not saved but still reports true.
                    CommonLogicNew.SaveMetadata(md, mdEntry, newSelectedValue, metadataName, Convert.ToInt64(md.SortOrder));
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("UpdateMetadataNew thrown error", ex);
                return false;
            }
        }

        public virtual void DeleteRedundancyEntrys(IPublication publication, IMetaDataEntry metaDataEntry, List<long> subNodeEntryIDs, string metadataEntry)
        {
            // Selects children with the given name whose entry key is not in subNodeEntryIDs. For
            // example, with keys 5, 6 and 7 and the list [5], entries 6 and 7 are deleted. ToList
            // is needed because the deletion removes items from this same ChildEntries collection
            // during the loop.
            var apqListOld = metaDataEntry.ChildEntries
                            .Where(t => !subNodeEntryIDs.Contains(t.DataModel.Metadataentrykey) && t.Name == metadataEntry).ToList();
            foreach (var item in apqListOld)
            {
                DeleteDataFromListNew(item, publication);
            }
        }

        public virtual void DeleteRedundancyEntrysMultiple(IPublication publication, IMetaDataEntry metaDataEntry, List<long> subNodeEntryIDs, string metadataEntry)
        {
            // Same selection as DeleteRedundancyEntrys, but each item is deleted by id through
            // DeleteMetadataNew. That method looks only among the envelope's direct children, so
            // entries under any other parent are left in place.
            var apqListOld = metaDataEntry.ChildEntries
                            .Where(t => !subNodeEntryIDs.Contains(t.DataModel.Metadataentrykey) && t.Name == metadataEntry).ToList();
            foreach (var item in apqListOld)
            {
                DeleteMetadataNew(publication, item.ID);
            }
        }

        /// <summary>
        /// Matches the metadata id against nodeGroupID and skips null or hidden items. A hidden
        /// item with the matching id therefore gives null.
        /// </summary>
        public virtual VELTATIA.TRS.Common.Core.Interface.IPublicationMetaData GetMetadataByEntryId(VELTATIA.TRS.Common.Core.Interface.IMetaDataEntry metaDataEntry, long nodeGroupID)
        {
            foreach (var item in metaDataEntry.MetaDataCollection)
            {
                if (item == null || item.IsHidden)
                    continue;
                if (item.ID == nodeGroupID)
                    return item;
            }
            return null;
        }

        public virtual bool DeleteMetadataNew(IPublication publication, long entryId)
        {
            var result = false;

            // An id of 0 is treated as no entry, and false is returned without searching.
            if (entryId == 0)
            {
                return result;
            }

            try
            {
                // Only direct children of EnvelopeMetaDataEntry are searched. An id that is not
                // among them returns false.
                var deleteitem = this.EnvelopeMetaDataEntry.ChildEntries.FirstOrDefault(x => x.ID == entryId);
                if (deleteitem == null)
                {
                    return result;
                }

                DeleteDataFromListNew(deleteitem, publication);

                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        public virtual bool DeleteMetadataChild(IPublication publication, long entryId, string metadataEntryVariableName)
        {
            var result = false;

            if (entryId == 0)
            {
                return result;
            }

            try
            {
                // The first envelope child with the given name is taken as the parent, and the id
                // is looked for only among its children. If no such parent exists, the lookup
                // throws, and the exception reaches the caller.
                var metadataParent = this.EnvelopeMetaDataEntry.ChildEntries.FirstOrDefault(x => x.Name == metadataEntryVariableName);
                var deleteitem = metadataParent.ChildEntries.FirstOrDefault(x => x.ID == entryId);
                if (deleteitem == null)
                {
                    return result;
                }

                DeleteDataFromListNew(deleteitem, publication);

                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Unlike DeleteDataFromList, the parent comes from the entry's own ParentEntry, so the
        /// caller does not pass it. The same order applies: detach from the parent, delete the row,
        /// then drop the entry from the publication list.
        /// </summary>
        public virtual void DeleteDataFromListNew(IMetaDataEntry mdEntry, IPublication publication)
        {
            if (mdEntry == null)
                return;
            mdEntry.ParentEntry.ChildEntries.Remove(mdEntry); //Remove() now works, as all inheritor type equality comparers have correctly set Equals and GetHashCode
            mdEntry.DeleteDb();
            publication.RegionalMetaDataEntries.Remove(mdEntry);
        }
        #endregion Update metadata move leaves from/to compiled output
    }
}
