using VELTATIA.TRS.API.VLM.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.VLM.Plugin.Business
{
    /// <summary>
    /// Finds which leaf of an application holds a given stored document.
    /// </summary>
    public class LeafObject : BaseLogic
    {
        private Application _applicationLogic;
        
        [Dependency]
        public Func<Application> GetApplicationLogic { get; set; }

        protected Application ApplicationLogic
        {
            get
            {
                if (_applicationLogic == null && GetApplicationLogic != null)
                {
                    _applicationLogic = GetApplicationLogic();
                }
                return _applicationLogic;
            }
        }


        /// <summary>
        /// Retrieve Leaf key belong to Application key if matching the information: DMS, Volume, InitialID, ContentType, Version, 
        /// Return -1 if no document found
        /// </summary>
        public async Task<long> IsDocumentBelongToApplication(long applicationKey, DmsVlmDoc dmsInfo, DocView docView, long leafNodeKey = 0)
        {
            var ectdApp = await ApplicationLogic.GetApplication(applicationKey);

            // A hinted leaf key is tried first; on no match the full scan below still runs.
            if (leafNodeKey > 0)
            {
                // Unlike the scan, this dereferences the application without a null check, so a
                // failed open throws here.
                var leafObj = ectdApp.GetLeaf(leafNodeKey);
                if (leafObj != null)
                {
                    var ableFetching = await CompareLeafInfo(leafObj, applicationKey, dmsInfo, docView);
                    if (ableFetching > 0)
                    {
                        return await Task.FromResult(ableFetching);
                    }
                }
            }
            // Requirement: reviewer have ability to access application that don't have permission DMS (Reviewer don't have permission application data). 
            // So need to loop through all submissions and get Leaf information. If compare document information not match => exit.
            // Check Application -> Submission -> Leaf
            foreach (ISubmission submissionObj in ectdApp.AllSubmissions)
            {
                // Returns the first matching leaf in submission order, so duplicates resolve to
                // the earliest.
                foreach (ILeafObject leafObj in submissionObj.Leaves)
                {
                    var ableFetching = await CompareLeafInfo(leafObj, applicationKey, dmsInfo, docView);
                    if (ableFetching > 0)
                    {
                        return await Task.FromResult(ableFetching);
                    }
                }
            }

            return await Task.FromResult(-1);
        }

        /// <summary>
        /// Returns the leaf id on a match, otherwise -1; all string comparisons ignore case.
        /// </summary>
        private async Task<long> CompareLeafInfo(ILeafObject leaf, long applicationKey, DmsVlmDoc dmsInfo, DocView docView)
        {
            // If recently added leaf => get fast information from leaf object
            if (!leaf.IsCompiled)
            {
                // Uncompiled leaves are matched from their rendition record alone, with no
                // document lookup.
                var dmsRemInfo = leaf.DmsRendition;
                if (dmsRemInfo != null)
                {
                    // Version is checked against the leaf's bound version, since no file has been
                    // fetched.
                    if (string.Compare(dmsRemInfo.Dms, dmsInfo.Dms, true) == 0 &&
                        string.Compare(dmsRemInfo.Volume, dmsInfo.Volume, true) == 0 &&
                        string.Compare(dmsRemInfo.ContentType, dmsInfo.ContentType, true) == 0 &&
                        string.Compare(leaf.BindVersion, dmsInfo.Version, true) == 0 && 
                        string.Compare(dmsRemInfo.InitialID, dmsInfo.InitialID, true) == 0)
                    {
                        return await Task.FromResult(leaf.ID);
                    }
                }
            }
            // If compiled leaf => get document information push to.
            else
            {
                // No worry about document never opened. Because GetDocument will got dmsFile information => require for DmsViewer
                var fileInfo = await docView.GetDocument(applicationKey, leaf.ID);

                if (fileInfo != null)
                {
                    // A failed lookup yields empty fields, which match only when the requested
                    // fields are empty too.
                    if (string.Compare(fileInfo.Dms, dmsInfo.Dms, true) == 0 &&
                        string.Compare(fileInfo.Volume, dmsInfo.Volume, true) == 0 &&
                        string.Compare(fileInfo.ContentType, dmsInfo.ContentType, true) == 0 &&
                        string.Compare(fileInfo.InitialID, dmsInfo.InitialID, true) == 0)
                    {
                        // Not need to compare version because we retrieve leaf document (so leafObject.BindVersion = documentVersion)
                        return await Task.FromResult(leaf.ID);
                    }
                }
            }
            return await Task.FromResult(-1);
        }


        #region IDisposable Support

        public override void Dispose()
        {
            // Clears only this class's factory; the base class cleans up its own state.
            GetApplicationLogic = null;
            base.Dispose();
        }

        #endregion
    }
}
