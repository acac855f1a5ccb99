/*
 * Narrows the base import to its own leaf type, and adds no members beyond declaring Leaves again.
 * The ILeaf alias points at the import ILeaf, so Leaves here yields the same element type as in
 * IBaseImport. Through an IImport reference, this declaration is the one that binds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.Import;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Import.ILeaf;

namespace VELTATIA.TRS.eCTD.Core.Interface.Import
{
    public interface IImport : IBaseImport
    {
        /// <summary>
        /// Hides IBaseImport.Leaves with an identical signature, and an implementing class can
        /// satisfy both with one public property.
        /// </summary>
        IEnumerable<ILeaf> Leaves { get; }
    }
}
