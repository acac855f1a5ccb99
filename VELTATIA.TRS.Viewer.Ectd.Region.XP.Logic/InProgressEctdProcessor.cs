/*
 * Processes eCTD submissions whose source is an EctdNodeGroup; any other source object is rejected
 * by ValidateSource. The ICH DTD detector is resolved from the DI container when the object is
 * built, while the regional detector is left for derived classes to assign. The DTD version and
 * submission-name lookups fall back to an empty string on invalid input, and the version lookups
 * also do so after logging an error. Before base post-processing runs, all node content of the
 * submission is reordered by SortOrder.
 */
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Ectd.Region.Core.Logic;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using log4net;

namespace VELTATIA.TRS.Viewer.Ectd.Region.XP.Logic
{
    using ELNEREN = VELTATIA.TRS.Viewer.Ectd.Entity.ELNEREN;
    public abstract class InProgressEctdProcessor : AbsEctdProcessor
    {
        /// <summary>
        /// Stays null unless a derived class assigns it; the constructor resolves only the ICH
        /// detector.
        /// </summary>
        protected ITemplateDtdDetector _regionDtdDetector = null;

        protected ITemplateDtdDetector _ichDtdDetector = null;

        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected InProgressEctdProcessor()
        {
            // The detector is looked up by the registration name "IchTemplateDetector".
            _ichDtdDetector = DIContainerAccess.Instance.Resolve<ITemplateDtdDetector>("IchTemplateDetector");
        }

        protected override string GetIchDTDVersion(object source)
        {
            string version = string.Empty;
            try
            {
                if (ValidateSource(source))
                {
                    // Each call wraps the single detector in a new list for the shared
                    // GetDtdVersion helper.
                    version = GetDtdVersion(source, new List<ITemplateDtdDetector>() { _ichDtdDetector });
                }
            }
            catch (Exception ex)
            {
                _log.Error("There is an error of GetIchDTDVersion.", ex);
            }

            return version;
        }

        protected override string GetRegionDTDVersion(object source)
        {
            var version = string.Empty;
            try
            {
                if (ValidateSource(source))
                {
                    version = GetDtdVersion(source, new List<ITemplateDtdDetector>() { _regionDtdDetector });
                }
            }
            catch (Exception ex)
            {
                _log.Error("There is an error of GetRegionDTDVersion.", ex);
            }
            return version;
        }

        /// <summary>
        /// The name travels on the node group; other sources give an empty string.
        /// </summary>
        public override string GetSubmissionName(object source)
        {
            // A node group with a null SubmissionName also gives an empty string.
            return ValidateSource(source) ? ((EctdNodeGroup)source).SubmissionName ?? string.Empty : string.Empty;
        }

        protected override bool ValidateSource(object source)
        {
            return (source is EctdNodeGroup);
        }

        protected override void PostProcessSubmission(Submission sub)
        {
            // Sorting runs first so that base post-processing already sees the ordered content.
            this.SortAllNodeContent(sub);
            base.PostProcessSubmission(sub);
        }

        protected virtual void SortAllNodeContent(Submission sub)
        {
            try
            {
                if (sub != null && ( sub.AllNodeContent).Count > 0)
                {
                    // The sorted lists go into a new dictionary that replaces the old one only at
                    // the end, so a failure part way leaves the original content untouched.
                    NodeContentDictionary newDic = new NodeContentDictionary();
                    foreach (KeyValuePair<string, List<IContent>> nodeContentItem in ( sub.AllNodeContent))
                    {
                        // OrderBy is a stable sort, so items with equal SortOrder keep their
                        // existing relative order.
                        newDic.Add(nodeContentItem.Key, nodeContentItem.Value.OrderBy(e => e.SortOrder).ToList());
                        foreach (var elneren in newDic[nodeContentItem.Key].Where(e => e is ELNEREN))
                        {
                            var dstf = elneren as ELNEREN;
                            // Document contents inside each ELNEREN are ordered by their own SortOrder
                            // as well.
                            dstf.DocContents = dstf.DocContents.OrderBy(e => e.SortOrder).ToList();
                        }
                    }
                    sub.AllNodeContent = newDic;
                }
            }
            catch (Exception ex)
            {
                // Sorting errors are logged and swallowed, so post-processing continues with the
                // unsorted content.
                _log.Error("Failed to Sort All Node Content Of Submission", ex);
            }
        }
    }
}
