/*
 * Declares the processors that fill an EctdApplication with a dossier's content read from an
 * IEctdRepository. EctdDossierService resolves a processor by the name
 * "{Stage}{REGION}{Type}Processor".
 */
using Environment = System.Environment;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading.Tasks;
using System;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Ectd.Interface
{
    public interface IEctdProcessor
    {
        string GetSubmissionName(object source);
        /// <summary>
        /// Only the application and the repository are required. The defaults are Full mode and
        /// read mode, empty strings, subTopRecord -1 and processLeafId true.
        /// </summary>
        bool Process(Entity.EctdApplication ectd, IEctdRepository repository, Entity.EctdProcessMode mode = EctdProcessMode.Full, string langCode = "", string expandNodeId = "", string module = "", ReadModeType readMode = ReadModeType.Full, int subTopRecord = -1, bool processLeafId = true);
        bool ProcessGetDtdVersion(Entity.EctdApplication ectd, IEctdRepository repository, bool ignoreError);
    }
}
