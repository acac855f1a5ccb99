/*
 * Declares the sources a processor reads: ICH and regional sources of a submission, an ELNEREN
 * content's source and download, and a cache manager. EctdDossierService resolves one by dossier
 * type, with the current user's DMS credentials.
 */
using VELTATIA.TRS.Cache;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using System;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Ectd.Interface
{
    using ELNEREN = VELTATIA.TRS.Viewer.Ectd.Entity.ELNEREN;
    public interface IEctdRepository
    {
        object GetIchSource(Submission submission, EctdApplication application);
        object GetRegionSource(Submission submission, EctdApplication application);
        object GetElnerenSource(ELNEREN elnerenContent);
        ICacheManager GetCacheManager();
        void DownLoadElnerenFile(ELNEREN elnerenContent);
    }
}
