/*
 * Reports a region template version by reading TemplateVersion from an EctdNodeGroup source.
 * Looking up a submission name is not supported by this detector.
 */
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Viewer.Ectd.XP.Logic;
using System;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using log4net;

namespace VELTATIA.TRS.Viewer.Ectd.Region.XP.Logic
{
    public class RegionTemplateDetector : AbsTemplateDetector, ITemplateDtdDetector
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public virtual string GetDtdVersion(object source)
        {
            var version = string.Empty;
            try
            {
                var nodeGroup = source as EctdNodeGroup;

                // A source that is not an EctdNodeGroup casts to null, so this access throws. The
                // catch then logs the error, and the method returns an empty string.
                return nodeGroup.TemplateVersion;
            }
            catch (Exception ex)
            {
                _log.Error("There is an error during getting Regional Template version.", ex);
            }
            return version;
        }

        public string GetSubmissionName(object source)
        {
            // Always throws; callers must get the submission name elsewhere.
            throw new NotSupportedException();
        }
    }
}
