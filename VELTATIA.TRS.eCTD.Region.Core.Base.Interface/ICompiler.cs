/*
 * Disposable regional compiler with separate regional and full compile entry points and an enabled
 * flag.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface ICompiler : System.IDisposable
    {
        void CompileRegional();
        void Compile();
        /// <summary>
        /// IsEnabled can be read without running either compile.
        /// </summary>
        bool IsEnabled { get; }
    }
}
