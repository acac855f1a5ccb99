using System;
using System.Collections;
using System.Data;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    public class VlmBookmark : IdObject
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VlmBookmark));

        [InjectionConstructor]
        public VlmBookmark() { }
    }
}
