/*
 * Extends the core import ELNEREN contract with the parsed ELNEREN XML document, a study id, a
 * version, and the categories and doc-content elements as enumerables.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.Import
{
    public interface IElneren : VELTATIA.TRS.eCTD.Core.Interface.Import.IElneren
    {
        /// <summary>
        /// The XML document as a typed wrapper; StudyId and Version are plain strings.
        /// </summary>
        IElnerenXmlDocument XmlDocument { get; }
        string StudyId { get; }
        IEnumerable<IElnerenCategory> Categories { get; }
        IEnumerable<IDocContentElement> DocContents { get; }
        string Version { get; }
    }
}
