using Environment = System.Environment;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading.Tasks;
using System;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Viewer.Ectd.Core.Logic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.ICH.Interface;
using VELTATIA.TRS.Viewer.Ectd.Region.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;

namespace VELTATIA.TRS.Viewer.Ectd.Interface
{
    public interface IEctdProcessor
    {
        string GetSubmissionName(object source);
        bool Process(Entity.EctdApplication ectd, IEctdRepository repository, Entity.EctdProcessMode mode = EctdProcessMode.Full, string langCode = "", string expandNodeId = "", string module = "", ReadModeType readMode = ReadModeType.Full, int nextLeaf = -1, bool runPostApp = true);
        bool ProcessGetDtdVersion(Entity.EctdApplication ectd, IEctdRepository repository, bool ignoreError);
    }
}
