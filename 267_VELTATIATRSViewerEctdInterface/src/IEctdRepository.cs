using ELNEREN = VELTATIA.TRS.Viewer.Ectd.Entity.ELNEREN;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using System;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.ELNEREN.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;

namespace VELTATIA.TRS.Viewer.Ectd.Interface
{
    public interface IEctdRepository
    {
        object GetIchSource(Submission submission, EctdApplication application);
        object GetRegionSource(Submission submission, EctdApplication application);
        object GetElnerenSource(ELNEREN elnerenContent);
        ICacheManager GetCacheManager();
        void DownLoadElnerenFile(ELNEREN elnerenContent);
    }
}
