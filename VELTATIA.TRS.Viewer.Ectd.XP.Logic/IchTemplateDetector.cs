using System;
using log4net;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Viewer.Ectd.Interface;

namespace VELTATIA.TRS.Viewer.Ectd.XP.Logic
{
    /// <summary>
    /// Reads the ICH template version and the submission name of an in-progress submission from its
    /// ICH node group (the ICH source of the in-progress repository).
    /// </summary>
    public class IchTemplateDetector : AbsTemplateDetector, ITemplateDtdDetector
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public virtual string GetDtdVersion(object source)
        {
            if (source is EctdNodeGroup nodeGroup)
            {
                return nodeGroup.TemplateVersion ?? string.Empty;
            }

            _log.Error("There is an error during getting ICH Template version: the source is not a node group.");
            return string.Empty;
        }

        public string GetSubmissionName(object source)
        {
            return (source as EctdNodeGroup)?.SubmissionName ?? string.Empty;
        }
    }
}
