/*
 * Declares an empty compile-service interface: the imports and aliases refer to leaves, leaf
 * elements and model files, but no member is declared, so an implementer only takes on the type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Model;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Core.Interface.Compile
{
    using IFile = VELTATIA.TRS.eCTD.Core.Interface.Model.IFile;
    using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
    using ILeafElement = VELTATIA.TRS.eCTD.Core.Interface.Xml.ILeafElement;

    public interface ICompileService
    {
    }
}
