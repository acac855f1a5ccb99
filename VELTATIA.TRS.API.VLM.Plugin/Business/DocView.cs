/*
 * Resolves a leaf of an eCTD application to the document it points at, then reports where that
 * document sits in the DMS and whether it could be fetched. GetDocument drives the work.
 * GetLeafObject gets the application through the shared Application logic, picks the leaf and
 * follows object references to the real leaf. The DocViewDocument service then fetches the
 * rendition, and the details of its DmsFile are copied into a DocumentInfo. Each collaborator
 * comes from an injected factory, is built on first use and is kept for the life of this instance.
 */
using VELTATIA.TRS.API.VLM.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;


namespace VELTATIA.TRS.API.VLM.Plugin.Business
{
    public class DocView : IDisposable
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cached instances behind the lazy properties below; each stays null until its property is
        /// first read while its factory is set, and Dispose clears only the factories, not these.
        /// </summary>
        private Application _applicationLogic;
        private IObjectGenerator _objectGenerator;
        private IServiceHelper _serviceHelper;
        private IDocViewDocument _docViewDocument;

        [Dependency]
        public Func<Application> GetApplicationLogic { get; set; }

        protected Application ApplicationLogic
        {
            get
            {
                // Resolves at most once; with no factory set the property returns null, so any
                // call made through it throws a NullReferenceException.
                if (_applicationLogic == null && GetApplicationLogic != null)
                {
                    _applicationLogic = GetApplicationLogic();
                }
                return _applicationLogic;
            }
        }

        [Dependency]
        public Func<IObjectGenerator> GetObjectGenerator { get; set; }

        protected IObjectGenerator ObjectGenerator
        {
            get
            {
                if (_objectGenerator == null && GetObjectGenerator != null)
                {
                    _objectGenerator = GetObjectGenerator();
                }
                return _objectGenerator;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<IDocViewDocument> GetDocViewDocument { get; set; }

        protected IDocViewDocument DocViewDocument
        {
            get
            {
                if (_docViewDocument == null && GetDocViewDocument != null)
                {
                    _docViewDocument = GetDocViewDocument();
                }
                return _docViewDocument;
            }
        }

        /// <summary>
        /// Returns null when the application cannot be opened or has no leaf with this key; for a
        /// reference leaf it returns the referenced leaf instead, so callers get the leaf that owns
        /// the file.
        /// </summary>
        private async Task<ILeafObject> GetLeafObject(long applicationKey, long leafKey)
        {
            // Need to get Application that cached or open application
            var application = await ApplicationLogic.GetApplication(applicationKey); 

            // Use full functions (Getting leaf and get rendition in 1 call). Because GetApplication have some optimize (not guarantee return full leaf area).
            var leafObject = application?.GetLeaf(leafKey);

            if (leafObject == null)
                return null;

            // Reference leaves carry no file of their own. The in-memory ReferenceLeaf is tried
            // first; if it is not loaded, the object generator looks the target up by
            // ReferenceLeafNodeKey, and a missing target is raised as an orphan exception.
            if (leafObject.LeafType == LeafType.PrimaryObjectRef || leafObject.LeafType == LeafType.AdditionObjectRef)
            {
                var refLeafObject = leafObject.ReferenceLeaf;
                if (refLeafObject == null)
                {
                    refLeafObject = ObjectGenerator.GetLeafInfo(leafObject.ReferenceLeafNodeKey);
                    if (refLeafObject == null)
                        throw new Exception("Orphan Leaf! Referenced Leaf was deleted.");
                }
                leafObject = refLeafObject;
            }

            return await Task.FromResult(leafObject);
        }


        /// <summary>
        /// IsSuccessed is set only after the document service has been called; early exits (no
        /// leaf, no file, deleted leaf, or a rendition with no content type) return the
        /// DocumentInfo as first created. Lookup errors are logged and rethrown rather than turned
        /// into a result.
        /// </summary>
        public async Task<DocumentInfo> GetDocument(long applicationKey, long leafKey)
        {
            var result = new DocumentInfo();
            
            ILeafObject leaf;
            try
            {
                leaf = await GetLeafObject(applicationKey, leafKey);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error(ex);
                }
                throw;
            }

            if (leaf == null)
            {
                return await Task.FromResult(result);
            }

            // A leaf marked for deletion is handled like one with no file, so nothing is fetched
            // for it.
            if (leaf.FileObject == null || leaf.Operation == Operation.Delete)
            {
                return await Task.FromResult(result);
            }

            var renditionContentType = string.Empty;
            if (!string.IsNullOrEmpty(leaf.DmsRendition?.ContentType))
            {
                renditionContentType = leaf.DmsRendition.ContentType;
            }
            else
            {
                return await Task.FromResult(result);
            }

            var docViewDoc = DocViewDocument;
            // The content type is passed by reference, so the document service may change it.
            var getDocResult = docViewDoc.GetDocument(leaf, ref renditionContentType);
            result.Messages.AddRange(docViewDoc.Messages);

            if (docViewDoc.DmsFile != null)
            {
                // Prefers InitialID and falls back to NativeObjectID when it is null or empty,
                // e.g. InitialID "" with NativeObjectID "X1" gives "X1".
                result.InitialID = !string.IsNullOrEmpty(docViewDoc.DmsFile.InitialID) ? docViewDoc.DmsFile.InitialID : docViewDoc.DmsFile.NativeObjectID;
                result.Volume = docViewDoc.DmsFile.Volume.Name;
                result.Version = docViewDoc.DmsFile.VersionLabel;
                result.ContentType = docViewDoc.DmsFile.ContentType;
                // Dms holds the driver name looked up from the repository name, not the repository
                // name itself.
                result.Dms = ServiceHelper.DmsManager.GetDriverName(docViewDoc.DmsFile.DmsRepositoryName);
                result.FullPath = docViewDoc.DmsFile.FullPath;
            }


            // Only the three access errors and the missing-rendition-record error count as
            // failure; any other result value falls through to success. The service's messages are
            // already in the result in every case.
            result.IsSuccessed = false;
            if (getDocResult == GetDocumentResult.DmsObjectOrContentMissingError ||
                getDocResult == GetDocumentResult.PermissionsError ||
                getDocResult == GetDocumentResult.VersionError)
            {
                var message = " This is most likely a permissions issue. Please check that you have access to these file(s) and/or folder(s), as well as the appropriate DMS Credential and try again.";
                result.Messages.Add(message);
                return await Task.FromResult(result);
            }
            else if (getDocResult == GetDocumentResult.DmsRenditionRecordError)
            {
                var message = string.Format("The file does not have '{0}' rendition for version '{1}'", leaf.DmsRendition.ContentType, leaf.BindVersion);
                result.Messages.Add(message);
                return await Task.FromResult(result);
            }

            result.IsSuccessed = true;
            return await Task.FromResult(result);

        }


        #region IDisposable Support

        public void Dispose()
        {
            GetApplicationLogic = null;
            GetServiceHelper = null;
            GetObjectGenerator = null;
            GetDocViewDocument = null;
        }

        #endregion
    }
}
