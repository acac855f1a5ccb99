using System;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Viewer.Ectd.XP.Logic;
using log4net;

namespace VELTATIA.TRS.Viewer.Ectd.Interface
{
    public interface ITemplateDtdDetector
    {
        string GetDtdVersion(object source);
        string GetSubmissionName(object source);
    }
}
