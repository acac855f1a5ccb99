using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.Import;
using IElneren = VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.Import.IElneren;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Import.ILeaf;

namespace VELTATIA.TRS.eCTD.Core.Interface.Import
{
    public interface IImport : IBaseImport
    {
        IEnumerable<ILeaf> Leaves { get; }
        IEnumerable<global::VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.Import.IElneren> Stfs { get; }
    }
}
